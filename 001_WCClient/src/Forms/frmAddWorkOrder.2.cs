/*
 * Runs a work-order creation window whose interface is a Chromium page, and passes data between
 * that page and the client. CreateWorkOrder shows the window, records the selected customer key
 * and kind, and pushes the content and title into the page. OnLoadEnd starts InitPageData on a
 * background thread, which gathers operator settings and cached lists and hands them to the page
 * on the UI thread. Page callbacks for image selection and submission do quick checks on the
 * calling thread, then pass the upload or the submission to background delegates that report back
 * through BeginInvoke. selectedKey, selectedKind, Content and Title are set by CreateWorkOrder and
 * read later, while JWorkOrder carries the submitted form from OnSubmitWorkOrder to
 * SubmitWorkOrder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Forms;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using WCClient.Code.Common;
using NetDimension.WinForm;
using Chromium.Remote.Event;
using Net.HtmlUI;
using Chromium.Event;
using Chromium;
using WCClient.Code.Data;
using WCClient.CloudAPI;
using Newtonsoft.Json;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using Chromium.WebBrowser;
using Config = WCClient.Code.Config;
using System.IO;
using WCClient.Code.ApiHttp;


namespace WCClient.Forms
{
    /// <summary>
    /// 工单创建页面
    /// </summary>
    public partial class frmAddWorkOrder : Formium
    {

        /// <summary>
        /// Creates the form on first access and returns that same object after that. A user close
        /// only hides the window (see OnFormClosing), so later CreateWorkOrder calls reuse it.
        /// </summary>
        public static frmAddWorkOrder Instance
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (instance == null)
                {
                    instance = new frmAddWorkOrder();
                }

                return instance;
            }
        }

        private static frmAddWorkOrder instance = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// For the wchat kind this holds "session|username", which OnSubmitWorkOrder splits on '|'.
        /// For other kinds it goes into the session cache key.
        /// </summary>
        private string selectedKey;

        /// <summary>
        /// Cast from the int that CreateWorkOrder receives. It picks which branch OnSubmitWorkOrder
        /// uses to fill the visitor and channel fields.
        /// </summary>
        private EnumSelectedKind selectedKind;

        /// <summary>
        /// Also sent again by InitPageData, so a page that finishes loading after CreateWorkOrder
        /// still gets the content.
        /// </summary>
        private string Content;

        private string Title;

        /// <summary>
        /// Set by OnSubmitWorkOrder before the background SubmitWorkOrder reads it. A second submit
        /// before the first finishes replaces it.
        /// </summary>
        private JObject JWorkOrder;

        /// <summary>
        /// Looks up the text for a numeric id. Every JSON key, script fragment, cache prefix and
        /// log prefix in this form comes through here.
        /// </summary>
        private static string GetString(int id)
        {
            return (string)OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(id);
        }


        #region 公共功能

        /// <summary>
        /// 创建工单
        /// </summary>
        /// <param name="selected">客户唯一键</param>
        /// <param name="kind">会话类型</param>
        /// <param name="content">工单内容</param>
        /// <param name="title">工单标题</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CreateWorkOrder(string selected, int kind, string content = null, string title = null)
        {
            try
            {
                // An empty key gives nothing to attach an order to, so the call is ignored and the
                // window stays as it was.
                if (string.IsNullOrEmpty(selected))
                {
                    return;
                }

                // The window is already open for the same customer, so the page is not sent the
                // content and title again.
                if (this.Visible && string.Compare(selected, selectedKey) == 0)
                {
                    return;
                }

                this.Visible = true;

                this.BringToFront();

                // Recorded before the script runs because the later submit handler reads
                // selectedKey and selectedKind.
                selectedKey = selected;
                selectedKind = (EnumSelectedKind)kind;
                Content = content;
                Title = title;

                JObject data = new JObject();

                data.Add(GetString(8024), Content);
                data.Add(GetString(8042), Title);

                // The script is a looked-up prefix, the compact JSON object and a closing
                // fragment. A null title is serialized as JSON null, not left out.
                ExecuteJavascript(GetString(8056) + JsonConvert.SerializeObject(data, Formatting.None) + GetString(702));
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the window may already be visible at that point.
                LogHelper.Log(GetString(8086) + ex.ToString());
            }
        }

        #endregion

        #region 页面加载

        /// <summary>
        /// 异步初始化页面数据
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitPageData()
        {
            // Runs on a thread-pool thread started by OnLoadEnd. Reading the cache and config
            // happens here, and only the script call goes back to the UI thread.
            try
            {
                JObject data = new JObject();
                data.Add(GetString(3900), Config.OperatorID);
                data.Add(GetString(3872), Config.OperatorName);
                data.Add(GetString(8544), Config.GroupID);
                data.Add(GetString(8562), Config.ServerURL);
                data.Add(GetString(8584), Config.UploadURL);
                data.Add(GetString(8606), Config.FaceURL);
                data.Add(GetString(8624), Config.AvatarURL);
                data.Add(GetString(8646), Config.Avatar);

                // The cache key is the looked-up prefix followed by the digit 3, added through
                // string concatenation.
                List<DictionaryItem> classifys = SettingCacheManager.GetCacheList<DictionaryItem>(GetString(8670) + 3, "");
                // A null list is sent as JSON null. Calling FromObject on null would fail.
                data.Add(GetString(8684), classifys == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(classifys));

                List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                data.Add(GetString(8716), operators == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(operators));

                List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                data.Add(GetString(8738), groups == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(groups));

                data.Add(GetString(8754), Content);
                data.Add(GetString(8772), Title);

                // BeginInvoke needs a window handle. If the form was disposed or never created,
                // the data is dropped.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }

                this.BeginInvoke(new Action(delegate ()
                {
                    ExecuteJavascript(GetString(378990) + JsonConvert.SerializeObject(data, Formatting.None) + GetString(702));
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetString(8430) + ex.ToString());
            }
        }

        #endregion

        #region 事件触发

        /// <summary>
        /// 空白点击事件
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnBlankClick(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Only hides the window. The stored key stays, and because Visible is now false, a
            // later CreateWorkOrder with the same key shows it again.
            this.Visible = false;
        }

        /// <summary>
        /// 选择图片事件
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSelectImage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The page passes one JSON string argument. If there is no argument, the access
                // throws, and the error is caught and logged.
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (data == null || data[GetString(8154)] == null)
                {
                    return;
                }

                string successCallBack = string.Empty;

                // The name of the page function to call after a successful upload. If it is empty,
                // no dialog is shown.
                successCallBack = CheckData.Check_String(data[GetString(8154)]);

                if (string.IsNullOrEmpty(successCallBack))
                {
                    return;
                }

                // The dialog is modal and runs on the calling thread, before any background work
                // starts.
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = (string)wJZObNomgN7h79bIRE.i0XfX1rqKOdJXhwM9m.ytVN7hKMId();

                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string filename = dialog.FileName;

                FileInfo fi = new FileInfo(filename);

                // Files over Pic_Size_Max are rejected with an error script to the page and never
                // uploaded.
                bool is_size_error = fi.Length > Config.Pic_Size_Max;
                if (is_size_error)
                {
                    ExecuteJavascript(GetString(8172) + (string)wJZObNomgN7h79bIRE.i0XfX1rqKOdJXhwM9m.GZn2yZmgr3() + GetString(8204));

                    return;
                }

                // The upload runs through an asynchronous delegate call so the dialog thread is
                // not held up by the network request.
                new Action(delegate ()
                {
                    UploadImage(data, successCallBack, filename, fi);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetString(8214) + ex.ToString());
            }
        }

        /// <summary>
        /// 上传图片并回调页面
        /// </summary>
        private void UploadImage(JObject data, string successCallBack, string filename, FileInfo fi)
        {
            try
            {
                // Width and height come from the original file, even when a compressed copy is
                // uploaded.
                Size size = CImageLibrary.GetImageSize(filename);

                // The URL ends with the current tick count, so each request URL is different.
                string url = string.Concat(new object[] { Config.ServerURL, GetString(210094), Config.AccountID, GetString(11372), DateTime.Now.Ticks });

                string strJson;

                // A file between Pic_Normal_Size_Max and Pic_Size_Max is compressed with quality
                // argument 50 and sent as bytes. A smaller file is sent from its path unchanged.
                if (fi.Length > Config.Pic_Normal_Size_Max)
                {
                    byte[] bytes = CImageLibrary.CompressToBytes(filename, 50L);
                    strJson = RequestCommon.HttpGetData(url, GetString(125026), bytes, filename, (Dictionary<string, string>)null);
                }
                else
                {
                    strJson = RequestCommon.HttpGetData(url, GetString(125026), filename, (Dictionary<string, string>)null);
                }

                bool success = false;

                // A response equal to the looked-up marker string counts as failure and is not
                // parsed.
                if (string.Compare(GetString(27736), strJson) != 0)
                {
                    JObject jo = JsonConvert.DeserializeObject(strJson) as JObject;

                    // A false flag in the response means success, which is why the check is
                    // negated.
                    if (!CheckData.Check_Bool(jo[GetString(27762)]))
                    {
                        success = true;
                        // The fields are added to the same object the page sent. The callback gets
                        // the original fields plus the stored path, the full URL (UploadURL +
                        // path), and the width and height as strings.
                        data.Add(GetString(378932), jo[GetString(27816)][GetString(378942)]);
                        data.Add(GetString(45520), Config.UploadURL + jo[GetString(27816)][GetString(378942)]);
                        data.Add(GetString(114500), size.Width.ToString());
                        data.Add(GetString(114514), size.Height.ToString());
                    }
                }

                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }

                this.BeginInvoke(new Action(delegate ()
                {
                    if (success)
                    {
                        // The script is the callback name, an opening fragment, the JSON and the
                        // closing fragment, so the page function gets the data as its argument.
                        ExecuteJavascript(successCallBack + GetString(640) + JsonConvert.SerializeObject(data, Formatting.None) + GetString(702));
                    }
                    else
                    {
                        ExecuteJavascript(GetString(8172) + (string)HhfSsONxjPd21najXT.VWbebHTvp54m42ZHA5.XCPPEUAuuJ() + GetString(8204));
                    }
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetString(8214) + ex.ToString());
            }
        }

        /// <summary>
        /// 提交工单
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSubmitWorkOrder(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call with no arguments is ignored, and the window stays visible.
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }

                JWorkOrder = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                string visitorid = string.Empty;

                bool is_wchat = selectedKind == EnumSelectedKind.wchat;

                if (is_wchat)
                {
                    // The key must contain '|'. Without it, vals[1] throws, the error is logged
                    // and the window stays open.
                    string[] vals = selectedKey.Split(new char[] { '|' });

                    string session = vals[0];

                    string un = vals[1];

                    ChatContext cc = WCClient.Code.WeiXin.Services.GlobalContext.GetChatContext(session);

                    if (cc != null)
                    {
                        WXUser context = cc.GetContactInAll(un) as WXUser;

                        if (context != null)
                        {
                            // The visitor id joins the session, a looked-up separator and the
                            // contact's Seq. If the chat context or contact is not found,
                            // visitorid stays empty and no visitor field is added.
                            visitorid = session + GetString(8274) + context.Seq;
                            JWorkOrder.Add(GetString(8280), visitorid);
                        }
                    }

                    // For this kind the channel field is always 3, whether or not a contact was
                    // found.
                    JWorkOrder.Add(GetString(8302), 3);
                }
                else
                {
                    // If no session is cached under this key, si is null, the next line throws,
                    // and the submit is only logged.
                    SessionItem si = SessionCacheManager.GetCacheModel<SessionItem>(GetString(8320) + selectedKey + GetString(584), "");

                    visitorid = si.visitorid;

                    JWorkOrder.Add(GetString(8346), si.sessionid);
                    JWorkOrder.Add(GetString(8280), visitorid);
                    // The channel is derived from the session's access way instead of being fixed
                    // as in the wchat branch.
                    JWorkOrder.Add(GetString(8302), AppGlobal.AccesswayToChannel(si.accessway));
                }

                // Hidden before the request finishes, so the result is shown only through the tip
                // in SubmitWorkOrder.
                this.Visible = false;

                new Action(delegate ()
                {
                    SubmitWorkOrder(visitorid);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetString(8368) + ex.ToString());
            }
        }

        /// <summary>
        /// 向服务器提交工单并刷新主窗体工单列表
        /// </summary>
        private void SubmitWorkOrder(string visitorid)
        {
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();

                // Each property is flattened with JToken.ToString. Strings keep their plain text,
                // and nested objects or arrays are sent as their JSON text.
                foreach (JProperty property in JWorkOrder.Properties())
                {
                    parameters.Add(property.Name, property.Value.ToString());
                }

                // Uses the same URL pattern as the image upload: server address, a looked-up path,
                // the account id, a separator and the tick count.
                string url = string.Concat(new object[] { Config.ServerURL, GetString(67012), Config.AccountID, GetString(11372), DateTime.Now.Ticks });

                string result = RequestCommon.HttpGetData(url, GetString(378962), parameters);

                bool success = false;

                if (string.Compare(GetString(27736), result) != 0)
                {
                    JObject jo = JsonConvert.DeserializeObject(result) as JObject;

                    if (!CheckData.Check_Bool(jo[GetString(27762)]))
                    {
                        // The data node is deserialized into a WorkOrderItem. A null item counts
                        // as failure even when the flag reported success.
                        WorkOrderItem item = JsonConvert.DeserializeObject<WorkOrderItem>(jo[GetString(27816)].ToString());

                        success = item != null;

                        if (success)
                        {
                            // The new item is passed to a fresh WorkOrderData instance before the
                            // UI is told about it.
                            WorkOrderData workOrderData = new WorkOrderData();
                            workOrderData.AddWorkOrderItem(item);
                        }
                    }
                }

                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }

                this.BeginInvoke(new Action(delegate ()
                {
                    if (!success)
                    {
                        // Reports failure on the UI thread and skips the refresh of open forms.
                        AppGlobal.DisplayTip((string)HhfSsONxjPd21najXT.VWbebHTvp54m42ZHA5.XCPPEUAuuJ(), false);
                        return;
                    }

                    AppGlobal.DisplayTip((string)PURCrO2qlPUOxu1Up5.UutwduKQrPSUeoAbXL.S6Nqgx9Lsj(), true);

                    // Each open form whose Name matches the looked-up name is refreshed with the
                    // visitor id. This can be an empty string when the wchat contact was not
                    // found.
                    for (int i = 0; i < Application.OpenForms.Count; i++)
                    {
                        if (Application.OpenForms[i].Name == GetString(28148))
                        {
                            frmMain main = Application.OpenForms[i] as frmMain;
                            main.UpdateWorkOrders(visitorid);
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetString(8368) + ex.ToString());
                // After an exception, the user still sees the failure tip, as long as the handle
                // exists.
                if (this.IsHandleCreated && !this.IsDisposed)
                    this.BeginInvoke(new Action(() => AppGlobal.DisplayTip((string)HhfSsONxjPd21najXT.VWbebHTvp54m42ZHA5.XCPPEUAuuJ(), false)));
            }
        }

        /// <summary>
        /// 页面退出
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // While visible, a user close only hides the window. Once hidden, or for any other
            // reason, a close request goes through.
            if (this.Visible && e.CloseReason == CloseReason.UserClosing)
            {
                this.Visible = false;

                // Cancelling keeps the form and its handle alive, so the Instance reference stays
                // usable and the background callbacks' handle checks still pass.
                e.Cancel = true;

            }
        }


        #region IChromiumEvent 成员

        /// <summary>
        /// 加载结束页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Only a main-frame load starts initialization. Subframe loads are ignored, and
                // every main-frame reload sends the data again.
                if (e.Frame.IsMain)
                {
                    // Initialization is moved off the browser event thread. InitPageData marshals
                    // its own result back to the UI thread.
                    new Action(InitPageData).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetString(8430) + ex.ToString());
            }
        }

        #endregion

        #endregion

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The base handler runs first. When both the message id and WParam equal the two
            // values held elsewhere, the developer tools are opened.
            if (m.Msg == aXp012zMoF0pdNfLTn.HPNSVHs2mtbDFrFxPL.mQFIySpcjU && (int)m.WParam == aXp012zMoF0pdNfLTn.HPNSVHs2mtbDFrFxPL.Qs4IzyyFmC)
            {
                this.Chromium.ShowDevTools();
            }
        }
        
        /// <summary>
        /// 重写Form的Dispose方法
        /// </summary>
        /// <param name="disposing"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing is true. The base class then cleans up
            // its own resources in both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

#region 经典原味重写

        #region system

        /// <summary>
        /// Sets a 586 by 682 client area centered on screen, gives Name and Text the same looked-up
        /// string, and wires the closing and load handlers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(586, 682);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = GetString(8510);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = GetString(8510);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        /// <summary>
        /// 初始化函数
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnFormLoad(object sender, EventArgs e)
        {
            bool ShowDevTools = false;
            // The helper call is made only when AppGlobal.DevToolsEnabled returns true, and
            // nothing else happens on load.
            ShowDevTools = AppGlobal.DevToolsEnabled();
            if (ShowDevTools)
            {
                aXp012zMoF0pdNfLTn.HPNSVHs2mtbDFrFxPL.pO2I9PvHvG(this);
            }
        }
    }
}
