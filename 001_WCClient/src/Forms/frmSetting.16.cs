/*
 * Hosts a Chromium settings page and connects it to the desktop client and the server. When a
 * module is chosen, LoadModule clears the frame's "frm" global object, checks the operator's
 * permission, and then registers that module's JavaScript bridge objects. When the main frame
 * finishes loading, LoadHandler_OnLoadEnd builds a JSON snapshot from Config and
 * OperatorCacheManager and assigns it to Do.AppConfig in the page. Most remaining public methods
 * build a LoadJson3 URL from ServerURL, AccountID and a tick-based nocache value, then pass an
 * action name and a form dictionary to RequestCommon. The token variants first fetch a cached
 * access token and return an empty string when none is available.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SystemMenuTools;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.JSObjects;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        /// <summary>
        /// Keeps every link that would open a new window out of the embedded browser and sends it
        /// to CheckData.OpenBrowser instead. Exceptions are logged and not rethrown, so the
        /// callback never fails back into the browser.
        /// </summary>
        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs args)
        {
            try
            {
                // In CEF, returning true from OnBeforePopup cancels the popup. This is set before
                // the URL check, so a popup with an empty target is also suppressed and simply
                // nothing opens.
                args.SetReturnValue(true);

                if (!string.IsNullOrEmpty(args.TargetUrl))
                {
                    CheckData.OpenBrowser(args.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmSetting" + ex);
            }
        }

        /// <summary>
        /// The module name is compared against each branch in order and the first match wins. If no
        /// branch matches, the only effect is the cleared global object, and no page script runs.
        /// </summary>
        public void LoadModule(string module)
        {
            try
            {
                // Clearing happens before the permission check. A module the operator is denied,
                // or an unknown name, therefore leaves the frame with no bridge objects instead of
                // the ones from the previously loaded module.
                this.Chromium.GlobalObjectForFrame("frm").Clear();

                // The comparisons are exact and case-sensitive. A null module fails every equality
                // test and then throws at StartsWith below, which the catch logs.
                if (module == GetStringResource(33786))
                {
                    // HasModulePermission already shows the alert on failure, so the branch only
                    // needs to return.
                    if (!HasModulePermission(EnumOperatorPermission.k10)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(33812), new JsCompanyObject(this));
                    // The page script runs after Add, so the bridge object is registered by the
                    // time the page reacts.
                    ShowError(GetStringResource(33838));
                }
                else if (module == "个人设置")
                {
                    // This branch has no permission check, so any operator who reaches it gets the
                    // object.
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(33910), new JsPersonalObject(this));
                    ShowError(GetStringResource(33938));
                }
                else if (module == "客服组维护")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k11)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34014), new JsOperatorGroupObject(this));
                    ShowError(GetStringResource(34052));
                }
                else if (module == "客服角色管理")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k12)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34118), new JsOperatorRoleObject(this));
                    ShowError(GetStringResource(34154));
                }
                else if (module == GetStringResource(34192))
                {
                    if (!HasModulePermission(EnumOperatorPermission.k13)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34226), new JsSecuritySetting(this));
                    ShowError(GetStringResource(34268));
                }
                else if (module.StartsWith(GetStringResource(34314)))
                {
                    if (!HasModulePermission(EnumOperatorPermission.k14)) return;

                    if (module == GetStringResource(34314))
                    {
                        // All nine objects go into the same frame global under different names, so
                        // one page can reach every one of them at once. If one Add throws, the
                        // earlier ones stay registered and the catch logs the exception.
                        this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34344), new JsWebPluginObject(this));
                        this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34374), new JsWeChatMediaObject(this));
                        this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34408), new JsWeChatProgramObject(this));
                        this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34446), new JsWeChatManagementObject(this));
                        this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34490), new JsWeChatMassObject(this));
                        this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34522), new JsWeChatAddressBookObject(this));
                        this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34568), new JsWeChatSettingObject(this));
                        this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34606), new JsWeChatDataAnalysisObject(this));
                        this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34654), new TQHrPpFFkPCXJmviOMI.mEJ4NoFD1FK1etQPHJ8(this));
                        ShowError(GetStringResource(34676));
                    }
                }
                else if (module == "快捷回复")
                {
                    // Like the personal-settings branch, this one and the next skip the permission
                    // check.
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(34934), new JsFastReplyObject(this));
                    ShowError(GetStringResource(34964));
                }
                else if (module == "自动回复")
                {
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(35028), new JsAutoReplyObject(this));
                    ShowError(GetStringResource(35058));
                }
                else if (module == "分配规则")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k17)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(35118), new JsAllotObject(this));
                    ShowError(GetStringResource(35140));
                }
                else if (module == GetStringResource(35188))
                {
                    if (!HasModulePermission(EnumOperatorPermission.k18)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(35204), new JsInviteObject(this));
                    ShowError(GetStringResource(35228));
                }
                else if (module == "备注信息")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k19)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(35284), new JsLabelObject(this));
                    ShowError(GetStringResource(35306));
                }
                else if (module == "基础功能")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k20)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(35366), new JsCustomerObject(this));
                    ShowError(GetStringResource(35394));
                }
                else if (module == "机器人设置")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k21)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(35454), new JsRobotObject(this));
                    ShowError(GetStringResource(35476));
                }
                else if (module == "知识库")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k22)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(35540), new JsKnowledgeObject(this));
                    ShowError(GetStringResource(35570));
                }
                else if (module == "工单信息")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k30)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(35642), new JsWorkOrderSettingObject(this));
                    ShowError(GetStringResource(35686));
                }
                else if (module == "反垃圾设置")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k33)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(35756), new JsAntiSetting(this));
                    ShowError(GetStringResource(35790));
                }
                else if (module == "会话规则")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k37)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(35858), new JsChatRuleObject(this));
                    ShowError(GetStringResource(35886));
                }
                else if (module == "留言邮件")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k38)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(14734), new JsMessageObject(this));
                    ShowError(GetStringResource(35950));
                }
                else if (module == "满意度设置")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k39)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(36010), new JsEvaluateSettingObject(this));
                    ShowError(GetStringResource(36052));
                }
                else if (module == "满意度表单")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k40)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(36094), new JsSurveyFormObject(this));
                    ShowError(GetStringResource(36126));
                }
                else if (module == "工作时段")
                {
                    if (!HasModulePermission(EnumOperatorPermission.k41)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(36176), new JsWorkTimeObject(this));
                    ShowError(GetStringResource(36204));
                }
                else if (module == GetStringResource(36242))
                {
                    if (!HasModulePermission(EnumOperatorPermission.k42)) return;
                    this.Chromium.GlobalObjectForFrame("frm").Add(GetStringResource(36262), new JsAppraiseObject(this));
                    ShowError(GetStringResource(36290));
                }
            }
            catch (Exception ex)
            {
                // Any failure in a bridge constructor, a resource lookup or an Add is logged, and
                // the method returns normally to its caller.
                LogHelper.Log("frmSetting.Load-" + ex.ToString());
            }
        }

        //检查模块权限,无权限时提示
        private bool HasModulePermission(EnumOperatorPermission permission)
        {
            // Checks the operator-level Config.Permission, not the account-level permission that
            // OnLoadEnd sends to the page. On failure it shows the localized message through the
            // page and returns false, so every gated branch reports denial through this one path.
            if (PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, permission)) return true;

            ShowAlert((string)Av7t9cEiUMmwR1lxV6.hWvqe8PZEjmHpDqkCY.GetLocalizedString5826());
            return false;
        }

        private void ShowAlert(string content)
        {
            // Wraps content as a single-quoted string argument to the page's Do.frmShowAlert and
            // runs it in the browser.
            this.Chromium.ExecuteJavascript("Do.frmShowAlert('" + content + "');");
        }

        private void ShowError(string content)
        {
            // Same pattern as ShowAlert, but it calls Do.frmShowError. LoadModule calls this after
            // every successful registration.
            this.Chromium.ExecuteJavascript("Do.frmShowError('" + content + "');");
        }

        /// <summary>
        /// The body is empty, so resource loads that reach this handler go on unchanged.
        /// </summary>
        private void Chromium_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
        }

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframes are ignored. Do.AppConfig is therefore set once for each main-frame
                // load and reassigned on each main-frame navigation, not on every iframe load.
                if (!e.Frame.IsMain) return;

                var ob = new JObject();

                // AppTitle is cast to string before it is stored.
                ob.Add("ServerOperatorNickName", (string)AppContext.AppSettings.AppTitle);

                //操作员信息
                ob.Add("AccountID", WCClient.Code.Config.AccountID);

                ob.Add("ServerOperatorID", WCClient.Code.Config.OperatorID);

                ob.Add("ServerOperatorName", WCClient.Code.Config.OperatorName);

                ob.Add("GroupID", WCClient.Code.Config.GroupID);

                //服务器信息
                ob.Add("ServerURL", WCClient.Code.Config.ServerURL);

                ob.Add("WebURL", WCClient.Code.Config.WebURL);

                ob.Add("StaticHost", WCClient.Code.Config.StaticHost);

                ob.Add("ServerIP", WCClient.Code.Config.ServerDomain);

                ob.Add("UploadURL", WCClient.Code.Config.UploadURL);

                ob.Add("StyleURL", WCClient.Code.Config.StyleURL);

                ob.Add("ServerOperatorFaceURL", WCClient.Code.Config.FaceURL);

                ob.Add("ServerOperatorAvatarURL", WCClient.Code.Config.AvatarURL);

                ob.Add("ServerOperatorAvatar", WCClient.Code.Config.Avatar);

                //设置信息
                ob.Add("UserSetting", JToken.FromObject(WCClient.Code.Config.UserSetting));

                // This is the account-level permission string. The role-level strings are added
                // further down from the cached role.
                ob.Add("ServerOperatorPermission", PermissionHelper.GetAccountPermissionString(WCClient.Code.Config.AccountPermission));

                ob.Add("MPHost", WCClient.Code.Config.MPHost);

                ob.Add("WeChatHost", WCClient.Code.Config.WeChatHost);

                // Unlike the other keys, this key comes from a string resource.
                ob.Add(GetStringResource(36568), WCClient.Code.Config.WeiboHost);

                // A null cache result is stored as a JSON null, so the page still sees the
                // GroupList key. The same applies to OperList below.
                List<OperatorGroupItem> list = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");

                ob.Add("GroupList", list == null ? null : JToken.FromObject(list));

                List<SimpleOperatorItem> opers = OperatorCacheManager.GetOperators();

                ob.Add("OperList", opers == null ? null : JToken.FromObject(opers));

                //角色
                var role = OperatorCacheManager.GetCacheModel<RoleItem>("roleid:" + WCClient.Code.Config.RoleID, "");

                // The cached role is found under "roleid:" plus Config.RoleID. When it is missing,
                // all three role fields become empty strings rather than null. The mapping is:
                // role.permission goes to Permission1, role.permission1 to Permission2, and
                // role.permission2 to RolePermission, each through its own helper.
                ob.Add("ServerOperatorPermission1", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));

                ob.Add("ServerOperatorPermission2", role == null ? "" : PermissionHelper.GetGZHPermissionString(role.permission1));

                ob.Add("ServerOperatorRolePermission", role == null ? "" : PermissionHelper.GetXCXPermissionString(role.permission2));

                // Formatting.None gives a single-line JSON object literal, which is valid
                // JavaScript, so it can be assigned straight to Do.AppConfig in one statement.
                ExecuteJavascript("Do.AppConfig=" + JsonConvert.SerializeObject(ob, Formatting.None) + ";");
            }
            catch (Exception ex)
            {
                // Any failure while building the snapshot means Do.AppConfig is not assigned for
                // this load; the error is only logged.
                LogHelper.Log("frmSetting.Chromium_OnLoadEnd" + ex.ToString());
            }
        }

        private void frmSetting_Load(object sender, EventArgs e)
        {
            // Only these three account ids get the extra system menu item. Every other account
            // returns here, and its window menu has no dev-tools entry.
            if (WCClient.Code.Config.AccountID != 100000 && WCClient.Code.Config.AccountID != 100005 && WCClient.Code.Config.AccountID != 100162) { return; } else { SystemMenuNative.AddSystemMenuItems(this); }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base handler runs first, so normal window messages are processed before this
            // check.
            base.WndProc(ref m);

            // Opens dev tools only when the message id matches SystemMenuNative.dU7Siwe7hB and
            // WParam carries the item id that frmSetting_Load added.
            if (m.Msg == SystemMenuNative.dU7Siwe7hB && (int)m.WParam == SystemMenuNative.MenuItemId)
            {
                this.Chromium.ShowDevTools();
            }
        }

        //获取设置
        public string GetSettings(List<SettingParam> parms, long groupid = 1)
        {
            // Sends groupid (default 1) and the parameter list as raw JSON in jsonstr. For groupid
            // 1 the dictionary is {"groupid":"1","jsonstr":"[...]"}. Unlike UpdateSettings,
            // jsonstr is not URL-encoded here.
            var dict = new Dictionary<string, string>();

            dict.Add("groupid", groupid.ToString());

            dict.Add("jsonstr", JsonConvert.SerializeObject(parms, Formatting.None));

            // The URL has the form ServerURL +
            // "/settings/LoadJson3?action=<AccountID>&nocache=<ticks>". The changing tick count
            // makes each URL unique, and the operation itself travels as HttpGetData's second
            // argument. Every LoadJson3 call in this form uses this same shape.
            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            return WCClient.Code.RequestCommon.HttpGetData(url, "GetSetting", dict);
        }

        //获取通道设置
        public string GetChannelSettings(List<SettingParam> parms, long groupid = 1)
        {
            // Same request as GetSettings; only the operation name sent to the server differs.
            var dict = new Dictionary<string, string>();

            dict.Add("groupid", groupid.ToString());

            dict.Add("jsonstr", JsonConvert.SerializeObject(parms, Formatting.None));

            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            return WCClient.Code.RequestCommon.HttpGetData(url, "GetChannelSetting", dict);
        }

        //获取机器人设置
        public string GetRobotSettings(List<SettingParam> parms, long groupid = 1)
        {
            // Same request as GetSettings, with the robot-settings operation name.
            var dict = new Dictionary<string, string>();

            dict.Add("groupid", groupid.ToString());

            dict.Add("jsonstr", JsonConvert.SerializeObject(parms, Formatting.None));

            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            return WCClient.Code.RequestCommon.HttpGetData(url, "GetRobotSetting", dict);
        }

        //保存设置
        public string UpdateSettings(List<object> parms, long groupid = 1)
        {
            // Takes List<object>, so any serializable shape can be saved. Unlike the Get* methods,
            // the JSON is URL-encoded before it goes into jsonstr.
            var dict = new Dictionary<string, string>();

            dict.Add("groupid", groupid.ToString());

            dict.Add("jsonstr", HttpUtility.UrlEncode(JsonConvert.SerializeObject(parms, Formatting.None)));

            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            return WCClient.Code.RequestCommon.HttpGetData(url, "SaveSetting", dict);
        }

        //获取当前分配的客服组
        public string GetAllotOperatorList()
        {
            // Passes a null dictionary, so no form fields are sent, only the operation name.
            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            return WCClient.Code.RequestCommon.HttpGetData(url, "getAllot", null);
        }

        //获得设置
        public SettingParam GetParam(SettingParam param)
        {
            // Wraps one parameter in a list and always queries group 1.
            List<SettingParam> parms = new List<SettingParam>();

            parms.Add(param);

            string result = GetSettings(parms, 1);

            // A result that exactly matches this resource string yields null before any parsing.
            // Parse failures and a missing jsonstr field are not caught here and reach the caller.
            if (string.Compare(GetStringResource(26738), result) == 0) return null;

            JObject jo = JsonConvert.DeserializeObject(result) as JObject;

            // A valid JSON response that is not an object, such as an array, also yields null.
            if (jo == null) return null;

            // When CheckData.Check_Bool reports true for the paramvalue field, no list is read and
            // null is returned.
            if (CheckData.Check_Bool(jo["paramvalue"])) return null;

            List<SettingParam> list = JsonConvert.DeserializeObject<List<SettingParam>>(jo["jsonstr"].ToString());

            if (list == null) return null;

            // String.Compare here is case-sensitive, and Find returns the first match. With
            // duplicate names the earliest wins, and with no match the result is null.
            SettingParam find = list.Find(p => String.Compare(p.paramname, param.paramname) == 0);

            return find;
        }

        //列表转换为json
        public JObject ParamsToJObject(List<SettingParam> pnames, List<SettingParam> pvalues)
        {
            // The output has one key per entry in pnames, in that order. Missing values become "".
            // For example, pnames [a, b] with pvalues [{a:"1"}] gives {"a":"1","b":""}, and a null
            // pvalues gives "" for every key.
            JObject ob = new JObject();

            SettingParam equalValue = null;

            foreach (var item in pnames)
            {
                equalValue = pvalues == null ? null : pvalues.Find(p => String.Compare(p.paramname, item.paramname) == 0);

                // When pnames holds a duplicate name, the indexer overwrites the earlier key
                // instead of throwing as Add would.
                ob[item.paramname] = equalValue != null ? equalValue.paramvalue : "";
            }

            return ob;
        }

        //绑定开启
        public string BindMiYun(JObject obj)
        {
            // Sends the URL-encoded object under the "UP" operation. The next four methods differ
            // only in their operation names: Clear, Select, Add and Delete.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("jsonstr", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            var httpReturn = WCClient.Code.RequestCommon.HttpGetData(url, "UP", dict);

            return httpReturn;
        }

        //取消绑定
        public string CancelBindMiYun(JObject obj)
        {
            // Same request shape as BindMiYun, using the "Clear" operation.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("jsonstr", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            var httpReturn = WCClient.Code.RequestCommon.HttpGetData(url, "Clear", dict);

            return httpReturn;
        }

        //获取所有绑定
        public string LoadMiYunBind()
        {
            // Sends no form data, only the "Select" operation.
            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            return WCClient.Code.RequestCommon.HttpGetData(url, "Select", null);
        }

        //绑定时的插入
        public string MiYunBindAdd(JObject obj)
        {
            // Same request shape as BindMiYun, using the "Add" operation.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("jsonstr", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            var httpReturn = WCClient.Code.RequestCommon.HttpGetData(url, "Add", dict);

            return httpReturn;
        }

        //绑定时的删除
        public string MiYunBindCancel(JObject obj)
        {
            // Same request shape as BindMiYun, using the "Delete" operation.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("jsonstr", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            var httpReturn = WCClient.Code.RequestCommon.HttpGetData(url, "Delete", dict);

            return httpReturn;
        }

        //获取公众号绑定
        public string LoadMPBind()
        {
            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            // Like the other loaders below, this sends only an operation name, here "MPBind", with
            // no form fields.
            return WCClient.Code.RequestCommon.HttpGetData(url, "MPBind", null);
        }

        //获取公众号
        public string LoadMPs()
        {
            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            // Uses the "MPMenu" operation and no form data.
            return WCClient.Code.RequestCommon.HttpGetData(url, "MPMenu", null);
        }

        public string LoadAllBind()
        {
            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            // Uses the "AllMi" operation and no form data.
            return WCClient.Code.RequestCommon.HttpGetData(url, "AllMi", null);
        }

        //获取微博绑定
        public string LoadWBBind()
        {
            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            // Uses the "WBMi" operation and no form data.
            return WCClient.Code.RequestCommon.HttpGetData(url, "WBMi", null);
        }

        //获取黑名单
        public string LoadBlackList()
        {
            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            // Uses the "black" operation and no form data.
            return WCClient.Code.RequestCommon.HttpGetData(url, "black", null);
        }

        //微信功能请求
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            // The caller chooses the operation. A null obj still adds the jsonstr key, with a null
            // value. The optional file path is passed on to HttpGetData unchanged.
            dict.Add("jsonstr", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            var httpReturn = WCClient.Code.RequestCommon.HttpGetData(url, act, dict, file);

            return httpReturn;
        }

        /// <summary>
        /// 带公众号令牌的微信功能请求
        /// </summary>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // The access token is fetched before anything else. When none is available, the method
            // returns "" without a request, so an empty result can mean either no token or an
            // empty server reply.
            TokenItem item = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);

            if (item == null)
            {
                return "";
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("jsonstr", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            // The URL is built from two string resources around MPHost instead of ServerURL. The
            // token is appended to the query string as it is.
            string url = GetStringResource(8856) + WCClient.Code.Config.MPHost + GetStringResource(8874) + WCClient.Code.Config.AccountID +
                "&nocache=" + DateTime.Now.Ticks + "&token=" + item.token;

            var httpReturn = WCClient.Code.RequestCommon.HttpGetData(url, act, dict, file);

            return httpReturn;
        }

        //微信小程序功能请求
        public string WeChatProgramHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            // This method is identical to WeChatHttpRequest apart from its name. It goes to
            // LoadJson3 with no token.
            dict.Add("jsonstr", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID + "&nocache=" + DateTime.Now.Ticks;

            var httpReturn = WCClient.Code.RequestCommon.HttpGetData(url, act, dict, file);

            return httpReturn;
        }

        /// <summary>
        /// 带公众号令牌的微信小程序功能请求
        /// </summary>
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            // Same token rule as WeChat_Token_HttpRequest, written with a single exit point. When
            // there is no token, the result is "" and no request is made.
            TokenItem item = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);

            Dictionary<string, string> dict;
            string httpReturn;
            if (item == null)
            {
                httpReturn = "";
            }
            else
            {
                dict = new Dictionary<string, string>();

                dict.Add("jsonstr", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

                // Differs from WeChat_Token_HttpRequest only in the second string resource that
                // follows MPHost.
                string url = GetStringResource(8856) + WCClient.Code.Config.MPHost + GetStringResource(8952) + WCClient.Code.Config.AccountID +
                    "&nocache=" + DateTime.Now.Ticks + "&token=" + item.token;

                httpReturn = WCClient.Code.RequestCommon.HttpGetData(url, act, dict, file);
            }

            return httpReturn;
        }

        //微信客服功能请求
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            // Uses the GetWAccessToken token and WeChatHost, and places method as a path segment.
            // For example, method "x" gives WeChatHost + "/x?action=<AccountID>...". It calls
            // RequestCommon.HttpGet rather than HttpGetData.
            TokenItem item = WCClient.Code.SettingCacheManager.GetWAccessToken(true);

            if (item == null)
            {
                return "";
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("jsonstr", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            string url = GetStringResource(8856) + WCClient.Code.Config.WeChatHost + "/" + method + "?action=" + WCClient.Code.Config.AccountID +
                "&nocache=" + DateTime.Now.Ticks + "&token=" + item.token;

            var httpReturn = WCClient.Code.RequestCommon.HttpGet(url, act, dict, file);

            return httpReturn;
        }

        //微博功能请求
        public string WeChatWbHttpRequest(string act, JObject obj, string file = "")
        {
            // Fetches a Weibo token but still posts to ServerURL's LoadJson3, with the token
            // appended. Without a token it returns "" and makes no request.
            TokenItem item = WCClient.Code.SettingCacheManager.GetWeiboAccessToken(true);

            if (item == null)
            {
                return "";
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("jsonstr", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            string url = WCClient.Code.Config.ServerURL + "/settings/LoadJson3?action=" + WCClient.Code.Config.AccountID +
                "&nocache=" + DateTime.Now.Ticks + "&token=" + item.token;

            var httpReturn = WCClient.Code.RequestCommon.HttpGetData(url, act, dict, file);

            return httpReturn;
        }

        /// <summary>
        /// 带微博令牌的微博客户端请求
        /// </summary>
        public string WeChat_Token_WbHttpRequest(string act, JObject obj, string file = "")
        {
            // Uses the same Weibo token as the previous method, but sends the request to WeiboHost
            // through HttpGet. It adds dialogid set to the operator id before nocache and token.
            TokenItem item = WCClient.Code.SettingCacheManager.GetWeiboAccessToken(true);

            Dictionary<string, string> dict;
            string httpReturn;
            if (item == null)
            {
                httpReturn = "";
            }
            else
            {
                dict = new Dictionary<string, string>();

                dict.Add("jsonstr", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

                string url = GetStringResource(8856) + WCClient.Code.Config.WeiboHost + "/WeiboClient.aspx?action=" + WCClient.Code.Config.AccountID +
                    "&dialogid=" + WCClient.Code.Config.OperatorID +
                    "&nocache=" + DateTime.Now.Ticks + "&token=" + item.token;

                httpReturn = WCClient.Code.RequestCommon.HttpGet(url, act, dict, file);
            }

            return httpReturn;
        }

        /// <summary>
        /// Opens dev tools directly, with none of the account check that guards the system menu
        /// path.
        /// </summary>
        public void ShowDev()
        {
            this.Chromium.ShowDevTools();
        }

        protected override void Dispose(bool disposing)
        {
            // components is only disposed on an explicit Dispose. A finalizer call, where
            // disposing is false, leaves managed components alone.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides setting the window's size, position and maximized state, this is where Load is
        /// wired to frmSetting_Load. Without that line, the dev-tools system menu item would never
        /// be added.
        /// </summary>
        private void InitializeComponent()
        {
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
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmSetting";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmSetting_Load);
            this.ResumeLayout(false);
        }

        internal static string GetStringResource(int id)
        {
            // Looks up the text by numeric id and casts it to string. Module names, bridge object
            // names and URL parts above all go through this method. It is internal static so other
            // code in the assembly can use the same lookup.
            return (string)ResourceStore.TextResourceReader.l3Jqx4vynAG(id);
        }
    }
}
