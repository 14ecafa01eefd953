/*
 * Models the ducker of one zone. Its seven writable properties send zoneIdx in a "zoneIndex" JSON
 * field and store under path + "ducker/". gainReduction reads slot 96 + zoneIdx of the shared
 * "device/supermeter/vus" array. Unlike the input processors, nothing here depends on an input
 * type, so the zone number alone decides both the request index and the meter slot.
 */
using Galladex.Transport;


namespace Galladex.VZXSeriesAPI;

public class DspDucker
{
    private VZXIndexedProperty<bool> bypass;
    private VZXIndexedProperty<bool> voxOverride;
    private VZXIndexedProperty<float> threshold;
    private VZXIndexedProperty<float> attenuation;
    private VZXIndexedProperty<float> attack;
    private VZXIndexedProperty<float> release;
    private VZXIndexedProperty<float> hold;
    private VZXReadOnlyArrayItemProperty<float?> gainReduction;

    public IVZXProperty<bool> Bypass => this.bypass;
    public IVZXProperty<bool> VoxOverride => this.voxOverride;
    public IVZXProperty<float> Threshold => this.threshold;
    public IVZXProperty<float> Attenuation => this.attenuation;
    public IVZXProperty<float> Attack => this.attack;
    public IVZXProperty<float> Release => this.release;
    public IVZXProperty<float> Hold => this.hold;
    public IVZXReadOnlyArrayProperty<float?> GainReduction => this.gainReduction;

    /// <summary>
    /// The same zoneIdx serves as the request index and as the offset into the meter array.
    /// </summary>
    public DspDucker(VZXController controller, string path, int zoneIdx)
    {
        this.bypass = new VZXIndexedProperty<bool>(controller, zoneIdx)
        {
            DBKey = $"{path}ducker/bypass",
            MethodName = "setZoneDuckerBypass",
            JsonIndexName = "zoneIndex",
            JsonPropertyName = "bypass",
        };
        // The JSON field is sent as "VoxOverride", with a capital V, unlike the other fields here.
        this.voxOverride = new VZXIndexedProperty<bool>(controller, zoneIdx)
        {
            DBKey = $"{path}ducker/voxOverride",
            MethodName = "setZoneDuckerVoxOverride",
            JsonIndexName = "zoneIndex",
            JsonPropertyName = "VoxOverride",
        };
        // Threshold is clamped to -100..0. Attenuation (next) is clamped to 0..100, a positive
        // amount, so -10 becomes 0.
        this.threshold = new VZXIndexedProperty<float>(controller, zoneIdx)
        {
            DBKey = $"{path}ducker/thresholdInDb",
            MethodName = "setZoneDuckerThreshold",
            JsonIndexName = "zoneIndex",
            JsonPropertyName = "threshold",
            CoerceValue = v => Math.Max(-100f, Math.Min(0f, v)),
        };
        this.attenuation = new VZXIndexedProperty<float>(controller, zoneIdx)
        {
            DBKey = $"{path}ducker/attenuationInDb",
            MethodName = "setZoneDuckerAttenuation",
            JsonIndexName = "zoneIndex",
            JsonPropertyName = "attenuation",
            CoerceValue = v => Math.Max(0f, Math.Min(100f, v)),
        };
        // Attack is clamped to 1..1000, release to 10..10000, and hold to 0..5000. Hold alone may
        // be zero.
        this.attack = new VZXIndexedProperty<float>(controller, zoneIdx)
        {
            DBKey = $"{path}ducker/attackInMs",
            MethodName = "setZoneDuckerAttack",
            JsonIndexName = "zoneIndex",
            JsonPropertyName = "attackTime",
            CoerceValue = v => Math.Max(1f, Math.Min(1000f, v)),
        };
        this.release = new VZXIndexedProperty<float>(controller, zoneIdx)
        {
            DBKey = $"{path}ducker/releaseInMs",
            MethodName = "setZoneDuckerRelease",
            JsonIndexName = "zoneIndex",
            JsonPropertyName = "releaseTime",
            CoerceValue = v => Math.Max(10f, Math.Min(10000f, v)),
        };
        this.hold = new VZXIndexedProperty<float>(controller, zoneIdx)
        {
            DBKey = $"{path}ducker/holdInMs",
            MethodName = "setZoneDuckerHold",
            JsonIndexName = "zoneIndex",
            JsonPropertyName = "holdTime",
            CoerceValue = v => Math.Max(0f, Math.Min(5000f, v)),
        };
        // Zone 3 reads slot 99; the slot does not depend on path.
        this.gainReduction = new VZXReadOnlyArrayItemProperty<float?>(controller, 96 + zoneIdx)
        {
            DBKey = "device/supermeter/vus",
        };
    }
}
