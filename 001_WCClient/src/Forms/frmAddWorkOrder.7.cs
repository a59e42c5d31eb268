/*
 * A single shared window hosts a Chromium page where an operator fills in a new work order for the
 * selected chat or session. CreateWorkOrder shows the window and pushes the content and title to
 * the page. When the main frame finishes loading, LoadInitData builds the operator settings and
 * cached lists off the UI thread and hands them to the page. The page calls back into the upload,
 * submit and close handlers. Upload and save run as background delegates and marshal their script
 * calls or tips back with BeginInvoke, but only while the form handle exists and the form is not
 * disposed. The selectedId and selectedKind values set by CreateWorkOrder decide how submit fills
 * the visitor and access fields, and JWorkOrder carries the submitted object from submit to
 * SaveWorkOrder.
 */
using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Properties;

namespace WCClient.Forms
{
    /// <summary>
    /// 创建工单
    /// </summary>
    public partial class frmAddWorkOrder : Formium
    {
        #region 变量定义
        /// <summary>
        /// Backing field for Instance: the form is created on the first read and reused afterwards.
        /// A user close only hides it, so later CreateWorkOrder calls show the same object again.
        /// </summary>
        private static frmAddWorkOrder instance;

        /// <summary>
        /// Cast from the int passed to CreateWorkOrder. For wchat, selectedId holds two keys joined
        /// by '|'; for any other kind it is used as a session cache key.
        /// </summary>
        private EnumSelectedKind selectedKind;

        /// <summary>
        /// Compared in CreateWorkOrder to skip a repeat call for the same selection while the
        /// window is visible.
        /// </summary>
        private string selectedId;

