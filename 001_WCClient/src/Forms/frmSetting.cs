/*
 * Hosts a Chromium page for the settings screen and acts as the bridge between that page and the
 * server. The constructor hooks popup, resource-load and load-end events, exposes LoadModule to
 * script, then loads the settings page. When the main frame finishes loading, account settings,
 * cached groups and operators, and permission strings are pushed into the page as one JSON string.
 * The page then calls LoadModule with a module key. That call rebuilds the JsSetting frame object
 * with the bridge objects for that module and tells the page which script to load. Those bridge
 * objects receive this form and call back into the public request helpers in the region further
 * down. Each helper builds a URL from Config with the account id and a tick stamp, then passes an
 * action name to RequestCommon or AdvHttpHelper.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;
using App.SystemMenu;
using BrowserBridge;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.JSObjects;
using WCClient.Code.Models;


namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        /// <summary>
        /// Designer container that Dispose releases. InitializeComponent adds nothing to it, so it
        /// stays null unless other code assigns it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Body bytes served by the custom resource handler. GetResponseHeaders reports its length,
        /// and ReadResponse copies it out in chunks, tracking a separate position for each handler.
        /// </summary>
        private byte[] responseData;

        public frmSetting()
        {
            // Runs first so that window size, title and the Load hook are set before any browser
            // handler can fire.
            InitializeComponent();
            // Every popup the page tries to open is handled by frmSetting_LoadBeforePopup instead
            // of creating a new browser window.
            this.LifeSpanHandler.OnBeforePopup += frmSetting_LoadBeforePopup;
            // Runs before each request, so matching image URLs can be downloaded and registered
            // locally before the browser asks for them.
            this.RequestHandler.OnBeforeResourceLoad += RequestHandler_OnBeforeResourceLoad;
            // OnLoadEnd is what sends the page its startup data. It is registered before LoadUrl
            // so that the first page load is not missed.
            this.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            // LoadModule is called by the page's script (see its comment), under its own name.
            this.Chromium.GlobalObject.AddFunction("LoadModule").Execute += (s, e) =>
                LoadModule(e.Arguments[0].StringValue, e.Arguments.Length > 1 ? e.Arguments[1].StringValue : null);
            // Relative path to the settings page. The page's own scripts later call LoadModule,
            // PAGE.getPageData, LoadJS and Pub.alert, so those functions must exist in it.
            this.LoadUrl("ui/Setting/index.html");
        }

        /// <summary>
        /// Suppresses in-browser popups and hands the target URL to CheckData.OpenBrowser, so links
        /// that would open a new window go outside this form.
        /// </summary>
        private void frmSetting_LoadBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // In CEF, a true return value from OnBeforePopup cancels the popup. It is set
                // first, so the popup stays cancelled even if opening the URL throws.
                e.SetReturnValue(true);

                // With an empty or null target nothing is opened, but the popup is still
                // cancelled.
                if (!String.IsNullOrEmpty(e.TargetUrl))
                {
                    CheckData.OpenBrowser(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a failure here does not propagate back
                // into the browser callback.
                LogHelper.Log("frmSetting_LoadBeforePopup error!" + ex.ToString());
            }
        }

        /// <summary>
        /// js调用此函数
        /// </summary>
        /// <param name="module"></param>
        /// <param name="parms"></param>
        public void LoadModule(string module, string parms = null)
        {
            try
            {
                // Empties JsSetting before every module switch, so the page sees only the bridges
                // of the module just chosen. For example, going from operator_group to label
                // leaves JsLabelObject and drops OperatorGroupObject. If access is denied,
                // JsSetting stays empty.
                Chromium.GlobalObjectForFrame("JsSetting").Clear();

                // String.Compare with two strings is case-sensitive, and the chain stops at the
                // first match. A null module fails each Compare and then throws at the StartsWith
                // test below; that exception is caught and logged.
                if (String.Compare(module, GetLocalizedText(37756)) == 0)
                {
                    // Each guarded branch tests one EnumOperatorPermission bit against
                    // Config.Permission. The bridge is added before LoadJs, so the module script
                    // finds its object under JsSetting as soon as it runs.
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit10))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(37782), new JsCompanyObject(this));
                        LoadJs(GetLocalizedText(37808));
                    }
                    else
                    {
                        // On denial, no script is loaded. The page only gets Pub.alert with the
                        // default text from GetDefaultScriptArg.
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, GetLocalizedText(37860)) == 0)
                {
                    // This branch has no permission check; any operator can open it.
                    Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(37880), new JsPersonalObject(this));
                    LoadJs(GetLocalizedText(37908));
                }
                else if (String.Compare(module, "operator_group") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit11))
                    {
                        // The name the script sees here is the literal OperatorGroupObject, which
                        // differs from the type name JsOperatorGroupObject.
                        Chromium.GlobalObjectForFrame("JsSetting").Add("OperatorGroupObject", new JsOperatorGroupObject(this));
                        LoadJs(GetLocalizedText(38022));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, "operator_role") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit12))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add("JsOperatorRoleObject", new JsOperatorRoleObject(this));
                        LoadJs(GetLocalizedText(38124));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, GetLocalizedText(38162)) == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit13))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(38196), new JsSecuritySetting(this));
                        LoadJs(GetLocalizedText(38238));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (module.StartsWith(GetLocalizedText(38284)))
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit14))
                    {
                        if (String.Compare(module, GetLocalizedText(38284)) == 0)
                        {
                            // Registers twelve bridges at once, under names from the string table
                            // or literals. All of them are visible to the single script loaded at
                            // the end of this block.
                            Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(38314), new JsWebPluginObject(this));
                            Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(38344), new JsWeChatMediaObject(this));
                            Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(38378), new JsWeChatProgramObject(this));
                            Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(38416), new JsWeChatManagementObject(this));
                            Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(38460), new JsWeChatMassObject(this));
                            Chromium.GlobalObjectForFrame("JsSetting").Add("WCWXAddressBookObject", new JsWeChatAddressBookObject(this));
                            Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(38538), new JsWeChatTranspondObject(this));
                            Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(38580), new JsWeChatSettingObject(this));
                            Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(38618), new JsWeChatDataAnalysisObject(this));
                            Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(38666), new BrowserBridge2(this));
                            // Same name and type as in the messagesetting branch, so scripts in
                            // either module reach the same kind of bridge under
                            // WCMessageSettingObject.
                            Chromium.GlobalObjectForFrame("JsSetting").Add("WCMessageSettingObject", new JsWeChatMessageObject(this));
                            Chromium.GlobalObjectForFrame("JsSetting").Add("JsMessageObject", new JsSMSObject(this));
                            LoadJs(GetLocalizedText(38688));
                        }
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, "fastreply") == 0)
                {
                    // Neither fastreply nor autoreply checks a permission bit before registering
                    // its bridge.
                    Chromium.GlobalObjectForFrame("JsSetting").Add("JsFastReplyObject", new JsFastReplyObject(this));
                    LoadJs(GetLocalizedText(38976));
                }
                else if (String.Compare(module, "autoreply") == 0)
                {
                    Chromium.GlobalObjectForFrame("JsSetting").Add("JsAutoReplyObject", new JsAutoReplyObject(this));
                    LoadJs(GetLocalizedText(39070));
                }
                //智能关键词
                else if (String.Compare(module, "keyword") == 0)
                {
                    // Registered as JsAutoKeywordObject, but the type is MainJsObject from the
                    // JsFunction namespace, not a type named after keywords.
                    Chromium.GlobalObjectForFrame("JsSetting").Add("JsAutoKeywordObject", new WCClient.Forms.JsFunction.MainJsObject(this));
                    // When parms is null or empty, only the base script path is sent. Otherwise a
                    // separator from the string table and parms are appended to that path.
                    LoadJs(GetLocalizedText(39168) + (String.IsNullOrEmpty(parms) ? "" : GetLocalizedText(18730) + parms));
                }
                else if (String.Compare(module, "allot") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit17))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add("AllotObject", new JsAllotObject(this));
                        LoadJs(GetLocalizedText(39266));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, "invite") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit18))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add("JsInviteObject", new JsInviteObject(this));
                        LoadJs(GetLocalizedText(39354));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                // 标签设置
                else if (String.Compare(module, "label") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit19))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add("JsLabelObject", new JsLabelObject(this));
                        LoadJs(GetLocalizedText(39432));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                // 名片页
                else if (String.Compare(module, "customer") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit20))
                    {
                        // Name and type differ here: the script sees CustomerInformationObject for
                        // a JsCustomerObject.
                        Chromium.GlobalObjectForFrame("JsSetting").Add("CustomerInformationObject", new JsCustomerObject(this));
                        LoadJs(GetLocalizedText(39520));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, "robot") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit21))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add("JsRobotObject", new JsRobotObject(this));
                        LoadJs(GetLocalizedText(39602));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, GetLocalizedText(39642)) == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit22))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(39666), new JsKnowledgeObject(this));
                        LoadJs(GetLocalizedText(39696));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, GetLocalizedText(39746)) == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit30))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(39768), new JsWorkOrderSettingObject(this));
                        LoadJs(GetLocalizedText(39812));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, "antisetting") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit33))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add("JsAntiSetting", new JsAntiSetting(this));
                        LoadJs(GetLocalizedText(39916));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, "chat_rule") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit37))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add("JsChatRuleObject", new JsChatRuleObject(this));
                        LoadJs(GetLocalizedText(40012));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                //消息设置
                else if (String.Compare(module, "messagesetting") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit38))
                    {
                        // Registers the same bridge the web-plugin bundle adds, but behind its own
                        // permission bit, Bit38.
                        Chromium.GlobalObjectForFrame("JsSetting").Add("WCMessageSettingObject", new JsWeChatMessageObject(this));
                        LoadJs(GetLocalizedText(40058));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, GetLocalizedText(40102)) == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit39))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(40118), new JsEvaluateSettingObject(this));
                        LoadJs(GetLocalizedText(40160));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, GetLocalizedText(16082)) == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit40))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(40202), new JsSurveyFormObject(this));
                        LoadJs(GetLocalizedText(40234));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, "workorder") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit41))
                    {
                        // The key is workorder, but the bridge is JsWorkTimeObject under Bit41.
                        // The work-order settings bridge sits in the earlier branch guarded by
                        // Bit30.
                        Chromium.GlobalObjectForFrame("JsSetting").Add("JsWorkTimeObject", new JsWorkTimeObject(this));
                        LoadJs(GetLocalizedText(40312));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, "appraise") == 0)
                {
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit42))
                    {
                        Chromium.GlobalObjectForFrame("JsSetting").Add("WCAppraiseObject", new JsAppraiseObject(this));
                        LoadJs(GetLocalizedText(40398));
                    }
                    else
                    {
                        ShowAlert(GetDefaultScriptArg());
                    }
                }
                else if (String.Compare(module, "chat_distribution") == 0)
                {
                    // Neither chat_distribution nor the branch after it checks a permission bit. A
                    // key matching no branch at all leaves JsSetting empty and changes nothing on
                    // the page.
                    Chromium.GlobalObjectForFrame("JsSetting").Add("JsChatDisObject", new JsChatDisObject(this));
                    LoadJs(GetLocalizedText(40488));
                }
                else if (String.Compare(module, GetLocalizedText(40532)) == 0)
                {
                    Chromium.GlobalObjectForFrame("JsSetting").Add(GetLocalizedText(40554), new JsSensitiveObject(this));
                    LoadJs(GetLocalizedText(40584));
                }
            }
            catch (Exception ex)
            {
                // Failures in string lookup, permission checks or script execution are only
                // logged. The page gets no alert and no script, and keeps whatever it showed
                // before.
                LogHelper.Log("LoadModule:" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs the page's Pub.alert in the browser, with the message placed inside a single-quoted
        /// JavaScript literal. Used for the permission-denied paths in LoadModule.
        /// </summary>
        private void ShowAlert(string message)
        {
            Chromium.ExecuteJavascript("Pub.alert('" + message + "');");
        }

        private void LoadJs(string js)
        {
            // The path is escaped with JavaScriptStringEncode, so quotes or backslashes in it
            // cannot end the single-quoted literal early. The page's LoadJS function does the
            // actual loading.
            Chromium.ExecuteJavascript(/*gjs*/"LoadJS('" + HttpUtility.JavaScriptStringEncode(js) + "');");
        }

        /// <summary>
        /// Hooked to the form's Load event in InitializeComponent, so it runs once when the window
        /// first loads.
        /// </summary>
        private void frmSetting_Load(object sender, EventArgs e)
        {
            // The custom system-menu item is added only for these three account IDs. Choosing it
            // is picked up in WndProc, which opens DevTools.
            if (Config.AccountID == 100000 || Config.AccountID == 100162 || Config.AccountID == 100005)
            {
                SystemMenuHelper.AddMenuItems(this);
            }
        }

        /// <summary>
        /// For URLs with either prefix, returns a new handler that serves responseData through the
        /// three callbacks below. Returning null for everything else lets the browser load those
        /// URLs in its usual way.
        /// </summary>
        private void RequestHandler_GetResourceHandler(object sender, CfxGetResourceHandlerEventArgs e)
        {
            if (e.Request.Url.StartsWith(GetLocalizedText(40776)) || e.Request.Url.StartsWith(GetLocalizedText(40822)))
            {
                // A separate handler per request. Its instance becomes the sender key in
                // readOffsets, so parallel responses keep separate read positions.
                CfxResourceHandler handler = new CfxResourceHandler();
                handler.ProcessRequest += new CfxProcessRequestEventHandler(ResourceHandler_ProcessRequest);
                handler.GetResponseHeaders += new CfxGetResponseHeadersEventHandler(ResourceHandler_GetResponseHeaders);
                handler.ReadResponse += new CfxReadResponseEventHandler(ResourceHandler_ReadResponse);
                e.SetReturnValue(handler);
            }
            else
            {
                e.SetReturnValue(null);
            }
        }

        /// <summary>
        /// Read position for each active resource handler, keyed by the handler that raised the
        /// callback. Each access is wrapped in a lock on the dictionary. An entry is removed once
        /// its handler has read to the end.
        /// </summary>
        private readonly Dictionary<object, int> readOffsets = new Dictionary<object, int>();

        /// <summary>
        /// The data is already in memory, so the request is marked ready at once. The true result
        /// tells CEF this handler will serve the request.
        /// </summary>
        private void ResourceHandler_ProcessRequest(object sender, CfxProcessRequestEventArgs e)
        {
            e.Callback.Continue();
            e.SetReturnValue(true);
        }

        private void ResourceHandler_ReadResponse(object sender, CfxReadResponseEventArgs e)
        {
            // Copied once into a local, so the length check and the copy below use the same array
            // even if the field is reassigned in between.
            byte[] outdata = responseData;
            int offset;
            // On the first read for a handler there is no entry, so TryGetValue leaves offset at
            // 0.
            lock (readOffsets) { readOffsets.TryGetValue(sender, out offset); }
            // Example with a 10000-byte body and BytesToRead of 4096: reads return 4096, 4096,
            // then 1808 bytes. On the fourth call count is 0 and the response ends.
            int count = Math.Min(e.BytesToRead, outdata.Length - offset);
            if (count <= 0)
            {
                // Dropping the entry at the end keeps the dictionary from growing with finished
                // handlers. Returning false with zero bytes tells CEF there is no more data.
                lock (readOffsets) { readOffsets.Remove(sender); }
                e.BytesRead = 0;
                e.SetReturnValue(false);
                return;
            }
            // Copies from the managed array into the native buffer CEF supplies, starting at this
            // handler's current offset.
            Marshal.Copy(outdata, offset, e.DataOut, count);
            e.BytesRead = count;
            // The offset is only advanced after a successful copy, so the next call continues
            // right after the bytes just delivered.
            lock (readOffsets) { readOffsets[sender] = offset + count; }
            e.SetReturnValue(true);
        }

        private void ResourceHandler_GetResponseHeaders(object sender, CfxGetResponseHeadersEventArgs e)
        {
            // The reported length equals the whole buffer, so CEF expects exactly that many bytes
            // across all ReadResponse calls. The MIME type comes from the string table.
            e.ResponseLength = responseData.Length;
            e.Response.MimeType = GetLocalizedText(40870);
            e.Response.Status = 200;
        }

        /// <summary>
        /// For the two image URL prefixes, makes sure a local copy exists before the request goes
        /// ahead. The file is downloaded into Config.CacheImageDir and registered in
        /// Chromium.WebResources under the original URL. If the local file cannot be turned into a
        /// resource, an embedded fallback image is registered instead. Other URLs pass straight
        /// through to Continue.
        /// </summary>
        private void RequestHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                string url = e.Request.Url;
                if (url.StartsWith(GetLocalizedText(40776)) || url.StartsWith(GetLocalizedText(40822)))
                {
                    // Skipping URLs already registered avoids downloading again. It also prevents
                    // Dictionary.Add from throwing on a duplicate key.
                    if (!Chromium.WebResources.ContainsKey(url))
                    {
                        string filename = DownLoadFile.DownloadMPImage(url, Config.CacheImageDir);
                        // If the download produced no file on disk, nothing is registered and the
                        // request goes on to the network as usual.
                        if (File.Exists(filename))
                        {
                            WebResource resource = Chromium.GetLocalFile(filename);
                            if (resource == null)
                            {
                                // Fallback for when GetLocalFile returns null: an image from the
                                // embedded resources, with a MIME type from the string table.
                                resource = Chromium.GetWebResourceFromImage(WCClient.Properties.Resources.qXL0ps6R88(), GetLocalizedText(18646));
                            }
                            Chromium.WebResources.Add(url, resource);
                        }
                    }
                }

                // Lets the request proceed after any caching above, whether or not a resource was
                // registered.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetLocalizedText(18934) + ex.ToString());
            }
        }

        /// <summary>
        /// Sends the page its startup data once the main document has loaded. The data is one JSON
        /// object of Config values, cached groups and operators, and permission strings derived
        /// from the account and the operator's role.
        /// </summary>
        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Load end fires for every frame, including iframes. Only the main frame gets the
                // data, so the page receives it once per navigation.
                if (!e.Frame.IsMain)
                {
                    return;
                }

                // The key names here are the property names the page script reads; renaming one
                // breaks the page-side lookup.
                JObject o = new JObject();
                o.Add("sysTitle", AppSettingsHost.IconProvider.AppTitle);
                o.Add("sysVersion", AppSettingsHost.IconProvider.Version);
                o.Add("staffid", Config.AccountID);
                o.Add("userid", Config.OperatorID);
                o.Add("staffname", Config.OperatorName);
                o.Add(GetLocalizedText(7816), Config.GroupID);
                o.Add("ServerURL", Config.ServerURL);
                o.Add(GetLocalizedText(27928), Config.WebURL);
                o.Add("StaticHost", Config.StaticHost);
                o.Add("desDomain", Config.ServerDomain);
                o.Add("uploadVer", Config.UploadURL);
                o.Add("styleVer", Config.StyleURL);
                o.Add("facepath", Config.FaceURL);
                o.Add("avatarPath", Config.AvatarURL);
                o.Add("Avatar", Config.Avatar);
                // JToken.FromObject turns the whole UserSetting object into a nested JSON object
                // rather than a string.
                o.Add("jsAliwangwang", JToken.FromObject(Config.UserSetting));
                o.Add("WeChatMode", Config.WeChatMode);
                o.Add("NoShieldTencent", Config.ShieldTencent);
                // The account permission value is converted by PermissionHelper into the string
                // form the page expects under jsAKey.
                o.Add("jsAKey", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                o.Add("MPHost", Config.MPHost);
                o.Add("WeChatHost", Config.WeChatHost);
                o.Add(GetLocalizedText(28016), Config.WeiboHost);
                o.Add("SMSHost", Config.SMSHost);
                o.Add("QYHost", Config.QYHost);

                // When the cache returns null lists, the page gets JSON null instead of an
                // exception from JToken.FromObject.
                List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                o.Add(GetLocalizedText(40958), groups == null ? null : JToken.FromObject(groups));
                List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                o.Add(GetLocalizedText(7988), operators == null ? null : JToken.FromObject(operators));

                // The role is looked up by a string-table prefix plus Config.RoleID. If no role is
                // cached, all three role permission strings are sent as empty strings.
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>(GetLocalizedText(12308) + Config.RoleID, "");
                o.Add("jsOpKey", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                o.Add("jsGzhKey", role == null ? "" : PermissionHelper.GetGZHPermissionString(role.permission1));
                o.Add("jsXcxKey", role == null ? "" : PermissionHelper.GetXCXPermissionString(role.permission2));

                // The object is serialized compactly and escaped, then passed to PAGE.getPageData
                // as one single-quoted string argument. The rest of the call after the argument
                // comes from the string table.
                this.ExecuteJavascript("PAGE.getPageData('" + HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(o, Formatting.None)) + GetLocalizedText(500));
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmSetting_LoadOnLoadEnd:" + ex.ToString());
            }
        }

        /// <summary>
        /// The base handler runs first so normal window messages are unaffected. Only a system-menu
        /// command carrying the custom item id from SystemMenuHelper opens DevTools.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == SystemMenuHelper.WmSysCommand && (int)m.WParam == SystemMenuHelper.CustomItemId)
            {
                Chromium.ShowDevTools();
            }
        }

        #region 后端调用数据逻辑
        /// <summary>
        /// 获取 设置数据
        /// </summary>	    
        /// <returns>数据格式</returns>
        public string GetSettings(List<SettingParam> parms, long groupid = 1)
        {
            // All settings calls post to the same wxbb-setting endpoint. The server tells them
            // apart by the action name passed as HttpGetData's second argument, here post.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(/*groupid*/"groupid", groupid.ToString());
            parameters.Add("data", JsonConvert.SerializeObject(parms, Formatting.None));
            // The tick count differs on each call, which gives every request a distinct URL for
            // the same uid.
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            // Returns the raw response text. GetParam parses it for the status flag and the plist
            // array.
            return RequestCommon.HttpGetData(url, /*post*/"post", parameters);
        }

        /// <summary>
        /// 获取 设置数据 直属领导
        /// </summary>	    
        /// <returns>数据格式</returns>
        public string GetLMSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(/*groupid*/"groupid", groupid.ToString());
            parameters.Add("data", JsonConvert.SerializeObject(parms, Formatting.None));
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            // Identical to GetSettings except for the post_lm action.
            return RequestCommon.HttpGetData(url, /*post_lm*/"post_lm", parameters);
        }

        /// <summary>
        /// 获取 设置数据 渠道成员
        /// </summary>	    
        /// <returns>数据格式</returns>
        public string GetChannelSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(/*groupid*/"groupid", groupid.ToString());
            parameters.Add("data", JsonConvert.SerializeObject(parms, Formatting.None));
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            // Identical to GetSettings except for the post_qd action.
            return RequestCommon.HttpGetData(url, /*post_qd*/"post_qd", parameters);
        }
        /// <summary>
        /// 获取 设置数据 机器人
        /// </summary>	    
        /// <returns>数据格式</returns>
        public string GetRobotSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(/*groupid*/"groupid", groupid.ToString());
            parameters.Add("data", JsonConvert.SerializeObject(parms, Formatting.None));
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            // Identical to GetSettings except for the post_jqr action.
            return RequestCommon.HttpGetData(url, /*post_jqr*/"post_jqr", parameters);
        }

        public string GetKeywordReplySettings(int accessway = 0)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // Sends only accessway, with no groupid or data fields. The default 0 is sent as the
            // text 0.
            parameters.Add("accessway", accessway.ToString());
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "post_keyreply", parameters);
        }

        /// <summary>
        /// 修改 设置数据
        /// </summary>
        /// <param name="parms">param:value</param>
        /// <param name="groupid">可不写，写0与1效果相同</param>
        /// <returns></returns>
        public string UpdateSettings(List<object> parms, long groupid = 1)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(/*groupid*/"groupid", groupid.ToString());
            // Unlike the Get*Settings helpers, the JSON here is URL-encoded before being added.
            // For example, a value containing & is sent as %26. The action is post_del.
            parameters.Add("data", System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(parms, Formatting.None)));
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*post_del*/"post_del", parameters);
        }

        /// <summary>
        /// 获取分配客服列表
        /// </summary>
        /// <returns></returns>
        public string GetAllotOperatorList()
        {
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            // No parameters. The action name comes from the string table.
            return RequestCommon.HttpGetData(url, GetLocalizedText(41458));
        }

        /// <summary>
        /// 在param表中查找符合条件的参数
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public SettingParam GetParam(SettingParam param)
        {
            // Fetches a single setting. The parameter is wrapped in a one-element list and group 1
            // is queried through GetSettings.
            List<SettingParam> parms = new List<SettingParam>();

            parms.Add(param);
            string d1 = GetSettings(parms, 1);
            // A response equal to this string-table text is treated as no result, and parsing is
            // skipped.
            if (String.Compare(GetLocalizedText(25788), d1) == 0)
            {
                return null;
            }
            // The non-generic DeserializeObject gives a JObject for a JSON object. The status flag
            // is read from it under a string-table key, and a false flag means null.
            object d2 = JsonConvert.DeserializeObject(d1);
            JObject jBuzz = d2 as JObject;
            if (!CheckData.Check_Bool(jBuzz[GetLocalizedText(25814)]))
            {
                return null;
            }
            // Parses the plist array and returns the first entry whose paramname matches exactly.
            // If nothing matches, Find returns null; with duplicate names, the earliest one wins.
            List<SettingParam> settings = JsonConvert.DeserializeObject<List<SettingParam>>(jBuzz[/*plist*/"plist"].ToString());
            if (settings != null)
            {
                return settings.Find(delegate(SettingParam a) { return String.Compare(a.paramname, param.paramname) == 0; });
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 生成Json 其值为param:value格式
        /// </summary>
        /// <param name="pnames"></param>
        /// <param name="pvalues"></param>
        /// <returns></returns>
        public JObject ParamsToJObject(List<SettingParam> pnames, List<SettingParam> pvalues)
        {
            // Builds one JSON property per requested name, taking its value from pvalues when
            // present and an empty string otherwise. Example: names a and b with values only for a
            // give {a: value-of-a, b: ""}. A null pvalues makes every value empty; a repeated name
            // simply writes the same key again.
            JObject jobj = new JObject();

            foreach (SettingParam item in pnames)
            {
                SettingParam temp = pvalues == null ? null : pvalues.Find(a => String.Compare(a.paramname, item.paramname) == 0);
                jobj[item.paramname] = temp != null ? temp.paramvalue : "";
            }
            return jobj;
        }

        /// <summary>
        /// 微云 绑定 解绑 添加 编辑
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string BindMiYun(JObject obj)
        {
            // The four MiYun helpers share this shape: one URL-encoded JSON data field posted to
            // wxbb-setting. Only the action name differs: posts, canlPost, bindPostadd or
            // bindPostcancel.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(/*data*/"data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*posts*/"posts", parameters);
        }

        public string CancelBindMiYun(JObject obj)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(/*data*/"data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*canlPost*/"canlPost", parameters);
        }

        public string LoadMiYunBind()
        {
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            // Uses the overload without a parameter dictionary. The account is identified through
            // uid in the URL.
            return RequestCommon.HttpGetData(url, /*loadPost*/"loadPost");
        }

        public string MiYunBindAdd(JObject obj)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(/*data*/"data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*bindPostadd*/"bindPostadd", parameters);
        }

        public string MiYunBindCancel(JObject obj)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(/*data*/"data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*bindPostcancel*/"bindPostcancel", parameters);
        }

        /// <summary>
        /// 载入可用应用
        /// </summary>
        /// <returns></returns>
        public string LoadAppList()
        {
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*loadAppList*/"loadAppList");
        }

        public string DelApp(string appkey)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // The app key is stored under a key taken from the string table. EditApp uses the same
            // key, so both address an app the same way.
            parameters.Add(GetLocalizedText(41662), appkey);
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*deleteApp*/"deleteApp", parameters);
        }

        public string AddApp(string appname, string appurl)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // appname and appurl are added as given, without URL encoding, unlike the JSON data
            // fields elsewhere.
            parameters.Add(/*appname*/"appname", appname);
            parameters.Add(/*appurl*/"appurl", appurl);
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*addApp*/"addApp", parameters);
        }

        public string EditApp(string appkey, string appname, string appurl)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(GetLocalizedText(41662), appkey);
            parameters.Add("appname", appname);
            parameters.Add("appurl", appurl);
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*editApp*/"editApp", parameters);
        }

        /// <summary>
        /// 载入可绑定公众平台
        /// </summary>
        /// <returns></returns>
        public string LoadMPBind()
        {
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            // Action loadMpBind. LoadMPs below hits the same endpoint with wxbb_loadmps, despite
            // the identical summary.
            return RequestCommon.HttpGetData(url, /*loadMpBind*/"loadMpBind");
        }

        /// <summary>
        /// 载入可绑定公众平台
        /// </summary>
        /// <returns></returns>
        public string LoadMPs()
        {
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*wxbb_loadmps*/"wxbb_loadmps");
        }

        /// <summary>
        /// 载入可绑定平台
        /// </summary>
        /// <returns></returns>
        public string LoadAllBind()
        {
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*loadAllBind*/"loadAllBind");
        }

        /// <summary>
        /// 载入可绑定微博授权帐号
        /// </summary>
        /// <returns></returns>
        public string LoadWBBind()
        {
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*loadWbBind*/"loadWbBind");
        }

        /// <summary>
        /// 查看黑名单
        /// </summary>
        /// <returns></returns>
        public string LoadBlackList()
        {
            string url = Config.ServerURL + "wxbb/Account/wxbb-setting?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, /*loadblackList*/"loadblackList");
        }

        /// <summary>
        /// 微信接口 请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // A null obj adds the data key with a null value rather than leaving the key out.
            parameters.Add(/*data*/"data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            // Uses the webchat endpoint on ServerURL rather than wxbb-setting; no access token is
            // attached.
            string url = Config.ServerURL + /*webchat*/"webchat?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, parameters, file);
        }

        /// <summary>
        /// 公众平台 带AccessToken 请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // The token is fetched first, passing true to GetMPAccessToken. Without a token, an
            // empty string is returned and no request is made.
            TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(true);

            if (tokenItem == null)
            {
                return "";
            }

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            // Goes to MPHost over plain http, with the token appended to the query after uid and
            // t.
            String url = /*http://*/"http://" + Config.MPHost + /*wxbb*/"wxbb?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + /*access_token*/"&access_token=" + tokenItem.token;
            return RequestCommon.HttpGetData(url, act, parameters, file);
        }

        /// <summary>
        /// 小程序-公众平台 请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatProgramHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            // Path and query start come from the string table. Config.AccountID is appended
            // directly, so that text must end where the uid value begins.
            String url = Config.ServerURL + GetLocalizedText(41878) + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, parameters, file);
        }

        /// <summary>
        /// 小程序 公众平台 带AccessToken 请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            // Same token handling as WeChat_Token_HttpRequest. Only the path differs: wxbb/xcx
            // instead of wxbb.
            TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(true);

            if (tokenItem == null)
            {
                return "";
            }

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            String url = /*http://*/"http://" + Config.MPHost + /*wxbb/xcx*/"wxbb/xcx?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + /*access_token*/"&access_token=" + tokenItem.token;
            return RequestCommon.HttpGetData(url, act, parameters, file);
        }


        /// <summary>
        /// 微信接口 (公众平台、企业号) 带AccessToken 请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            TokenItem tokenItem = SettingCacheManager.GetWAccessToken(true);

            if (tokenItem == null)
            {
                return "";
            }

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            String url = /*http://*/"http://" + Config.WeChatHost + "/wxbb/weibo/skd/" + method + /*?uid=*/"?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + /*&access_token=*/"&access_token=" + tokenItem.token;
            return RequestCommon.HttpGet(url, act, parameters, file);
        }

        /// <summary>
        /// 微博接口请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatWbHttpRequest(string act, JObject obj, string file = "")
        {
            // Weibo token, but the request goes to the wbapi endpoint on ServerURL, using
            // HttpGetData.
            TokenItem tokenItem = SettingCacheManager.GetWeiboAccessToken(true);

            if (tokenItem == null)
            {
                return "";
            }

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(/*data*/"data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            String url = Config.ServerURL + /*wbapi*/"wbapi?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + /*&access_token=*/"&access_token=" + tokenItem.token;
            return RequestCommon.HttpGetData(url, act, parameters, file);
        }

        /// <summary>
        /// 微博 带AccessToken 请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChat_Token_WbHttpRequest(string act, JObject obj, string file = "")
        {
            TokenItem tokenItem = SettingCacheManager.GetWeiboAccessToken(true);

            if (tokenItem == null)
            {
                return "";
            }

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            // Besides uid and token, this URL carries loginLog with the operator id, and it is
            // sent through HttpGet.
            String url = "http://" + Config.WeiboHost + "/wxbb/weibo/skd/api/rest/index?uid=" + Config.AccountID + "&loginLog=" + Config.OperatorID + "&t=" + DateTime.Now.Ticks + /*&access_token=*/"&access_token=" + tokenItem.token;
            return RequestCommon.HttpGet(url, act, parameters, file);
        }

        /// <summary>
        /// 带accesstoken访问，只供短信使用
        /// </summary>
        /// <param name="api">主要api</param>
        /// <param name="act"></param>
        /// <param name="dicdata"></param>
        /// <param name="uploadfile"></param>
        /// <returns></returns>
        public string ClientSmsHttpRequest(string api, string act, Dictionary<string, string> dicdata, string uploadfile = "")
        {
            // Unlike the JSON helpers, dicdata is passed to HttpGet unchanged, so callers build
            // and encode the fields themselves. Without an SMS token, an empty string is returned.
            TokenItem tokenitem = SettingCacheManager.GetSMSAccessToken(true);

            if (tokenitem == null)
            {
                return "";
            }

            String url = /*http://*/"http://" + Config.SMSHost + "/wxbb/weibo/skd/" + api + /*?uid=*/"?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + /*&access_token=*/"&access_token=" + tokenitem.token;

            return RequestCommon.HttpGet(url, act, dicdata, uploadfile);
        }


        /// <summary>
        /// 客服端访问
        /// </summary>
        /// <param name="api"></param>
        /// <param name="act"></param>
        /// <param name="dicdata"></param>
        /// <returns></returns>
        public string ClientHttpRequest(string api, string act, Dictionary<string, string> dicdata)
        {
            // No token. api is inserted after wxbb/. For example, Account/wxbb-setting gives the
            // same URL the settings helpers build.
            String url = Config.ServerURL + "wxbb/" + api + "?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, dicdata);
        }

        /// <summary>
        /// 带token验证的
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public WCClient.Code.Common.HttpResult Http_Qy_Post(string cmd, JObject data = null)
        {
            // Returns null instead of an empty string when no QY token is available, so callers
            // must check for null.
            TokenItem tokenitem = SettingCacheManager.GetQYAccessToken(true);

            if (tokenitem == null)
            {
                return null;
            }

            WCClient.Code.Common.HttpResult rs = null;

            WCClient.Code.Common.AdvHttpHelper oHttp = new WCClient.Code.Common.AdvHttpHelper();
            // Account id, token and operator id travel as x- headers rather than in the query. The
            // HTTP method comes from the string table, redirects are not followed, and both
            // directions use UTF-8.
            WCClient.Code.Common.HttpItem item = new WCClient.Code.Common.HttpItem()
            {
                URL = /*http://*/"http://" + Config.QYHost + /*/wxbb*/"/wxbb/" + cmd,
                Method = GetLocalizedText(42142),
                PostDataType = WCClient.Code.Common.PostDataType.String,
                Accept = "text/html, application/xhtml+xml, */*",
                ContentType = /*application/x-www-form-urlencoded*/"application/x-www-form-urlencoded",
                ResultType = WCClient.Code.Common.ResultType.String,
                Allowautoredirect = false,
                Encoding = System.Text.Encoding.UTF8,
                PostEncoding = System.Text.Encoding.UTF8,
                Header = new WebHeaderCollection()
                {
                    { "x-uid", Config.AccountID.ToString() },
                    { "x-access-token", tokenitem.token },
                    { "x-login-log", Config.OperatorID.ToString() }
                }
            };

            if (data != null)
            {
                // When data is given, it becomes the post body as compact JSON, not URL-encoded.
                // With null data, no body is set.
                item.Postdata = JsonConvert.SerializeObject(data, Formatting.None);
            }

            // The HttpResult is returned as received; this method does not check its status.
            rs = oHttp.GetHtml(item);

            return rs;
        }

        public string NetVerify(String host)
        {
            // Sends the NetVerify action to the same REST path WeChat_Token_WbHttpRequest uses,
            // but on the given host and without a token or parameters.
            string uApi = /*http://*/"http://" + host + /*/wxbb/weibo/skd/api/rest/index?uid=*/"/wxbb/weibo/skd/api/rest/index?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(uApi, /*NetVerify*/"NetVerify", null);
        }
        #endregion

        /// <summary>
        /// 显示调试开发工具
        /// </summary>
        public void ShowDev()
        {
            // The same DevTools window that WndProc opens from the system menu, reachable here by
            // callers holding the form, such as the bridge objects.
            Chromium.ShowDevTools();
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only managed components are released here. The base WinFormium Dispose then
                // handles the browser.
                if (components != null) components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The form starts maximized and centered. Its minimum size is larger than the initial
        /// client size, so restoring the window keeps it at least 1360 by 760. Name and Text come
        /// from the same string-table entry.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1342, 713);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(1360, 760);
            this.Name = GetLocalizedText(42208);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = GetLocalizedText(42208);
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmSetting_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Every string-table lookup in this form goes through this method. The integer id is
        /// passed to ResourceLookup unchanged.
        /// </summary>
        private static string GetLocalizedText(int id)
        {
            return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        private static string GetDefaultScriptArg()
        {
            // The value is cast with as, so a non-string result becomes null. It is used as the
            // permission-denied alert text in LoadModule.
            return AppContextProvider.RuntimeHelper.vrJq5RSKZK() as string;
        }
    }
}
