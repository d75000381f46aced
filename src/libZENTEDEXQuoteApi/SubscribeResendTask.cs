/*
 * Mutable class with public fields: sub, exch and symb are kept together with ResendTime, a
 * DateTime.
 */
using System;

namespace libZENTEDEXQuoteApi
{
    /// <summary>
    /// 到時重送的訂閱
    /// </summary>
    public class SubscribeResendTask
    {
        public bool sub;
        public string exch;
        public string symb;
        public DateTime ResendTime;
    }
}
