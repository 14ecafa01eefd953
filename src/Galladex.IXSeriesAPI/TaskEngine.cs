/*
 * Exposes the task engine's virtual values as four fixed banks of writable array items: analog,
 * logic, string and flag. In each bank every element shares one database key and one command name
 * and differs only by its array index. Callers see the banks through read-only interface arrays.
 */
namespace Galladex.IXSeriesAPI
{
    public class TaskEngine
    {
        private IXArrayItemProperty<float>[] virtualAnalog;
        public IIXArrayProperty<float>[] VirtualAnalog => virtualAnalog;
        private IXArrayItemProperty<bool>[] virtualLogic;
        public IIXArrayProperty<bool>[] VirtualLogic => virtualLogic;
        private IXArrayItemProperty<string>[] virtualString;
        public IIXArrayProperty<string>[] VirtualString => virtualString;
        private IXArrayItemProperty<bool>[] virtualFlag;
        public IIXArrayProperty<bool>[] VirtualFlag => virtualFlag;

        public TaskEngine(IXController controller, string path)
        {
            // 200 analog, logic and string slots are built, and 10 flags at the end. The index
            // range of each bank is 0 to length minus 1.
            virtualAnalog = new IXArrayItemProperty<float>[200];
            for (int i = 0; i < virtualAnalog.Length; i++)
            {
                virtualAnalog[i] = new(controller, i)
                {
                    DBKey = $"{path}virtualAnalog",
                    MethodName = "setVirtualAnalog",
                };
            }
            virtualLogic = new IXArrayItemProperty<bool>[200];
            for (int i = 0; i < virtualLogic.Length; i++)
            {
                virtualLogic[i] = new(controller, i)
                {
                    DBKey = $"{path}virtualLogic",
                    MethodName = "setVirtualLogic",
                    JsonPropertyName = "active",
                };
            }
            virtualString = new IXArrayItemProperty<string>[200];
            for (int i = 0; i < virtualString.Length; i++)
            {
                virtualString[i] = new(controller, i)
                {
                    DBKey = $"{path}virtualString",
                    MethodName = "setVirtualString",
                    CoerceValue = v =>
                    {
                        var s = v?.Trim() ?? string.Empty;
                        return s.Length > 64 ? s[..64] : s;
                    }
                };
            }
            virtualFlag = new IXArrayItemProperty<bool>[10];
            for (int i = 0; i < virtualFlag.Length; i++)
            {
                virtualFlag[i] = new(controller, i)
                {
                    DBKey = $"{path}virtualFlag",
                    MethodName = "setVirtualFlag",
                    JsonPropertyName = "active",
                };
            }
        }
    }
}
