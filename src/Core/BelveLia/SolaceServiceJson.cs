/*
 * Holds the numeric result codes of the service API and the topic strings used to reach its
 * services. Zero is success and every other code is negative, grouped by range: small values for
 * account, token, cart and delete errors, -100 and -101 for no response or local errors, the -8000
 * block for MC checks, and the -9000s for reconnect, database and request errors.
 */
using Core.Strategy;
using Newtonsoft.Json;

namespace Core.BelveLia
{
    public enum EServicesApiReturnCodeEnum
    {
        Success = 0,
        AccountError = -1,

        WebValidateAccessTokenError = -2,
        WebValidateRefreshTokenError = -3,
        RefreshNotExists = -4,
        RefreshExpired = -5,
        DeleteRefreshError = -6,
        CourseAddError = -10,
        ProductAddError = -11,
        EbookAddError = -12,
        AddCartExpired = -13,
        AddOverAmount = -14,
        CourseAdd_Re_Register = -15,
        EbookAdd_Re_Register = -16,

        GetCartError = -20,
        DeleteStrategyIndexError = -21,
        DeleteStrategyIndexDBError = -22,
        DeleteStrategyIndexExpired = -23,
        DeleteStrategyError = -24,
        DeleteStrategyDBError = -25,
        DeleteStrategyExpired = -26,
        DeleteProductDBError = -27,
        DeleteProductExpired = -28,
        DeleteProductError = -29,
        SolaceNoResponse = -100,
        LocalError = -101,
        middleware401 = -1000,
        
        PhoneGetUserError = -7100,

        AuthenticateMCError = -8000,
        MCAccountExpired = -8001,
        MCValidateTokenError = -8002,
        MCWriteDBTokenError = -8003,
        MCDBTokenError = -8004,
        MCRevokeError = -8005,
        MCRevokeDBError = -8006,
        MCRevokeDBDisapper = -8007,
        MCCheckExpired = -8008,
        MCCheckError = -8009,
        MCCheckDBError = -8010,
        MCGetUserError = -8100,
        MCGetUserNone = -8101,

        /// <summary>
        /// Declaration order does not follow the numbers here, since NeedReconnect -9100 precedes
        /// LostCookie -9001; only the explicit values matter.
        /// </summary>
        NeedReconnect = -9100,
        LostCookie = -9001,
        DBUnderAttack=-9995,
        DBReadError = -9996,
        DBWriteError = -9997,
        BadRequest = -9998,
        Error = -9999, 
        Test = -9876
    }
    /// <summary>
    /// Topic paths are plain slash-separated strings; SendSingleRequest casts its topic string to
    /// SolaceTopic, so these constants can be passed as that argument.
    /// </summary>
    public static class FenviviaSolaceServicesTopicNames
    {
        public const string SERVICES_LOGIN = "Service/Login/PC";
        public const string GET_USER_DATA = "Service/Userinfo";
        public const string RENEW_TOKEN = "Service/Login/PC/Renew";
        public const string SET_APP_PWD = "Service/AppPwd/Set";
        public const string UPDATE_APP_PWD = "Service/AppPwd/Update";
        public const string APP_MSG_PUSH = "Service/Message/Push";
        public const string GET_IP = "Service/Transport/PC";
    }
   
}
