/*
 * Builds the automatic gain control settings of one input as property objects bound to the
 * controller. Each adjustable setting is a VZXInputProperty whose database key is path followed
 * directly by "agc/…", so a path of "p/" gives "p/agc/target". Setting a value sends that
 * setting's own method name together with the input index and type. The float settings carry a
 * clamp that is applied before sending. Gain reduction is read-only here and comes from one slot
 * of a shared device meter array.
 */
using Galladex.Utilities;
using Newtonsoft.Json.Linq;

namespace Galladex.VZXSeriesAPI
{
    public class DspAGC
    {
        private VZXInputProperty<bool> bypass;
            public IVZXProperty<bool> Bypass => bypass;

        private VZXInputProperty<float> target;
            public IVZXProperty<float> Target => target;

        private VZXInputProperty<float> threshold;
            public IVZXProperty<float> Threshold => threshold;

        private VZXInputProperty<float> ratio;
            public IVZXProperty<float> Ratio => ratio;

        private VZXInputProperty<float> knee;
            public IVZXProperty<float> Knee => knee;

        private VZXInputProperty<float> attackIncrease;
            public IVZXProperty<float> AttackIncrease => attackIncrease;

        private VZXInputProperty<float> attackDecrease;
            public IVZXProperty<float> AttackDecrease => attackDecrease;

        private VZXInputProperty<float> hold;
            public IVZXProperty<float> Hold => hold;

        private VZXInputProperty<float> release;
            public IVZXProperty<float> Release => release;

        private VZXReadOnlyArrayItemProperty<float?> gainReduction;
            public IVZXReadOnlyArrayProperty<float?> GainReduction => gainReduction;

        public DspAGC(VZXController controller, string path, int inputIdx, InputType inputType)
        {

            // Bypass has no CoerceValue, so any bool is sent unchanged.
            bypass = new VZXInputProperty<bool>(controller, inputIdx, inputType)
            {
                DBKey = path + "agc/bypass",
                MethodName = "setInputAgcBypass",
                JsonPropertyName = "bypass"
            };

            // Target and threshold are clamped to −30…0, so 5 is sent as 0 and −42 as −30.
            target = new VZXInputProperty<float>(controller, inputIdx, inputType)
            {
                DBKey = path + "agc/target",
                MethodName = "setInputAgcTarget",
                JsonPropertyName = "target",
                CoerceValue = v => Math.Max(-30, Math.Min(0, v))
            };

            threshold = new VZXInputProperty<float>(controller, inputIdx, inputType)
            {
                DBKey = path + "agc/threshold",
                MethodName = "setInputAgcThreshold",
                JsonPropertyName = "threshold",
                CoerceValue = v => Math.Max(-30, Math.Min(0, v))
            };

            // Ratio is held within 1…15 and knee within 0…15, so a ratio of 0.5 goes out as 1.
            ratio = new VZXInputProperty<float>(controller, inputIdx, inputType)
            {
                DBKey = path + "agc/ratio",
                MethodName = "setInputAgcRatio",
                JsonPropertyName = "ratio",
                CoerceValue = v => Math.Max(1, Math.Min(15, v))
            };

            knee = new VZXInputProperty<float>(controller, inputIdx, inputType)
            {
                DBKey = path + "agc/knee",
                MethodName = "setInputAgcKnee",
                JsonPropertyName = "knee",
                CoerceValue = v => Math.Max(0, Math.Min(15, v))
            };

            // Both attack settings and release share the 300…20000 range, so a request of 100 is
            // raised to 300.
            attackIncrease = new VZXInputProperty<float>(controller, inputIdx, inputType)
            {
                DBKey = path + "agc/attackIncrease",
                MethodName = "setInputAgcAttackIncrease",
                JsonPropertyName = "attackIncrease",
                CoerceValue = v => Math.Max(300, Math.Min(20000, v))
            };

            attackDecrease = new VZXInputProperty<float>(controller, inputIdx, inputType)
            {
                DBKey = path + "agc/attackDecrease",
                MethodName = "setInputAgcAttackDecrease",
                JsonPropertyName = "attackDecrease",
                CoerceValue = v => Math.Max(300, Math.Min(20000, v))
            };

            // Hold has the widest range, 50…60000, so 70000 is sent as 60000.
            hold = new VZXInputProperty<float>(controller, inputIdx, inputType)
            {
                DBKey = path + "agc/hold",
                MethodName = "setInputAgcHold",
                JsonPropertyName = "hold",
                CoerceValue = v => Math.Max(50, Math.Min(60000, v))
            };

            release = new VZXInputProperty<float>(controller, inputIdx, inputType)
            {
                DBKey = path + "agc/release",
                MethodName = "setInputAgcRelease",
                JsonPropertyName = "release",
                CoerceValue = v => Math.Max(300, Math.Min(20000, v))
            };

            // Each input type owns a block of the meter array that starts at a fixed offset: Mic
            // at 72, Aux at 80, Peripheral at 84 and Player at 88, plus the input index. An Aux
            // input with index 2 reads slot 82, and any other input type leaves the slot at 0.
            int grIdx = 0;
            switch(inputType) 
            {
                case InputType.Mic: 
                    grIdx = 72 + inputIdx;
                    break;
                case InputType.Aux: 
                    grIdx = 80 + inputIdx; 
                    break;
                case InputType.Peripheral: 
                    grIdx = 84 + inputIdx; 
                    break;
                case InputType.Player: 
                    grIdx = 88 + inputIdx; 
                    break;
            }

            // The meter key is absolute rather than built from path, and no MethodName is set, so
            // the inherited SetValue logs a warning and sends nothing; the field is exposed only
            // through the read-only interface.
            gainReduction = new VZXReadOnlyArrayItemProperty<float?>(controller, grIdx)
            {
                DBKey = "device/supermeter/vus",
            };
        }
    }
}
