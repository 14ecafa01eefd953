/*
 * Groups the device's storage readings under one key prefix: two StorageSpace objects for internal
 * and external space, a flag for whether external storage is detected, and fixed-size arrays of
 * media file slots. The constructor builds every property and slot from the controller and path,
 * so they all exist before any getter runs. The two GetPopulated methods then filter those slots
 * into a fresh list for each caller.
 */
using Galladex.Discovery;

namespace Galladex.VZXSeriesAPI;
public class Storage
{
    private StorageSpace internalStorage;
    public StorageSpace InternalStorage => internalStorage;

    private StorageSpace externalStorage;
    public StorageSpace ExternalStorage => externalStorage;

    private VZXReadOnlyProperty<bool> externalDetected;
    public IVZXReadOnlyProperty<bool> ExternalDetected => externalDetected;

    private MediaPlayerFile[] internalMediaStorageFiles;
    public MediaPlayerFile[] InternalMediaStorageFiles => internalMediaStorageFiles;

    private MediaPlayerFile[] externalMediaStorageFiles;
    public MediaPlayerFile[] ExternalMediaStorageFiles => externalMediaStorageFiles;

    public Storage(VZXController controller, string path)
    {
        this.internalStorage = new StorageSpace(controller, path + "storage/internalSpace/");
        this.externalStorage = new StorageSpace(controller, path + "storage/externalSpace/");
        this.externalDetected = new VZXReadOnlyProperty<bool>(controller)
        {
            DBKey = path + "storage/externalDetected"
        };

        // The slot count comes from Device, and slot i reads under
        // ".../internalMediaStorageFiles/i/". With path "device/", slot 2 uses
        // "device/storage/internalMediaStorageFiles/2/".
        internalMediaStorageFiles = new MediaPlayerFile[Device.NumInternalMediaStorageFiles];
        for (int i = 0; i < internalMediaStorageFiles.Length; i++)
        {
            internalMediaStorageFiles[i] = new MediaPlayerFile(controller, $"{path}storage/internalMediaStorageFiles/{i}/");
        }

        externalMediaStorageFiles = new MediaPlayerFile[Device.NumExternalMediaStorageFiles];
        for (int i = 0; i < externalMediaStorageFiles.Length; i++)
        {
            externalMediaStorageFiles[i] = new MediaPlayerFile(controller, $"{path}storage/externalMediaStorageFiles/{i}/");
        }
    }

    /// <summary>
    /// Returns a new list on each call, in slot order. A slot is included only if Populated is true
    /// and its Name is neither null nor empty.
    /// </summary>
    public IReadOnlyList<MediaPlayerFile> GetPopulatedInternalMediaFiles()
    {
        var populatedFiles = new List<MediaPlayerFile>();

        foreach (var file in internalMediaStorageFiles)
        {
            if (file.Populated.GetValue() && !string.IsNullOrEmpty(file.Name.GetValue()))
            {
                populatedFiles.Add(file);
            }
        }

        return populatedFiles;
    }

    public IReadOnlyList<MediaPlayerFile> GetPopulatedExternalMediaFiles()
    {
        var populatedFiles = new List<MediaPlayerFile>();

        // When no external storage is detected, the slots are not read at all and an empty list is
        // returned.
        if (!this.ExternalDetected.GetValue()) return populatedFiles;

        foreach (var file in externalMediaStorageFiles)
        {
            if (file.Populated.GetValue() && !string.IsNullOrEmpty(file.Name.GetValue()))
            {
                populatedFiles.Add(file);
            }
        }

        return populatedFiles;
    }
}
