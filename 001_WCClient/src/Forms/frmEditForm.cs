/*
 * Hosts an HTML edit form in an embedded Chromium browser and exchanges JSON with it through
 * JavaScript functions registered on the page's global object. When the page finishes loading, the
 * form sends it JSource and the window title. Page script then closes the dialog with OK, storing
 * its JSON in JResult, or with Cancel. It can also ask for an image upload: the form picks and
 * size-checks a file on the UI thread, uploads it in the background, and returns to the UI thread
 * to call the page's success callback or show an alert.
 */
using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using System;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code.Common;
using WCClient.Code;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    public class frmEditForm : Formium
    {
        #region 窗体

        /// <summary>
        /// Serialized into the page when loading ends, so it must be set before then; a null value
        /// reaches the page as the text null.
        /// </summary>
        public JObject JSource = null;
        /// <summary>
        /// Set only by the submit handler; it stays at its earlier value when the page passes no
        /// argument or the JSON fails to parse.
        /// </summary>
        public JObject JResult = null;
        public string WinTitle = string.Empty;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// init browser wnd
        /// </summary>
        public frmEditForm(string title, string url = null,int height=650,int width=750)
        {
            #region init code,do not change
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = AppSettingsHost.IconProvider.GetIcon();
            this.WinTitle = title;
            this.LoadUrl(url);
            //Init a javascript call back function
            //cancel
            this.Chromium.GlobalObject.AddFunction(JsVariables.GetHtmlVariablesCancel).Execute += new CfrV8HandlerExecuteEventHandler(frmEditForm_Execute1);
            //submit form
            this.Chromium.GlobalObject.AddFunction(JsVariables.GetHtmlVariablesExecute).Execute += new CfrV8HandlerExecuteEventHandler(frmEditForm_Execute);
            //dragdrop
            this.Chromium.GlobalObject.AddFunction(JsVariables.GetHtmlVariablesDropFiles).Execute += new CfrV8HandlerExecuteEventHandler(frmAddCommon_Execute);
            //loaded
            this.LoadHandler.OnLoadEnd += new CfxOnLoadEndEventHandler(LoadHandler_OnLoadEnd);
            // Runs before the size assignments below because it sets ClientSize to 549x482, which
            // would otherwise replace the requested height and width.
            InitializeComponent();

            this.Height = height;
            this.Width = width;
            //context
            this.Chromium.ContextMenuHandler.OnBeforeContextMenu+=new CfxOnBeforeContextMenuEventHandler(CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu);
            this.Chromium.ContextMenuHandler.OnContextMenuCommand += new CfxOnContextMenuCommandEventHandler(CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand);
            #endregion

            // 增加拖拽功能
            this.DragHandler.OnDragEnter += (s, args) => args.SetReturnValue(true);

            // Set after InitializeComponent, which assigns its own default Text that would
            // otherwise replace the title.
            this.Text = title;
        }



        /// <summary>
        /// check file
        /// </summary>
        private void frmAddCommon_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The first argument must be a JSON object whose Success key names a page callback
                // function. With no argument the indexer throws, and the outer catch logs the
                // error.
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null || data[ReqParamsKey.Success] == null)
                {
                    return;
                }
                string successCallBack = string.Empty;
                successCallBack = Code.Common.CheckData.Check_String(data[ReqParamsKey.Success]);
                // With no callback name there is nowhere to report the result, so no dialog is
                // shown.
                if (string.IsNullOrEmpty(successCallBack)) return;

                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = DialogProvider.AccountService.COMMON_STAFF_AVATAR_DLGTP;
                if (ofd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string filename = ofd.FileName;

                FileInfo fi = new FileInfo(filename);
                // Files over Pic_Size_Max are rejected on the UI thread with an alert, before any
                // upload starts.
                if (fi.Length > Config.Pic_Size_Max)
                {
                    this.ExecuteJavascript("alert('" + ToJsLiteral(DialogProvider.AccountService.COMMON_ADD_AVATAR_BIG) + "');");
                    return;
                }

                // The upload and image measuring run asynchronously so the dialog stays
                // responsive; every result goes back through BeginInvoke below.
                new Action(() =>
                {
                    try
                    {
                        string result = string.Empty;
                        bool success = false;
                        System.Drawing.Size pic = new System.Drawing.Size(0, 0);
                        pic = Code.Common.CImageLibrary.GetImageSize(filename);
                        // Appending the current tick count makes each request URL different.
                        string strUrl = Config.ServerURL + Config.UploadURL + "?role=" + Config.AccountID + "&action=upload&t=" + DateTime.Now.Ticks;
                        // Files between Pic_Normal_Size_Max and Pic_Size_Max are compressed with
                        // argument 50 and sent as bytes; smaller files are sent from disk
                        // unchanged.
                        if (fi.Length > Config.Pic_Normal_Size_Max)
                        {
                            byte[] buff = CImageLibrary.CompressToBytes(filename, 50);
                            result = WCClient.Code.RequestCommon.HttpGetData(strUrl, "temppic.jpg", buff, filename, null);
                        }
                        else
                        {
                            result = Code.RequestCommon.HttpGetData(strUrl, "temppic.jpg", filename, null);
                        }

                        // The literal error is the upload helper's failure result; any other text
                        // is parsed as the server's JSON reply.
                        if (string.Compare("error", result) != 0)
                        {
                            JObject jretpicObj = JsonConvert.DeserializeObject(result) as JObject;

                            // Only when the reply's Error flag is false are the path, the URL
                            // (UploadURL plus the returned file path) and the measured size added.
                            // JObject.Add throws if the page already sent one of those keys, and
                            // the inner catch then only logs.
                            if (!CheckData.Check_Bool(jretpicObj[ReqParamsKey.Error]))
                            {
                                success = true;
                                data.Add(ReqParamsKey.Path, jretpicObj[ReqParamsKey.Data][ReqParamsKey.FilePath]);
                                data.Add(ReqParamsKey.URL, Config.UploadURL + jretpicObj[ReqParamsKey.Data][ReqParamsKey.FilePath]);
                                data.Add(ReqParamsKey.Width, pic.Width.ToString());
                                data.Add(ReqParamsKey.Height, pic.Height.ToString());
                            }
                        }

                        //send data 
                        if (this.IsHandleCreated && !IsDisposed)
                            this.BeginInvoke(new Action(() =>
                            {
                                // This runs on the UI thread and is skipped if the form closed
                                // meanwhile. The augmented JSON is passed to the callback as one
                                // escaped single-quoted string.
                                if (success)
                                {
                                    this.ExecuteJavascript(successCallBack + "('" + ToJsLiteral(JsonConvert.SerializeObject(data, Formatting.None)) + "')");
                                }
                                else
                                {
                                    this.ExecuteJavascript("alert('" + ToJsLiteral(AppContextProvider.RuntimeHelper.COMMON_UPLOAD_FAILED) + "');");
                                }
                            }));
                    }
                    catch (Exception ex)
                    {
                        // Background failures are only logged; the page gets no alert or callback.
                        LogHelper.Log(DialogProvider.AccountService.COMMON_ADD_JS_error + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(DialogProvider.AccountService.COMMON_ADD_JS_error + ex.ToString());
            }
        }


        /// <summary>
        /// submit the form
        /// </summary>
        private void frmEditForm_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    this.JResult = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(DialogProvider.AccountService.COMMON_ADD_JS_error + ex.ToString());
            }
            // OK is set even when parsing failed, so callers must check JResult for null.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// cancel
        /// </summary>
        private void frmEditForm_Execute1(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Cancel leaves JResult untouched.
            this.DialogResult = DialogResult.Cancel;
        }


        /// <summary>
        /// laod加载完毕后
        /// </summary>
        void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Calls the page's set-data function with two single-quoted arguments, the JSource
                // JSON and the title, both escaped so quotes or line breaks cannot end the
                // literal.
                this.ExecuteJavascript(JsVariables.GetSetFormDataFun + "('" + ToJsLiteral(JsonConvert.SerializeObject(this.JSource, Formatting.None)) + "','" + ToJsLiteral(this.WinTitle) + "');");
            }
            catch (Exception ex)
            {
                LogHelper.Log(DialogProvider.AccountService.COMMON_ADD_JS_error + ex.ToString());
            }
        }

        /// <summary>
        /// escapes a value for a single-quoted javascript string
        /// </summary>
        private static string ToJsLiteral(string value)
        {
            if (value == null) return string.Empty;
            // Backslashes are doubled first so the escapes added afterwards are not doubled again.
            // Example: the input a\b'c becomes a\\b\'c.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }



        /// <summary>
        /// Designer layout; the constructor later overrides its size and title.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmEditForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(549, 482);
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmEditForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmEditForm";
            this.Load += new System.EventHandler(this.frmEditForm_Load);
            this.ResumeLayout(false);

        }

        private void frmEditForm_Load(object sender, System.EventArgs e) {
}
        #endregion



        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
