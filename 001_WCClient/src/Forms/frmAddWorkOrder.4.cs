/*
 * A single reused window that hosts a Chromium page where an operator fills in a work order for
 * the current conversation. CreateWorkOrder shows the form and pushes the title and content into
 * the page. When the main frame finishes loading, SendWorkOrderData also sends operator settings
 * and cached lists. The page calls back through jsUploadFileToServer_Execute, which uploads a
 * chosen image and returns its location, and through jsSendWork_Execute, which adds visitor and
 * channel fields and saves the order. Network work runs on background delegates, and results
 * return to the UI thread through BeginInvoke only while the form still has a live handle.
 */
using System;
using System.Collections.Generic;
using NetDimension.WinForm;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Net.HtmlUI;
using WCClient.Code;
using Chromium;

using Chromium.WebBrowser;


using Chromium.Remote.Event;
using WCClient.Code.Common;

using Chromium.Event;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.Data;

namespace WCClient.Forms
{
    public partial class frmAddWorkOrder : Net.HtmlUI.Formium
    {
        #region 变量声明

        // 声明单例静态变量
        private static frmAddWorkOrder instance = null;

        /// <summary>
        /// Key of the conversation the order is for. For the wchat kind it holds
        /// "userName|contactName"; otherwise it is embedded in the session cache key "Session_" +
        /// Selected + "_".
        /// </summary>
        private string Selected;

        /// <summary>
        /// Cast straight from the int passed to CreateWorkOrder with no range check; it decides
        /// which branch jsSendWork_Execute uses to fill visitor and source fields.
        /// </summary>
        private EnumSelectedKind SelectedKind;

        /// <summary>
        /// Content and Title are sent both by CreateWorkOrder and by SendWorkOrderData, so the page
        /// receives them whether it finishes loading before or after the form is opened.
        /// </summary>
        private string Content;

        private string Title;

        /// <summary>
        /// Form data from the page for the latest send, extended with visitor and channel fields on
        /// the UI thread and then read by the background save.
        /// </summary>
        private JObject JWorkOrder;

        private System.ComponentModel.IContainer components = null;

        // 声明单例只读访问属性
        public static frmAddWorkOrder Instance
        {
            // Creates the form on first access and hands back that same object afterwards; hiding
            // rather than closing keeps it alive between uses.
            get
            {
                if ((instance == null))
                {
                    // 为单例实例变量创建新的实例
                    instance = new frmAddWorkOrder();
                }
                return instance;

            }
        }
        #endregion
        #region 自定义函数

        /// <summary>
        /// Returns early for an empty selection, or when the form is already visible for the same
        /// key, so reopening the current conversation does not overwrite what the operator typed. A
        /// different key, or the same key after the form was hidden, sends the data again.
        /// </summary>
        public void CreateWorkOrder(string selected, int kind, string content = null, string title = null)
        {
            try
            {
                if (string.IsNullOrEmpty(selected) || (Visible && string.Compare(selected, Selected) == 0))
                {
                    return;
                }
                Visible = true;
                BringToFront();

                Selected = selected;

                SelectedKind = (EnumSelectedKind)kind;

                Content = content;

                Title = title;

                JObject data = new JObject();

                data.Add("Content", Content);
                data.Add("Title", Title);

                // Content and Title are serialized compactly; a null argument reaches the page as
                // JSON null.
                ExecuteJavascript("javascript:SetWorkOrderData(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ");");
            }
            catch (Exception e)
            {
                // Failures are only logged; the caller sees no error.
                LogHelper.Log("创建工单失败:" + e.ToString());
            }
        }



        /// <summary>
        /// 执行 上传文件到文件服务器功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void jsUploadFileToServer_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {

