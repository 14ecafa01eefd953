/*
 * Reads voltage and current from two properties under the given path and formats them together
 * with their product.
 */
namespace Galladex.IXSeriesAPI;

public class PowerConsumption
{
    private IXReadOnlyProperty<float> current;
    private IXReadOnlyProperty<float> voltage;

    public IIXReadOnlyProperty<float> Current => current;
    public IIXReadOnlyProperty<float> Voltage => voltage;

    public PowerConsumption(IXController controller, string path)
    {
        current = new IXProperty<float>(controller)
        {
            DBKey = $"{path}current"
        };
        voltage = new IXProperty<float>(controller)
        {
            DBKey = $"{path}voltage"
        };
    }

    /// <summary>
    /// Each value is read once. For example, 230 V and 0.5 A give '230V   0.50A   115VA', where
    /// each gap is three non-breaking spaces.
    /// </summary>
    public override string ToString()
    {
        var v = voltage.GetValue();
        var a = current.GetValue();
        return $"{v:F0}V\u00A0\u00A0\u00A0{a:F2}A\u00A0\u00A0\u00A0{(v*a):F0}VA";
    }
}
