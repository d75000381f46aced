/*
 * Contract for an object whose settings are read and restored as one persistent string.
 */
using System.Windows.Forms;

namespace Core.BaseImplMCTP.Tools
{
    public interface IMod
    {
        string PersistentString { get; set; }
    }
}
