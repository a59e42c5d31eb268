/*
 * Hosts the settings screen as a Chromium-based web page inside a form and gives that page its
 * data and server access. When the main frame finishes loading, it collects account, URL,
 * user-setting, operator and permission data from `Config` and the cache managers into one JSON
 * object and injects it as a global `SysInfo` script variable. The public methods send settings,
 * binding, blocked-list and WeChat requests through `RequestCommon`, passing an action name and a
 * params dictionary, and return the raw response string. A hotkey registered at load for a few
 * accounts is caught in `WndProc` to open the browser dev tools.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Chromium.Event;
using ICSharpCode.SharpZipLib.Zip;
using WCClient.Code;
using WCClient.Code.Common;
using Chromium.Remote;
using Newtonsoft.Json;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using System.Web;

namespace WCClient.Forms {
    public partial class frmSetting : Net.HtmlUI.WinFormium {

        private void Chromium_BeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e) {

        }

        private void frmSetting_Load(object sender, EventArgs e) {
            // Only these three fixed account IDs register the hotkey, so for every other account
            // `WndProc` never sees `WM_HOTKEY` and dev tools open only through `ShowDev`.
            if (Config.AccountID == 100000L || Config.AccountID == 100005L || Config.AccountID == 100162L)
                WindowMessages.WindowMessageIds.RegisterHotKey(this);
        }

        private void Chromium_LoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e) {
            try {
                // LoadEnd fires once per frame, so sub-frames are skipped and `SysInfo` is
                // injected just once per page load.
                if (!e.Frame.IsMain)
                    return;
                var _obj = new JObject();
                _obj.Add("AppName", AppConfiguration.AppSettings.AppTitle);
                _obj.Add("AccountID", Config.AccountID);
                _obj.Add("OperatorID", Config.OperatorID);
                _obj.Add("OperatorName", Config.OperatorName);
                _obj.Add("GroupID", Config.GroupID);
                _obj.Add("ServerURL", Config.ServerURL);
                _obj.Add("WebURL", Config.WebURL);
                _obj.Add("ServerDomain", Config.ServerDomain);
                _obj.Add("UploadURL", Config.UploadURL);
                _obj.Add("StyleURL", Config.StyleURL);
                _obj.Add("FaceURL", Config.FaceURL);
                _obj.Add("AvatarURL", Config.AvatarURL);
                _obj.Add("Avatar", Config.Avatar);
                // `JToken.FromObject` serialises the whole `UserSetting` object graph into nested
                // JSON.
                _obj.Add("UserSetting", JToken.FromObject(Config.UserSetting));
                _obj.Add("AccountPermission", PermissionHelper.GetAccountPermissionString( Config.AccountPermission));
                _obj.Add("MPHost", Config.MPHost);
                _obj.Add("WeChatHost", Config.WeChatHost);
                var _AccountItem = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                // A null cache result becomes a JSON null instead of reaching `FromObject`.
                _obj.Add("AccountItem", _AccountItem == null ? null : JToken.FromObject(_AccountItem));
                var _operatorItem = OperatorCacheManager.GetOperators();
                _obj.Add("OperatorItem", _operatorItem == null ? null : JToken.FromObject(_operatorItem));

                // The role cache key is "ROLE" plus the role ID, so role 3 is read as "ROLE3"; a
                // missing role gives an empty `Permission` string rather than null.
                var _roleItem = OperatorCacheManager.GetCacheModel<RoleItem>("ROLE" + Config.RoleID, "");
                _obj.Add("Permission", _roleItem == null ? "" : PermissionHelper.GetOperatorPermissionString(_roleItem.permission));

                // Compact formatting keeps the script on one line, for example
                // `SysInfo={"AppName":...};`, assigned as a global only after the page has loaded.
                this.ExecuteJavascript("SysInfo=" + _obj.ToString(Formatting.None) + ";");
            } catch (Exception ex) {
                // Any failure while building the object is only logged, and the page is left
                // without `SysInfo`.
                LogHelper.Log("frmSetting Chromium_LoadEnd error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends the parameter list as compact JSON under "params" with the "get" action; unlike
        /// the update and bind methods, it does not URL-encode that JSON.
        /// </summary>
        public string GetSettings(List<SettingParam> parms, long groupid = 1) {
            Dictionary<string, string> _params = new Dictionary<string, string>();
            _params.Add("groupid", groupid.ToString());
            _params.Add("params", JsonConvert.SerializeObject(parms, Formatting.None));

            // The account ID is sent as the token, and the current tick count makes each request
            // URL differ from the previous one.
            string _url = Config.ServerURL + "/api/setting/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(_url, "get", _params);
        }
        /// <summary>
        /// Serialises arbitrary objects, URL-encodes the JSON and posts it with the "putmore"
        /// action for the given group, which defaults to 1.
        /// </summary>
        public string UpdateSettings(List<object> parms, long groupid = 1) {

            Dictionary<string, string> _params = new Dictionary<string, string>();
            _params.Add("groupid", groupid.ToString());
            _params.Add("params", System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(parms, Formatting.None)));
            string _url = Config.ServerURL + "/api/setting/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(_url, "putmore", _params);
        }
        public string GetAllotOperatorList() {
            string _url = Config.ServerURL + "/api/setting/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(_url, "getallotoperatorlist", null);
        }

        /// <summary>
        /// Fetches one parameter by wrapping it in a single-item list for `GetSettings`, then picks
        /// it out of the response by name; it returns null on an "error" reply, when the error flag
        /// is set, or when no entry matches.
        /// </summary>
        public SettingParam GetParam(SettingParam param) {
            var _param = GetSettings(new List<SettingParam> { param });
            JObject _obj = null;
            List<SettingParam> _list;
            // `RequestCommon` signals failure with the literal string "error", which is not JSON
            // and must be caught before parsing.
            bool _err = (string.Compare(_param, "error") == 0);
            if (_err)
                return null;

            _obj = JsonConvert.DeserializeObject(_param) as JObject;


            if (!CheckData.Check_Bool(_obj["error"])) {

                // The matching entries sit as a JSON array under "datas".
                _list = JsonConvert.DeserializeObject<List<SettingParam>>(_obj["datas"].ToString());
                if (_list != null)
                    return _list.Find(o => string.Compare(o.paramname, param.paramname) == 0);
            }
            return null;
        }
        /// <summary>
        /// Builds one JSON property per requested name, using the matching value or "" when it is
        /// absent or `pvalues` is null; for example, names a and b with only a's value give {"a":
        /// value of a, "b": ""}.
        /// </summary>
        public JObject ParamsToJObject(List<SettingParam> pnames, List<SettingParam> pvalues) {
            var _obj = new JObject();
            SettingParam _value = null;
            foreach (var item in pnames) {
                _value = pvalues?.Find(o=>string.Compare(o.paramname, item.paramname) == 0);
                // A repeated name writes the same key again, so the output keeps one property per
                // distinct name.
                _obj[item.paramname] = _value != null? _value.paramvalue : "";
            }
            return _obj;
        }

        #region MiYun Setting
        /// <summary>
        /// Each MiYun call sends `obj` as URL-encoded compact JSON under "params" and differs only
        /// in the action name.
        /// </summary>
        public string BindMiYun(JObject obj) {
            Dictionary<string, string> _params;
            _params = new Dictionary<string, string>();
            _params.Add("params", HttpUtility.UrlEncode(obj.ToString( Formatting.None)));
            string _url = Config.ServerURL + "/api/setting/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            var _ret = RequestCommon.HttpGetData(_url, "miyunbind", _params);
            return _ret;
        }
        public string CancelBindMiYun(JObject obj) {
            Dictionary<string, string> _params;
            _params = new Dictionary<string, string>();
            _params.Add("params", HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            string _url = Config.ServerURL + "/api/setting/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            var _ret = RequestCommon.HttpGetData(_url, "cancelmiyunbind", _params);
            return _ret;
        }
        /// <summary>
        /// Takes no parameters, so the params dictionary passed is null.
        /// </summary>
        public string LoadMiYunBind() {
            string _url = Config.ServerURL + "/api/setting/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            var _ret = RequestCommon.HttpGetData(_url, "miyuninfo", null);
            return _ret;
        }

        public string MiYunBindAdd(JObject obj) {
            Dictionary<string, string> _params;
            _params = new Dictionary<string, string>();
            _params.Add("params" , HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            string _url = Config.ServerURL + "/api/setting/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            var _ret = RequestCommon.HttpGetData(_url, "miyunbindadd", _params);
            return _ret;
        }
        public string MiYunBindCancel(JObject obj) {
            Dictionary<string, string> _params;
            _params = new Dictionary<string, string>();
            _params.Add("params", HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            string _url = Config.ServerURL + "/api/setting/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            var _ret = RequestCommon.HttpGetData(_url, "miyunbindcancel", _params);
            return _ret;
        }
        #endregion

        #region MP Setting
        public string LoadMPBind() {
            string _url = Config.ServerURL + "/api/setting/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            var _ret = RequestCommon.HttpGetData(_url, "mpbind", null);
            return _ret;
        }
        #endregion

        #region Blocked List Setting
        /// <summary>
        /// Loads the blocked list with the "blackmplist" action and returns the raw response.
        /// </summary>
        public string LoadBlackList() {
            string _url = Config.ServerURL + "/api/setting/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            var _ret = RequestCommon.HttpGetData(_url, "blackmplist", null);
            return _ret;
        }
        #endregion



        #region WeChat Setting
        /// <summary>
        /// A null `obj` still adds the "params" key, with a null value; `file` is passed through to
        /// `RequestCommon` unchanged.
        /// </summary>
        public string WeChatHttpRequest(string act, JObject obj, string file = "") {
            Dictionary<string, string> _params;
            _params = new Dictionary<string, string>();
            _params.Add("params", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            string _url = Config.ServerURL + "/api/weixin/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            var _ret = RequestCommon.HttpGetData(_url, act, _params, file);
            return _ret;
        }
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "") {
            // First asks with `false`, and retries with `true` only when that returns null; if
            // both are null, no request is sent and "" is returned.
            TokenItem _mpaccess_token = SettingCacheManager.GetMPAccessToken(false);
            if (_mpaccess_token == null)
                _mpaccess_token = SettingCacheManager.GetMPAccessToken(true);
            if (_mpaccess_token == null)
                return "";
            Dictionary<string, string> _params;
            _params = new Dictionary<string, string>();
            _params.Add("params", obj == null? null: HttpUtility.UrlEncode(obj.ToString( Formatting.None)));
            // Goes to the `MPHost` over plain http instead of `ServerURL`, and adds the access
            // token as `clientid`.
            var _url = "http://" + Config.MPHost + "/api/weixin/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks +"&clientid=" + _mpaccess_token.token;
            return RequestCommon.HttpGetData(_url, act, _params, file);
        }
        public string WeChatProgramHttpRequest(string act, JObject obj, string file = "") {
            Dictionary<string, string> _params;
            _params = new Dictionary<string, string>();
            _params.Add("params", obj == null ? null : HttpUtility.UrlEncode(obj.ToString( Formatting.None)));
            string _url = Config.ServerURL + "/api/weixinprogram/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            var _ret = RequestCommon.HttpGetData(_url, act, _params, file);
            return _ret;
        }
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "") {
            Dictionary<string, string> _params;
            _params = new Dictionary<string, string>();
            _params.Add("params", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            // Unlike `WeChat_Token_HttpRequest`, this asks with `true` straight away and makes no
            // attempt with `false`.
            var _accessToken = SettingCacheManager.GetMPAccessToken(true);
            string _ret;
            if (_accessToken == null) {
                _ret = "";
            }else {
                string _url = "http://" + Config.MPHost + "/api/weixinprogram/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&clientid=" + _accessToken.token;
                _ret = RequestCommon.HttpGetData(_url, act, _params, file);
            }
            return _ret;
        }
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "") {
            Dictionary<string, string> _params;
            _params = new Dictionary<string, string>();
            _params.Add("params", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            string _ret;
            var _accessToken = SettingCacheManager.GetWAccessToken(true);
            if (_accessToken == null) {
                _ret = "";
            }else {
                var _url = "http://" + Config.WeChatHost + "/" + method + "/?token=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&clientid=" + _accessToken.token;
                _ret = RequestCommon.HttpGet(_url, act, _params, file);
            }
            return _ret;
        }
        #endregion





        public void ShowDev() {
            this.Chromium.ShowDevTools();
        }
        /// <summary>
        /// The base handler runs first; dev tools open only when both the hotkey ID and `WM_HOTKEY`
        /// match, which requires the registration done in `frmSetting_Load`.
        /// </summary>
        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);
            if ((int)m.WParam == WindowMessages.WindowMessageIds.HOTKEY_ID) {
                if (m.Msg == WindowMessages.WindowMessageIds.WM_HOTKEY) {
                    this.Chromium.ShowDevTools();
                }
            }
        }

        private void Chromium_DragEnter(object sender, CfxOnDragEnterEventArgs args) {
            // Returning true from the CEF drag-enter handler cancels the drag, so content cannot
            // be dropped onto the page.
            args.SetReturnValue(true);
        }

        protected override void Dispose(bool disposing) {
            // Designer components are released only on an explicit dispose, not from a finalizer
            // path.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.Load += new System.EventHandler(this.frmSetting_Load);
            this.SuspendLayout();
            // 
            // frmSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1342, 713);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(1360, 760);
            this.Name = "frmSetting";
            this.Text = "frmSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);
        }

        #endregion
    }

}
