/*
 * Exposes a COM-visible, dispatch-only interface extending IKwayLoginBase, so late-bound COM
 * clients reach its two members through fixed DispIds.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

using Core.BaseImplMCTP.OEM;

namespace DalteZa
{
  #region interface  
  /// <summary>
  /// Changing this Guid breaks clients already bound to this interface ID.
  /// </summary>
  [ComVisible(true)]
  [Guid("8BC57BF8-3100-4FA9-8727-2615E7F0E3D9")]

  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface IKwayLogin : IKwayLoginBase
  {
    [DispId(1)]
    bool ShowLoginDialog(out string mcUser, out string mcLicence);

    [DispId(2)]
    int getmonth();
  }
  #endregion

}
