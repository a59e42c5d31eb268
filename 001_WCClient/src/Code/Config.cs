using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Data;

namespace WCClient.Code
{
    /// <summary>
    /// 全局配置：服务器地址（程序配置文件 appSettings）、登录后的账号/客服信息、本地目录、文件大小限制
    /// </summary>
    public static class Config
    {
        private static string AppSetting(string name, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[name];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        private static readonly string Sep = System.IO.Path.DirectorySeparatorChar.ToString();

        //服务器地址------------------------------------------------
        private static string serverURL = string.Empty;
        /// <summary>服务器地址：程序配置文件里的 ServerURL 优先于代码里赋的值</summary>
        public static string ServerURL { get { return AppSetting("ServerURL", serverURL); } set { serverURL = value; } }
        public static string ServerDomain = AppSetting("ServerDomain", ServerURL);
        public static string WebURL = AppSetting("WebURL", ServerURL);
        public static string WebHost = AppSetting("WebHost", ServerURL);
        public static string MPHost = AppSetting("MPHost", ServerURL);
        public static string WeChatHost = AppSetting("WeChatHost", ServerURL);
        public static string WeiboHost = AppSetting("WeiboHost", ServerURL);
        public static string QYHost = AppSetting("QYHost", ServerURL);
        public static string DYHost = AppSetting("DYHost", ServerURL);
        public static string BCPHost = AppSetting("BCPHost", ServerURL);
        public static string WXKFHost = AppSetting("WXKFHost", ServerURL);
        public static string SMSHost = AppSetting("SMSHost", ServerURL);
        public static string APPKFHost = AppSetting("APPKFHost", ServerURL);
        public static string APPMetaHost = AppSetting("APPMetaHost", ServerURL);
        public static string StaticHost = AppSetting("StaticHost", ServerURL);
        public static string IPlatformHost = AppSetting("IPlatformHost", ServerURL);
        public static string FileHost = AppSetting("FileHost", ServerURL);
        public static string ImageHost = AppSetting("ImageHost", ServerURL);
        public static string ChatHost = AppSetting("ChatHost", ServerURL);
        public static string UploadHost = AppSetting("UploadHost", ServerURL);
        public static string ApiHost = AppSetting("ApiHost", ServerURL);
        public static string UploadURL = AppSetting("UploadURL", ServerURL + "/upload.ashx");
        public static string DownloadURL = AppSetting("DownloadURL", ServerURL + "/download.ashx");
        public static string AvatarURL = AppSetting("AvatarURL", ServerURL + "/avatar/");
        public static string FaceURL = AppSetting("FaceURL", ServerURL + "/face/");
        public static string StyleURL = AppSetting("StyleURL", ServerURL + "/style/");
        public static string ProcessURL = AppSetting("ProcessURL", ServerURL + "/process.html");
        public static string Service_Url = AppSetting("Service_Url", ServerURL);
        public static string RemoteHttp_Base = AppSetting("RemoteHttp_Base", ServerURL + "/");
        public static string FileUploadPath = AppSetting("FileUploadPath", ServerURL + "/upload.ashx");
        public static string FileServer = AppSetting("FileServer", ServerURL);
        public static string DefaultUploadHttpHost = AppSetting("DefaultUploadHttpHost", ServerURL);
        public static string AccountCenterURL = AppSetting("AccountCenterURL", ServerURL + "/account.aspx");
        public static string LocalServiceURL = AppSetting("LocalServiceURL", ServerURL);
        public static string API_QY_MESSAGE_QUERY = AppSetting("API_QY_MESSAGE_QUERY", ServerURL + "/qy/message/query");
        public static string API_QY_MEDIA_SEND_MESSAGE = AppSetting("API_QY_MEDIA_SEND_MESSAGE", ServerURL + "/qy/media/send");
        public static string API_QY_MEDIA_QUERY = AppSetting("API_QY_MEDIA_QUERY", ServerURL + "/qy/media/query");
        public static string WCGateSvc = "/inf/common/gate.ashx?accountid=";
        public static string MPPath = "/mp/answer.ashx";
        public static string Path = "/iplatform/";
        public static string ApiFile = "/common/file.ashx";
        public static string HttpHeader = "";
        public static string HttpPost_RequestEncoding = "post";
        public static string SendFileByUploadType = "upload";
        public static string DefaultUrl = "";
        public static string NoPermissionPage = "about:blank";
        public static string IndexFile = "index.html";
        public static string IndexFlag = "";

        //登录信息------------------------------------------------
        public static string Auth_Did = string.Empty;
        public static string Auth_Code = string.Empty;
        public static long Auth_Aid = 0;
        public static long AccountID = 0;
        public static string AccountName = string.Empty;
        public static string AccountCode = string.Empty;
        public static string LoginId = string.Empty;
        public static string LoginUsername = string.Empty;
        public static long OperatorID = 0;
        public static string OperatorName = string.Empty;
        public static string NickName = string.Empty;
        public static long GroupID = 0;
        public static long RoleID = 0;
        public static string RoleName = string.Empty;
        public static string UserID = string.Empty;
        public static string UnitID = string.Empty;
        public static string Email = string.Empty;
        public static string Phone = string.Empty;
        public static string Avatar = string.Empty;
        public static string SID = string.Empty;
        public static string SIG = string.Empty;
        public static string Token = string.Empty;
        public static string ServerToken = string.Empty;
        public static string SITE_ID = string.Empty;
        public static object UserInfo = null;
        public static string AccountSetting = string.Empty;
        public static long Permission = 0;
        public static long AccountPermission = 0;
        public static long IPlatformModule = 0;
        public static int LoginStatus = 0;
        public static int isLogin = 0;
        public static bool IsLogin = false;
        public static bool MainFormOnline = false;
        public static long LoginTicks = 0;
        public static long MsgTicks = 0;
        public static long TrackTicks = 0;
        public static DateTime LoginTime = DateTime.Now;
        public static string EncryptKey = string.Empty;
        public static string HistoryPWD = string.Empty;
        public static string Version = Application.ProductVersion;
        public static string AppVersion = Application.ProductVersion;
        public static string Edition = string.Empty;
        public static string GuideVersion = string.Empty;
        public static string ClientType = string.Empty;
        public static bool FirstRun = false;
        public static string InitMode = string.Empty;
        public static string WeChatMode = string.Empty;
        public static string ShieldTencent = string.Empty;
        public static bool TelsaRenBind = false;
        public static bool MiYunBind = false;
        public static string LongmenMobileNo = string.Empty;
        public static string LongmenPassword = string.Empty;
        public static string RobotID = string.Empty;
        public static string RobotName = string.Empty;
        public static string RobotSignature = string.Empty;
        public static string NoticeRobot = string.Empty;

        //账号参数------------------------------------------------
        public static int AutoReceive = 0;
        public static int AnswerMode = 0;
        public static int MarkUnread = 0;
        public static int OPFlag = 0;
        public static int RegisterLevel = 0;
        public static int RepairLevel = 0;
        public static int ReplyDelay = 0;
        public static int CreateDataBase = 0;
        public static int autoCommentType = 0;
        public static int HideRobotSession = 0;
        public static string DefaultAnswer = string.Empty;
        public static string VoiceAnswer = string.Empty;
        public static string RespondTip = string.Empty;
        public static string AdminCommand = string.Empty;
        public static string GroupWelcome = string.Empty;
        public static int GreetedEnabled = 0;
        public static string GreetedText = string.Empty;
        public static int GroupReplyEnabled = 0;
        public static int GroupReplyEnable = 0;
        public static int GroupReplyMatchMode = 0;
        public static int GroupReplyInterval = 0;
        public static int GroupReplyReportEnable = 0;
        public static string GroupReplyGroups = string.Empty;
        public static string GroupReplyReport = string.Empty;
        public static string ChatProxyWxIds = string.Empty;
        public static string DefenderGroups = string.Empty;
        public static string DefenderKeywords = string.Empty;
        public static string DefenderWhiteList = string.Empty;
        public static string DefenderBlackList = string.Empty;
        public static string DefenderAdmins = string.Empty;
        public static int DefenderKeywordsSpan = 0;
        public static int DefenderKeywordsTimes = 0;
        public static int SensAttEnable = 0;
        public static int SensAttCurrent = 0;
        public static long SensAttGroup = 0;
        public static long SensAttOperator = 0;
        public static string SensAttWords = string.Empty;
        public static string CustomerFieldsName = "CustomerFields";
        public static string CustomerVisibleFields = "CustomerVisibleFields";

        /// <summary>The name the account gives a customer field: CustomerFieldsName holds them as a JSON
        /// object (field: name); null when it names none, so the caller keeps its default.</summary>
        public static string GetCustomerFieldName(string field)
        {
            try
            {
                Newtonsoft.Json.Linq.JObject names = Newtonsoft.Json.Linq.JObject.Parse(CustomerFieldsName);
                return names[field] == null ? null : names[field].ToString();
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return null;
            }
        }

        /// <summary>The signed-in operator, from the fields the sign-in fills.</summary>
        public static Models.OperatorItem CurrentOperator
        {
            get { return new Models.OperatorItem() { operatorid = OperatorID, NickName = NickName, role = (int)RoleID }; }
        }

        //缓存键------------------------------------------------
        public static string CACHE_SESSION_KEY = "Session_";
        public static string Cache_Visitor = "Visitor_";
        public static string Roles = "role";
        public static string CONST_Custom_ID = "customid";
        public static string CONST_CustomInfo = "custominfo";
        public static string Field_CustomID = "customid";
        public static string ChatGroup = "chat";
        public static string SubScribeGroup = "subscribe";
        public static string NOGroup = "nogroup";
        public static string Funtion_AcceptWaitStatus = "AcceptWaitStatus";
        public static string QueryLeaveRecords = "QueryLeaveRecords";

        //本地目录------------------------------------------------
        public static string AppStartPath { get { string dir = AppDomain.CurrentDomain.BaseDirectory; return dir.EndsWith(Sep) ? dir : dir + Sep; } }
        public static string CacheDir { get { return AppStartPath + "cache" + Sep; } }
        public static string AccountCacheDir { get { return CacheDir + AccountID + Sep; } }
        public static string CacheImageDir { get { return AccountCacheDir + "image" + Sep; } }
        public static string CacheVoiceDir { get { return AccountCacheDir + "voice" + Sep; } }
        public static string CacheVideoDir { get { return AccountCacheDir + "video" + Sep; } }
        public static string CacheTmpLogDir { get { return AccountCacheDir + "tmplog" + Sep; } }
        public static string CacheHtml { get { return AccountCacheDir + "html" + Sep; } }
        public static string CachePath { get { return CacheDir; } }
        public static string CustomSoundDir { get { return AppStartPath + "sound" + Sep; } }
        public static string FilePath { get { return AppStartPath + "file" + Sep; } }
        public static string EmojiPath { get { return AppStartPath + "emoji" + Sep; } }
        public static string PluginPath { get { return AppStartPath + "plugin" + Sep; } }
        public static string LibPath { get { return AppStartPath + "lib" + Sep; } }
        public static string DataPath { get { return AppStartPath + "data" + Sep; } }
        public static string AssetsPath { get { return AppStartPath + "assets" + Sep; } }
        public static string ResourcePath { get { return AppStartPath + "resource" + Sep; } }
        public static string MediaPath { get { return AppStartPath + "media" + Sep; } }
        public static string MsgPath { get { return AccountCacheDir + "msg" + Sep; } }
        public static string MsgImagePath { get { return CacheImageDir; } }
        public static string ImagePath { get { return CacheImageDir; } }
        public static string Download_Dir { get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); } }
        public static string Get_LocalFolder { get { return Download_Dir; } }
        public static string MaterialDirectory { get { return AccountCacheDir + "material" + Sep; } }
        public static string ResourceAppPath = "http://voicecache.example/";
        public static string ResourceServerPath = "http://videocache.example/";
        public static string CDNUrl = StaticHost;
        public static string SettingDialogUrl = "about:blank";
        public static string CAHCE_MESSAGE_KEY = "Message_";
        public static string Encoding = "utf-8";
        public static string Language { get { return WCClient.Properties.Settings.Default.Language; } }

