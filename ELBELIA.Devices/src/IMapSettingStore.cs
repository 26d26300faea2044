/*
 * Named settings are saved as strings and read back through a converter the caller supplies.
 */
using System;

namespace ELBELIA.Devices
{
    public interface IMapSettingStore
    {
        T GetSetting<T>(string name, Func<string, T> converter);
        void SaveSetting(string name, string value);
        bool HasSetting(string name);
    }
}
