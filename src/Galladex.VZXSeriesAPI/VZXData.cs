using Galladex.IXSeriesAPI;
using Newtonsoft.Json;

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Device data of a VZX device: the same key store and callbacks as an IX device
    /// </summary>
    internal class VZXData : IXData
    {
        /// <summary>
        /// Updates the data as <see cref="IXData.Update"/> does, keeping the float arrays (the meters
        /// in "device/supermeter/vus") as the <c>List&lt;float?&gt;</c> that the VZX properties read
        /// </summary>
        public new void Update(Dictionary<string, object> data)
        {
            // Copied with ToList so the dictionary is not written while it is being enumerated.
            // Each List<float> is replaced by an equal-length List<float?>, for example [0.5, 1]
            // becomes [0.5, 1] typed as nullable.
            foreach (var meters in data.Where(kvp => kvp.Value is List<float>).ToList())
            {
                data[meters.Key] = ((List<float>)meters.Value).ConvertAll(v => (float?)v);
            }
            base.Update(data);
        }
    }

    /// <summary>
    /// Response to a WebSocket command: the same shape as an IX response
    /// </summary>
    internal class VZXResponse : IXResponse
    {
    }

    /// <summary>
    /// A request in the form the device expects: {"method":..,"id":..,"params":..}
    /// </summary>
    public class JsonRpcRequest<TMethod, TId, TParams>
    {
        public JsonRpcRequest(TMethod method, TId id, TParams @params)
        {
            Method = method;
            Id = id;
            Params = @params;
        }

        /// <summary>
        /// Order fixes the key order to method, id, params, for example
        /// {"method":"getChangeSet","id":5,"params":null}.
        /// </summary>
        [JsonProperty("method", Order = 0)]
        public TMethod Method { get; }

        [JsonProperty("id", Order = 1)]
        public TId Id { get; }

        [JsonProperty("params", Order = 2)]
        public TParams Params { get; }
    }
}