        //文件限制------------------------------------------------
        public static long Pic_Size_Max = 10 * 1024 * 1024;
        public static string Pic_Size_Max_Text = "10M";
        public static long Pic_Normal_Size_Max = 2 * 1024 * 1024;
        public static long Send_Pic_Size_Max = 10 * 1024 * 1024;
        public static long Doc_Size_Max = 10 * 1024 * 1024;
        public static long MP4_Size_Max = 10 * 1024 * 1024;
        public static long KF_Size_Max = 20 * 1024 * 1024;
        public static string KF_Size_Max_Text = "20M";
        public static long App_Size_Max = 10 * 1024 * 1024;
        public static string App_Size_Max_Text = "10M";
        public static long Sound_Size_Max = 2 * 1024 * 1024;
        public static long Voice_Size_Max = 2 * 1024 * 1024;
        public static string Voice_Size_Text = "2M";
        public static long Poster_Size_Max = 2 * 1024 * 1024;
        public static long Style_Pic_Size_Max = 1024 * 1024;
        public static string Style_Pic_Size_Max_Text = "1M";
        public static string ImageExtensions = ".jpg|.jpeg|.png|.gif|.bmp";
        public static string VideoExtensions = ".mp4";
        public static string Pic_Filter = "Image|*.jpg;*.jpeg;*.png;*.gif;*.bmp";
        public static string Image_Filter = Pic_Filter;
        public static string ImageFilter = Pic_Filter;
        public static string Image_Format_File_Filter = Pic_Filter;
        public static string Style_Pic_Filter = Pic_Filter;
        public static string File_Filter = "*.*|*.*";
        public static string FileFilter = File_Filter;
        public static string Upload_Filter = File_Filter;
        public static string Send_Pic_Filter = Pic_Filter;
        public static string Send_File_Filter = File_Filter;
        public static string Voice_Choice = "Sound|*.wav;*.mp3";
        public static string Help_Save = "Save";
        public static string Export_Text = "Export";

