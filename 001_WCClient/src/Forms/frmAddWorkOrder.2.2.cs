/*
 * Hosts a Chromium page for creating a work order and connects it to the client. A static accessor
 * keeps one lazily created form. CreateWorkOrder shows that form for a selected conversation and
 * pushes initial text into the page. Once the main frame has loaded, OnLoadEnd fills the page with
 * operator, group and dictionary data. Page callbacks handled here upload a chosen archive, hide
 * the window, or save the filled form. Network and cache work runs on thread-pool delegates, and
 * their results return to the UI through the form's BeginInvoke after checking that its handle
 * still exists. CreateWorkOrder must set _currentselected and _selectedKind before OnFormSave
 * reads them.
 */
using ChromeUI;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.DirectX.DirectSound;
using NetDimension.WinForm;
using NetDimension.WinForm.NotifyIcon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Core.Constants;
using WCClient.Properties;
using WCClient.Code.Models.ProtoModel;
using WCClient.Code.Message;
using WCClient.Forms;
using WCClient.Core.WeiXin.W32;
using WCClient.Core.Fools;
using ThoughtWorks.QRCode.Codec;
using WCClient.Resources;
using System.Media;
using WCClient.Code.AI.MLogic;
using WCClient.Code.AI.MFunction;

namespace WCClient.Forms
{
    /// <summary>
    /// 新建工单窗体
    /// </summary>
    public partial class frmAddWorkOrder : Formium
    {
        /// <summary>
        /// Creates the single form on first access and returns that same object afterwards; it
        /// stays usable because a user close only hides it (see the FormClosing handler).
        /// </summary>
        public static frmAddWorkOrder Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_instance == null)
                {
                    _instance = new frmAddWorkOrder();
                }
                return _instance;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateWorkOrder(string selected, int kind, string content = null, string title = null)
        {
            try
            {
                // Ignores an empty selection, and ignores a repeat call for the selection already
                // shown in the visible window so the user's typed text is not replaced; a hidden
                // window or a different selection continues.
                if (string.IsNullOrEmpty(selected) || (Visible && string.Compare(_currentselected, selected) == 0))
                    return;
                Visible = true;
                BringToFront();
                // Stores the selection and its kind for OnFormSave, which later derives the
                // visitor, session and channel from them.
                _currentselected = selected;
                _selectedKind = (EnumSelectedKind)kind;
                Content = content;
                Title = title;
                var data = new JObject();
                data.Add("title", Content);
                data.Add("subject", Title);
                // Pushes the passed text into the page's formWorkOrder form data as a compact JSON
                // object; the third script argument is an empty string.
                ExecuteJavascript("Data.saveFormData('{0}',{1},'{2}')".Fmt("formWorkOrder", JsonConvert.SerializeObject(data, Formatting.None), ""));
            }
            catch (Exception ex)
            {
                LogHelper.Log("CreateWorkOrder出错" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FormAddWorkOrder_Load(object sender, EventArgs e)
        {
            // Adds the dev tools item to the system menu only when dev tools are enabled; WndProc
            // reacts to that item.
            if (AppGlobal.DevToolsEnabled())
                SystemMenuHelper.AddDevToolsMenu(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base handler runs first so normal system commands behave as usual; only the dev
            // tools command id opens the Chromium dev tools.
            base.WndProc(ref m);
            if (m.Msg == SystemMenuHelper.WM_SYSCOMMAND && (int)m.WParam == SystemMenuHelper.IDM_DEVTOOLS)
                Chromium.ShowDevTools();
        }

        /// <summary>
        /// 选择并上传文件的接口调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSelectFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The page passes one JSON argument whose successCallBack names the script
                // function that receives the upload result; a missing or empty callback ends the
                // call before any dialog opens.
                var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null || data["successCallBack"] == null)
                    return;
                var callback = string.Empty;
                callback = (string)CheckData.Check_String(data["successCallBack"]);
                if (string.IsNullOrEmpty(callback))
                    return;

                var fileDialog = new OpenFileDialog();

                //设置文件类型 
                fileDialog.Filter = "压缩文件|*.rar;*.zip";
                if (fileDialog.ShowDialog() != DialogResult.OK)
                    return;

                string filename = fileDialog.FileName;
                var fi = new FileInfo(filename);
                // The size limit is checked on the UI thread before any upload starts; an oversize
                // file only shows a page message.
                if (fi.Length > Code.Config.Pic_Size_Max)
                {
                    ExecuteJavascript("layerUtil.msg('" + "文件过大！" + "');");
                    return;
                }

                // The upload runs on a thread-pool thread through the delegate's BeginInvoke, so
                // the UI thread is not blocked during the HTTP request.
                Action upload = () =>
                {
                    try
                    {
                        Size size = CImageLibrary.GetImageSize(filename);
                        // The current tick count as rnd makes each upload URL differ between
                        // calls.
                        string ServerURL = Config.ServerURL + "/plugins/wcapi/workroom.wc?action=upgrade_client_pack&accountid=" + Config.AccountID + "&rnd=" + DateTime.Now.Ticks;
                        string result = string.Empty;
                        // Images above Pic_Normal_Size_Max are recompressed with quality 50 before
                        // sending. Archives (no image size) and smaller files are sent unchanged.
                        if (fi.Length > Code.Config.Pic_Normal_Size_Max && !size.IsEmpty)
                        {
                            byte[] bytes = CImageLibrary.CompressToBytes(filename, 50L);
                            result = RequestCommon.HttpGetData(ServerURL, "application/octet-stream", bytes, filename, null);
                        }
                        else
                        {
                            result = RequestCommon.HttpGetData(ServerURL, "application/octet-stream", filename, null);
                        }

                        bool success = false;
                        // An empty response string counts as failure, and the page gets the
                        // generic failure message.
                        if (string.Compare("", result) != 0)
                        {
                            var obj = Newtonsoft.Json.JsonConvert.DeserializeObject(result) as JObject;
                            if (!CheckData.Check_Bool(obj["success"]))
                            {
                                success = true;
                                // data is the page's own request object, extended with the
                                // returned file path, the full URL built from Config.UploadURL,
                                // and the image size as strings; when size is empty the width and
                                // height are sent as "0".
                                data.Add("file", obj["data"]["fileurl"]);
                                data.Add("url", Config.UploadURL + obj["data"]["fileurl"]);
                                data.Add("width", size.Width.ToString());
                                data.Add("height", size.Height.ToString());
                            }
                        }

                        // Stops quietly if the form lost its handle or was disposed meanwhile,
                        // since BeginInvoke on the form needs a live handle.
                        if (!IsHandleCreated || IsDisposed)
                            return;
                        // Marshals back to the UI thread; all fields were added to data before
                        // this point, so the callback sees every one of them.
                        BeginInvoke(new Action(() =>
                        {
                            if (success)
                                ExecuteJavascript(callback + "(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                            else
                                ExecuteJavascript("layerUtil.msg('" + "操作失败！" + "');");
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("选择文件出错" + ex.ToString());
                    }
                };
                // Fire-and-forget: errors inside the delegate are caught and logged there.
                upload.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("选择文件出错" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCloseHander(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Only hides the window; the singleton and its page state remain for the next
            // CreateWorkOrder.
            Visible = false;
        }

        /// <summary>
        /// 发送工单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFormSave(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;
                // Stores the page's form data in JWorkOrder, which the background save reads after
                // this method has returned.
                JWorkOrder = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                var visitorid = string.Empty;
                if (_selectedKind == EnumSelectedKind.wchat)
                {
                    // For chat selections _currentselected must look like "uin|userName"; without
                    // a '|', the index 1 access throws, the catch only logs, and the window stays
                    // open.
                    string[] selectedParts = _currentselected.Split(new char[] { '|' });
                    string uin = selectedParts[0];
                    string userName = selectedParts[1];
                    ChatContext context = GlobalContext.GetChatContext(uin);
                    if (context != null)
                    {
                        var user = context.GetContactInAll(userName) as WXUser;
                        if (user != null)
                        {
                            // The visitor id joins the uin and the contact's Seq, so uin "100"
                            // with Seq "7" gives "100_7"; if the context or contact is missing, no
                            // visitorid is added and an empty one goes to UpdateWorkOrders.
                            visitorid = uin + "_" + user.Seq;
                            JWorkOrder.Add("visitorid", visitorid);
                        }
                    }
                    JWorkOrder.Add("channel", 3);
                }
                else
                {
                    // Other kinds read the cached session keyed by the selection; if none is
                    // cached, the next line throws and the outer handler logs it.
                    var session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + _currentselected + "_item", "");
                    visitorid = session.visitorid;
                    // JObject.Add throws if the page data already holds that property name, so the
                    // page must not send sessionid, visitorid or channel itself.
                    JWorkOrder.Add("sessionid", session.sessionid);
                    JWorkOrder.Add("visitorid", visitorid);
                    JWorkOrder.Add("channel", AppGlobal.AccesswayToChannel(session.accessway));
                }
                // The window is hidden only after all fields were added, so a failure above leaves
                // the form visible for another try.
                Visible = false;

                Action save = () =>
                {
                    try
                    {
                        var data = new Dictionary<string, string>();
                        // Each property becomes a form field by its ToString text, so nested
                        // objects or arrays are sent as JSON text.
                        foreach (var prop in JWorkOrder.Properties())
                        {
                            data.Add(prop.Name, prop.Value.ToString());
                        }
                        var url = Config.ServerURL + "/finder.wc?action=createorder&accountid=" + Config.AccountID + "&rnd=" + DateTime.Now.Ticks;
                        var ret = RequestCommon.HttpGetData(url, "application/x-www-form-urlencoded", data);
                        bool success = false;
                        JObject result = null;
                        WorkOrderItem item = null;
                        if (string.Compare("", ret) != 0)
                        {
                            result = JsonConvert.DeserializeObject(ret) as JObject;
                            // The save counts as a success only when this branch is taken and data
                            // deserializes to a non-null item; that item is also stored locally
                            // through WorkOrderData.
                            if (!CheckData.Check_Bool(result["success"]))
                            {
                                item = JsonConvert.DeserializeObject<WorkOrderItem>(result["data"].ToString());
                                success = item != null;
                                if (success)
                                {
                                    WorkOrderData wd = new WorkOrderData();
                                    wd.AddWorkOrderItem(item);
                                }
                            }
                        }

                        if (!IsHandleCreated || IsDisposed)
                            return;

                        // 回调界面反映情况
                        BeginInvoke(new Action(() =>
                        {
                            if (success)
                            {
                                AppGlobal.DisplayTip("工单保存成功！", true);
                                // Refreshes the work order list for this visitor on each open form
                                // named frmMain.
                                for (int i = 0; i < Application.OpenForms.Count; i++)
                                {
                                    if (Application.OpenForms[i].Name == "frmMain")
                                    {
                                        var main = Application.OpenForms[i] as frmMain;
                                        main.UpdateWorkOrders(visitorid);
                                    }
                                }
                            }
                            else
                            {
                                AppGlobal.DisplayTip("操作失败！", false);
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("发送工单出错" + ex.ToString());
                        // Background failures also show a failure tip, again only while the form's
                        // handle exists.
                        if (IsHandleCreated && !IsDisposed)
                            BeginInvoke(new Action(() => AppGlobal.DisplayTip("操作失败！", false)));
                    }
                };
                save.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("发送工单出错" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Sub-frames also raise load-end; only the main frame triggers the data push, so
                // it happens once per page load.
                if (!e.Frame.IsMain)
                    return;
                // Cache reads run off the UI thread; LoadPageData marshals its own script call
                // back.
                Action load = LoadPageData;
                load.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("加载工单页面出错" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FormAddWorkOrder_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user closing a visible window hides it and cancels the close, so the instance
            // survives. A hidden window, or any close not made by the user (e.g. application
            // exit), is allowed to close.
            if (!Visible || e.CloseReason != CloseReason.UserClosing)
                return;
            Visible = false;
            e.Cancel = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on explicit disposal, not during finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up a centered 586×682 window and wires the Load and FormClosing handlers; no other
        /// controls are created here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(586, 682);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "frmAddWorkOrder";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmAddWorkOrder";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAddWorkOrder_FormClosing);
            this.Load += new System.EventHandler(this.FormAddWorkOrder_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 向页面加载客服及字典数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadPageData()
        {
            try
            {
                var data = new JObject();
                data.Add("operatorid", Config.OperatorID);
                data.Add("operatorname", Config.OperatorName);
                data.Add("groupid", Config.GroupID);
                data.Add("serverurl", Config.ServerURL);
                data.Add("uploadurl", Config.UploadURL);
                data.Add("faceurl", Config.FaceURL);
                data.Add("avatarurl", Config.AvatarURL);
                data.Add("avatar", Config.Avatar);
                // Each of the three cached lists may be null and is then sent as JSON null instead
                // of an array.
                var dictionarys = SettingCacheManager.GetCacheList<DictionaryItem>("dictionary_" + 3, "");
                data.Add("dictionarys", dictionarys == null ? null : JToken.FromObject(dictionarys));
                var operators = OperatorCacheManager.GetOperators();
                data.Add("operators", operators == null ? null : JToken.FromObject(operators));
                var groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                data.Add("groups", groups == null ? null : JToken.FromObject(groups));
                // Content and Title are the values last stored by CreateWorkOrder, or null if it
                // has not been called yet.
                data.Add("content", Content);
                data.Add("title", Title);

                if (!IsHandleCreated || IsDisposed)
                    return;
                BeginInvoke(new Action(() =>
                {
                    // The whole object reaches the page in one Data.initWorkOrder call on the UI
                    // thread.
                    ExecuteJavascript("Data.initWorkOrder(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("加载工单页面出错" + ex.ToString());
            }
        }
    }
}
