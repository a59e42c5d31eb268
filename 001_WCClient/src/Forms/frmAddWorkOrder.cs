/*
 * Hosts an HTML work-order page in an embedded Chromium window and connects it to the desktop
 * client. CreateWorkOrder shows the window for a selected conversation and tells the page to start
 * a new order. When the page sends back the filled form, the order gets visitor and source fields
 * taken from that selection and is posted to the server on a background thread. The page can also
 * ask for a picture to be picked and uploaded, and its server path and size are returned through a
 * callback name the page supplies. Selected and Kind, set by CreateWorkOrder, decide how the later
 * submission is filled in, and every result reaches the UI through BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmAddWorkOrder : Net.HtmlUI.Formium
    {
        private static frmAddWorkOrder _instance = null;
        /// <summary>
        /// The window is created on first access and then reused: the closing handler only hides it
        /// on a user close, so later calls reach the same form with its page already loaded.
        /// </summary>
        public new static frmAddWorkOrder Instance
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
        /// <summary>
        /// Holds the order JSON from the page's most recent submission; PostWorkOrder reads it from
        /// a worker thread after CreateWorkOrder_Execute has added its extra fields.
        /// </summary>
        public JObject JWorkOrder = null;

        public string Content;
        private EnumSelectedKind Kind = EnumSelectedKind.visitor;

        /// <summary>
        /// Selection key set by CreateWorkOrder. For the wchat kind it must hold two parts joined
        /// by '|', and for the visitor kind it is embedded in a session cache key.
        /// </summary>
        private string Selected;
        public frmAddWorkOrder()
        {
            this.LoadUrl("http://res.app.local/addWorkOrder.html");

            // These names become functions the page script can call. Each handler runs when the
            // page invokes it, with the script's arguments in e.Arguments.
            this.Chromium.JSObject.AddFunction("CreateWorkOrder").Execute +=
                        new CfrV8HandlerExecuteEventHandler(CreateWorkOrder_Execute);
            this.Chromium.JSObject.AddFunction("UploadPicture").Execute +=
        new CfrV8HandlerExecuteEventHandler(UploadPicture_Execute);

            this.Chromium.JSObject.AddFunction("WindowChanged").Execute +=
                new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(this.frmAddWorkOrder_Execute);


            InitializeComponent();

            this.TopMost = true;

            this.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;

            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu; ;
            this.Chromium.ContextMenuHandler.OnContextMenuCommand += CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand;
            Text = "添加工单";
            Icon = WCClient.Properties.Resources.icon;

            this.DragHandler.OnDragEnter += (s, args) =>
            {
                args.SetReturnValue(true);
            };
            // The form starts hidden and appears only when CreateWorkOrder makes it visible.
            Hide();

            Content = string.Empty;
            Kind = EnumSelectedKind.visitor;
            Selected = string.Empty;
        }

        public void CreateWorkOrder(string selected, int kind, string content = null)
        {
            try
            {
                // A call with no selection, or a repeat of the selection already on screen, is
                // ignored, so the page's current form is not restarted.
                if (string.IsNullOrEmpty(selected) || (Visible && String.Compare(selected, Selected) == 0))
                {
                    return;
                }

                Visible = true;
                BringToFront();
                Selected = selected;
                // The int is cast without a range check, so any value that is neither wchat nor
                // visitor falls into the visitor branch of CreateWorkOrder_Execute.
                Kind = (EnumSelectedKind)kind;
                // The content goes into the page's createWorkOrder call after passing through
                // CheckData.Check_String.
                ExecuteJavascript("createWorkOrder(" + WCClient.Code.Common.CheckData.Check_String(content) + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("添加工单 CreateWorkOrder 异常" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs when the page calls WindowChanged; it only hides the window and leaves Selected and
        /// Kind unchanged.
        /// </summary>
        private void frmAddWorkOrder_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            this.Visible = false;
        }

        private void MiniChatForm_Load(object sender, EventArgs e)
        {
        }

        private void CreateWorkOrder_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }

                // Newtonsoft's JObject.Add throws on a duplicate name. If the page's JSON already
                // carries visitorid, sessionid or source, the Add calls below throw into the
                // catch, which logs the error before the window is hidden or anything is posted.
                JWorkOrder = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                string visitorid = string.Empty;

                if (Kind == WCClient.Code.EnumSelectedKind.wchat)
                {
                    // For wchat the selection splits into a message item name and a user or group
                    // name. Without a '|', data[1] throws and the submission stops in the catch.
                    string[] data = Selected.Split('|');
                    string msgItemName = data[0];
                    string userGroupName = data[1];

                    ChatContext ctx = GlobalContext.GetChatContext(msgItemName);
                    if (ctx != null)
                    {
                        WXUser contact = ctx.GetContactInAll(userGroupName) as WXUser;
                        if (contact != null)
                        {
                            // The visitor id is built as the message item name, an underscore and
                            // the contact's Seq. If no chat context or WXUser is found, visitorid
                            // is left out of the order but source is still set to 3.
                            visitorid = msgItemName + "_" + contact.Seq;
                            JWorkOrder.Add("visitorid", visitorid);
                        }
                    }

                    JWorkOrder.Add("source", 3);
                }
                else
                {
                    // Visitor sessions are looked up under the key "visitor" + Selected + "|", so
                    // a selection of "abc" reads the entry "visitorabc|".
                    SessionItem item = SessionCacheManager.GetCacheModel<SessionItem>("visitor" + Selected + "|", "");
                    visitorid = item.visitorid;
                    JWorkOrder.Add("sessionid", item.sessionid);
                    JWorkOrder.Add("visitorid", visitorid);

                    int source;
                    int accessway = item.accessway;
                    // Maps the session's accessway to the source code sent to the server. For
                    // example, accessway 0 or 1 gives 0, 3 gives 1, 4 gives 2, 5 gives 3 and 6
                    // gives 5, while any other value, such as 2, gives 4.
                    switch (accessway)
                    {
                        case 0:
                        case 1:
                            source = 0;
                            break;
                        case 3:
                            source = 1;
                            break;
                        case 4:
                            source = 2;
                            break;
                        case 5:
                            source = 3;
                            break;
                        case 6:
                            source = 5;
                            break;
                        default:
                            source = 4;
                            break;
                    }

                    JWorkOrder.Add("source", source);
                }

                this.Visible = false;

                // The delegate's BeginInvoke runs the HTTP post on a thread-pool thread so the UI
                // is not blocked. The window is already hidden by then, and the outcome is
                // reported later as a tip.
                new Action(() => PostWorkOrder(visitorid)).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("添加工单 Contact_Selected 异常" + ex.ToString());
            }
        }

        private void PostWorkOrder(string visitorid)
        {
            try
            {
                Dictionary<string, string> postData = new Dictionary<string, string>();
                // Every property is sent as a form field with its ToString text. Names cannot
                // repeat because JObject keeps them unique, and nested objects or arrays are sent
                // as their JSON text.
                foreach (JProperty property in JWorkOrder.Properties())
                {
                    postData.Add(property.Name, property.Value.ToString());
                }

                // The t parameter takes DateTime.Now.Ticks, which differs from call to call.
                string url = Config.ServerURL + "/WCService.ashx?ActionName=AddWorkOrder&randcode=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;
                string result = WCClient.Code.RequestCommon.HttpGetData(url, "POST", postData);

                bool success = false;
                if (!string.IsNullOrEmpty(result))
                {
                    JObject rejson = JsonConvert.DeserializeObject(result) as JObject;
                    // The item is read from the reply's data field only when CheckData.Check_Bool
                    // on its success field returns false. A data field that deserializes to null
                    // leaves success false.
                    if (!WCClient.Code.Common.CheckData.Check_Bool(rejson["success"]))
                    {
                        WorkOrderItem item = JsonConvert.DeserializeObject<WorkOrderItem>(rejson["data"].ToString());
                        success = item != null;
                        if (success)
                        {
                            WorkOrderData workOrderData = new WorkOrderData();
                            workOrderData.AddWorkOrderItem(item);
                        }
                    }
                }

                // Control.BeginInvoke needs a live window handle, so if the form has been disposed
                // the outcome is dropped without a tip.
                if (!IsHandleCreated || IsDisposed)
                {
                    return;
                }

                BeginInvoke(new Action(
                     () =>
                     {
                         if (success)
                         {
                             WCClient.Code.AppGlobal.DisplayTip(Localization.StringResources.LocalizedText28(), true);
                             // Every open form whose Name is "frmMain" is told to refresh the work
                             // orders for this visitor id, on the UI thread.
                             for (int i = 0; i < Application.OpenForms.Count; i++)
                             {
                                 if (Application.OpenForms[i].Name == "frmMain")
                                 {
                                     frmMain mainForm = Application.OpenForms[i] as frmMain;
                                     mainForm.UpdateWorkOrders(visitorid);
                                 }
                             }
                         }
                         else
                         {
                             WCClient.Code.AppGlobal.DisplayTip(AppContextProvider.RuntimeHelper.vXSGGJoHLZ(), false);
                         }
                     }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("添加工单 Contact_Selected 异常" + ex.ToString());
                // A failure inside the worker still shows the same failure tip the server path
                // uses, as long as the form can accept BeginInvoke.
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke(new Action(() => WCClient.Code.AppGlobal.DisplayTip(AppContextProvider.RuntimeHelper.vXSGGJoHLZ(), false)));
            }
        }

        private void UploadPicture_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The page passes a JSON object whose success field names a script function to
                // call back with the upload result. Without it the request is dropped before any
                // dialog opens.
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null || data["success"] == null)
                {
                    return;
                }

                string successCallBack = WCClient.Code.Common.CheckData.Check_String(data["success"]);
                if (string.IsNullOrEmpty(successCallBack))
                {
                    return;
                }

                System.Windows.Forms.OpenFileDialog ofg = new System.Windows.Forms.OpenFileDialog();
                ofg.Filter = "图片文件 (*.jpg,*.png,*.bmp,*.jpeg,*.emf,)|*.JPG;*.jpeg;*.png;*.bmp;*.emf;*.gif;";
                if (ofg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string filename = ofg.FileName;
                FileInfo fi = new FileInfo(filename);

                // Files above Config.Pic_Size_Max are rejected at once through the page's
                // uploadPictureFileFailure function, without reading or sending them.
                if (fi.Length > Config.Pic_Size_Max)
                {
                    this.ExecuteJavascript("uploadPictureFileFailure" + "(" + DialogProvider.AccountService.b3k3vZRVvx() + ");");
                    return;
                }

                // The upload runs on a thread-pool thread, and the same data object the page sent
                // is later extended and passed back to its callback.
                new Action(() => UploadPictureFile(filename, fi, data, successCallBack)).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("发送图片 异常" + ex.ToString());
            }
        }

        private void UploadPictureFile(string filename, FileInfo fi, JObject data, string successCallBack)
        {
            try
            {
                bool success = false;
                Size size = new Size(0, 0);
                // The image dimensions are read from the original file before any compression, so
                // the width and height sent to the page are those of the picked file.
                size = WCClient.Code.Common.CImageLibrary.GetImageSize(filename);

                string url = Config.ServerURL + "/WCServicePic.ashx?ActionName=UploadImage&randcode=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;

                string reFileName = string.Empty;
                // Files between Config.Pic_Normal_Size_Max and Config.Pic_Size_Max are compressed
                // by CImageLibrary.CompressToBytes with 50 and sent as bytes under the original
                // file name. Smaller files are sent straight from their path.
                if (fi.Length > Config.Pic_Normal_Size_Max)
                {
                    byte[] fileData = WCClient.Code.Common.CImageLibrary.CompressToBytes(filename, 50);
                    reFileName = WCClient.Code.RequestCommon.HttpGetData(url, "picture", fileData, filename, null);
                }
                else
                {
                    reFileName = WCClient.Code.RequestCommon.HttpGetData(url, "picture", filename, (Dictionary<string, string>)null);
                }

                JObject rejson = null;
                if (!string.IsNullOrEmpty(reFileName))
                {
                    rejson = JsonConvert.DeserializeObject(reFileName) as JObject;
                    // On the accepted branch the reply's data.path is added as path and, prefixed
                    // with Config.UploadURL, as url, along with width and height as strings.
                    if (!WCClient.Code.Common.CheckData.Check_Bool(rejson["success"]))
                    {
                        success = true;
                        data.Add("path", rejson["data"]["path"]);
                        data.Add("url", Config.UploadURL + rejson["data"]["path"]);
                        data.Add("width", size.Width.ToString());
                        data.Add("height", size.Height.ToString());
                    }
                }

                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(new Action(
                     () =>
                     {
                         if (success)
                         {
                             // The page receives its own request object plus the upload fields as
                             // one JSON argument to the callback it named.
                             this.ExecuteJavascript(successCallBack + "(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
                         }
                         else
                         {
                             this.ExecuteJavascript("uploadPictureFileFailure" + "(" + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + ");");
                         }
                     }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("发送图片 异常" + ex.ToString());
            }
        }

        private void LoadHandler_OnLoadEnd(object s, CfxOnLoadEndEventArgs a)
        {
            try
            {
                // Only the main frame's load triggers the data push. Loads of sub-frames are
                // ignored.
                bool success = a.Frame.IsMain;
                if (success)
                {
                    // The settings are gathered on a thread-pool thread and then handed to the
                    // page's setData on the UI thread, so the page gets them after each main-frame
                    // load.
                    new Action(() =>
                    {
                        try
                        {
                            var data = new Dictionary<string, object>();
                            data.Add("serverUrl", WCClient.Code.Config.ServerURL);
                            data.Add("faceUrl", WCClient.Code.Config.FaceURL);
                            // Content is sent as _content at page load, separate from the content
                            // argument that CreateWorkOrder passes to createWorkOrder.
                            data.Add("_content", Content);

                            data.Add("uploadUrl", WCClient.Code.Config.UploadURL);

                            {
                                // The key is built by string concatenation, giving "type_number3".
                                // A missing list is sent as JSON null rather than an empty array,
                                // and the same applies to the two operator lists below.
                                var tempList = WCClient.Code.SettingCacheManager.GetCacheList<WCClient.Code.Models.DictionaryItem>("type_number" + 3, "");
                                data.Add("settingsDictionaryItem", tempList == null ? null : JArray.FromObject(tempList));
                            }


                            var simpleOperators = OperatorCacheManager.GetOperators();
                            data.Add("simpleOperators", simpleOperators == null ? null : JArray.FromObject(simpleOperators));


                            var operatorItems = WCClient.Code.OperatorCacheManager.GetCacheList<WCClient.Code.Models.OperatorGroupItem>();
                            data.Add("operatorGroup", operatorItems == null ? null : JArray.FromObject(operatorItems));

                            {
                                data.Add("operatorId", WCClient.Code.Config.OperatorID);
                                data.Add("groupId", WCClient.Code.Config.GroupID);
                                data.Add("operatorName", WCClient.Code.Config.OperatorName);
                                data.Add("avatar", WCClient.Code.Config.Avatar);
                            }

                            {
                                data.Add("agentOperatorAvatarUrl", WCClient.Code.Config.AvatarURL);
                            }

                            // The same handle and disposal check as in the other worker paths
                            // keeps BeginInvoke from running on a closed form.
                            if (IsHandleCreated && !IsDisposed)
                            {
                                BeginInvoke(new Action(() =>
                                {
                                    this.ExecuteJavascript("setData" + "(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("添加工单 LoadHandler_OnLoadEnd 异常" + ex.ToString());
                        }
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("添加工单 LoadHandler_OnLoadEnd 异常" + ex.ToString());
            }
        }

        /// <summary>
        /// A user closing a visible window only hides it and cancels the close, so the single Instance
        /// survives for reuse. Any other close, or one once the window is hidden, is allowed to go ahead.
        /// </summary>
        private void frmAddWorkOrder_FormClosing(object sender, FormClosingEventArgs e)
        {
            bool success = Visible && e.CloseReason == CloseReason.UserClosing;
            if (!success)
                return;
            else
            {
                this.Visible = false;
                e.Cancel = true;
            }
        }

        
    }
}
