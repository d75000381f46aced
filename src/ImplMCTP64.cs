/*
 * Registers the order-routing component and its settings dialog with COM. ImplMCTP gives the base
 * class its registry key, log folder, icon, caption and futures module, and registers the broker
 * type. PSCPropertyDlg is the dialog that ImplMCTP points to through PropertyWindowCLSID.
 */
namespace MCTP.Concord
{
    #region Using Directives

    using BravaTia.Properties;
    using Core.BaseBroker;
    using Core.BaseImplMCTP;
    using Core.PELRATOR;
    using Core.GlobalData;
    using Core.MCOrderInterface;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Forms;
    #endregion

    [Guid("06B628C0-1F20-4b7c-8533-3DCBB0BE2F7F")]
    [ProgId("MCTP.Concord64.12")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ImplMCTP : Core.BaseImplMCTP.BaseImplMCTP
    {
        public const string CommonRegKey = @"Software\TS Support\Concord MultiCharts64\TraderServer\Concord64";
        public const string AppCaption = "康和期貨下單";

        public ImplMCTP()
            : base(MCKind.TraderServer, CommonRegKey, "C:\\ConcordsMC12log\\", Resources.ConcordsLogo, AppCaption
                  , true, ETradeModule.Futures)
        { }

        protected override string _DefaultArkID { get; } = "ORDER_CH";

        public override string PropertyWindowCLSID
        {
            // The value is the braced form of PSCPropertyDlg's Guid attribute, and the two must
            // stay equal.
            get { return "{8086280F-A1D7-4e1b-90ED-0BBE2BF70BC4}"; }
        }

        protected override void RegisterBroker(BrokerManager manager)
        {
            manager.RegisterFutureBroker(typeof(ConcordBroker.ConcordBroker));
        }
    }

    /// <summary>
    /// 文件:PSCPropertyDlg.cs
    /// 說明:專案設定對話框註冊用物件
    /// </summary>
    [ComVisible(true)]
    [Guid("8086280F-A1D7-4e1b-90ED-0BBE2BF70BC4")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PSCPropertyDlg : MCPropertyDlg
    {
        /// <summary>
        /// Declared with new to hide a base member named Guid, and it must equal this class's Guid
        /// attribute.
        /// </summary>
        public new const string Guid = "8086280F-A1D7-4e1b-90ED-0BBE2BF70BC4";
        public const string CLSID = "{" + Guid + "}";

        public PSCPropertyDlg() : base(ImplMCTP.CommonRegKey, Resources.ConcordsLogo, ImplMCTP.AppCaption)
        {
            // Stores the braced id in CLSID_ on the base class.
            base.CLSID_ = CLSID;
        }

        public string PropertyWindowCLSID { get { return CLSID; } }
    }
}
