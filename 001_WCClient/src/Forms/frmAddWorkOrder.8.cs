/*
 * Hosts a browser page in a single shared window where the operator fills in and submits a work
 * order for a chat session or a chat contact. The constructor registers three page-callable
 * functions and loads the add-work-order route once the browser exists. When the main frame
 * finishes loading, LoadPageData pushes configuration, cached lists and the current title and
 * content to the page. CreateWorkOrder records which item the order is for, and the creatematter
 * callback later reads that state to build the request. Uploads, submission and page data loading
 * run on thread-pool threads and marshal their results back through BeginInvoke.
 */
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Forms
{
    public class frmAddWorkOrder : Formium
    {
        /// <summary>
        /// Created on first access to Instance; a user close hides rather than disposes the window,
        /// so later calls get the same window and its loaded page.
        /// </summary>
        private static frmAddWorkOrder sharedInstance;
        private IContainer components = null;
        /// <summary>
        /// Set by CreateWorkOrder and read by the creatematter callback: for the wchat kind it
        /// holds two '|'-separated parts, otherwise a session ID used as a cache lookup key.
        /// </summary>
        private String selectedItem;
        private EnumSelectedKind selectedKind;
        /// <summary>
        /// Title and Content are kept so LoadPageData can send them again if the page loads after
        /// CreateWorkOrder ran.
        /// </summary>
        private string Title;
        private string Content;
        /// <summary>
        /// The form object sent by the page, extended with visitorid, sessionid and accessway
        /// before being flattened into request parameters.
        /// </summary>
        private JObject JWorkOrder;

        public static frmAddWorkOrder Instance
        {
            get
            {
                if (sharedInstance == null)
                {
                    sharedInstance = new frmAddWorkOrder();
                }
                return sharedInstance;
            }
        }

        public frmAddWorkOrder()
        {
            InitializeComponent();

            // Functions added here can be called by page scripts under these names; each call's
            // arguments arrive in CfrV8HandlerExecuteEventArgs.
            JSObject globalObject = Chromium.GlobalObject;
            globalObject.AddFunction("file").Execute += JavaScriptCallback_OpenFile;
            globalObject.AddFunction("creatematter").Execute += JavaScriptCallback_CreateWorkOrder;
            globalObject.AddFunction("formclose").Execute += HideForm;

            // Without dev tools, clearing the menu model leaves an empty context menu, returning
            // true marks menu commands as handled, and returning true from OnDragEnter cancels
            // drags into the page.
            if (AppGlobal.DevToolsEnabled() == false)
            {
                Chromium.ContextMenuHandler.OnBeforeContextMenu += (sender, args) =>
                {
                    args.Model.Clear();
                };

                Chromium.ContextMenuHandler.OnContextMenuCommand += (sender, args) =>
                {
                    args.SetReturnValue(true);
                };

                DragHandler.OnDragEnter += (sender, args) =>
                {
                    args.SetReturnValue(true);
                };
            }

            // OnLoadEnd fires for every frame, so the handler filters for the main frame.
            LoadHandler.OnLoadEnd += new CfxOnLoadEndEventHandler(this.Chromium_OnLoadEnd);

            // Loading waits until the browser is initialized; the query flag and the hash route
            // select the add-work-order view.
            Chromium.IsBrowserInitializedChanged += delegate
            {
                Chromium.Load(Config.IndexFile + "?" + Config.IndexFlag + "#/addworkorder");
            };
        }

        /// <summary>
        /// Shows the window for one item and sends the optional content and title to the page. kind
        /// is cast directly to EnumSelectedKind. Calling again with the same item while the window
        /// is visible does nothing; once it is hidden, the same item opens it again and resends the
        /// fields.
        /// </summary>
        public void CreateWorkOrder(string selected, int kind, string content = null, string title = null)
        {
            try
            {
                if (string.IsNullOrEmpty(selected) || (this.Visible && string.Compare(selected, selectedItem) == 0))
                    return;

                this.Visible = true;
                this.BringToFront();

                selectedItem = selected;
                selectedKind = (EnumSelectedKind)kind;
                Content = content;
                Title = title;

                JObject json = new JObject();
                json.Add("Content", Content);
                json.Add("Title", Title);
                // The page already loaded for this window receives the values at once; if it loads
                // later, LoadPageData sends the same fields.
                ExecuteJavascript("addWorkOrder(" + JsonConvert.SerializeObject(json, Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogHelper.Log("创建表单:" + ex.ToString());
            }
        }

        #region JavaScriptCallback

        /// <summary>
        /// Handles the page's file call: the JSON argument must name a callback, the user picks a
        /// file, the file is size-checked and uploaded, and the callback receives the page's own
        /// object extended with filename, url, Width and Height.
        /// </summary>
        private void JavaScriptCallback_OpenFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                OpenFileDialog ofd = null;
                FileInfo fi = null;
                JObject data = null;
                string successCallBack = string.Empty;

                data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString()); //通过json解析传递的参数

                if (data == null || data["Callback"] == null)
                    return;

                successCallBack = CheckData.Check_String(data["Callback"]);
                if (string.IsNullOrEmpty(successCallBack))
                    return;

                ofd = new OpenFileDialog();
                ofd.Filter = SessionStore.gfNwqOOKSLnSKFoWTT.KdkoyZR2iW();
                if (DialogResult.OK != ofd.ShowDialog())
                    return;

                string fileName = ofd.FileName;
                fi = new FileInfo(fileName);
                // Files above Pic_Size_Max are rejected here; files between Pic_Normal_Size_Max
                // and that limit are compressed before upload, and smaller ones are sent as they
                // are.
                if (fi.Length > Config.Pic_Size_Max)
                {
                    ExecuteJavascript("showExceptionMessage('" + SessionStore.gfNwqOOKSLnSKFoWTT.GTXcb0Ahvc() + "');");
                    return;
                }

                // The upload runs on a thread-pool thread through the delegate's asynchronous
                // BeginInvoke, so the dialog's UI thread is not blocked by the request.
                new Action(() =>
                {
                    try
                    {
                        Size sz = new Size(0, 0);
                        string url = string.Empty, result = string.Empty;
                        byte[] imageByte = null;
                        bool success = false;
                        JObject json = null;

                        sz = CImageLibrary.GetImageSize(fileName);
                        // Appending DateTime.Now.Ticks gives each request URL a different value.
                        url = Config.ServerURL + "/upload?OperatorID=" + Config.AccountID + "&Num=" + DateTime.Now.Ticks;

                        if (fi.Length > Config.Pic_Normal_Size_Max)
                        {
                            imageByte = CImageLibrary.CompressToBytes(fileName, 50);
                            result = RequestCommon.HttpGetData(url, "uploadImage", imageByte, fileName);
                        }
                        else
                        {
                            result = RequestCommon.HttpGetData(url, "uploadImage", fileName);
                        }

                        // An empty response counts as failure; otherwise success needs HasError to
                        // be false.
                        if (string.Compare(string.Empty, result) != 0)
                        {
                            json = JsonConvert.DeserializeObject(result) as JObject;
                            success = !CheckData.Check_Bool(json["HasError"]);
                            if (success)
                            {
                                // The returned file name is stored both bare and prefixed with
                                // UploadURL; the width and height go to the page as strings.
                                data.Add("filename", json["ReturnValue"]["FileName"]);
                                data.Add("url", Config.UploadURL + json["ReturnValue"]["FileName"]);
                                data.Add("Width", sz.Width.ToString());
                                data.Add("Height", sz.Height.ToString());
                            }
                        }

                        // BeginInvoke needs a live window handle, so a form that is disposed or
                        // has no handle gets no result.
                        if (this.IsHandleCreated == false || this.IsDisposed == true)
                            return;

                        this.BeginInvoke(new Action(() =>
                        {
                            if (success)
                                ExecuteJavascript(successCallBack + "(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                            else
                                ExecuteJavascript("showExceptionMessage('" + vt8GGg77CnG5VY2j2L.BkWjmihiHD6XdZBDbY.v4sdAORZG0() + "');");
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("打开文件:" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("打开文件:" + ex.ToString());
            }
        }

        /// <summary>
        /// Handles the page's submit: it adds visitor and channel fields chosen by selectedKind,
        /// hides the window and posts the order in the background.
        /// </summary>
        private void JavaScriptCallback_CreateWorkOrder(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                string[] vids;
                string strTmp = string.Empty, sourceid = string.Empty, visitorid = string.Empty;
                ChatContext context = null;
                WXUser contactUser = null;
                SessionItem sessionItem = null;
                int accessway = 0;

                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;

                JWorkOrder = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString()); //通过json解析传递的参数

                // For example, the selected item "abc|42" gives the chat context key "abc" and
                // contact ID "42"; a contact with Seq 7 yields visitorid "abc_7". If the context
                // or contact is not found, no visitorid is added, but accessway is still set to 3.
                if (selectedKind == EnumSelectedKind.wchat)//如果是微聊
                {
                    vids = selectedItem.Split('|');
                    strTmp = vids[0];
                    sourceid = vids[1];

                    context = GlobalContext.GetChatContext(strTmp);
                    if (context != null)
                    {
                        contactUser = context.GetContactInAll(sourceid) as WXUser;
                        if (contactUser != null)
                        {
                            visitorid = strTmp + "_" + contactUser.Seq;
                            JWorkOrder.Add("visitorid", visitorid);
                        }
                    }

                    JWorkOrder.Add("accessway", 3);
                }
                else
                {
                    // Single quotes are doubled so the ID stays inside the quoted filter literal,
                    // for example a'b becomes a''b.
                    sessionItem = SessionCacheManager.GetCacheModel<SessionItem>("SessionID='" + (selectedItem ?? string.Empty).Replace("'", "''") + "'", "");
                    visitorid = sessionItem.visitorid;

                    JWorkOrder.Add("sessionid", sessionItem.sessionid);
                    JWorkOrder.Add("visitorid", visitorid);

                    // Maps the session's access way to the work-order code: 0 and 1 give 0, 3
                    // gives 1, 4 gives 2, 5 gives 3, 6 gives 5, and anything else, such as 2,
                    // gives 4.
                    switch (sessionItem.accessway)
                    {
                        case 0:
                        case 1:
                            accessway = 0;
                            break;
                        case 3:
                            accessway = 1;
                            break;
                        case 4:
                            accessway = 2;
                            break;
                        case 5:
                            accessway = 3;
                            break;
                        case 6:
                            accessway = 5;
                            break;
                        default:
                            accessway = 4;
                            break;
                    }

                    JWorkOrder.Add("accessway", accessway);
                }

                // The window is hidden before the request, and the outcome is then shown as a tip
                // instead of in the page.
                this.Visible = false;

                new Action(() =>
                {
                    try
                    {
                        Dictionary<string, string> parameters = new Dictionary<string, string>();
                        // Every property value is turned into a string, so nested objects or
                        // arrays are sent as JSON text.
                        foreach (JProperty property in JWorkOrder.Properties())
                            parameters.Add(property.Name, property.Value.ToString());

                        string url = Config.ServerURL + "/workorder?OperatorID=" + Config.AccountID + "&Num=" + DateTime.Now.Ticks;
                        string result = RequestCommon.HttpGetData(url, "addWorkOrder", parameters);
                        bool success = false;
                        JObject json = null;
                        WorkOrderItem workOrder = null;

                        // Success needs a non-empty response, HasError false, and a ReturnValue
                        // that deserializes to a WorkOrderItem; only then is the item stored
                        // through WorkOrderData.
                        if (string.Compare(string.Empty, result) != 0)
                        {
                            json = JsonConvert.DeserializeObject(result) as JObject;
                            if (!CheckData.Check_Bool(json["HasError"]))
                            {
                                workOrder = JsonConvert.DeserializeObject<WorkOrderItem>(json["ReturnValue"].ToString());
                                success = workOrder != null;
                                if (success)
                                    new WorkOrderData().AddWorkOrderItem(workOrder);
                            }
                        }

                        if (this.IsHandleCreated == false || this.IsDisposed == true)
                            return;

                        this.BeginInvoke(new Action(() =>
                        {
                            if (!success)
                            {
                                AppGlobal.DisplayTip(vt8GGg77CnG5VY2j2L.BkWjmihiHD6XdZBDbY.v4sdAORZG0(), false);
                                return;
                            }

                            AppGlobal.DisplayTip(AccountService.LabelProvider.dlxaaVWeMS(), true);
                            // Each open form named frmMain is told to refresh the work orders for
                            // this visitor; in the wchat branch, visitorid stays empty when no
                            // contact was found.
                            for (int i = 0; i < Application.OpenForms.Count; i++)
                            {
                                if (Application.OpenForms[i].Name == "frmMain")
                                {
                                    frmMain main = Application.OpenForms[i] as frmMain;
                                    main.UpdateWorkOrders(visitorid);
                                }
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("关闭当前表单:" + ex.ToString());
                        // The failure tip is shown here too, but only while the form can still
                        // accept BeginInvoke.
                        if (this.IsHandleCreated && !this.IsDisposed)
                            this.BeginInvoke(new Action(() => AppGlobal.DisplayTip(vt8GGg77CnG5VY2j2L.BkWjmihiHD6XdZBDbY.v4sdAORZG0(), false)));
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("关闭当前表单:" + ex.ToString());
            }
        }

        /// <summary>
        /// Called by the page's formclose function; hiding keeps the page loaded for reuse.
        /// </summary>
        private void HideForm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.Visible = false;
        }

        #endregion JavaScriptCallback

        /// <summary>
        /// The base handler runs first; a message whose ID and WParam match the
        /// WindowMessage.pA236lFeZAuo16aZG0 values opens the browser's developer tools.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == WindowMessage.pA236lFeZAuo16aZG0.F1N73Nkk16 && (int)m.WParam == WindowMessage.pA236lFeZAuo16aZG0.Dgv7bhAi3j)
            {
                //显示开发者工具
                Chromium.ShowDevTools(null);
            }
        }

        #region 窗口事件

        /// <summary>
        /// Only the main frame triggers data loading, and the cache reads run on a thread-pool
        /// thread.
        /// </summary>
        private void Chromium_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                if (!e.Frame.IsMain)
                    return;

                new Action(LoadPageData).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("窗口初始化:" + ex.ToString());
            }

        }

        /// <summary>
        /// Builds one JSON object from Config values and cached lists, and passes it to the page's
        /// showWorkOrder on the UI thread.
        /// </summary>
        private void LoadPageData()
        {
            try
            {
                List<DictionaryItem> dictionary = null;
                List<SimpleOperatorItem> operators = null;
                List<OperatorGroupItem> groups = null;

                JObject data = new JObject();
                data.Add("OperatorID", WCClient.Code.Config.OperatorID);
                data.Add("OperatorName", WCClient.Code.Config.OperatorName);
                data.Add("GroupID", WCClient.Code.Config.GroupID);
                data.Add("ServerURL", WCClient.Code.Config.ServerURL);
                data.Add("UploadURL", WCClient.Code.Config.UploadURL);
                data.Add("FaceURL", WCClient.Code.Config.FaceURL);
                data.Add("AvatarURL", WCClient.Code.Config.AvatarURL);
                data.Add("Avatar", WCClient.Code.Config.Avatar);

                // Dictionary entries are read with the ModuleID=3 filter clause.
                dictionary = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>("ModuleID=" + 3, "");
                // A missing list is sent as JSON null, not as an empty array.
                data.Add("Dictionary", dictionary == null ? null : JToken.FromObject(dictionary));

                operators = WCClient.Code.OperatorCacheManager.GetOperators();
                data.Add("Operators", operators == null ? null : JToken.FromObject(operators));

                groups = WCClient.Code.OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                data.Add("Groups", groups == null ? null : JToken.FromObject(groups));
                data.Add("Content", Content);
                data.Add("Title", Title);

                if (this.IsHandleCreated == false || this.IsDisposed == true)
                    return;

                this.BeginInvoke(new Action(() =>
                {
                    ExecuteJavascript("showWorkOrder(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                }
                ));
            }
            catch (Exception ex)
            {
                LogHelper.Log("窗口初始化:" + ex.ToString());
            }
        }

        /// <summary>
        /// Calls WindowMessage.pA236lFeZAuo16aZG0.qDF7mjcEHE with this form only when
        /// DevToolsEnabled returns true.
        /// </summary>
        private void frmAddWorkOrder_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled() == true)
                WindowMessage.pA236lFeZAuo16aZG0.qDF7mjcEHE(this);
        }

        /// <summary>
        /// The first user close only hides the window. Any other close, or one that arrives while the
        /// window is already hidden, goes ahead.
        /// </summary>
        private void frmAddWorkOrder_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling keeps the shared instance and its page alive, so Instance and
            // CreateWorkOrder reuse them without creating or reloading a window.
            if (this.Visible == false || e.CloseReason != CloseReason.UserClosing)
                return;

            this.Visible = false;
            e.Cancel = true;
        }

        #endregion 窗口事件

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the window size and centered start position and attaches the FormClosing and Load
        /// handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(586, 682);
            this.Margin = new Padding(2, 2, 2, 2);
            this.Name = "frmAddWorkOrder";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmAddWorkOrder";
            this.FormClosing += new FormClosingEventHandler(this.frmAddWorkOrder_FormClosing);
            this.Load += new EventHandler(this.frmAddWorkOrder_Load);
            this.ResumeLayout(false);
        }
    }
}
