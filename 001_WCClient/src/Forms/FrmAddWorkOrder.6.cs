/*
 * A singleton form that hosts a web page for creating a work order about the selected chat.
 * CreateWorkOrder shows the form and passes content and title to the page. After the main frame
 * loads, LoadData gathers operator settings and cached dictionaries, operators and groups on a
 * thread-pool thread and sends them to the page with the same content and title. Page callbacks
 * then upload images (OnUploadImage), submit the order (OnSaveWorkOrder) or hide the window
 * (OnCloseWindow). Network work runs on thread-pool threads through Action.BeginInvoke, and
 * results return to the UI thread through Control.BeginInvoke only while the handle exists and the
 * form is not disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Common;

namespace WCClient.Forms
{
    public partial class frmAddWorkOrder : Formium
    {
        /// <summary>
        /// Created on first access of Instance; because a user close only hides the form, this one
        /// instance is reused for every work order.
        /// </summary>
        private static frmAddWorkOrder _instance = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Selection from CreateWorkOrder; for WeChat selections OnSaveWorkOrder splits it at '|'
        /// into the ChatContext key and the contact key.
        /// </summary>
        private string _selected;
        private EnumSelectedKind _selectedKind;
        private string Content;
        private string Title;
        /// <summary>
        /// The order as last sent by the page, extended with visitor fields before submission.
        /// </summary>
        private JObject JWorkOrder;

        /// <summary>
        /// 属性，返回个类的对象Instance
        /// </summary>
        public static frmAddWorkOrder Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new frmAddWorkOrder();
                }

                return _instance;
            }
        }

        public void CreateWorkOrder(string selected, int kind, string content = null, string title = null)
        {
            try
            {
                // An empty selection is ignored, and so is a repeat call for the selection already
                // shown while the form is visible, which leaves the page's contents as they are.
                if (string.IsNullOrEmpty(selected))
                {
                    return;
                }

                if (string.Compare(selected, _selected) == 0 && this.Visible)
                {
                    return;
                }

                this.Visible = true;
                this.BringToFront();

                // kind is cast without checking; any value other than wchat takes the
                // cached-session path in OnSaveWorkOrder.
                _selectedKind = (EnumSelectedKind)kind;
                Content = content;
                // Content and Title are also read by LoadData, which sends them again after each
                // main-frame load.
                Title = title;

                _selected = selected;

                JObject data = new JObject();
                data.Add("", Content);
                data.Add("", Title);

                // A page that is already loaded receives content and title from this call; a page
                // still loading gets them from LoadData.
                ExecuteJavascript("" + JsonConvert.SerializeObject(data, Formatting.None) + "");
            }
            catch (Exception ex)
            {
                LogHelper.Log("" + ex.ToString());
            }
        }

        /// <summary>
        /// 处理上传图片回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUploadImage(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                String successCallBack = String.Empty;
                String filename;

                // The page passes one JSON argument naming the callback to run on success; without
                // that callback nothing happens.
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (data == null || data[""] == null)
                {
                    return;
                }

                successCallBack = CheckData.Check_String(data[""]);

                if (String.IsNullOrEmpty(successCallBack))
                {
                    return;
                }

                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = UploadTips.GetImageFilter();

                if (ofd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                filename = ofd.FileName;

                FileInfo fi = new FileInfo(filename);
                // Files over Config.Pic_Size_Max are rejected on the UI thread before any upload
                // starts, with a tip shown in the page.
                if (fi.Length > Config.Pic_Size_Max)
                {
                    ExecuteJavascript("" + UploadTips.GetFileTooLarge() + "");
                    return;
                }

                // Upload and response handling run on a thread-pool thread; data is the page's own
                // object and receives the upload result.
                new Action(() =>
                {
                    try
                    {
                        bool success = false;

                        // The size is read from the original file; CompressToBytes re-encodes
                        // without resizing, so the size also holds for a compressed upload.
                        Size size = CImageLibrary.GetImageSize(filename);

                        // The tick count makes every upload URL distinct.
                        string url = string.Concat(Config.ServerURL, "", Config.AccountID, "", DateTime.Now.Ticks);
                        string response = string.Empty;

                        if (fi.Length > Config.Pic_Normal_Size_Max)
                        {
                            // Files above Config.Pic_Normal_Size_Max are re-encoded at quality 50
                            // before upload; smaller ones are sent from the file as they are.
                            byte[] bytes = CImageLibrary.CompressToBytes(filename, 50L);
                            response = RequestCommon.HttpGetData(url, "", bytes, filename, (Dictionary<string, string>)null);
                        }
                        else
                        {
                            response = RequestCommon.HttpGetData(url, "", filename, (Dictionary<string, string>)null);
                        }

                        if (string.Compare("", response) != 0)
                        {
                            JObject result = JsonConvert.DeserializeObject(response) as JObject;

                            // Success is signalled by Check_Bool reading false; the upload fields
                            // and the image width and height, as strings, are then added to data.
                            if (!CheckData.Check_Bool(result[""]))
                            {
                                success = true;

                                data.Add("", result[""][""]);
                                data.Add("", Config.UploadURL + result[""][""]);
                                data.Add("", size.Width.ToString());
                                data.Add("", size.Height.ToString());
                            }
                        }

                        // Control.BeginInvoke needs a window handle, so a form closed meanwhile
                        // simply drops the result.
                        if (!IsHandleCreated || IsDisposed)
                        {
                            return;
                        }

                        BeginInvoke(new Action(() =>
                        {
                            if (success)
                            {
                                // Calls the page's named callback with the enriched data on the UI
                                // thread.
                                ExecuteJavascript(successCallBack + "" + JsonConvert.SerializeObject(data, Formatting.None) + "");
                            }
                            else
                            {
                                ExecuteJavascript("" + OperationTips.GetFailed() + "");
                            }
                        }
                        ));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("" + ex.ToString());
                    }
                }
                ).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("" + ex.ToString());
            }
        }

        /// <summary>
        /// 处理保存工单回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSaveWorkOrder(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }

                // The page's single argument is the order as JSON; visitor fields are added to it
                // below before it is sent.
                JWorkOrder = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                string visitorid = string.Empty;

                if (_selectedKind == EnumSelectedKind.wchat)
                {
                    // A WeChat selection is split at '|': cb selects the ChatContext and kb the
                    // contact in it. A selection without '|' throws here and is logged by the
                    // outer catch.
                    string[] cbArray = _selected.Split('|');

                    string cb = cbArray[0];
                    string kb = cbArray[1];

                    ChatContext chatContext = GlobalContext.GetChatContext(cb);
                    if (chatContext != null)
                    {
                        WXUser user = chatContext.GetContactInAll(kb) as WXUser;
                        if (user != null)
                        {
                            // The visitor id joins the context key and the contact's Seq; when the
                            // context or contact is not found, no visitor id is added but the
                            // order is still sent.
                            visitorid = cb + "" + user.Seq;
                            JWorkOrder.Add("", visitorid);
                        }
                    }

                    JWorkOrder.Add("", 3);
                }
                else
                {
                    // Other selections take sessionid, visitorid and channel from the cached
                    // session for _selected.
                    SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("" + _selected + "", "");
                    visitorid = session.visitorid;

                    JWorkOrder.Add("", session.sessionid);
                    JWorkOrder.Add("", visitorid);
                    JWorkOrder.Add("", AppGlobal.AccesswayToChannel(session.accessway));
                }

                // The form hides before the request is sent, and the outcome is reported through
                // AppGlobal.DisplayTip rather than in the page.
                this.Visible = false;

                new Action(() =>
                {
                    try
                    {
                        Dictionary<string, string> input = new Dictionary<string, string>();

                        // Every top-level property is sent as a string; nested objects and arrays
                        // become their JSON text.
                        foreach (JProperty property in JWorkOrder.Properties())
                        {
                            input.Add(property.Name, property.Value.ToString());
                        }

                        string url = string.Concat(Config.ServerURL, "", Config.AccountID, "", DateTime.Now.Ticks);
                        string response = RequestCommon.HttpGetData(url, "", input);

                        bool success = false;

                        if (string.Compare("", response) != 0)
                        {
                            JObject result = JsonConvert.DeserializeObject(response) as JObject;

                            if (!CheckData.Check_Bool(result[""]))
                            {
                                // On success the returned work order is stored through
                                // WorkOrderData; a null deserialization counts as failure.
                                WorkOrderItem item = JsonConvert.DeserializeObject<WorkOrderItem>(result[""].ToString());
                                success = item != null;

                                if (success)
                                {
                                    WorkOrderData workOrderData = new WorkOrderData();
                                    workOrderData.AddWorkOrderItem(item);
                                }
                            }
                        }

                        if (!IsHandleCreated || IsDisposed)
                        {
                            return;
                        }

                        BeginInvoke(new Action(() =>
                        {
                            if (success)
                            {
                                AppGlobal.DisplayTip(WorkOrderTips.GetSaved(), true);

                                // Each open form whose Name matches is cast to frmMain and told to
                                // refresh the work orders for this visitorid.
                                for (int i = 0; i < Application.OpenForms.Count; i++)
                                {
                                    if (Application.OpenForms[i].Name == "")
                                    {
                                        frmMain main = Application.OpenForms[i] as frmMain;
                                        main.UpdateWorkOrders(visitorid);
                                    }
                                }
                            }
                            else
                            {
                                AppGlobal.DisplayTip(OperationTips.GetFailed(), false);
                            }
                        }
                        ));
                    }
                    catch (Exception ex)
                    {
                        // Errors in the background work are logged and, while the form still has a
                        // live handle, shown as a failure tip.
                        LogHelper.Log("" + ex.ToString());

                        if (IsHandleCreated && !IsDisposed)
                        {
                            BeginInvoke(new Action(() =>
                            {
                                AppGlobal.DisplayTip(OperationTips.GetFailed(), false);
                            }
                            ));
                        }
                    }
                }
                ).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("" + ex.ToString());
            }
        }

        /// <summary>
        /// 处理关闭窗口回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCloseWindow(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            // Only hides the form, keeping the singleton and its page for the next
            // CreateWorkOrder.
            this.Visible = false;
        }

        private void frmAddWorkOrder_Load(object sender, EventArgs e)
        {
            bool enableDevTools = AppGlobal.DevToolsEnabled();
            if (enableDevTools)
            {
                DevToolsHelper.Register(this);
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Base processing runs first; the DevTools command is then recognised by
            // DevToolsHelper.MessageId with CommandId in WParam.
            base.WndProc(ref m);

            if (m.Msg == DevToolsHelper.MessageId && (int)m.WParam == DevToolsHelper.CommandId)
            {
                this.Chromium.ShowDevTools(null);
            }
        }

        private void OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Only the main frame's load triggers LoadData, so sub-frame loads do not send the
                // data again.
                bool isMain = e.Frame.IsMain;

                if (isMain)
                {
                    // LoadData runs on a thread-pool thread and marshals its result back to the UI
                    // thread itself.
                    new Action(LoadData).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("" + ex.ToString());
            }
        }

        private void LoadData()
        {
            try
            {
                JObject data = new JObject();
                data.Add("", Config.OperatorID);
                data.Add("", Config.OperatorName);
                data.Add("", Config.GroupID);
                data.Add("", Config.ServerURL);
                data.Add("", Config.UploadURL);
                data.Add("", Config.FaceURL);
                data.Add("", Config.AvatarURL);
                data.Add("", Config.Avatar);

                // A null cache result is sent to the page as JSON null rather than as an empty
                // list.
                List<DictionaryItem> dictionaries = SettingCacheManager.GetCacheList<DictionaryItem>("" + 3, "");
                data.Add("", dictionaries == null ? null : JToken.FromObject(dictionaries));

                List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                data.Add("", operators == null ? null : JToken.FromObject(operators));

                List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                data.Add("", groups == null ? null : JToken.FromObject(groups));

                // These are whatever the last CreateWorkOrder stored, or null before any call.
                data.Add("", Content);
                data.Add("", Title);

                if (!IsHandleCreated || IsDisposed)
                {
                    return;
                }

                BeginInvoke(new Action(() =>
                {
                    ExecuteJavascript("" + JsonConvert.SerializeObject(data, Formatting.None) + "");
                }
                ));
            }
            catch (Exception ex)
            {
                LogHelper.Log("" + ex.ToString());
            }
        }

        private void frmAddWorkOrder_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While the form is visible, a user close is cancelled and the form hidden so the
            // singleton survives. A hidden form, or any other close, closes normally.
            if (this.Visible && e.CloseReason == CloseReason.UserClosing)
            {
                this.Visible = false;

                e.Cancel = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

#region VS自动生成的代码
        /// <summary>
        /// Sets the fixed client size and centre-screen start, and wires the FormClosing and Load
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(586, 682);
            this.Margin = new Padding(2, 2, 2, 2);
            this.Name = "";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "";
            this.FormClosing += new FormClosingEventHandler(this.frmAddWorkOrder_FormClosing);
            this.Load += new EventHandler(this.frmAddWorkOrder_Load);
            this.ResumeLayout(false);
        }
#endregion
    }
}
