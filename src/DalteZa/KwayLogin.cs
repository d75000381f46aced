/*
 * Exposes a COM login entry point that shows the broker login dialog. On success it stores the
 * connection, data feed and strategy settings, then returns the user and licence code to the
 * caller.
 */
using System;
using System.Runtime.InteropServices;
using BravaTia.Properties;
using Core.GlobalData;
using Core.BaseImplMCTP.OEM;
using Core.BaseImplMCTP;
using Core.BaseBroker;
using DalteZa.Forms;

namespace DalteZa
{
    [Guid("BB67632E-7409-49ae-AE4B-48EF521B34F2")]
    [ProgId("KwayLogin.Concord64.12")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class KwayLogin : IKwayLogin, IKwayLoginBase
    {
        public int getmonth()
        {
            return DateTime.Now.Month;
        }
        /// <summary>
        /// Both out values are cleared first, so every false return leaves them empty.
        /// </summary>
        public bool ShowLoginDialog(out string mcUser, out string mcLicence)
        {
            mcUser = string.Empty;
            mcLicence = string.Empty;
            var loign = new ConcordBrokerLogin();                
            var frm = new BrokerLoginForm(loign);
            var loginfo = frm.ShowLoginDialog();
            frm.Dispose();
            // A null result and a result whose HasInfo is not true both end the login here.
            if (loginfo?.HasInfo != true)
                return false;
                        
            if(loginfo.NeedUpdateComponent)
            {
                string updExeFile = "ConcordComponent64.exe";
                string args = this.BuildUpdateArgs(loginfo, loign.OEMDefData.BrokerWeb);
                this.OpenUpdateProcess("康和期貨下單", updExeFile, args, null);
                // A forced update returns false after starting the updater, so nothing is saved
                // and the caller gets no licence.
                if (loginfo.NeedUpdateFource)
                    return false;
            }
            // The form's LoginForTest flag chooses the test or the production trading API host for
            // the saved connection parameters.
            if (frm.LoginForTest)
                loign.SaveFutureBrokerConnectParamForTest(loginfo.BrokerAcct, loginfo.BrokerPwd, "tradeapitest.broker.example", "", "");
            else
                loign.SaveFutureBrokerConnectParam(loginfo.BrokerAcct, loginfo.BrokerPwd, "tradeapi.broker.example", "", "");
            loign.SetFutureParts(true);
            loign.SaveLoginInfoForDF(loginfo);
            string oemStrategy = loign.GetOEMStrategy(loginfo);
            loign.SaveStrategyForMC(oemStrategy);
            mcUser = loginfo.MCUser;
            mcLicence = loginfo.LicenceCode;
            return true;
        }
    }

}