            try
            {

                // The first argument must be a JSON object naming a page function in
                // successCallBack. The same object is later sent back to that function with the
                // upload fields added, so any other fields the page passed in come back unchanged.
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if ((data == null) || (data["successCallBack"] == null))
                    return;
                string successCallBack = string.Empty;
                successCallBack = CheckData.Check_String(data["successCallBack"]);
                if (string.IsNullOrEmpty(successCallBack))
                    return;
                // The file dialog runs modally on the calling thread, before any background work
                // starts.
                System.Windows.Forms.OpenFileDialog opff = new System.Windows.Forms.OpenFileDialog();
                opff.Filter = ImageUploadTexts.FileFilter();

                if (opff.ShowDialog() != DialogResult.OK)
                    return;

                string filename = opff.FileName;
                FileInfo fi = new FileInfo(filename);

                // Files larger than Pic_Size_Max are rejected with an alert and never uploaded.
                if (fi.Length > WCClient.Code.Config.Pic_Size_Max)
                {
                    ExecuteJavascript("alert('" + ImageUploadTexts.FileTooLarge() + "');");
                    return;
                }

                // The size probe and upload run on a thread-pool delegate so the UI stays
                // responsive; exceptions there are caught inside the delegate and logged.
                new Action(() =>
                {
                    try
                    {
                        System.Drawing.Size imageSize = new Size(0, 0);
                        //图片宽度
                        imageSize = WCClient.Code.Common.CImageLibrary.GetImageSize(filename);

                        string url = WCClient.Code.Config.ServerURL + "m=Home&c=WebServices_Other&a=UploadFileKindAll&accountid=" + WCClient.Code.Config.AccountID + "&filetick=" + DateTime.Now.Ticks;
                        string result = string.Empty;
                        // A file between Pic_Normal_Size_Max and Pic_Size_Max is compressed to
                        // bytes with the value 50 before sending; a smaller file is uploaded from
                        // its path as is.
                        bool compress = fi.Length > WCClient.Code.Config.Pic_Normal_Size_Max;
                        if (compress)
                        {
                            byte[] content = WCClient.Code.Common.CImageLibrary.CompressToBytes(filename, 50);
                            result = RequestCommon.HttpGetData(url, Common.YwsLib.MY_WEB_UPLOADFILE_KINDALL, content, filename);
                        }
                        else
                        {
                            result = RequestCommon.HttpGetData(url, Common.YwsLib.MY_WEB_UPLOADFILE_KINDALL, filename);
                        }
                        bool success = false;
                        // The literal "FAIL" is the request helper's failure result; anything else
                        // is parsed as a JSON reply.
                        if (result.CompareTo("FAIL") != 0)
                        {
                            JObject jResult = JsonConvert.DeserializeObject(result) as JObject;

                            // Here the upload counts as successful when the reply's Success field
                            // checks as false; only then are fields added and the callback used.
                            if (!CheckData.Check_Bool(jResult[YConst.Success]))
                            {
                                success = true;

                                // The page receives the stored path name, a full address made by
                                // prefixing UploadURL, and the image width and height as strings.
                                data.Add(YConst.FileName, (jResult[YConst.Data][YConst.PathName]));
                                data.Add(YConst.FileSite, WCClient.Code.Config.UploadURL + jResult[YConst.Data][YConst.PathName]);
                                data.Add("width", imageSize.Width.ToString());
                                data.Add("height", imageSize.Height.ToString());
                            }
                        }



                        // The form may have been closed or disposed during the upload, and
                        // BeginInvoke needs a live handle, so the result is dropped in that case.
                        if (!this.IsHandleCreated || this.IsDisposed)
                            return;

                        this.BeginInvoke(new Action(() =>
                        {
                            if (success)
                            {
                                // Calls the page function named by successCallBack with the
                                // enriched object, for example name(json).
                                ExecuteJavascript(string.Format("{0}({1});", successCallBack, JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None)));
                            }
                            else
                            {
                                ExecuteJavascript("alert('" + FailureTexts.OperationFailed() + "');");
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("文件上传失败:" + ex.ToString());
                    }
                }).BeginInvoke(null, null);

            }
            catch (Exception ex)
            {
                LogHelper.Log("文件上传失败:" + ex.ToString());
            }

        }




        /// <summary>
        /// Completes the page's order with conversation fields, hides the form and saves on a
        /// background delegate.
        /// </summary>
        void jsSendWork_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;

                JWorkOrder = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                string visitorid = string.Empty;

                // For the wchat kind the key is split on '|'. The visitor id is userName + "_" +
                // the contact's Seq, added only when both the chat context and the contact are
                // found. The source is fixed at 3.
                if (SelectedKind == EnumSelectedKind.wchat)
                {
                    string[] parts = Selected.Split(new char[] { '|' });
                    string userName = parts[0];
                    string contactName = parts[1];
                    var chatContext = GlobalContext.GetChatContext(userName);
                    if (chatContext != null)
                    {
                        var user = chatContext.GetContactInAll(contactName) as WXUser;
                        if (user != null)
                        {
                            visitorid = userName + "_" + user.Seq;
                            JWorkOrder.Add("visitorid", visitorid);
                        }
                    }
                    JWorkOrder.Add("source", 3);
                }
                else
                {
                    // Other kinds read the cached session for this key and add its session id
                    // under the MsgChannelValue name, its visitor id, and a source derived from
                    // its access way.
                    var dic = SessionCacheManager.GetCacheModel<SessionItem>("Session_" + Selected + "_", "");
                    visitorid = dic.visitorid;

                    JWorkOrder.Add(YConst.MsgChannelValue, dic.sessionid);
                    JWorkOrder.Add("visitorid", visitorid);
                    JWorkOrder.Add("source", AppGlobal.AccesswayToChannel(dic.accessway));
                }

                // The form hides before the save starts, so the operator is not blocked; the
                // outcome is reported later as a tip.
                Visible = false;

                new Action(() =>
                {
                    try
                    {
                        JObject temp = null;
                        WorkOrderItem workOrderItem = null;
                        bool success = false;
                        Dictionary<string, string> dic = new Dictionary<string, string>();

                        // Flattens the order into string pairs for the request; nested values
                        // become their JSON text through ToString.
                        foreach (JProperty jP in JWorkOrder.Properties())
                        {
                            dic.Add(jP.Name, jP.Value.ToString());
                        }


                        string url = WCClient.Code.Config.ServerURL + "m=Home&c=WebServices_WorkOrder&a=SaveWorkOrder&accountid=" + WCClient.Code.Config.AccountID + "&filetick=" + DateTime.Now.Ticks;
                        string result = WCClient.Code.RequestCommon.HttpGetData(url, Common.YwsLib.MY_WORKORDER_Save, dic);
                        success = false;

                        if (result.CompareTo("FAIL") != 0)
                        {
                            temp = JsonConvert.DeserializeObject(result) as JObject;

                            // The same Success rule applies as for uploads. The save also needs
                            // the Data part to deserialize into a non-null WorkOrderItem, which is
                            // then stored locally.
                            if (!CheckData.Check_Bool(temp[YConst.Success]))
                            {
                                workOrderItem = JsonConvert.DeserializeObject<WorkOrderItem>(temp[YConst.Data].ToString());


                                success = workOrderItem != null;


                                if (success )
                                {

                                    WorkOrderData workOrderData = new WorkOrderData();
                                    workOrderData.AddWorkOrderItem(workOrderItem);
                                }

                            }
                        }


                        if (!this.IsHandleCreated || this.IsDisposed)
                            return;

                        this.BeginInvoke(new Action(() =>
                        {
                            if (!success)
                            {
                                AppGlobal.DisplayTip(FailureTexts.OperationFailed(), false);
                                return;
                            }

                            AppGlobal.DisplayTip(SuccessTexts.OperationSucceeded(), true);

                            // Every open form whose Name is "frmMain" is told to refresh orders
                            // for this visitor id; the id is empty when no visitor was found.
                            for (int i = 0; i < Application.OpenForms.Count; i++)
                            {
                                if (Application.OpenForms[i].Name == "frmMain")
                                {
                                    frmMain form = Application.OpenForms[i] as frmMain;
                                    form.UpdateWorkOrders(visitorid);
                                }
                            }


                        }));
                    }
                    catch (Exception ex)
                    {
                        // Errors in the background save are logged and shown as a failure tip when
                        // the form can still invoke.
                        LogHelper.Log("创建工单数据失败:" + ex.ToString());
                        if (this.IsHandleCreated && !this.IsDisposed)
                            this.BeginInvoke(new Action(() => AppGlobal.DisplayTip(FailureTexts.OperationFailed(), false)));
                    }
                }).BeginInvoke(null, null);

            }
            catch (Exception ex)
            {
                LogHelper.Log("创建工单数据失败:" + ex.ToString());
            }


        }

