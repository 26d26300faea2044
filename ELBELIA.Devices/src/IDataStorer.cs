/*
 * Receives a data path and a map setting store to work with.
 */
namespace ELBELIA.Devices
{
    public interface IDataStorer
    {
        void SetDataPath(string path);

        void SetMapSettingStore(IMapSettingStore settingStore);
    }
}
