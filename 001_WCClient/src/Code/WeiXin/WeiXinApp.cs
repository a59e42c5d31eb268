/*
 * Keeps one shared WeiXinApp object, created on first access to Instance, along with static
 * settings for the session, site, auto-login and auto-reply. The static fields are shared by all
 * code, whatever the instance. The events and synchData belong to the single object, so
 * subscribers and readers reach them through Instance.
 */
using WCClient.Code;
using System.Windows.Forms;
using System.Data.SQLite;

namespace WCClient.Code.WeiXin
{
    public partial class WeiXinApp
    {
        private static WeiXinApp mInstance;
        public static WeiXinApp Instance
        {
            get
            {
                // The first read of Instance creates the object, and every later read returns that
                // same one.
                if (mInstance == null)
                {
                    mInstance = new WeiXinApp();
                }
                return mInstance;
            }
        }

        public static string SiteID;
        public static string UserName;
        public static string OperatorID;
        public static string SessionID;
        public static int CurrentStatus;
        public static string ServerURL;
        public static int MaxOnlines;
        //自动登录窗口数量
        public static int LoginWXCount;
        public static long SitePermission;
        /// <summary>
        /// These fields are private, so only code in WeiXinApp can read or change them.
        /// </summary>
        private static string storedText1;
        private static string storedText4;
        private static string storedText5;
        private static string storedText2;
        private static string storedText3;
        private static int storedValue1;
        private static int storedValue2;
        private static int storedValue3;
        public static string SensitiveWords;
        /// <summary>
        /// These events are instance members rather than static ones, so handlers must be attached
        /// through Instance to be on the shared object.
        /// </summary>
        public event OnTelsaRenLoginSuccessHandler OnTelsaRenLoginSuccess;
        public event OnTelsaRenLoginFailHandler OnTelsaRenLoginFail;
        public event OnTelsaRenContactUpdateHandler OnTelsaRenContactUpdate;
        public event OnTelsaRenChatListUpdateHandler OnTelsaRenChatListUpdate;
        
        public event OnTelsaRenLogoutHandler OnTelsaRenLogout;
        public event OnTelsaRenWXOfflineHandler OnTelsaRenWXOffline;
        public event OnTelsaRenMsgSentEventHandler OnTelsaRenMsgSent;
        public event OnTelsaRenMsgSentResultEventHandler OnTelsaRenMsgSentResult;
        public event OnTelsaRenMsgRecvedEventHandler OnTelsaRenMsgRecved;
        public event OnTelsaRenWXSyncEventHandler OnTelsaRenWXSync;
        public event OnTelsaRenChatUpdateEventHandler OnTelsaRenChatUpdate;
        
        public static string FriendCategory;
        public static string DefaultCategory;
        //自动回复文本
        public static string AutoReplyTxt;
        public static int AutoReplyTimeout;
        public static bool AutoReply;
        //超时提示文本
        public static string AutoreplyTimeoutTxt;
        public static bool AutoreplyTimeoutOnlyOnce;

        /// <summary>
        /// This field has no initializer, so it stays null until the class assigns it.
        /// </summary>
        private SynchData synchData;
    }
}