        #endregion


        #region 初始化

         /// <summary>
         /// Sets size and centered start position and wires the closing and load handlers; the
         /// handlers take effect only once this method has run.
         /// </summary>
         private void ThisInitializeComponent()
         {
             this.SuspendLayout();
             // 
             // frmAddWorkOrder
             // 
             this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
             this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
             this.ClientSize = new System.Drawing.Size(586, 682);
             this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
             this.Text = "frmAddWorkOrder";
             this.Name = "frmAddWorkOrder";
             this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
           
          

             this.FormClosing += new FormClosingEventHandler(frmAddWorkOrder_FormClosing);
             this.Load += new EventHandler(frmAddWorkOrder_Load);
             this.ResumeLayout(false);

         }




         /// <summary>
         /// Adds the developer tools entry to the system menu only when the global setting enables
         /// it; WndProc handles that entry.
         /// </summary>
         void frmAddWorkOrder_Load(object sender, EventArgs e)
         {
             if (AppGlobal.DevToolsEnabled())
             {
                 DevToolsMenu.AddToSystemMenu(this);
             }
         }



         /// <summary>
         /// Only the main frame's load end triggers sending settings; subframe loads are ignored.
         /// The gathering runs on a background delegate.
         /// </summary>
         void CfxLoadHandlerOnOnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
         {
             try
             {
                
                 if (e.Frame.IsMain)
                 {
                     new Action(SendWorkOrderData).BeginInvoke(null, null);
                 }
             }
             catch (Exception ex)
             {
                 LogHelper.Log("设置访问id失败:" + ex.ToString());
             }
         }