        //界面文字------------------------------------------------
        public static string AppName = "WCClient";
        public static string APPName = AppName;
        public static string AppTitle = AppName;
        public static string MainTitleFormat = "{0} - {1} - {2}";
        public static string TrayTitleFormat = "{0}\r\n{1}\r\n{2}";
        public static string Tip_Fail = string.Empty;
        public static string Tip_Done = string.Empty;
        public static string Tip_Error = string.Empty;
        public static string Tip_Success = string.Empty;
        public static string Tip_Saved = string.Empty;
        public static string Tip_Voice_Size = string.Empty;
        public static string Tip_KF_Size = string.Empty;
        public static string Tip_App_Size = string.Empty;

        //个人设置------------------------------------------------
        private static UserSetting _UserSetting;
        private static long _UserSettingAccount = -1;
        private static readonly object _UserSettingLock = new object();

        /// <summary>
        /// 个人设置，按账号从本地数据库 SETTING 表读取
        /// </summary>
        public static UserSetting UserSetting
        {
            get
            {
                // 一次一个线程读库，免得晚读完的线程把别的线程刚改过的设置换掉
                lock (_UserSettingLock)
                {
                    if (_UserSetting == null || _UserSettingAccount != AccountID)
                    {
                        _UserSetting = AccountID > 0 ? new SettingData().GetSettingItem() : new UserSetting();
                        _UserSettingAccount = AccountID;
                    }
                    return _UserSetting;
                }
            }
        }

