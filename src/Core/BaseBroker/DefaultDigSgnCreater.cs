using Concord.API.Future.Client;

namespace Core.BaseBroker
{
    /// <summary>
    /// 數位簽章物件的基底, 也是不簽章時的預設物件: it has no signer, signs nothing and cannot create a
    /// signer. A broker's own creator (loaded by AccRec.LoadDigSgnCreater) overrides all four.
    /// </summary>
    public class DefaultDigSgnCreater
    {
        public virtual string LastErr
        {
            get { return string.Empty; }
        }

        public virtual Signer Signer
        {
            get { return null; }
        }

        /// <summary>
        /// 簽名
        /// </summary>
        /// <param name="original">被簽名的明文</param>
        /// <returns>簽名結果；無簽章時為空字串</returns>
        public virtual string Sign(string original)
        {
            return "";
        }

        public virtual bool CreateSigner(string subjectName, string userid, AccRec accRec, out string msg)
        {
            msg = string.Empty;
            return false;
        }
    }
}
