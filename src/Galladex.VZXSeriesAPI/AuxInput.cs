/*
 * Represents one aux input, built on InputBase with type Aux, and adds a way to set its mode.
 */
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents an instance of input Aux
    /// </summary>
    public class AuxInput : InputBase
    {

        public AuxInput(VZXController controller, string path, int inputIdx)
            : base(controller, path, inputIdx, InputType.Aux) { }

        public async Task SetMode(AuxInputMode inputMode)
        {
            // The enum's description string is the value that gets sent.
            await mode.SetValue(inputMode.GetDescription());
        }
    }
}
