using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
using Device = RoadieLinkDevice.RoadieLinkDevice;

namespace Galladex.Tests;

/// <summary>
/// Starts the device stand-in (stubs/RoadieLinkDevice) in-process with one of its shipped state files.
/// </summary>
internal static class StandIn
{
    public static async Task<Device> Start(string stateFile, string hostName, string address, bool advertise = false, Action<JObject>? edit = null)
    {
        // Read from the output directory, so the state file has to be copied there with the build.
        var state = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, stateFile)));
        edit?.Invoke(state);
        var device = new Device(state, hostName, IPAddress.Parse(address), "admin", "secret");
        await device.StartAsync(advertise);
        return device;
    }

    /// <summary>
    /// Waits for the first request with <paramref name="method"/> and returns its params.
    /// </summary>
    public static async Task<JToken?> Received(this Device device, string method)
    {
        JObject? request = null;
        // Polls until the first matching request is found; later requests with the same method are
        // never returned.
        await WebSocketClientTests.WaitFor(() => (request = device.Requests.FirstOrDefault(r => (string?)r["method"] == method)) != null);
        return request!["params"];
    }

    public static void AssertParams(JToken? actual, object expected) =>
        Assert.True(JToken.DeepEquals(JToken.FromObject(expected), actual), $"params {actual?.ToString(Newtonsoft.Json.Formatting.None)}");
}
