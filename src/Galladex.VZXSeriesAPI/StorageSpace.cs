/*
 * Wraps three read-only integer byte counts for one storage area, each keyed by the given path
 * plus its own name. A path ending in ".../internalSpace/" yields keys such as
 * ".../internalSpace/freeBytes". The names are appended directly, so the path must already end in
 * a separator.
 */
namespace Galladex.VZXSeriesAPI;
public class StorageSpace
{
    private VZXReadOnlyProperty<int> usedBytes;
    public IVZXReadOnlyProperty<int> UsedBytes => usedBytes;

    private VZXReadOnlyProperty<int> freeBytes;
    public IVZXReadOnlyProperty<int> FreeBytes => freeBytes;

    private VZXReadOnlyProperty<int> totalBytes;
    public IVZXReadOnlyProperty<int> TotalBytes => totalBytes;

    public StorageSpace(VZXController controller, string path)
    {
        this.usedBytes = new VZXReadOnlyProperty<int>(controller)
        {
            DBKey = path + "usedBytes"
        };
        this.freeBytes = new VZXReadOnlyProperty<int>(controller)
        {
            DBKey = path + "freeBytes"
        };
        this.totalBytes = new VZXReadOnlyProperty<int>(controller)
        {
            DBKey = path + "totalBytes"
        };
    }
}