        /// <summary>
        /// Kept on the form so that LoadInitData can send it again after the page finishes loading.
        /// </summary>
        public string Content { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Parsed from the page on submit and extended with visitor and access fields.
        /// SaveWorkOrder then reads it on a background thread.
        /// </summary>
        public JObject JWorkOrder;
        #endregion

        #region  构造、析构
        public static frmAddWorkOrder Instance => instance ?? (instance = new frmAddWorkOrder());
        #endregion

        #region 方法
        /// <summary>
        /// 新增工单
        /// </summary>
        /// <param name="selected"></param>
        /// <param name="kind"></param>
        /// <param name="content"></param>
        /// <param name="title"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateWorkOrder(string selected, int kind, string content = null, string title = null)
        {
            try
            {
                // Returns on an empty selection, or when the window is already visible for the
                // same id, so the page is not reloaded. A different id, or the same id while
                // hidden, goes on.
                if (string.IsNullOrEmpty(selected) || (base.Visible && string.Compare(selected, this.selectedId) == 0))
                {
                    return;
                }
                base.Visible = true;
                base.BringToFront();
                this.selectedId = selected;
                // State is updated before the script runs, so a later submit uses this selection
                // and kind.
                this.selectedKind = (EnumSelectedKind)kind;
                Content = content;
                Title = title;
                JObject jObject = new JObject();
                jObject.Add("content", Content);
                jObject.Add("title", Title);
                // Content and title are serialized into a JSON literal, so the serializer escapes
                // quotes and newlines. Null values become JSON null. Example: title "A" with
                // content null gives loadworkpage({"content":null,"title":"A"});
                this.ExecuteJavascript("loadworkpage(" + JsonConvert.SerializeObject(jObject, Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("CreateWorkOrder:" + ex.ToString());
            }
        }

        /// <summary>
        /// 页面加载后初始化工单页面的数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadInitData()
        {
            try
            {
                JObject data = new JObject();
                data.Add("ownerid", Config.OperatorID);
                data.Add("username", Config.OperatorName);
                data.Add("departmentid", Config.GroupID);
                data.Add("server", Config.ServerURL);
                data.Add("uploadUrl", Config.UploadURL);
                data.Add("faceUrl", Config.FaceURL);
                data.Add("avatarUrl", Config.AvatarURL);
                data.Add("avatar", Config.Avatar);
                // The cache key is the string concatenation "api/srv7/customdata/3".
                List<DictionaryItem> value4 = SettingCacheManager.GetCacheList<DictionaryItem>("api/srv7/customdata/" + 3, "");
                // A null list is still added as JSON null, so the page always receives every key.
                data.Add("prefinedlist", value4 == null ? null : JToken.FromObject(value4));
                List<SimpleOperatorItem> value3 = OperatorCacheManager.GetOperators();
                data.Add("operatorlist", value3 == null ? null : JToken.FromObject(value3));
                List<OperatorGroupItem> value2 = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                data.Add("group", value2 == null ? null : JToken.FromObject(value2));
                data.Add("content", Content);
                data.Add("title", Title);
                // This runs on a pool thread started from Browser_OnLoadEnd. BeginInvoke needs a
                // live handle, so the method returns quietly if the form is gone.
                if (!base.IsHandleCreated || base.IsDisposed)
                {
                    return;
                }
                // The script must run on the UI thread. The lambda captures the data object that
                // was built above.
                base.BeginInvoke(new Action(() => this.ExecuteJavascript("initworkpage(" + JsonConvert.SerializeObject(data, Formatting.None) + ");")));
            }
            catch (Exception ex)
            {
                LogHelper.Log("Function.OnLoadEnd:" + ex.ToString());
            }
        }

        /// <summary>
        /// JS回调上传文件的API
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void JSFuncUploadFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The first argument must be JSON text with a callback name. The same object is
                // returned to that page function with the upload fields added.
                JObject jObject = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jObject == null || jObject["callback"] == null)
                {
                    return;
                }
                string successCallBack = CheckData.Check_String(jObject["callback"]);
                if (string.IsNullOrEmpty(successCallBack))
                {
                    return;
                }
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = Resources.Image_File_Filter;
                // Cancelling the dialog ends the call without telling the page anything.
                if (openFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                string filename = openFileDialog.FileName;
                FileInfo fileInfo = new FileInfo(filename);
                // Files over the maximum size are rejected before any upload is attempted, and the
                // page shows its error box instead.
                if (fileInfo.Length > Config.Pic_Size_Max)
                {
                    this.ExecuteJavascript("showerror('" + Resources.File_Size_Exceeded + "');");
                    return;
                }
                // Action.BeginInvoke runs UploadFile on a thread-pool thread, and jObject is
                // handed over to be changed there.
                new Action(() => this.UploadFile(jObject, successCallBack, filename, fileInfo)).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("JSFUNCCreateWorkOrderData:" + ex.ToString());
            }
        }

        /// <summary>
        /// 上传文件并把结果回调给页面
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UploadFile(JObject data, string successCallBack, string filename, FileInfo fileInfo)
        {
            try
            {
                // The dimensions are read from the original file before any compression, so the
                // width and height sent back describe the original image.
                Size size = CImageLibrary.GetImageSize(filename);
                // The Ticks value makes every request URL distinct.
                string requestUrl = string.Concat(new object[]
                {
                    Config.ServerURL,
                    "api/file/uploadFile?CreateThumbnail=true&accountid=",
                    Config.AccountID,
                    "&random=",
                    DateTime.Now.Ticks
                });
                string result;
                // Files above the normal limit (but within the maximum checked earlier) are
                // compressed with argument 50 and sent as bytes. Smaller files are sent by path.
                if (fileInfo.Length > Config.Pic_Normal_Size_Max)
                {
                    byte[] filedata = CImageLibrary.CompressToBytes(filename, 50L);
                    result = RequestCommon.HttpGetData(requestUrl, "UploadFileID.File", filedata, filename, null);
                }
                else
                {
                    result = RequestCommon.HttpGetData(requestUrl, "UploadFileID.File", filename, null);
                }
                bool success = false;
                // A reply equal to this fixed string counts as failure without parsing. Any other
                // reply is parsed and its error flag is checked.
                if (string.Compare("c17a2f75fb91b377f602166360b8d224", result) != 0)
                {
                    JObject jObject = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(jObject["error"]))
                    {
                        success = true;
                        // url holds the server filename as returned, and fileUrl is that name
                        // prefixed with UploadURL. Width and height are sent as strings.
                        data.Add("url", jObject["data"]["filename"]);
                        data.Add("fileUrl", Config.UploadURL + jObject["data"]["filename"]);
                        data.Add("width", size.Width.ToString());
                        data.Add("height", size.Height.ToString());
                    }
                }
                if (!base.IsHandleCreated || base.IsDisposed)
                {
                    return;
                }
                // The result is captured in success and data, so the UI-thread lambda chooses
                // between the named callback and the generic failure message.
                base.BeginInvoke(new Action(() =>
                {
                    if (success)
                    {
                        this.ExecuteJavascript(successCallBack + "(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
                    }
                    else
                    {
                        this.ExecuteJavascript("showerror('" + Resources.Operation_Failed + "');");
                    }
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("JSFUNCCreateWorkOrderData:" + ex.ToString());
            }
        }

        /// <summary>
        /// JS回调提交工单的API
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void JSFuncSubmitWorkOrder(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // With no arguments there is nothing to submit, so the window stays open.
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }
                this.JWorkOrder = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                string visitorid = string.Empty;
                // For wchat, the first part of selectedId selects the chat context and the second
                // part selects the contact. Example: "abc|u1" with a contact Seq of 7 gives
                // visitorid "abc_7". If the context or contact is not found, visitorid stays
                // empty, but accessway 3 is still added.
                if (this.selectedKind == EnumSelectedKind.wchat)
                {
                    string[] array = this.selectedId.Split(new char[]
                    {
                        '|'
                    });
                    string arg = array[0];
                    string value = array[1];
                    ChatContext chatContext = (ChatContext)GlobalContext.GetChatContext(arg);
                    if (chatContext != null)
                    {
                        WXUser wXUser = chatContext.GetContactInAll(value) as WXUser;
                        if (wXUser != null)
                        {
                            visitorid = arg + "_" + wXUser.Seq;
                            this.JWorkOrder.Add("visitorid", visitorid);
                        }
                    }
                    this.JWorkOrder.Add("accessway", 3);
                }
                else
                {
                    // The session is looked up under "_" + id + "_session". For example, id "42"
                    // reads "_42_session".
                    SessionItem sessionItem = SessionCacheManager.GetCacheModel<SessionItem>("_" + this.selectedId + "_session", "");
                    visitorid = sessionItem.visitorid;
                    this.JWorkOrder.Add("sessionid", sessionItem.sessionid);
                    this.JWorkOrder.Add("visitorid", visitorid);
                    int @as;
                    // Stored access codes are remapped for the work order: 0 and 1 map to 0, 3
                    // maps to 1, 4 to 2, 5 to 3 and 6 to 5. Any other value, including 2, maps to
                    // 4.
                    switch (sessionItem.accessway)
                    {
                    case 0:
                        @as = 0;
                        break;
                    case 1:
                        @as = 0;
                        break;
                    case 3:
                        @as = 1;
                        break;
                    case 4:
                        @as = 2;
                        break;
                    case 5:
                        @as = 3;
                        break;
                    case 6:
                        @as = 5;
                        break;
                    default:
                        @as = 4;
                        break;
                    }
                    // JObject.Add throws when the name already exists. If the page's object
                    // already carries these keys, the catch below logs the error and the window
                    // stays visible.
                    this.JWorkOrder.Add("accessway", @as);
                }
                // The window is hidden before the save starts, and the outcome is reported by a
                // tip rather than by this form.
                base.Visible = false;
                // visitorid is captured so that the main form can refresh that visitor's work
                // orders after a successful save.
                new Action(() => this.SaveWorkOrder(visitorid)).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("Function.SubmitWorkOrder:" + ex.ToString());
            }
        }

        /// <summary>
        /// 把工单提交到服务器并刷新主窗体的工单
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveWorkOrder(string visitorid)
        {
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                foreach (JProperty property in this.JWorkOrder.Properties())
                {
                    // Each top-level property becomes one form parameter holding its ToString
                    // text. A nested object or array is therefore sent as JSON text.
                    parameters.Add(property.Name, property.Value.ToString());
                }
                string requestUrl = string.Concat(new object[]
                {
                    Config.ServerURL,
                    "api/workorder/add?accountid=",
                    Config.AccountID,
                    "&random=",
                    DateTime.Now.Ticks
                });
                string result = RequestCommon.HttpGetData(requestUrl, "POST", parameters);
                bool success = false;
                // This uses the same fixed failure string as the upload reply.
                if (string.Compare("c17a2f75fb91b377f602166360b8d224", result) != 0)
                {
                    JObject jObject = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(jObject["error"]))
                    {
                        WorkOrderItem workOrderItem = JsonConvert.DeserializeObject<WorkOrderItem>(jObject["data"].ToString());
                        // A null item after deserializing counts as failure. Only a non-null item
                        // is stored locally through WorkOrderData.
                        success = workOrderItem != null;
                        if (success)
                        {
                            new WorkOrderData().AddWorkOrderItem(workOrderItem);
                        }
                    }
                }
                if (!base.IsHandleCreated || base.IsDisposed)
                {
                    return;
                }
                base.BeginInvoke(new Action(() =>
                {
                    if (!success)
                    {
                        AppGlobal.DisplayTip(Resources.Operation_Failed, false);
                        return;
                    }
                    AppGlobal.DisplayTip(Resources.Operation_Success, true);
                    // Every open form named "frmMain" is asked to refresh for visitorid. In the
                    // wchat case with no contact found, that value is empty.
                    for (int i = 0; i < Application.OpenForms.Count; i++)
                    {
                        if (Application.OpenForms[i].Name == "frmMain")
                        {
                            frmMain mainForm = Application.OpenForms[i] as frmMain;
                            mainForm.UpdateWorkOrders(visitorid);
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("Function.SubmitWorkOrder:" + ex.ToString());
                // The failure tip is still shown when the exception is thrown after the window was
                // hidden, but only while the handle is alive.
                if (base.IsHandleCreated && !base.IsDisposed)
                {
                    base.BeginInvoke(new Action(() => AppGlobal.DisplayTip(Resources.Operation_Failed, false)));
                }
            }
        }

        /// <summary>
        /// 关闭按钮的回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void JSFuncCloseWindow(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The window is only hidden, so the instance and its loaded page remain for the next
            // CreateWorkOrder call.
            base.Visible = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmAddWorkOrder_Load(object sender, EventArgs e)
        {
            // The hotkey is registered only when dev tools are enabled, so WndProc sees the
            // message only in that case.
            bool devToolsEnabled = AppGlobal.DevToolsEnabled();
            if (devToolsEnabled)
            {
                HotKeyHelper.RegisterDevToolsHotKey(this);
            }
        }

        /// <summary>
        /// 响应热键消息
        /// </summary>
        /// <param name="m"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            // Every message goes to the base first. A WM_HOTKEY whose WParam matches the dev tools
            // id then opens the Chromium dev tools.
            base.WndProc(ref m);
            bool flag = m.Msg == HotKeyHelper.WM_HOTKEY;
            if (flag)
            {
                bool flag2 = (int)m.WParam == HotKeyHelper.DevToolsHotKeyId;
                if (flag2)
                {
                    base.Chromium.ShowDevTools();
                }
            }
        }

        /// <summary>
        /// 页面加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Browser_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Only the main frame's load end starts initialization, so subframe loads do not
                // send the data again. LoadInitData runs on a pool thread.
                bool flag = e.Frame.IsMain;
                if (flag)
                {
                    new Action(this.LoadInitData).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Function.OnLoadEnd:" + ex.ToString());
            }
        }

        /// <summary>
        /// 窗体关闭时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmAddWorkOrder_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While the window is showing, a user close only hides it and is cancelled, which keeps
            // the shared instance usable. Any other close, or one while it is hidden, goes through.
            bool flag = base.Visible && e.CloseReason == CloseReason.UserClosing;
            if (flag)
            {
                base.Visible = false;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // The designer components are released only when disposing is true. The base Dispose
            // is always called.
            bool flag = disposing && components != null;
            if (flag)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

    }
}
