/*
 * Keeps the last value received for each device key and notifies subscribers when a value changes.
 * Update walks a batch of key/value pairs and picks a callback table by each value's runtime type.
 * It stores the value in the shared deviceData dictionary and invokes that key's callbacks only if
 * the value differs from what was stored. Lists are compared element by element, with callbacks
 * registered per index. Integer values or lists whose key has only float subscribers are converted
 * and routed through the float tables.
 */
using System.Collections.Concurrent;
using Galladex.Utilities.Logging;

namespace Galladex.IXSeriesAPI;

internal class IXData : LoggingRoot
{
    /// <summary>
    /// Last stored value per key, compared with Equals to decide whether anything changed. The
    /// setter swaps in a whole new dictionary.
    /// </summary>
    private Dictionary<string, object> deviceData = new();
    /// <summary>
    /// Maps a scalar type, or List of an element type, to one of the tables below. Register and
    /// Unregister look up a table here and cast it back to its concrete shape.
    /// </summary>
    private Dictionary<Type, object> callbackTables;
    public Dictionary<string, object> Device { get { return deviceData; } set { deviceData = value; } }

    /// <summary>
    /// Scalar tables map each key to the callbacks for that key's whole value.
    /// </summary>
    private ConcurrentDictionary<string, List<Action<bool>>> boolCallbacks;
    private ConcurrentDictionary<string, List<Action<int>>> intCallbacks;
    private ConcurrentDictionary<string, List<Action<float>>> floatCallbacks;
    private ConcurrentDictionary<string, List<Action<string>>> stringCallbacks;
    /// <summary>
    /// Array tables map each key to a per-index dictionary, so a callback listens to a single
    /// element of the list.
    /// </summary>
    private ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<bool>>>> boolArrayCallbacks;
    private ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<int>>>> intArrayCallbacks;
    private ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<float>>>> floatArrayCallbacks;
    private ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<float?>>>> nullableFloatArrayCallbacks;
    private ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<string>>>> stringArrayCallbacks;
    private ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<object>>>> objectArrayCallbacks;

    public IXData()
    {
        boolCallbacks = new ConcurrentDictionary<string, List<Action<bool>>>();
        intCallbacks = new ConcurrentDictionary<string, List<Action<int>>>();
        floatCallbacks = new ConcurrentDictionary<string, List<Action<float>>>();
        stringCallbacks = new ConcurrentDictionary<string, List<Action<string>>>();
        boolArrayCallbacks = new ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<bool>>>>();
        intArrayCallbacks = new ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<int>>>>();
        floatArrayCallbacks = new ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<float>>>>();
        nullableFloatArrayCallbacks = new ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<float?>>>>();
        stringArrayCallbacks = new ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<string>>>>();
        objectArrayCallbacks = new ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<object>>>>();

        callbackTables = new Dictionary<Type, object>
        {
            { typeof(bool), boolCallbacks },
            { typeof(int), intCallbacks },
            { typeof(float), floatCallbacks },
            { typeof(string), stringCallbacks },
            { typeof(List<bool>), boolArrayCallbacks },
            { typeof(List<int>), intArrayCallbacks },
            { typeof(List<float>), floatArrayCallbacks },
            { typeof(List<float?>), nullableFloatArrayCallbacks },
            { typeof(List<string>), stringArrayCallbacks },
            { typeof(List<object>), objectArrayCallbacks }
        };
    }

    public void RegisterCallback<T>(string key, Action<T> callback)
    {
        // The cast matches only scalar tables. For example, T = List<int> finds the int array
        // table but fails the pattern, so a warning is logged.
        if (callbackTables.TryGetValue(typeof(T), out var table) && table is ConcurrentDictionary<string, List<Action<T>>> callbacks)
        {
            callbacks.GetOrAdd(key, k => []).Add(callback);
        }
        else
        {
            LogWarning($"{nameof(IXData)}: No callback table found for type {typeof(T)}");
        }
    }

    public void UnregisterCallback<T>(string key, Action<T> callback)
    {
        if (callbackTables.TryGetValue(typeof(T), out var table))
        {
            // An unknown key does nothing. Removing the last callback drops the key, so later
            // values for it are stored without notification.
            if (table is ConcurrentDictionary<string, List<Action<T>>> callbacks && callbacks.ContainsKey(key))
            {
                var callbackList = callbacks[key];
                callbackList.Remove(callback);
                if (callbackList.Count == 0)
                {
                    callbacks.TryRemove(key, out _);
                }
            }
        }
        else
        {
            LogWarning($"{nameof(IXData)}: No callback table found for type {typeof(T)}");
        }
    }

