using Galladex.Transport;
using System;
using System.Text.Json;

namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Input mixer
    /// </summary>
    public class InputMixer
    {
        /// <summary>
        /// Cached number of outputs
        /// </summary>
        private readonly int numOutputs;
        /// <summary>
        /// Crosspoints for this Input mixer
        /// </summary>
        private MixerCrosspoint[,] crosspoints;
        /// <summary>
        /// Outputs for this input mixer
        /// </summary>
        private MixerOutput[] outputs;

        /// <summary>
        /// An array of the crosspoints
        /// </summary>
        public MixerCrosspoint[,] Crosspoint { get { return this.crosspoints; } }
        /// <summary>
        /// An array of the outputs
        /// </summary>
        public MixerOutput[] Output { get { return this.outputs; } }

        /// <summary>
        /// Crosspoints are flattened by input: all outputs of input 0 come first, then input 1, and
        /// so on.
        /// </summary>
        public InputMixer(IXController controller, string path, int numInputs, int numOutputs)
        {
            // This must be assigned before the loop, because GetIndexFromIndices reads numOutputs.
            this.numOutputs = numOutputs;
            this.crosspoints = new MixerCrosspoint[numInputs, numOutputs];
            for (int i = 0; i < numInputs; ++i)
            {
                for (int j = 0; j < numOutputs; ++j)
                {
                    // The flat index is what each crosspoint reads from path, while i and j are
                    // what it sends on writes.
                    this.crosspoints[i, j] = new MixerCrosspoint(controller, path, GetIndexFromIndices(i, j), i, j);
                }
            }
            this.outputs = new MixerOutput[numOutputs];
            for (int i = 0; i < numOutputs; ++i)
            {
                this.outputs[i] = new MixerOutput(controller, path, i);
            }
        }

        /// <summary>
        /// Convert an index over to the input / output indices
        /// </summary>
        /// <param name="index">Index to convert</param>
        /// <param name="inputIndex">The resulting input index</param>
        /// <param name="outputIndex">The resulting output index</param>
        public void GetIndicesFromIndex(int index, out int inputIndex, out int outputIndex)
        {
            // With 8 outputs, index 19 gives input 2 and output 3. If numOutputs is zero, this
            // throws DivideByZeroException.
            inputIndex = index / numOutputs;
            outputIndex = index % numOutputs;
        }
        /// <summary>
        /// Convert the input / output indices over to an index
        /// </summary>
        /// <param name="inputIndex">Index for the input</param>
        /// <param name="outputIndex">Index for the output</param>
        /// <returns></returns>
        public int GetIndexFromIndices(int inputIndex, int outputIndex)
        {
            // With 8 outputs, input 2 and output 3 give 8 * 2 + 3 = 19. The indices are not
            // range-checked here.
            return numOutputs * inputIndex + outputIndex;
        }
    }
}
