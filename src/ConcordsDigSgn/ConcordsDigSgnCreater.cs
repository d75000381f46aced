/*
 * Signs text through a ucClient certificate client on behalf of one user ID. CreateSigner must run
 * first: it stores the user ID in IDNO and rejects the user if the certificate status check fails
 * or the certificate has expired. Sign then passes IDNO and the text to the client and records the
 * clear text, signature and certificate number. Both paths write failures to a shared error string
 * that LastErr exposes.
 */
using Concord.API.Future.Client;
using Core.BaseBroker;
using System;
using System.Security.Cryptography.X509Certificates;

namespace ConcordsDigSgn
{
    public class ConcordsDigSgnCreater : DefaultDigSgnCreater
    {
        /// <summary>
        /// Set only by CreateSigner; if Sign runs before CreateSigner, it passes null here.
        /// </summary>
        public string IDNO { get; private set; }

        public string ClearText { get; private set; }
        public string Signature { get; private set; }
        public string CertNo { get; private set; }
        public override string LastErr
        {
            get
            {
                return err;
            }
        }

        public override Signer Signer { get; }

        /// <summary>
        /// Holds the latest failure from either method and is never cleared on success, so LastErr
        /// may report an older error.
        /// </summary>
        string err = string.Empty;

        ucClient Signer_ = new ucClient();

        bool GetSignature(string clearText)
        {
            ClearText = clearText;
            // Cleared first so a failed call leaves no stale signature or certificate number.
            Signature = null;
            CertNo = null;

            string retCode, sgn, certNo, msg;
            retCode = Signer_.GetSignature(IDNO, clearText, out sgn, out certNo, out msg);
            // Only "120" counts as success; any other code is stored as "code message".
            if (retCode != "120")
            {
                err = string.Format("{0} {1}", retCode, msg);
                return false;
            }

            Signature = sgn;
            CertNo = certNo;
            return true;
        }
        /// <summary>
        /// 簽名
        /// </summary>
        /// <param name="original">被簽名的明文</param>
        /// <returns>簽名結果；失敗時為空字串</returns>
        public override string Sign(string original)
        {
            if (!GetSignature(original))
            {
                return "";
            }

            return Signature;
        }

        public override bool CreateSigner(string subjectName, string userid, AccRec accRec, out string msg)
        {
            msg = string.Empty;
            IDNO = userid;


            string doMain, expDate, statusMsg;
            string _status;

            _status = Signer_.GetCertStatus(userid, out doMain, out expDate, out statusMsg);
            // Only "999" is rejected here; other status codes go on to the expiry check.
            if (_status == "999")
            {
                err = string.Format("{0} {1}", userid, statusMsg);
                msg = err;
                return false;
            }

            DateTime _date;
            // An empty or unparsable date is not treated as expired, and an expiry equal to today
            // still passes because the comparison is strict.
            if (DateTime.TryParse(expDate, out _date) && _date < DateTime.Today)
            {
                err = string.Format("{0} 憑證逾期. {1}-{2}", userid, doMain, expDate);
                msg = err;
                return false;
            }


            return true;
        }
    }
}