    public void RegisterArrayCallback<T>(string key, int index, Action<T> callback)
    {
        // T is the element type. For example, RegisterArrayCallback<float>("k", 3, cb) subscribes
        // cb to element 3 of the float list stored under "k".
        if (callbackTables.TryGetValue(typeof(List<T>), out var table) && table is ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<T>>>> callbacks)
        {
            var keyCallbacks = callbacks.GetOrAdd(key, k => new ConcurrentDictionary<int, List<Action<T>>>());
            keyCallbacks.GetOrAdd(index, i => []).Add(callback);
        }
        else
        {
            LogWarning($"{nameof(IXData)}: No array callback table found for type {typeof(T)}");
        }
    }

    public void UnregisterArrayCallback<T>(string key, int index, Action<T> callback)
    {
        if (callbackTables.TryGetValue(typeof(List<T>), out var table) && table is ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<T>>>> callbacks && callbacks.ContainsKey(key))
        {
            var keyCallbacks = callbacks[key];
            // Removing the last callback for an index drops only that index. The key's inner
            // dictionary stays, even when empty.
            if (keyCallbacks.ContainsKey(index))
            {
                var callbackList = keyCallbacks[index];
                callbackList.Remove(callback);
                if (callbackList.Count == 0)
                {
                    keyCallbacks.TryRemove(index, out _);
                }
            }
        }
        else
        {
            LogWarning($"{nameof(IXData)}: No array callback table found for type {typeof(T)}");
        }
    }

    /// <summary>
    /// Only stored values are cleared and subscriptions remain. Every key seen afterwards counts as
    /// new and fires its callbacks.
    /// </summary>
    public void Clear()
    {
        deviceData.Clear();
    }

    public void Update(Dictionary<string, object> data)
    {
        // Each pair is handled on its own; one key's type or change state does not affect the
        // others.
        foreach (var kvp in data)
        {
            InvokeCallbacks(kvp.Key, kvp.Value);
        }
    }

    private void InvokeCallbacks(string key, object? value)
    {
        // Values from IXResultConverter arrive as bool, int, float, string or a List of these.
        // Null and any other type fall to the default branch, are logged and are not stored.
        switch (value)
        {
            case bool b:
                InvokeValueCallbacks(key, b, boolCallbacks);
                break;
            case int i:
                InvokeValueCallbacks(key, i, intCallbacks);
                break;
            case float f:
                InvokeValueCallbacks(key, f, floatCallbacks);
                break;
            case string s:
                InvokeValueCallbacks(key, s, stringCallbacks);
                break;
            case List<bool> boolArray:
                InvokeArrayCallbacks(key, boolArray, boolArrayCallbacks);
                break;
            case List<int> intArray:
                InvokeArrayCallbacks(key, intArray, intArrayCallbacks);
                break;
            case List<float> floatArray:
                InvokeArrayCallbacks(key, floatArray, floatArrayCallbacks);
                break;
            case List<float?> nullableFloatArray:
                InvokeArrayCallbacks(key, nullableFloatArray, nullableFloatArrayCallbacks);
                break;
            case List<string> stringArray:
                InvokeArrayCallbacks(key, stringArray, stringArrayCallbacks);
                break;
            case List<object> objectArray:
                InvokeArrayCallbacks(key, objectArray, objectArrayCallbacks);
                break;
            default:
                LogWarning($"{nameof(IXData)}: Unknown JSON object returned: key {key}, value: {value}");
                break;
        }
    }

    private void InvokeValueCallbacks<T>(string key, T newValue, ConcurrentDictionary<string, List<Action<T>>> table)
    {
        var invokeCallbacks = true;
        // If this key has no subscribers here but an int value has float subscribers, the float
        // path stores and delivers the value instead.
        if (!table.ContainsKey(key) && TryInvokeAsFloat(key, newValue))
        {
            // early return because value is already passed to callbacks of table float
            return;
        }
        // set this if you want to store the value in the device data, but not invoke the callbacks
        else if (!table.ContainsKey(key))
        {
            invokeCallbacks = false;
        }

        // Callbacks fire only on a real change. A repeat of the stored value, or a null, notifies
        // nobody.
        if (!UpdateDeviceData(key, newValue) || !invokeCallbacks)
        {
            return;
        }

        // Reached only when the key was found earlier, so the indexer cannot miss.
        foreach (var callback in table[key])
        {
            callback(newValue);
        }
    }

    /// <summary>
    /// mitigation for cases where the protocol returns an int value, but the callback expects a float
    /// </summary>
    private bool TryInvokeAsFloat<T>(string key, T newValue)
    {
        // For example, int 3 under a key with float subscribers is stored as 3f and delivered as
        // 3.0f. Later comparisons for that key are then float against float.
        if (typeof(T) == typeof(int) && floatCallbacks.ContainsKey(key))
        {
            var floatValue = Convert.ToSingle(newValue);
            InvokeValueCallbacks(key, floatValue, floatCallbacks);
            return true;
        }
        return false;
    }

