/*
 * Hosts the settings window's embedded Chromium page and connects it to the client's configuration
 * and server APIs. When the main frame finishes loading, account, operator, host and permission
 * data is serialized to JSON and passed to the page's appApp.init. LoadModule then replaces the
 * JavaScript-bound objects and moves the page to a hash route for one settings module, with most
 * modules gated by an operator permission flag. The public request methods build a URL from
 * Config, add a fresh tick timestamp and a "params" payload, and return the raw response string
 * from RequestCommon. Image requests to one host prefix are intercepted and answered with the
 * bytes in defaultImageBytes, with each handler's read position kept in readOffsets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Chromium;
using System.Resources;
using Chromium.WebBrowser;
using Chromium.Event;
using Net.HtmlUI;
using Net.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.DB;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.JSObjects;
using WCClient.Code.Cache;
using System.Web;
using Chromium.Remote.Event;
using Chromium.Remote;
using System.Runtime.InteropServices;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        #region 私有方法
        /// <summary>
        /// 主框架加载完成后，把当前账户配置传给网页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Chromium_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            // Any exception while gathering or serializing the data is logged and swallowed, and
            // the page then gets no init call for this load.
            try
            {
                // Load-end also fires for sub-frames, but only the main frame gets the init call,
                // so an iframe never triggers a second appApp.init.
                if (!e.Frame.IsMain)
                    return;
                // Keys are added one at a time with JObject.Add, which throws on a repeated key,
                // so every property name in this block must stay unique.
                JObject obj = new JObject();
                obj.Add("appTitle", AppInfo.AppTitle);
                obj.Add("accountId", Config.AccountID);
                obj.Add("operatorId", Config.OperatorID);
                obj.Add("operatorName", Config.OperatorName);
                obj.Add("groupId", Config.GroupID);
                obj.Add("serverUrl", Config.ServerURL);
                obj.Add("webUrl", Config.WebURL);
                obj.Add("staticHost", Config.StaticHost);
                obj.Add("serverDomain", Config.ServerDomain);
                obj.Add("uploadUrl", Config.UploadURL);
                obj.Add("styleUrl", Config.StyleURL);
                obj.Add("faceUrl", Config.FaceURL);
                obj.Add("avatarUrl", Config.AvatarURL);
                obj.Add("avatar", Config.Avatar);
                // UserSetting goes in as a nested JSON token rather than a string, so the page
                // receives it as an object.
                obj.Add("userSetting", JToken.FromObject(Config.UserSetting));
                obj.Add("accountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                obj.Add("mpHost", Config.MPHost);
                obj.Add("weChatHost", Config.WeChatHost);
                obj.Add("weiboHost", Config.WeiboHost);
                //工作组
                List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                // A null list from the cache becomes JSON null rather than an empty array, so page
                // code has to handle both forms.
                obj.Add("groups", null == groups ? null : JToken.FromObject(groups));
                //客服
                List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                // The operator list follows the same rule: null stays JSON null.
                obj.Add("operators", null == operators ? null : JToken.FromObject(operators));
                //角色权限
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("role_" + Config.RoleID, "");
                // The role is looked up in the operator cache under "role_" plus Config.RoleID.
                // When it is absent, all three permission fields are sent as empty strings instead
                // of being left out.
                obj.Add("permission", null == role ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                obj.Add("gzhPermission", null == role ? "" : PermissionHelper.GetGZHPermissionString(role.permission1));
                obj.Add("xcxPermission", null == role ? "" : PermissionHelper.GetXCXPermissionString(role.permission2));
                // Formatting.None yields single-line JSON, which is inlined directly as the
                // argument object, e.g. appApp.init({"appTitle":"...","accountId":...}).
                this.ExecuteJavascript("appApp.init(" + JsonConvert.SerializeObject(obj, Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogHelper.Log(string.Format("frmSetting.Chromium_OnLoadEnd:\r\n{0}", ex.ToString()));
            }
        }
        /// <summary>
        /// 加载模块
        /// </summary>
        /// <param name="module">模块名称</param>
        /// <param name="parms">加载参数</param>
        public void LoadModule(string module, string parms = null)
        {
            // Bindings are cleared before any branch runs. A denied permission, an unknown module
            // name or an exception therefore leaves no module objects bound and the route
            // unchanged. A null module fails every string.Compare test until module.StartsWith
            // throws, and that exception is caught and logged below.
            try
            {
                //清空绑定
                this.GlobalObject.Clear();
                //公司信息
                if (string.Compare(module, "company") == 0)
                {
                    // Each gated branch tests one EnumOperatorPermission flag against
                    // Config.Permission and adds its JS object before NavigateTo, so the object is
                    // registered before the route changes. Names are matched with case-sensitive
                    // string.Compare, so "Company" falls through every branch and does nothing.
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k10))
                    {
                        this.GlobalObject.Add("JSCompanyObject", new JsCompanyObject(this));
                        NavigateTo("company");
                    }
                    else
                    {
                        // A denied module only writes a debug line through the page's logger and
                        // does not navigate.
                        Log(Tips.NoPermission());
                    }
                }
                //操作员
                else if (string.Compare(module, "personal") == 0)
                {
                    // The personal, fastreply, autoreply and autokeyword branches have no
                    // permission check and load for any operator.
                    this.GlobalObject.Add("JSPersonalObject", new JsPersonalObject(this));
                    // The text after the slash is passed through as part of the hash path exactly
                    // as written, giving "#/personal/140".
                    NavigateTo("personal/140");
                }
                //工作组管理
                else if (string.Compare(module, "wechatgroup") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k11))
                    {
                        this.GlobalObject.Add("JSOperatorGroupObject", new JsOperatorGroupObject(this));
                        NavigateTo("wechatgroup/122");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //角色
                else if (string.Compare(module, "role") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k12))
                    {
                        this.GlobalObject.Add("JSOperatorRoleObject", new JsOperatorRoleObject(this));
                        NavigateTo("role/144");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //安全设置
                else if (string.Compare(module, "securitysetting") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k13))
                    {
                        this.GlobalObject.Add("JSSecuritySetting", new JsSecuritySetting(this));
                        NavigateTo("securitysetting/155");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //公众号管理
                else if (module.StartsWith("wechatmanager"))
                {
                    // This branch accepts any name starting with "wechatmanager", but only the
                    // exact name binds objects and navigates. A longer name such as
                    // "wechatmanager2" with permission just leaves the bindings cleared; without
                    // permission it still logs the denial.
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k14))
                    {
                        if (string.Compare(module, "wechatmanager") == 0)
                        {
                            // All nine objects are bound before the single navigation, so every
                            // one of them is present when the route changes.
                            this.GlobalObject.Add("JSWebPluginObject", new JsWebPluginObject(this));
                            this.GlobalObject.Add("JSWeChatMediaObject", new JsWeChatMediaObject(this));
                            this.GlobalObject.Add("JSWeChatProgramObject", new JsWeChatProgramObject(this));
                            this.GlobalObject.Add("JSWeChatManagementObject", new JsWeChatManagementObject(this));
                            this.GlobalObject.Add("JSWeChatMassObject", new JsWeChatMassObject(this));
                            this.GlobalObject.Add("JSWeChatAddressBookObject", new JsWeChatAddressBookObject(this));
                            this.GlobalObject.Add("JSWeChatSettingObject", new JsWeChatSettingObject(this));
                            this.GlobalObject.Add("JSWeChatDataAnalysisObject", new JsWeChatDataAnalysisObject(this));
                            this.GlobalObject.Add("JSWebChatMenuObject", new JsWebChatMenuObject(this));
                            NavigateTo("wechatmanager/140");
                        }
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //客服快捷回复
                else if (string.Compare(module, "fastreply") == 0)
                {
                    this.GlobalObject.Add("JSFastReplyObject", new JsFastReplyObject(this));
                    NavigateTo("fastreply/160");
                }
                //自动回复
                else if (string.Compare(module, "autoreply") == 0)
                {
                    this.GlobalObject.Add("JSAutoReplyObject", new JsAutoReplyObject(this));
                    NavigateTo("autoreply/261");
                }
                //自动关键词
                else if (string.Compare(module, "autokeyword") == 0)
                {
                    this.GlobalObject.Add("JSAutoKeywordObject", new JsAutoKeywordObject(this));
                    // parms is appended after a comma only when non-empty: "7" gives
                    // "autokeyword/114,7" and null gives "autokeyword/114". No other branch uses
                    // parms.
                    NavigateTo("autokeyword/114" + (string.IsNullOrEmpty(parms) ? "" : "," + parms));
                }
                //分配策略
                else if (string.Compare(module, "allot") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k17))
                    {
                        this.GlobalObject.Add("JSAllotObject", new JsAllotObject(this));
                        NavigateTo("allot/120");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //员工管理
                else if (string.Compare(module, "invite") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k18))
                    {
                        this.GlobalObject.Add("JSInviteObject", new JsInviteObject(this));
                        NavigateTo("invite/150");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //标签管理
                else if (string.Compare(module, "label") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k19))
                    {
                        this.GlobalObject.Add("JSLabelObject", new JsLabelObject(this));
                        // Routes such as label, customer, robot, message, surveyform and appraise
                        // carry no slash suffix and are passed as the bare module name.
                        NavigateTo("label");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //客户管理
                else if (string.Compare(module, "customer") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k20))
                    {
                        this.GlobalObject.Add("JSCustomerObject", new JsCustomerObject(this));
                        NavigateTo("customer");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //机器人设置
                else if (string.Compare(module, "robot") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k21))
                    {
                        this.GlobalObject.Add("JSRobotObject", new JsRobotObject(this));
                        NavigateTo("robot");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //知识库
                else if (string.Compare(module, "knowledge") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k22))
                    {
                        this.GlobalObject.Add("JSKnowledgeObject", new JsKnowledgeObject(this));
                        NavigateTo("knowledge/340");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //工单设置
                else if (string.Compare(module, "workordersetting") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k30))
                    {
                        this.GlobalObject.Add("JSWorkOrderSettingObject", new JsWorkOrderSettingObject(this));
                        NavigateTo("workordersetting/176");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //抗体助手
                else if (string.Compare(module, "antimanager") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k33))
                    {
                        this.GlobalObject.Add("JSAntiSetting", new JsAntiSetting(this));
                        NavigateTo("antimanager/196");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //微微助手
                else if (string.Compare(module, "chatrule") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k37))
                    {
                        this.GlobalObject.Add("JSChatRuleObject", new JsChatRuleObject(this));
                        NavigateTo("chatrule/325");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //消息设置
                else if (string.Compare(module, "message") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k38))
                    {
                        this.GlobalObject.Add("JSMessageObject", new JsMessageObject(this));
                        NavigateTo("message");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //服务评价设置
                else if (string.Compare(module, "evaluate") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k39))
                    {
                        this.GlobalObject.Add("JSEvaluateSettingObject", new JsEvaluateSettingObject(this));
                        NavigateTo("evaluate/169");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //调查表单
                else if (string.Compare(module, "surveyform") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k40))
                    {
                        this.GlobalObject.Add("JSSurveyFormObject", new JsSurveyFormObject(this));
                        NavigateTo("surveyform");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //时间设置
                else if (string.Compare(module, "worktime") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k41))
                    {
                        this.GlobalObject.Add("JSWorkTimeObject", new JsWorkTimeObject(this));
                        NavigateTo("worktime/170");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
                //评价管理
                else if (string.Compare(module, "appraise") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k42))
                    {
                        this.GlobalObject.Add("JSAppraiseObject", new JsAppraiseObject(this));
                        NavigateTo("appraise");
                    }
                    else
                    {
                        Log(Tips.NoPermission());
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are written to the local log with the method name and the full
                // exception text; nothing is shown to the page.
                LogHelper.Log(string.Format("frmSetting.LoadModule:\r\n{0}",e.ToString()));
            }
        }
        /// <summary>
        /// 日志
        /// </summary>
        /// <param name="message"></param>
        private void Log(string message)
        {
            // Sends the text to the page script's IWL_Client.Logger.Debug instead of LogHelper,
            // embedding it inside a single-quoted JavaScript string literal.
            this.ExecuteJavascript(string.Format("IWL_Client.Logger.Debug('{0}')", message));
        }
        /// <summary>
        /// 跳转到指定页面
        /// </summary>
        /// <param name="page"></param>
        private void NavigateTo(string page)
        {
            // Only the hash part of the location changes, so "role/144" becomes
            // window.location.href='#/role/144' and the document is not reloaded.
            this.ExecuteJavascript(string.Format("window.location.href='#/{0}'", page));
        }
        #endregion

        /// <summary>
        /// chromium浏览器弹出时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Chromium_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            // Exceptions are logged; if SetReturnValue already ran, the popup stays cancelled.
            try
            {
                // Returning true from the before-popup callback cancels Chromium's popup window.
                // The target URL is passed to CheckData.OpenBrowser instead, and an empty target
                // URL is dropped without opening anything.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                    CheckData.OpenBrowser(e.TargetUrl);
            }
            catch (Exception ex)
            {
                LogHelper.Log(string.Format("弹出浏览器:\r\n{0}", ex.ToString()));
            }
        }
        /// <summary>
        /// 重写WndProc的窗口消息处理方法
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base handler runs first, so every message gets normal form processing before the
            // extra check.
            base.WndProc(ref m);
            // Dev tools open only when the message id equals CallJs.WM_DEVTOOLS and WParam equals
            // CallJs.RCLICK; all other messages pass through untouched.
            if (m.Msg == Code.CallJs.WM_DEVTOOLS && (int)m.WParam == Code.CallJs.RCLICK)
            {
                this.Chromium.ShowDevTools();
            }
        }
        /// <summary>
        /// 获取所有设置
        /// </summary>
        /// <param name="parms"></param>
        public string GetSettings(List<Code.Models.SettingParam> parms, long groupid = 1)
        {
            // The settings readers share one shape: groupid (default 1) and the JSON-serialized
            // parms go into the parameters, and only the action string differs ("read" here,
            // "read_weight" and "read_robot" below). Unlike UpdateSettings, this JSON is not
            // URL-encoded.
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("groupid", groupid.ToString());
            postParameters.Add("params", Newtonsoft.Json.JsonConvert.SerializeObject(parms));
            // _t is the current tick count, so each call produces a distinct URL. The response is
            // returned as raw text without parsing.
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(uri, "read", postParameters);
        }
        /// <summary>
        /// 获取渠道对应设置
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string GetChannelSettings(List<Code.Models.SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("groupid", groupid.ToString());
            postParameters.Add("params", Newtonsoft.Json.JsonConvert.SerializeObject(parms));
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            // Same request as GetSettings, sent with action "read_weight".
            return RequestCommon.HttpGetData(uri, "read_weight", postParameters);

        }
        /// <summary>
        /// 获取机器人设置
        /// </summary>
        /// <param name="parms"></param>
        public string GetRobotSettings(List<Code.Models.SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("groupid", groupid.ToString());
            postParameters.Add("params", Newtonsoft.Json.JsonConvert.SerializeObject(parms));
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            // Same request again, with action "read_robot".
            return RequestCommon.HttpGetData(uri, "read_robot", postParameters);
        }
        /// <summary>
        /// 获取关键词回复设置
        /// </summary>
        /// <returns></returns>
        public string GetKeywordReplySettings(int accessway = 0)
        {
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            // Only access_way is sent, with no groupid; accessway defaults to 0 when the caller
            // gives nothing.
            postParameters.Add("access_way", accessway.ToString());
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(uri, "GetKeywordReplySettings", postParameters);
        }
        /// <summary>
        /// 更新所有设置
        /// </summary>
        /// <param name="parms"></param>
        public string UpdateSettings(List<object> parms, long groupid = 1)
        {
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("groupid", groupid.ToString());
            // This JSON is URL-encoded before it goes into the parameters, while the read methods
            // above send theirs unencoded, so the two directions use different encodings of the
            // same list shape.
            postParameters.Add("params", System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(parms)));
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(uri, "save", postParameters);
        }
        /// <summary>
        /// 获取原始分配会话客服列表
        /// </summary>
        public string GetAllotOperatorList()
        {
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            // No parameters at all: null is passed rather than an empty dictionary.
            return RequestCommon.HttpGetData(uri, "GetAllotOperatorList", null);
        }
        /// <summary>
        /// 根据项目名称获取数据库内设置的对象（获取一个设置，没有则返回NULL）
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public Code.Models.SettingParam GetParam(Code.Models.SettingParam param)
        {
            // Wraps the single param in a one-item list and queries GetSettings with the default
            // group 1.
            List<Code.Models.SettingParam> parms = new List<Code.Models.SettingParam> { param };
            string json = GetSettings(parms);
            JObject obj = null;
            // A response equal to CheckData.RESULT_ERROR skips parsing and ends in null.
            if (string.Compare(CheckData.RESULT_ERROR, json) != 0)
            {
                // If the body is not a JSON object, the as-cast yields null and the indexer below
                // throws. This method does not catch that, so the exception reaches the caller.
                obj = JsonConvert.DeserializeObject(json) as JObject;
                // Data is read only when Check_Bool on the result code returns false; every other
                // outcome falls through to null.
                if (!CheckData.Check_Bool(obj[WCClient.Code.Common.CheckData.RESULT_CODE]))
                {
                    // The data token is turned back into a string and deserialized into a
                    // SettingParam list.
                    List<Code.Models.SettingParam> d = JsonConvert.DeserializeObject<List<Code.Models.SettingParam>>(obj[WCClient.Code.Common.CheckData.RESULT_DATA].ToString());
                    // When several entries share the name, Find returns the first one. No match
                    // also gives null, so null covers the error reply, a failed code and an absent
                    // setting alike.
                    if (null != d)
                        return d.Find(a => string.Compare(a.paramname, param.paramname) == 0);
                }
            }
            return null;
        }
        /// <summary>
        /// 将SettingParam对象列表转换成JSON对象
        /// </summary>
        /// <param name="pnames"></param>
        /// <param name="pvalues"></param>
        /// <returns></returns>
        public JObject ParamsToJObject(List<Code.Models.SettingParam> pnames, List<Code.Models.SettingParam> pvalues)
        {
            // Builds one property per pnames entry, taking its value from the first pvalues entry
            // with the same paramname. Example: pnames [a, b] and pvalues [{a,"1"}] give
            // {"a":"1","b":""}.
            JObject obj = new JObject();
            SettingParam sparm = null;
            foreach (var item in pnames)
            {
                // A null pvalues list makes every value an empty string.
                sparm = null == pvalues ? null : pvalues.Find(p => string.Compare(p.paramname, item.paramname) == 0);
                // Absent values become "" rather than JSON null. The indexer assigns, so a
                // paramname repeated in pnames overwrites the same key instead of throwing as
                // JObject.Add would.
                obj[item.paramname] = (null == sparm ? "" : sparm.paramvalue);
            }
            return obj;
        }
        #region 设备绑定
        /// <summary>
        /// 米云绑定
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string BindTelsaRen(JObject obj)
        {
            // The binding methods post the URL-encoded JSON of obj under "params" to v1/settings.
            // The action the server receives is not the method name; here it is "UpdateBindID".
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("params", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            return RequestCommon.HttpGetData(uri, "UpdateBindID", postParameters);
        }
        /// <summary>
        /// 米云取消绑定ID
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string CancelBindTelsaRen(JObject obj)
        {
            // Sends action "CancelBindID".
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("params", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            return RequestCommon.HttpGetData(uri, "CancelBindID", postParameters);
        }
        /// <summary>
        /// 加载已绑定的微信设备
        /// </summary>
        /// <returns></returns>
        public string LoadTelsaRenBind()
        {
            // The load methods send null parameters and differ only in their action string.
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(uri, "LoadTelsaRenBind", null);
        }
        /// <summary>
        /// 米云绑定
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string TelsaRenBindAdd(JObject obj)
        {
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("params", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            // Sends action "BindTelsaRen", which is the name of another method in this class (that
            // one sends "UpdateBindID"). When tracing server calls, match on the action string,
            // not the method name.
            return RequestCommon.HttpGetData(uri, "BindTelsaRen", postParameters);
        }
        /// <summary>
        /// 米云取消绑定
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string TelsaRenBindCancel(JObject obj)
        {
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("params", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            // Sends "CancelBindTelsaRen", again the name of a different method here, which itself
            // sends "CancelBindID".
            return RequestCommon.HttpGetData(uri, "CancelBindTelsaRen", postParameters);
        }
        /// <summary>
        /// 微信客户端线上二次加密绑定
        /// </summary>
        /// <returns></returns>
        public string LoadMPBind()
        {
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            // Action "LoadMPBind", no parameters.
            return RequestCommon.HttpGetData(uri, "LoadMPBind", null);
        }
        /// <summary>
        /// 微信公众平台的绑定
        /// </summary>
        /// <returns></returns>
        public string LoadMPs()
        {
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            // The action is "LoadMP", singular, even though the method is LoadMPs.
            return RequestCommon.HttpGetData(uri, "LoadMP", null);
        }
        /// <summary>
        /// 加载所有的绑定
        /// </summary>
        /// <returns></returns>
        public string LoadAllBind()
        {
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            // Action "LoadAllBind", no parameters.
            return RequestCommon.HttpGetData(uri, "LoadAllBind", null);
        }
        /// <summary>
        /// 加载微博账户绑定情况
        /// </summary>
        /// <returns></returns>
        public string LoadWBBind()
        {
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            // Action "LoadWBBind", no parameters.
            return RequestCommon.HttpGetData(uri, "LoadWBBind", null);
        }
        #endregion
        #region 黑名单

        /// <summary>
        /// 加载黑名单
        /// </summary>
        /// <returns></returns>
        public string LoadBlackList()
        {
            string uri = Config.ServerURL + "v1/settings?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            // Action "LoadBlackList", no parameters.
            return RequestCommon.HttpGetData(uri, "LoadBlackList", null);
        }
        #endregion
        #region 微信公众平台认证接口
        /// <summary>
        /// 调用微信请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            // act selects the server action on v1/wechat. obj becomes URL-encoded JSON, or a null
            // dictionary value when obj is null. file is passed unchanged to
            // RequestCommon.HttpGetData.
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("params", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            string uri = Config.ServerURL + "v1/wechat?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(uri, act, postParameters, file);
        }
        /// <summary>
        /// 调用微信请求（需要公众号令牌）
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // The token comes from SettingCacheManager.GetMPAccessToken(true). When it is null,
            // the method returns "" without sending a request, which callers cannot tell apart
            // from an empty server reply.
            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            if (null == token)
                return "";
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("params", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            // This request goes directly to Config.MPHost over http with the token as accessToken,
            // not through Config.ServerURL.
            string url = "http://" + Config.MPHost + "/wechat/mpfunctions?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks + "&accessToken=" + token.token;
            return RequestCommon.HttpGetData(url, act, postParameters, file);
        }
        /// <summary>
        /// 调用微信请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatProgramHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("params", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            // Same as WeChatHttpRequest but against v1/program, and with no token.
            string uri = Config.ServerURL + "v1/program?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(uri, act, postParameters, file);
        }
        /// <summary>
        /// 调用微信请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            // Same token rule as WeChat_Token_HttpRequest, written with a result variable: no MP
            // token gives "" and no request. Otherwise the call goes to /client/program on MPHost.
            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            Dictionary<string, string> postParameters;
            string result;
            if (token == null)
            {
                result = "";
            }
            else
            {
                postParameters = new Dictionary<string, string>();
                postParameters.Add("params", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
                string url = "http://" + Config.MPHost + "/client/program?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks + "&accessToken=" + token.token;
                result = RequestCommon.HttpGetData(url, act, postParameters, file);
            }
            return result;
        }
        /// <summary>
        /// 调用企业微信客服请求
        /// </summary>
        /// <param name="method"></param>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            TokenItem token = SettingCacheManager.GetWAccessToken(true);
            if (null == token)
                return "";
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("params", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            string url = "http://" + Config.WeChatHost + "/wechat/" + method + "?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks + "&accessToken=" + token.token;
            return RequestCommon.HttpGet(url, act, postParameters, file);
        }
        /// <summary>
        /// 调用新浪微博请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatWbHttpRequest(string act, JObject obj, string file = "")
        {
            // Requires the token from GetWeiboAccessToken, yet still posts to v1/weibo under
            // Config.ServerURL through HttpGetData, adding the token as accessToken.
            TokenItem token = SettingCacheManager.GetWeiboAccessToken(true);
            if (null == token)
                return "";
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("params", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            string url = Config.ServerURL + "v1/weibo?_accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks + "&accessToken=" + token.token;
            return RequestCommon.HttpGetData(url, act, postParameters, file);
        }
        /// <summary>
        /// 调用微博请求（需要微博令牌）
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChat_Token_WbHttpRequest(string act, JObject obj, string file = "")
        {
            // Goes directly to Config.WeiboHost /weibo/wb_functions, adds appid set to
            // Config.OperatorID, and sends through HttpGet.
            TokenItem token = SettingCacheManager.GetWeiboAccessToken(true);
            if (null == token)
                return "";
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("params", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            string url = "http://" + Config.WeiboHost + "/weibo/wb_functions?_accountId=" + Config.AccountID + "&appid=" + WCClient.Code.Config.OperatorID + "&_t=" + DateTime.Now.Ticks + "&accessToken=" + token.token;
            return RequestCommon.HttpGet(url, act, postParameters, file);
        }
        /// <summary>
        /// 显示调式窗口
        /// </summary>
        public void ShowDev()
        {
            // Opens the developer tools with no account check; the account filter in
            // frmSetting_Load applies only to the hotkey registration.
            this.Chromium.ShowDevTools();
        }
        #endregion
        /// <summary>
        /// 资源释放
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components is released only on an explicit Dispose, while base.Dispose runs in both
            // cases.
            if (disposing && (components != null))
            {
                components.Dispose();

            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// 资源加载前，缓存并替换公众号图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Chromium_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            // Exceptions from the download or from resource creation are logged.
            try
            {
                // Only URLs beginning with the image host prefix over http or https are cached;
                // every other request goes straight to Continue.
                if (e.Request.Url.StartsWith("http://img.example/") || e.Request.Url.StartsWith("https://img.example/"))
                {
                    // The ContainsKey check downloads each URL once per WebResources lifetime and
                    // keeps Add from throwing on a repeated key.
                    if (!this.Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        // The image is stored under Config.CacheImageDir and its local path is
                        // returned. If no file exists there afterward, nothing is registered and
                        // the URL is tried again on the next load.
                        string localFile = DownLoadFile.DownloadMPImage(e.Request.Url, Config.CacheImageDir);
                        if (File.Exists(localFile))
                        {
                            WebResource resource = this.Chromium.GetLocalFile(localFile);
                            // When the local file cannot be turned into a WebResource, the bundled
                            // default PNG is registered under the URL in its place.
                            if (null == resource)
                                resource = this.Chromium.GetWebResourceFromImage(Properties.Resources._default, ".png");
                            this.Chromium.WebResources.Add(e.Request.Url, resource);
                        }
                    }
                }
                // Continue(true) lets the request proceed whether or not it was cached.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log(string.Format("获取资源文件:\r\n{0}", ex.ToString()));
            }
        }
        /// <summary>
        /// 获取资源处理器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Chromium_GetResourceHandler(object sender, CfxGetResourceHandlerEventArgs e)
        {
            // Uses the same prefix test as Chromium_OnBeforeResourceLoad. Each matching request
            // gets a new CfxResourceHandler wired to three callbacks.
            if (e.Request.Url.StartsWith("http://img.example/") || e.Request.Url.StartsWith("https://img.example/"))
            {
                CfxResourceHandler handler = new CfxResourceHandler();
                handler.ProcessRequest += ResourceHandler_ProcessRequest;
                handler.GetResponseHeaders += ResourceHandler_GetResponseHeaders;
                handler.ReadResponse += ResourceHandler_ReadResponse;
                e.SetReturnValue(handler);
            }
            else
            {
                // Returning null leaves non-matching requests to Chromium's default handling.
                e.SetReturnValue(null);
            }
        }
        /// <summary>
        /// 继续下载请求
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResourceHandler_ProcessRequest(object sender, CfxProcessRequestEventArgs e)
        {
            // The response bytes are already in memory, so the handler reports its headers ready
            // at once and accepts the request.
            e.Callback.Continue();
            e.SetReturnValue(true);
        }
        /// <summary>
        /// 取得响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResourceHandler_ReadResponse(object sender, CfxReadResponseEventArgs e)
        {
            // Every handler reads the same defaultImageBytes; only the read position is kept per
            // handler.
            byte[] data = defaultImageBytes;
            // readOffsets is shared by all handlers, so the lookup, update and removal happen
            // under one lock.
            lock (readOffsets)
            {
                int offset;
                // A handler seen for the first time has no entry, and TryGetValue leaves offset at
                // 0.
                readOffsets.TryGetValue(sender, out offset);
                // Example: with 5000 bytes and BytesToRead 4096, the first call copies 4096, the
                // second copies 904 (5000 - 4096), and the third finds 0 left.
                int count = Math.Min(e.BytesToRead, data.Length - offset);
                if (count <= 0)
                {
                    // The entry is removed once all data is read, so finished handlers do not stay
                    // in readOffsets. BytesRead 0 with a false return marks the response complete.
                    readOffsets.Remove(sender);
                    e.BytesRead = 0;
                    e.SetReturnValue(false);
                    return;
                }
                // Copies count bytes from the managed array into Chromium's unmanaged output
                // buffer at the current offset.
                System.Runtime.InteropServices.Marshal.Copy(data, offset, e.DataOut, count);
                e.BytesRead = count;
                // The stored offset moves forward by the bytes just copied, so the next call
                // resumes there.
                readOffsets[sender] = offset + count;
            }
            e.SetReturnValue(true);
        }
        /// <summary>
        /// 各资源处理器已读取的字节数
        /// </summary>
        private readonly Dictionary<object, int> readOffsets = new Dictionary<object, int>();
        /// <summary>
        /// 获取响应头信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResourceHandler_GetResponseHeaders(object sender, CfxGetResponseHeadersEventArgs e)
        {
            // The declared length equals defaultImageBytes.Length, which is exactly what
            // ReadResponse serves across its calls. Every intercepted image reports status 200 and
            // image/png, whatever the requested URL.
            e.ResponseLength = defaultImageBytes.Length;
            e.Response.MimeType = "image/png";
            e.Response.Status = 200;
        }
        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmSetting_Load(object sender, EventArgs e)
        {
            // The dev-tools hotkey is registered only for the three listed account IDs; ShowDev
            // does not apply this check.
            if (WCClient.Code.Config.AccountID == 100000 || WCClient.Code.Config.AccountID == 100005 || WCClient.Code.Config.AccountID == 100162)
            {
                Code.CallJs.RegisterDevToolsHotKey(this);
            }
        }
        /// <summary>
        /// 初始化窗体
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1342, 713);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(1360, 760);
            this.Name = "frmSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmSetting";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmSetting_Load);
            this.ResumeLayout(false);
        }
    }
}