        /// <summary>
        /// 更新单项设置并保存
        /// </summary>
        public static void UpdateSetting(string name, object value)
        {
            CheckData.SetField<UserSetting>(UserSetting, name, value);
            new SettingData().UpdateSetting(name, value);
        }

        /// <summary>
        /// 更新多项设置并保存
        /// </summary>
        public static void UpdateSettings(Dictionary<string, object> settings)
        {
            foreach (KeyValuePair<string, object> pair in settings)
            {
                CheckData.SetField<UserSetting>(UserSetting, pair.Key, pair.Value);
            }
            new SettingData().UpdateSettings(settings);
        }

        /// <summary>
        /// 提醒声音文件：自定义的优先，否则为程序目录 sound 下的默认声音
        /// </summary>
        public static string GetSoundFile(RemindKind kind)
        {
            string file;
            switch (kind)
            {
                case RemindKind.NewMsg: file = UserSetting.NewMsgSoundFile; break;
                case RemindKind.NewVisitor: file = UserSetting.NewVisitorSoundFile; break;
                case RemindKind.NewWait: file = UserSetting.NewWaitSoundFile; break;
                default: file = UserSetting.NewChatSoundFile; break;
            }
            if (string.IsNullOrEmpty(file))
            {
                file = CustomSoundDir + kind.ToString().ToLower() + ".wav";
            }
            return file;
        }

        /// <summary>
        /// 语言设置值转区域名称
        /// </summary>
        public static string GetLngFromKey(string key)
        {
            return string.Compare(key, "ENG", true) == 0 ? "en-US" : "zh-CN";
        }

        public static string getEVRARAVersion()
        {
            return Version;
        }

        public static string GetPosterSizeMaxText()
        {
            return (Poster_Size_Max / 1024 / 1024) + "M";
        }

        /// <summary>
        /// 按个人设置中的代理设置全局网络代理
        /// </summary>
        public static void SetProxy()
        {
            WCClient.Properties.Settings s = WCClient.Properties.Settings.Default;
            if (s.UseProxy == 1 && !string.IsNullOrEmpty(s.ProxyAddress))
            {
                WebProxy proxy = new WebProxy(s.ProxyAddress, s.ProxyPort);
                if (!string.IsNullOrEmpty(s.ProxyUsername))
                {
                    proxy.Credentials = new NetworkCredential(s.ProxyUsername, s.ProxyPassword, s.ProxyDomain);
                }
                WebRequest.DefaultWebProxy = proxy;
            }
            else
            {
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            }
        }

        public static void WriteLine(string format, params object[] args)
        {
            LogHelper.Log(string.Format(format, args));
        }
    
        /// <summary>截图标注文字的字体（没有设置保存字体，用系统默认字体）</summary>
        public static System.Drawing.Font SelectFont()
        {
            return System.Drawing.SystemFonts.DefaultFont;
        }
    }
}
