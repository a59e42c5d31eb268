/*
 * Hosts a local HTML page in a Chromium form, exposes four JavaScript-callable functions to it and
 * passes JData into the page when loading ends. Upload lets the user pick an image, rejects files
 * over the size limit and uploads the rest on a background delegate, compressing larger ones. It
 * then returns to the UI thread to write the server path into the page's pic field or show an
 * alert. OKClick copies three keys from the page's JSON into JResult and sets DialogResult to OK,
 * while Cancel sets it to Cancel. Callers must assign JData before the page finishes loading.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Resources;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using Chromium.WebBrowser;

namespace WCClient.Forms
{
    public partial class frmRobotCard : Formium
    {
        public frmRobotCard()
            : base("http://res.app.local/robotcard.html")
        {
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            RegJSFunction();
            // GetJsonData runs at each load end. On a second load, Add finds AvatarURL already
            // present and throws, so the catch logs it and the page gets no data.
            this.LoadHandler.OnLoadEnd += new Chromium.Event.CfxOnLoadEndEventHandler(GetJsonData);
            this.Icon = AppSettingsHost.IconProvider.logo;
            InitializeComponent();
            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu;
            this.Chromium.ContextMenuHandler.OnContextMenuCommand += CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand;
            // Returning true from CEF's drag-enter callback cancels the drag, so files dropped on
            // the page are not opened by the browser.
            this.DragHandler.OnDragEnter += (object x, Chromium.Event.CfxOnDragEnterEventArgs args) => args.SetReturnValue(true);
        }

        #region 注册JS函数
        void RegJSFunction()
        {
          
            //上传按钮:选择文件 -> 上传图片
            this.Chromium.GlobalObject.AddFunction("Upload").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(iUpload_Upload);
            //确定按钮:返回结果JSON
            this.Chromium.GlobalObject.AddFunction("OKClick").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(iOKClick_OKClick);
            //取消按钮
            this.Chromium.GlobalObject.AddFunction("Cancel").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(iCancel_Cancel);
            //调试
            this.Chromium.GlobalObject.AddFunction("GoToDev").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(iGoToDev_GoToDev);
        }
        #endregion
        /// <summary>
        /// Read by GetJsonData. If it is still null at load end, the Add call throws and is only
        /// logged.
        /// </summary>
        public JObject JData;
        /// <summary>
        /// Stays null unless OKClick receives a JSON object, so callers should check it even after
        /// an OK result.
        /// </summary>
        public JObject JResult; 
        private void iUpload_Upload(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                OpenFileDialog imageDialog = new OpenFileDialog();
                imageDialog.Filter = DialogProvider.AccountService.GetImageFilter();
                if (imageDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                //检查文件体积
                string filename = imageDialog.FileName;
                FileInfo fi = new FileInfo(filename);
                // Files above the hard limit are rejected with an alert before any network work
                // starts.
                if (fi.Length > Config.Pic_Size_Max)
                {
                    this.Chromium.ExecuteJavascript(string.Format("alert('{0}');", DialogProvider.AccountService.GetImageTooLargeMessage()));
                    return;
                }

                // Action.BeginInvoke runs the upload on a thread-pool thread so the dialog stays
                // responsive. The lambda captures fi and filename from this call.
                new Action(() =>
                {
                    try
                    {
                        string url = string.Format(@"{0}/media/uploadimgAction?account_id={1}&t={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
                        byte[] buff = null;
                        string responseResult = string.Empty;
                        JObject jData = null;
                        bool success = false;
                        string error = string.Empty;
                        // Files above the normal size but within the hard limit are sent as
                        // compressed bytes, with 50 passed as the compression argument. Smaller
                        // files are sent straight from disk.
                        bool need_compress = (fi.Length > Config.Pic_Normal_Size_Max);
                        if (need_compress)
                            responseResult = RequestCommon.HttpGetData(url, Config.HttpPost_RequestEncoding,
                                buff = CImageLibrary.CompressToBytes(filename, 50), filename);
                        else
                            responseResult = RequestCommon.HttpGetData(url, Config.HttpPost_RequestEncoding, filename);

                        // A response equal to Resource.Mess_Error counts as a failed request:
                        // success stays false and the alert branch runs.
                        if (string.Compare(Resource.Mess_Error, responseResult) != 0)
                        {
                            jData = JsonConvert.DeserializeObject(responseResult) as JObject;

                            if (CheckData.Check_Bool(jData["success"]))
                                success = true;
                            else
                                error = CheckData.Check_String(jData["error"]);
                        }

                        // The form may have closed while the upload ran, and BeginInvoke on a
                        // disposed form would throw. In that case the result is dropped.
                        if (this.IsHandleCreated && !this.IsDisposed)
                            this.BeginInvoke(new Action(() =>
                            {
                                if (success)
                                {
                                    filename = jData["json"]["path"].ToString();
                                    // SerializeObject turns the path into a quoted JavaScript
                                    // string literal, so quotes and backslashes in it cannot break
                                    // the script.
                                    this.Chromium.ExecuteJavascript(string.Format("document.getElementsByName('pic')[0].value={0};", JsonConvert.SerializeObject(filename)));
                                }
                                else
                                {
                                    string message = AppContextProvider.RuntimeHelper.GetUploadFailedMessage();
                                    this.Chromium.ExecuteJavascript(string.Format("alert('{0}');", message));
                                }
                            }));
                    }
                    catch (Exception exp)
                    {
                        LogHelper.Log(Resource.Mess_Error + exp.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception exp)
            {
                LogHelper.Log(Resource.Mess_Error + exp.ToString());
            } 
        }

        private void iOKClick_OKClick(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // With no argument the handler returns without setting DialogResult, so the dialog
                // stays open.
                if (e.Arguments == null ||
                (e.Arguments != null && e.Arguments.Length < 1))
                    return;
                JObject jData = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                // DeserializeObject yields null when the argument is the JSON literal null. A key
                // missing from the page's object comes back null from the indexer and is stored as
                // such.
                if(jData!=null)
                {
                    this.JResult = new JObject();
                    JResult.Add("ResultItemKey", jData["ResultItemKey"]);
                    JResult.Add("OptionItemKey", jData["OptionItemKey"]);
                    JResult.Add("StructedResult", jData["StructedResult"]);
                }
                    
                // Set even when jData was null, so an OK result does not guarantee that JResult is
                // filled.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            catch(Exception exp)
            {
                LogHelper.Log(Resource.Mess_Error + exp.ToString());
            }
        }

        private void iCancel_Cancel(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        private void iGoToDev_GoToDev(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            ShowDevTools();
        }
        private void GetJsonData(object sender, Chromium.Event.CfxOnLoadEndEventArgs args)
        {
            try
            {
                JData.Add("AvatarURL", Config.AvatarURL); 
                
                // JData is serialized twice: first to JSON text, then into a JavaScript string
                // literal. For example, {"a":1} reaches getJsonData as the string "{\"a\":1}",
                // which the page must parse.
                ExecuteJavascript(string.Format("getJsonData({0});", Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(JData))));
            }
            catch (Exception exp)
            {
                LogHelper.Log(Resource.Mess_Error + exp.ToString());
            }
        }

        private void frmRobotCard_Load(object sender, EventArgs e)
        {
        }
    }
}
