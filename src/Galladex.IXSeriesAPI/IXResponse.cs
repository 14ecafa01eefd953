using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galladex.IXSeriesAPI;

/// <summary>
/// IXSeries API response from WebSocket commands
/// </summary>
internal class IXResponse
{
    public JToken? Params { get; set; }
    public string Method { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;

    [JsonConverter(typeof(IXResultConverter))]
    public Dictionary<string, object> Result { get; set; } = new();
}

/// <summary>
/// converts a variety of result types to corresponding .NET types
/// </summary>
internal class IXResultConverter : JsonConverter
{
    private static readonly Dictionary<JTokenType, Func<JToken, object>> TypeConverters = new()
    {
        { JTokenType.Boolean, token => token.ToObject<bool>() },
        { JTokenType.Integer, token => token.ToObject<int>() },
        { JTokenType.Float, token => token.ToObject<float>() },
        { JTokenType.String, token => token.ToObject<string>() ?? string.Empty },
        { JTokenType.Object, token => token.ToObject<object>() ?? new object() }
    };
    private static readonly Dictionary<JTokenType, Func<JArray, object>> ArrayTypeConverters = new()
    {
        { JTokenType.Boolean, array => array.ToObject<List<bool>>() ?? [] },
        { JTokenType.Integer, array => array.ToObject<List<int>>() ?? [] },
        { JTokenType.Float, array => array.ToObject<List<float>>() ?? [] },
        { JTokenType.String, array => array.ToObject<List<string>>() ?? [] },
        { JTokenType.Object, array => array.ToObject<List<object>>() ?? [] }
    };

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Dictionary<string, object>);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        try
        {
            var dictionary = new Dictionary<string, object>();
            JToken jsonObject = JToken.Load(reader);

            // A result that is not a JSON object has no properties, so an empty dictionary is
            // returned.
            foreach (JProperty prop in jsonObject.Children<JProperty>())
            {
                if (prop.Value?.Type == JTokenType.Array)
                {
                    // Handle array types
                    JArray? array = prop.Value as JArray;
                    // Empty arrays have no element to pick a converter from.
                    if (array != null && array.Count > 0)
                    {
                        var elementType = array[0].Type; 

                        if (elementType == JTokenType.Integer)
                        {
                            // An array whose first element is an integer becomes a float list if
                            // any later element is a float: [1, 2.5, 3] gives List<float> {1, 2.5,
                            // 3}, while [1, 2] stays List<int>.
                            elementType = DetermineArrayElementType(array);
                        }
                        
                        if (ArrayTypeConverters.TryGetValue(elementType, out var converter))
                        {
                            dictionary[prop.Name] = converter(array);
                        }
                        else
                        {
                            // For any array that is not [bool, int, float, string] we don't know how to convert, so convert to List<object> instead
                            dictionary[prop.Name] = array.ToObject<List<object>>() ?? [];
                        }
                    }
                    else if (prop.Name.Contains("change_data_capture"))
                    {
                        // A special case of an empty array being returned by the device for a "change_data_capture" entry
                        dictionary[prop.Name] = new List<string>();
                    }
                    else
                    {
                        dictionary[prop.Name] = new List<object>();
                    }
                }
                else if (prop.Value != null) // Check if value is not null before dictionary assignment
                {
                    // A JSON null is a JValue here, not a C# null. It has no entry in
                    // TypeConverters and its ToObject<object>() is null, so the key ends up
                    // holding a bare object.
                    if (TypeConverters.TryGetValue(prop.Value.Type, out var converter))
                    {
                        dictionary[prop.Name] = converter(prop.Value);
                    }
                    else
                    {
                        // Fallback to object for unknown types
                        dictionary[prop.Name] = prop.Value.ToObject<object>() ?? new object();
                    }
                }
            }

            return dictionary;
        }
        catch (Exception ex)
        {
            // Every conversion failure is wrapped so callers only need to catch
            // JsonSerializationException, with the original error kept as the inner exception.
            throw new JsonSerializationException("Error converting IX result to .NET object.", ex);
        }
    }

    /// <summary>
    /// Checks all elements of a JSON array whether it should be interpretted as a float or int array
    /// (Newtonsoft.Json.JArray.Type will be of type int by default, if all elements are of type int and
    /// casting to float would only result in omitting decimal point: 2.0f -> 2)
    /// </summary>
    private JTokenType DetermineArrayElementType(JArray array)
    {
        bool isFloatArray = false;
        foreach (var element in array)
        {
            if (element.Type == JTokenType.Float)
            {
                isFloatArray = true;
                break;
            }
        }
        // Only reached with an integer first element, so this returns Integer when no float was
        // found.
        return isFloatArray ? JTokenType.Float : array[0].Type;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value), "Value cannot be null.");
        }

        JToken token = JToken.FromObject(value);
        token.WriteTo(writer);
    }
}
