/*
 * Contract for a collection of named persistent strings; entries are read by index through ref
 * parameters and saved to or loaded from a registry key.
 */
using Microsoft.Win32;

namespace Core.BaseImplMCTP.Tools
{
    public interface IMods
    {
        void Clear();
        void Add(string modName, string modPersistentString);
        bool GetPersistentString(int idx, ref string modName, ref string modPersistentString);
        void SaveModsParams(RegistryKey rk);
        void LoadModsParams(RegistryKey rk);
    }
}
