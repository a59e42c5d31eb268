/*
 * Settings window whose page runs in a Chromium browser. It sets up the form, and on each
 * main-frame load it injects a window.Context object holding server addresses, operator identity,
 * group and operator lists and permission strings. LoadModule clears the MainFrame script objects
 * and runs a per-module permission check. If the check passes, it registers the JS bridge objects
 * for one settings module and reports that module's page name to the browser console. For
 * data:application/json URLs, one handler caches a downloaded file in WebResources, and another
 * supplies a resource handler that streams the shared mBuffer bytes in chunks, with the read
 * position tracked per sender. The remaining public methods are thin wrappers that send a named
 * action plus raw or URL-encoded JSON to Setting.ashx on one of several hosts; some first fetch an
 * access token and return an empty string when none is available.
 */
using ChromeUI;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.JSObjects;
using WCClient.Code.Models;
using WCClient.Resources;

namespace WCClient.Forms
{
    /// <summary>
    /// 系统设置窗体
    /// </summary>
    public partial class frmSetting : WinFormium
    {
        #region 构造

        /// <summary>
        /// Sets size, scaling, title and start state between SuspendLayout and ResumeLayout(false),
        /// so the property changes are applied as one layout pass. It also hooks frmSetting_Load,
        /// which is where the devtools hotkey gets registered.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1342, 713);
            this.Margin = new Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(1360, 760);
            this.Name = "系统设置";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "系统设置";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.frmSetting_Load);
            this.ResumeLayout(false);
        }

        private void frmSetting_Load(object sender, EventArgs e)
        {
            // Only these three account IDs get the hotkey registered here. For any other account
            // this form registers nothing, so WndProc receives no DevToolsHotKeyId message from
            // this registration.
            if (Config.AccountID == 100005 || Config.AccountID == 100000 || Config.AccountID == 100162)
            {
                HotKeyHelper.Register(this);
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// Stops Chromium from opening the popup window itself and hands a non-empty target URL to
        /// CheckData.OpenBrowser. A null or empty target URL means the popup is simply dropped.
        /// </summary>
        private void Chromium_BeforePopup(object sender, Chromium.Event.CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // The return value is set before the URL is touched, so the popup stays suppressed
                // even if OpenBrowser throws and the catch below runs.
                e.SetReturnValue(true);

                string url = e.TargetUrl;
                if (!string.IsNullOrEmpty(url))
                    CheckData.OpenBrowser(url);
            }
            catch (Exception ex)
            {
                // Failures are only written to LogHelper; the page gets no feedback that the link
                // did not open.
                LogHelper.Log("Error：Chromium_BeforePopup" + ex.ToString());
            }
        }

        /// <summary>
        /// Switches the MainFrame script bridge to one settings module. module is compared exactly
        /// and case-sensitively against fixed names, except the wechat branch, which tests a
        /// prefix. Permitted modules get their Js*Object instances created with this form as owner,
        /// and the page name is then sent through LogError. Denied modules send the localized
        /// no-permission text through LogDebug instead. parms is read only by the autokeyword
        /// branch.
        /// </summary>
        public void LoadModule(string module, string parms = null)
        {
            try
            {
                // Clearing comes before any check. A denied module, or a name that matches no
                // branch, therefore leaves MainFrame with no bridge objects from the previous
                // module.
                this.Chromium.GlobalObjectForFrame("MainFrame").Clear();

                //公司信息
                if (string.Compare(module, "company") == 0)
                {
                    // Each gated branch tests Config.Permission against its own
                    // EnumOperatorPermission value. The personal, fastreply, autoreply and
                    // autokeyword branches have no check and load for every operator.
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k10))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsCompany", new JsCompanyObject(this));
                        // Nothing in this method navigates the browser. The page name only reaches
                        // the page as a console.error message written by LogError.
                        LogError("company.html");
                    }
                    else
                    {
                        // The denial is reported as console.debug text inside the page, not as a
                        // dialog.
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //账户信息
                else if (string.Compare(module, "personal") == 0)
                {
                    this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsPersonal", new JsPersonalObject(this));
                    LogError("personal.html");
                }
                //操作员分组
                else if (string.Compare(module, "operatorgroup") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k11))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsOperatorGroup", new JsOperatorGroupObject(this));
                        LogError("operatorgroup.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //操作员角色
                else if (string.Compare(module, "operatorrole") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k12))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsOperatorRole", new JsOperatorRoleObject(this));
                        LogError("operatorrole.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //安全设置
                else if (string.Compare(module, "security") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k13))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsSecuritySetting", new JsSecuritySetting(this));
                        LogError("security.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //微信
                else if (module.StartsWith("wechat"))
                {
                    // Every module starting with "wechat" lands here, but only the exact name
                    // "wechat" registers objects. A longer name such as "wechatmass" passes the
                    // permission check and then does nothing; without the permission it still gets
                    // the no-permission text. A null module makes each string.Compare above return
                    // non-zero, so StartsWith throws and the catch logs it.
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k14))
                    {
                        if (string.Compare(module, "wechat") == 0)
                        {
                            // All ten wechat bridge objects are registered together for the single
                            // wechat page, each under its own global name.
                            this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsWebPlugin", new JsWebPluginObject(this));
                            this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsWeChatMedia", new JsWeChatMediaObject(this));
                            this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsWeChatProgram", new JsWeChatProgramObject(this));
                            this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsWeChatManagement", new JsWeChatManagementObject(this));
                            this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsWeChatMass", new JsWeChatMassObject(this));
                            this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsWeChatAddressBook", new JsWeChatAddressBookObject(this));
                            this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsWeChatTranspond", new JsWeChatTranspondObject(this));
                            this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsWeChatSetting", new JsWeChatSettingObject(this));
                            this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsWeChatDataAnalysis", new JsWeChatDataAnalysisObject(this));
                            this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsWeChatDomain", new JsWeChatDomainObject(this));
                            LogError("wechat.html");
                        }
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //快捷回复
                else if (string.Compare(module, "fastreply") == 0)
                {
                    this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsFastReply", new JsFastReplyObject(this));
                    LogError("fastreply.html");
                }
                //自动回复
                else if (string.Compare(module, "autoreply") == 0)
                {
                    this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsAutoReply", new JsAutoReplyObject(this));
                    LogError("autoreply.html");
                }
                //关键词回复
                else if (string.Compare(module, "autokeyword") == 0)
                {
                    this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsAutoKeyword", new JsAutoKeywordObject(this));
                    // Only this branch forwards parms, as a query string. For example, parms
                    // "accessway=1" gives "autokeyword.html?accessway=1", while null or "" gives
                    // plain "autokeyword.html".
                    LogError("autokeyword.html" + (string.IsNullOrEmpty(parms) ? "" : "?" + parms));
                }
                //客户转接
                else if (string.Compare(module, "allot") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k17))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsAllot", new JsAllotObject(this));
                        LogError("allot.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //邀请评价
                else if (string.Compare(module, "invite") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k18))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsInvite", new JsInviteObject(this));
                        LogError("invite.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //标签管理
                else if (string.Compare(module, "label") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k19))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsLabel", new JsLabelObject(this));
                        LogError("label.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //客服设置
                else if (string.Compare(module, "customer") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k20))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsCustomer", new JsCustomerObject(this));
                        LogError("customer.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //接口设置
                else if (string.Compare(module, "robot") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k21))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsRobot", new JsRobotObject(this));
                        LogError("robot.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //话术分类
                else if (string.Compare(module, "knowledge") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k22))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsKnowledge", new JsKnowledgeObject(this));
                        LogError("knowledge.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //工单管理员设置
                else if (string.Compare(module, "workorder") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k30))
                    {
                        // This global name starts with an upper-case J, unlike the others, so page
                        // script has to refer to JsWorkOrderSetting exactly as written.
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("JsWorkOrderSetting", new JsWorkOrderSettingObject(this));
                        LogError("workorder.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //Anti设置
                else if (string.Compare(module, "anti") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k33))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsAnti", new JsAntiSetting(this));
                        LogError("anti.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //聊天规则
                else if (string.Compare(module, "chatrule") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k37))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsChatRule", new JsChatRuleObject(this));
                        LogError("chatrule.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //消息设置
                else if (string.Compare(module, "message") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k38))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsMessage", new JsMessageObject(this));
                        LogError("message.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //评价设置
                else if (string.Compare(module, "evaluate") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k39))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsEvaluateSetting", new JsEvaluateSettingObject(this));
                        LogError("evaluate.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //调查表
                else if (string.Compare(module, "surveyform") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k40))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsSurveyForm", new JsSurveyFormObject(this));
                        LogError("surveyform.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //工作时间
                else if (string.Compare(module, "worktime") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k41))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsWorkTime", new JsWorkTimeObject(this));
                        LogError("worktime.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
                //评价
                else if (string.Compare(module, "appraise") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k42))
                    {
                        this.Chromium.GlobalObjectForFrame("MainFrame").Add("jsAppraise", new JsAppraiseObject(this));
                        LogError("appraise.html");
                    }
                    else
                    {
                        LogDebug(LangHelper.GetNoPermissionText());
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from a Js*Object constructor ends the method here. In the wechat
                // branch, objects added before the failing constructor stay registered.
                LogHelper.Log("Error：LoadModule" + ex.ToString());
            }
        }

        /// <summary>
        /// sMsg is placed verbatim inside a double-quoted JavaScript literal. Callers therefore
        /// pass text without double quotes, backslashes or line breaks.
        /// </summary>
        private void LogDebug(string sMsg)
        {
            this.Chromium.ExecuteJavascript(string.Format("console.debug(\"{0}\");", sMsg));
        }

        /// <summary>
        /// Same as LogDebug but uses console.error. LoadModule uses it to report the page name of
        /// the module just set up, not to report failures.
        /// </summary>
        private void LogError(string sMsg)
        {
            this.Chromium.ExecuteJavascript(string.Format("console.error(\"{0}\");", sMsg));
        }

        private void Browser_LoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframe loads return here, so window.Context is rebuilt only when the main
                // frame finishes loading, and again on every main-frame reload.
                if (e.Frame.IsMain == false)
                {
                    return;
                }

                //Json传值
                JObject Context = new JObject();
                // Values are gathered in a JObject so the whole set can be serialized into a
                // single JSON literal and passed as the argument of the script below.
                Context.Add("AppTitle", AppInfo.AppTitle);
                Context.Add("ServerDomain", Config.ServerDomain);
                Context.Add("ServerURL", Config.ServerURL);
                Context.Add("WebURL", Config.WebURL);
                Context.Add("MPHost", Config.MPHost);
                Context.Add("WeChatHost", Config.WeChatHost);
                Context.Add("WeiboHost", Config.WeiboHost);
                Context.Add("StaticHost", Config.StaticHost);
                Context.Add("AccountID", Config.AccountID);
                Context.Add("OperatorID", Config.OperatorID);
                Context.Add("OperatorName", Config.OperatorName);
                Context.Add("GroupID", Config.GroupID);
                // GroupList and OperatorList come from OperatorCacheManager. A null list is stored
                // as JSON null, and the script later replaces it with an empty array.
                List<OperatorGroupItem> models = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                Context.Add("GroupList", models == null ? null : JToken.FromObject(models));
                List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                Context.Add("OperatorList", operators == null ? null : JToken.FromObject(operators));
                // The role is looked up under "g" plus Config.RoleID; for example, RoleID 7 gives
                // the key "g7". When no role is cached, the three role-based permission strings
                // below are all "".
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("g" + Config.RoleID, "");
                // AccountPermission comes from Config.AccountPermission, not from the role, so it
                // is filled even when role is null.
                Context.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                Context.Add("OperatorPermission", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                Context.Add("GzhPermission", role == null ? "" : PermissionHelper.GetGZHPermissionString(role.permission1));
                Context.Add("XcxPermission", role == null ? "" : PermissionHelper.GetXCXPermissionString(role.permission2));
                Context.Add("Avatar", Config.Avatar);
                Context.Add("AvatarURL", Config.AvatarURL);
                Context.Add("FaceURL", Config.FaceURL);
                Context.Add("UploadURL", Config.UploadURL);
                Context.Add("StyleURL", Config.StyleURL);
                // The script below applies a || default to each listed field, so null, missing, 0
                // or empty values become '', 0 or []. RoleName and RolePermission are never added
                // to Context, so they always end up ''. AppTitle, WebURL and StaticHost get no
                // default and pass through as sent. The finished object is assigned to
                // window.Context.
                Context.Add("UserSetting", JToken.FromObject(Config.UserSetting));

                //全局变量
                this.ExecuteJavascript("(function (context) {" + "context.ServerDomain = context.ServerDomain||'';" + "context.ServerURL = context.ServerURL||'';" + "context.MPHost = context.MPHost||''; " + "context.WeChatHost = context.WeChatHost||''; " + "context.WeiboHost = context.WeiboHost||''; " + "context.AccountID = context.AccountID||0;" + "context.OperatorID = context.OperatorID||0;" + "context.OperatorName = context.OperatorName||'';" + "context.GroupID = context.GroupID||0;" + "context.GroupList = context.GroupList||[];" + "context.OperatorList = context.OperatorList||[];" + "context.RoleName = context.RoleName||'';" + "context.RolePermission = context.RolePermission||'';" + "context.AccountPermission = context.AccountPermission||'';" + "context.OperatorPermission = context.OperatorPermission||'';" + "context.GzhPermission = context.GzhPermission||'';" + "context.XcxPermission = context.XcxPermission||'';" + "context.Avatar = context.Avatar||'';" + "context.AvatarURL = context.AvatarURL||'';" + "context.FaceURL = context.FaceURL||'';" + "context.UploadURL = context.UploadURL||'';" + "context.StyleURL = context.StyleURL||'';" + "context.UserSetting=context.UserSetting||[];" + "window.Context=context; })(" + JsonConvert.SerializeObject(Context, Newtonsoft.Json.Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                // If any config or cache read throws, the script is not run, and window.Context is
                // not set for this load.
                LogHelper.Log("Error：Browser_LoadEnd" + ex.ToString());
            }
        }

        private void Chromium_GetResourceHandler(object sender, Chromium.Event.CfxGetResourceHandlerEventArgs e)
        {
            // Returning null for every other URL leaves loading to Chromium. Only
            // data:application/json URLs get the custom handler whose three callbacks follow.
            if (e.Request.Url.StartsWith("data:application/json;base64,") == false && e.Request.Url.StartsWith("data:application/json;") == false)
            {
                e.SetReturnValue(null);
                return;
            }

            // A new handler is created per request. Each handler's callbacks arrive with their own
            // sender, which keeps the read positions in mReadOffsets apart.
            Chromium.CfxResourceHandler handler = new Chromium.CfxResourceHandler();
            handler.ProcessRequest += handler_ProcessRequest;
            handler.GetResponseHeaders += handler_GetResponseHeaders;
            handler.ReadResponse += handler_ReadResponse;
            e.SetReturnValue(handler);
        }

        /// <summary>
        /// Read position into mBuffer for each sender. An entry appears when the first chunk is
        /// copied and is removed when that sender reaches the end. Every access takes the lock
        /// because all handlers share this one dictionary.
        /// </summary>
        private readonly Dictionary<object, int> mReadOffsets = new Dictionary<object, int>();

        private void handler_ProcessRequest(object sender, Chromium.Event.CfxProcessRequestEventArgs e)
        {
            // Nothing has to be fetched, since the response bytes are already in mBuffer. The
            // request is continued at once and accepted by returning true.
            e.Callback.Continue();
            e.SetReturnValue(true);
        }

        /// <summary>
        /// Copies the next slice of mBuffer to Chromium's DataOut pointer, and a sender with no
        /// entry starts at offset 0 via TryGetValue. Example: with a 10000-byte buffer and
        /// BytesToRead 4096, successive calls deliver 4096, 4096 and 1808 bytes. The fourth call
        /// finds remaining 0, removes the entry and returns false to end the response.
        /// </summary>
        private void handler_ReadResponse(object sender, Chromium.Event.CfxReadResponseEventArgs e)
        {
            // The field is read once into a local, so this call copies from a single array even if
            // mBuffer is reassigned meanwhile.
            byte[] buffer = mBuffer;
            int offset;
            lock (mReadOffsets) { mReadOffsets.TryGetValue(sender, out offset); }
            int remaining = buffer.Length - offset;
            if (remaining <= 0)
            {
                lock (mReadOffsets) { mReadOffsets.Remove(sender); }
                e.BytesRead = 0;
                e.SetReturnValue(false);
                return;
            }
            // count is bounded both by the bytes left and by the space Chromium offered, so
            // Marshal.Copy stays inside both buffers.
            int count = Math.Min(remaining, e.BytesToRead);
            System.Runtime.InteropServices.Marshal.Copy(buffer, offset, e.DataOut, count);
            // The offset advances only after the copy returns. A throwing copy therefore leaves
            // the position where it was.
            lock (mReadOffsets) { mReadOffsets[sender] = offset + count; }
            e.BytesRead = count;
            e.SetReturnValue(true);
        }
        private void handler_GetResponseHeaders(object sender, Chromium.Event.CfxGetResponseHeadersEventArgs e)
        {
            // Reports the full mBuffer length, status 200 and MIME type text/html. Every request
            // served by this handler gets the same mBuffer content as HTML, whatever its URL
            // carries.
            e.ResponseLength = mBuffer.Length;
            e.Response.Status = 200;
            e.Response.MimeType = "text/html";
        }

        /// <summary>
        /// 浏览器对资源请求的结果进行处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>                
        private void Browser_BeforeResourceLoad(object sender, Chromium.Event.CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                String requestUrl = e.Request.Url;

                // For a data:application/json URL not yet in WebResources,
                // DownLoadFile.DownloadMPImage writes the content under Config.CacheImageDir. The
                // result is cached by URL, so later requests for the same URL skip the download.
                if (requestUrl.StartsWith("data:application/json;base64,") || requestUrl.StartsWith("data:application/json;"))
                {
                    if (this.Chromium.WebResources.ContainsKey(requestUrl) == false)
                    {
                        String fileName = DownLoadFile.DownloadMPImage(requestUrl, Config.CacheImageDir);
                        // If no file exists after the download, nothing is cached, so the next
                        // request for that URL tries the download again.
                        if (File.Exists(fileName))
                        {
                            Chromium.WebBrowser.WebResource res = this.Chromium.GetLocalFile(fileName);
                            if (res == null)
                            {
                                // When the local file cannot be turned into a resource, the
                                // bundled nonetwork PNG is cached under the URL instead.
                                res = this.Chromium.GetWebResourceFromImage(WCClient.Properties.Resources.nonetwork, "image/png");
                            }
                            // The key is the full request URL, the same string the ContainsKey
                            // check above tested.
                            this.Chromium.WebResources.Add(requestUrl, res);
                        }
                    }
                }

                // Every request that gets this far continues, whether or not it matched the data
                // URL prefixes or produced a cache entry.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("Error：Browser_BeforeResourceLoad" + ex.ToString());
            }
        }

        /// <summary>
        /// 处理热键消息
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so normal message processing is unchanged. Only
            // WM_HOTKEY carrying DevToolsHotKeyId opens the devtools.
            base.WndProc(ref m);

            if (m.Msg == HotKeyHelper.WM_HOTKEY && (int)m.WParam == HotKeyHelper.DevToolsHotKeyId)
            {
                this.Chromium.ShowDevTools();
            }
        }
        public string GetSettings(List<SettingParam> parms, long groupid = 1)
        {
            // Sends action GetSettings with GroupID (default 1) and the parameter list as compact
            // JSON. Unlike UpdateSettings, the JSON goes into data without URL-encoding. The
            // server's raw response text is returned.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("GroupID", groupid.ToString());
            param.Add("data", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            // t is DateTime.Now.Ticks, so every call produces a distinct URL. Every Setting.ashx
            // wrapper below adds t in the same way.
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "GetSettings", param);
        }

        public string GetChannelSettings(List<SettingParam> parms, long groupid = 1)
        {
            // Same request shape as GetSettings, differing only in the action name
            // GetChannelSettings.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("GroupID", groupid.ToString());
            param.Add("data", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "GetChannelSettings", param);
        }

        public string GetRobotSettings(List<SettingParam> parms, long groupid = 1)
        {
            // Same request shape as GetSettings, differing only in the action name
            // GetRobotSettings.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("GroupID", groupid.ToString());
            param.Add("data", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "GetRobotSettings", param);
        }

        /// <summary>
        /// 获取自动关键词设置
        /// </summary>
        /// <returns>设置数据</returns>
        public string GetKeywordReplySettings(int accessway = 0)
        {
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            // Only accessway (default 0) is sent; unlike the GetSettings family, no GroupID is
            // included.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("accessway", accessway.ToString());
            return RequestCommon.HttpGetData(url, "GetKeywordReplySettings", param);
        }

        public string UpdateSettings(List<object> parms, long groupid = 1)
        {
            // Takes arbitrary objects rather than SettingParam and URL-encodes the serialized JSON
            // before it is placed in data.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("GroupID", groupid.ToString());
            param.Add("data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None)));
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "UpdateSettings", param);
        }

        public string GetAllotOperatorList()
        {
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            // The parameter dictionary is null, so the request carries only the action name plus
            // the AccountID and t in the URL.
            return RequestCommon.HttpGetData(url, "GetAllotOperatorList", null);
        }

        /// <summary>
        /// 根据名称返回参数
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public SettingParam GetParam(SettingParam param)
        {
            // Asks GetSettings (group 1) for a single parameter. Returns the entry whose paramname
            // matches param.paramname case-sensitively, or null when the response is empty or
            // holds no such entry.
            string Json = string.Empty;

            List<SettingParam> parms = new List<SettingParam>();
            parms.Add(param);

            Json = GetSettings(parms);

            if (string.IsNullOrEmpty(Json)) return null;

            JObject jObj = JsonConvert.DeserializeObject(Json) as JObject;

            bool flag = true;

            if (jObj != null)
            {
                // The data array is read only when Check_Bool on result yields false. When it
                // yields true, the method falls through and returns null.
                flag = !(CheckData.Check_Bool(jObj["result"]));
            }

            if (flag)
            {
                List<SettingParam> paramList = JsonConvert.DeserializeObject<List<SettingParam>>(jObj["data"].ToString());

                if (paramList != null)
                {
                    // Find stops at the first match, so a name repeated in the response yields its
                    // first entry.
                    return paramList.Find(a => string.Compare(a.paramname, param.paramname) == 0);
                }
            }


            return null;

        }


        /// <summary>
        /// 参数转换为Json对象
        /// </summary>
        /// <param name="pnames"></param>
        /// <param name="pvalues"></param>
        /// <returns></returns>
        public JObject ParamsToJObject(List<SettingParam> pnames, List<SettingParam> pvalues)
        {

            // Builds one property per name in pnames, taking the paramvalue of the first pvalues
            // entry with the same paramname. The value is "" when there is no match or pvalues is
            // null. Example: pnames a and b with pvalues holding only a gives a set to that
            // entry's paramvalue and b set to "". A name repeated in pnames just sets the same
            // property again.
            JObject obj = new JObject();
            SettingParam model = null;
            foreach (var item in pnames)
            {
                model = pvalues == null ? null : pvalues.Find(a => string.Compare(a.paramname, item.paramname) == 0);
                obj[item.paramname] = model != null ? model.paramvalue : "";
            }

            return obj;

        }

        /// <summary>
        /// 绑定米云
        /// </summary>
        public string BindMiYun(JObject obj)
        {
            // The object is sent whole, as URL-encoded compact JSON in data, under action
            // BindMiYun. CancelBindMiYun, MiYunBindAdd and MiYunBindCancel use the same shape with
            // their own action names.
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            return RequestCommon.HttpGetData(url, "BindMiYun", param);
        }

        /// <summary>
        /// 取消绑定米云
        /// </summary>
        public string CancelBindMiYun(JObject obj)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "CancelBindMiYun", param);
        }

        public string LoadMiYunBind()
        {
            // No parameters are sent; only the action name LoadMiYunBind distinguishes this
            // request.
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "LoadMiYunBind", null);
        }

        public string MiYunBindAdd(JObject obj)
        {
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            return RequestCommon.HttpGetData(url, "MiYunBindAdd", param);
        }

        public string MiYunBindCancel(JObject obj)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "MiYunBindCancel", param);
        }

        /// <summary>
        /// 授权
        /// </summary>
        /// <returns></returns>
        public string LoadAppList()
        {
            // Sends no parameters, so only the action name LoadAppList identifies the request.
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "LoadAppList", null);
        }

        public String DelApp(String appkey)
        {
            // appkey, appname and appurl go into the dictionary as given, without the
            // HttpUtility.UrlEncode step the JSON-based wrappers apply; AddApp and EditApp do the
            // same.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("appkey", appkey);
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "DelApp", param);
        }

        public String AddApp(String appname, String appurl)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("appname", appname);
            param.Add("appurl", appurl);
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "AddApp", param);
        }

        public String EditApp(String appkey, String appname, String appurl)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("appkey", appkey);
            param.Add("appname", appname);
            param.Add("appurl", appurl);
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "EditApp", param);
        }
        /// <summary>
        /// 绑定公众号
        /// </summary>
        /// <returns></returns>
        public string LoadMPBind()
        {
            // LoadMPBind, LoadMPs, LoadAllBind, LoadWBBind and LoadBlackList differ only in their
            // action name, and each sends a null parameter dictionary.
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "LoadMPBind", null);
        }

        /// <summary>
        /// 绑定公众平台
        /// </summary>
        /// <returns></returns>
        public string LoadMPs()
        {
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "LoadMPs", null);
        }

        public string LoadAllBind()
        {

            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "LoadAllBind", null);
        }

        public string LoadWBBind()
        {
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "LoadWBBind", null);
        }

        public string LoadBlackList()
        {
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "LoadBlackList", null);
        }

        /// <summary>
        /// 微信httprequest
        /// </summary>
        /// <param name="act">请求行为</param>
        ///<param name="obj">参数</param>
        ///<param name="file">获取的文件</param>
        /// <returns></returns>
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // act is used directly as the action name. data is null rather than an empty string
            // when obj is null, and file is passed to HttpGetData unchanged.
            param.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, param, file);
        }

        /// <summary>
        /// 微信开发者Api httprequest
        /// </summary>
        /// <param name="act">请求行为</param>
        ///<param name="obj">参数</param>
        ///<param name="file">获取的文件</param>
        /// <returns></returns>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            string res = "";
            // The token comes from GetMPAccessToken(true). When it returns null, no request is
            // made and the caller gets "".
            TokenItem model = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);
            bool isNull = model == null;
            if (!isNull)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
                string url = "http://" + Config.MPHost + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + "&token=" + model.token;
                res = RequestCommon.HttpGetData(url, act, param, file);
            }
            else
            {
                res = "";
            }
            return res;
        }

        /// <summary>
        /// 微信小程序httprequest
        /// </summary>
        /// <param name="act">请求行为</param>
        ///<param name="obj">参数</param>
        ///<param name="file">获取的文件</param>
        /// <returns></returns>
        public string WeChatProgramHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // Identical request to WeChatHttpRequest: Config.ServerURL, no token, and act passed
            // through as the action.
            param.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, param, file);
        }

        /// <summary>
        /// 微信小程序api httprequest
        /// </summary>
        /// <param name="act">请求行为</param>
        ///<param name="obj">参数</param>
        ///<param name="file">获取的文件</param>
        /// <returns></returns>
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            string res = "";
            // Uses the same MP token source and MPHost URL as WeChat_Token_HttpRequest, so both
            // return "" under the same condition.
            TokenItem model = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);
            bool isNull = model == null;
            if (!isNull)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
                string url = "http://" + Config.MPHost + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + "&token=" + model.token;
                res = RequestCommon.HttpGetData(url, act, param, file);
            }
            else
            {
                res = "";
            }
            return res;
        }

        /// <summary>
        /// 微信开发者Api userapi httprequest
        /// </summary>
        /// <param name="method">接口方法</param>
        /// <param name="act">请求行为</param>
        ///<param name="obj">参数</param>
        ///<param name="file">获取的文件</param>
        /// <returns></returns>
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            string res = "";
            // The token comes from GetWAccessToken, and the request goes to WeChatHost.
            TokenItem model = WCClient.Code.SettingCacheManager.GetWAccessToken(true);
            bool isNull = model == null;
            if (!isNull)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
                string url = "http://" + Config.WeChatHost + "/Other/userapi/" + method + "/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + "&token=" + model.token;
                // This request goes through RequestCommon.HttpGet rather than HttpGetData.
                res = RequestCommon.HttpGet(url, act, param, file);
            }
            else
            {
                res = "";
            }
            return res;
        }

        /// <summary>
        /// 微信开发者Api httprequest
        /// </summary>
        /// <param name="act">请求行为</param>
        ///<param name="obj">参数</param>
        ///<param name="file">获取的文件</param>
        /// <returns></returns>
        public string WeChatWbHttpRequest(string act, JObject obj, string file = "")
        {
            string res = "";
            // The token comes from GetWeiboAccessToken, but the request still goes to
            // Config.ServerURL with only the token added to the usual query.
            TokenItem model = WCClient.Code.SettingCacheManager.GetWeiboAccessToken(true);
            bool isNull = model == null;
            if (!isNull)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
                string url = Config.ServerURL + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + "&token=" + model.token;
                res = RequestCommon.HttpGetData(url, act, param, file);
            }
            else
            {
                res = "";
            }
            return res;
        }
        /// <summary>
        /// 微博开发者Api httprequest
        /// </summary>
        /// <param name="act">请求行为</param>
        ///<param name="obj">参数</param>
        ///<param name="file">获取的文件</param>
        /// <returns></returns>
        public string WeChat_Token_WbHttpRequest(string act, JObject obj, string file = "")
        {
            string res = "";
            TokenItem model = WCClient.Code.SettingCacheManager.GetWeiboAccessToken(true);
            bool isNull = model == null;
            if (!isNull)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
                string url = "http://" + Config.WeiboHost + "/Other/Setting.ashx?AccountID=" + Config.AccountID + "&OperatorID=" + Config.OperatorID + "&t=" + DateTime.Now.Ticks + "&token=" + model.token;
                res = RequestCommon.HttpGet(url, act, param, file);
            }
            else
            {
                res = "";
            }
            return res;
        }

        /// <summary>
        /// 开发者工具
        /// </summary>
        public void ShowDev()
        {
            // Opens the devtools with the same call WndProc makes for the hotkey, with no account
            // check inside this method.
            this.Chromium.ShowDevTools();
        }

        /// <summary>
        /// 释放
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            //释放VS创建的窗体
            if (disposing && (components != null)) {
                // components is disposed only on an explicit Dispose, when disposing is true. The
                // finalizer path skips managed objects and goes straight to the base class.
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