         /// <summary>
         /// Collects operator identity, server addresses and cached lists for the page. A list
         /// missing from the cache is sent as JSON null. The position key concatenates to
         /// "Position_3".
         /// </summary>
         private void SendWorkOrderData()
         {
             try
             {
                 JObject data = new JObject();

                 data.Add("OperatorID", WCClient.Code.Config.OperatorID);
                 data.Add("Operator", WCClient.Code.Config.OperatorName);
                 data.Add("GroupID", WCClient.Code.Config.GroupID);
                 data.Add("ServerURL", WCClient.Code.Config.ServerURL);
                 data.Add("UploadURL", WCClient.Code.Config.UploadURL);
                 data.Add("FaceURL", WCClient.Code.Config.FaceURL);
                 data.Add("AvatarURL", WCClient.Code.Config.AvatarURL);
                 data.Add("Avatar", WCClient.Code.Config.Avatar);

                 var dictionaries = SettingCacheManager.GetCacheList<DictionaryItem>("Position_" + 3, "");
                 data.Add("OperatorList", dictionaries == null ? null : JToken.FromObject(dictionaries));

                 var operators = OperatorCacheManager.GetOperators();
                 data.Add("Operators", operators == null ? null : JToken.FromObject(operators));

                 var groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                 data.Add("GroupList", groups == null ? null : JToken.FromObject(groups));

                 data.Add("Content", Content);
                 data.Add("Title", Title);

                 if (!this.IsHandleCreated || this.IsDisposed)
                     return;

                 // ExecuteJavascript is called through BeginInvoke because this method runs off
                 // the UI thread.
                 this.BeginInvoke(new Action(() =>
                 {
                     ExecuteJavascript("javascript:SetConatctVisitorId(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ");");
                 }));
             }
             catch (Exception ex)
             {
                 LogHelper.Log("设置访问id失败:" + ex.ToString());
             }
         }

         /// <summary>
         /// The page's close command only hides the form, keeping the reused page and its state.
         /// </summary>
         void jsClose_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
         {
             Visible = false;
         }


        #endregion

        #region Override functions
        private void frmAddWorkOrder_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While visible, a user close only hides the form, so the singleton keeps its browser
            // and page. A close while hidden, or for any other reason, proceeds normally.
            if (Visible && e.CloseReason == CloseReason.UserClosing)
            {
                Visible = false;
                e.Cancel = true;
            }
        }


        /// <summary>
        /// Disposes the components container when one exists, then lets the base form release
        /// everything else.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();

                
            }

            base.Dispose(disposing);

        }

        /// <summary>
        /// The base handler runs first; then a system command whose parameter equals
        /// ShowDevToolsCommand opens the browser's developer tools.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == DevToolsMenu.WM_SYSCOMMAND)
            {
                if ((int)m.WParam == DevToolsMenu.ShowDevToolsCommand)
                {
                    this.Chromium.ShowDevTools();
                }
            }
        }

        #endregion


    }
}