    private bool UpdateDeviceData<T>(string key, T newValue)
    {
        if (newValue == null)
        {
            // Only reference types can be null here; the value is not stored.
            LogWarning($"{nameof(IXData)}: UpdateDeviceData<T>() Attempted to update {key} with null value");
            return false;
        }

        if (deviceData.ContainsKey(key))
        {
            // Equals runs on the boxed values, so the runtime type matters. A stored int 3
            // followed by float 3f counts as a change and replaces it.
            if (!deviceData[key].Equals(newValue))
            {
                deviceData[key] = newValue;
                return true;
            }
        }
        else
        {
            deviceData.Add(key, newValue);
            return true;
        }
        // Reached only when the key existed and held an equal value.
        return false;
    }

    private void InvokeArrayCallbacks<T>(string key, List<T> newValues, ConcurrentDictionary<string, ConcurrentDictionary<int, List<Action<T>>>> table)
    {
        var invokeCallbacks = true;
        if (!table.ContainsKey(key) && TryInvokeArrayAsFloat(key, newValues))
        {
            // early return because value is already passed to callbacks of table float
            return;
        }
        // set this if you want to store the value in the device data, but not invoke the callbacks
        else if (!table.ContainsKey(key))
        {
            invokeCallbacks = false;
        }

        // changedIndices holds one flag per element of newValues.
        var (hasChanged, changedIndices) = UpdateDeviceArrayData(key, newValues);
        if (!hasChanged || !invokeCallbacks)
        {
            return;
        }

        foreach (var callbackPair in table[key])
        {
            // Callbacks for indexes past the end of the list are skipped. For example, index 5
            // against a three-element list never runs.
            if (callbackPair.Key < newValues.Count)
            {
                foreach (var callback in callbackPair.Value)
                {
                    // Only elements whose flag is set reach their callbacks; unchanged elements
                    // stay silent.
                    if (changedIndices[callbackPair.Key])
                    {
                        callback(newValues[callbackPair.Key]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// mitigation for cases where the protocol returns an int array, but the callback expects a float array
    /// </summary>
    private bool TryInvokeArrayAsFloat<T>(string key, List<T> newValues)
    {
        if (typeof(T) == typeof(int) && floatArrayCallbacks.ContainsKey(key))
        {
            // For example, an int list [1, 2] becomes [1f, 2f] and is compared and stored as a
            // float list.
            var floatArray = newValues.ConvertAll(value => Convert.ToSingle(value));
            InvokeArrayCallbacks(key, floatArray, floatArrayCallbacks);
            return true;
        }
        return false;
    }

    private (bool, List<bool>) UpdateDeviceArrayData<T>(string key, List<T> newValues)
    {
        var changedIndices = new List<bool>(newValues.Count);
        // Preset change-capture keys are always overwritten with every index flagged, so an
        // identical repeat still notifies. An empty list returns true but flags nothing.
        if (key.Contains("change_data_capture/preset"))
        {
            deviceData[key] = newValues;
            for (int i = 0; i < newValues.Count; i++)
            {
                changedIndices.Add(true);
            }
            return (true, changedIndices);
        }

        bool hasChanged = false;
        if (deviceData.TryGetValue(key, out var existingValue))
        {
            // For example, stored [1, 2, 3] and new [1, 5, 3] give flags [false, true, false], so
            // only index 1 callbacks run and the stored list is replaced.
            if (existingValue is List<T> existingList && existingList.Count == newValues.Count)
            {
                for (int i = 0; i < newValues.Count; i++)
                {
                    // A null followed by a null is no change. A value followed by a null counts as
                    // a change because Equals(null) is false.
                    if ((existingList[i] == null && newValues[i] != null) || 
                        (existingList[i] != null && !existingList[i].Equals(newValues[i])))
                    {
                        changedIndices.Add(true);
                        hasChanged = true;
                    }
                    else
                    {
                        changedIndices.Add(false);
                    }
                }
                // When nothing differs, the old list stays stored and the result is false with all
                // flags false.
                if (hasChanged)
                {
                    deviceData[key] = newValues;
                }
            }
            else
            {
                // If lengths don't match or existing value is not a list,
                // assume the entire array has changed
                deviceData[key] = newValues;
                // For example, a stored List<int> meeting a List<float>, or a length change from 3
                // to 4, flags every index.
                for (int i = 0; i < newValues.Count; i++)
                {
                    changedIndices.Add(true);
                }
                hasChanged = true;
            }
        }
        else
        {
            // If key doesn't exist, add the entire array
            deviceData[key] = newValues;
            for (int i = 0; i < newValues.Count; i++)
            {
                changedIndices.Add(true);
            }
            hasChanged = true;
        }

        return (hasChanged, changedIndices);
    }
}
