/*
 * Runs a Chromium-hosted dialog for creating or editing one question, where the page script calls
 * back into C# through the global functions registered in the constructor. When the main frame
 * finishes loading, the form passes JData to the page's loaderror function. The save and uploadimg
 * handlers each parse a JSON argument, run their HTTP request on a background delegate, and then
 * return to the UI thread with BeginInvoke. A successful save fills JResult and closes the dialog
 * with OK, so callers should read JResult only after that result. A successful upload calls the
 * page function named in the request.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Collections.Concurrent;
using WCClient.Code;
using WCClient.Code.Common;
using System.Xml.XPath;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;
using Chromium;
using Chromium.Event;
using Net.HtmlUI;
using Chromium.Remote;

namespace WCClient.Forms
{
    public class frmQuestion : Formium
    {
        /// <summary>
        /// Input for the page. It is serialized and sent to loaderror when the main frame finishes
        /// loading, so it must be set before that; a null value reaches the page as the string
        /// "null".
        /// </summary>
        public Newtonsoft.Json.Linq.JObject JData;

        /// <summary>
        /// Set only by a successful save, just before DialogResult becomes OK; it stays unset after
        /// a cancel or a failed save.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject JResult;

        private System.ComponentModel.IContainer components = null;

        public frmQuestion()
        {
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (System.Drawing.Icon)AppSettingsHost.IconProvider.GetAppIcon();

            // Each name becomes a global JavaScript function, and the page triggers the matching
            // handler by calling it.
            this.Chromium.GlobalObject.AddFunction("opendevtools").Execute += this.OpenDevTools;
            this.Chromium.GlobalObject.AddFunction("closedlg").Execute += this.CloseDialog;
            this.Chromium.GlobalObject.AddFunction("save").Execute += this.SaveQuestion;
            this.Chromium.GlobalObject.AddFunction("uploadimg").Execute += this.UploadImage;


            this.LoadHandler.OnLoadEnd += this.LoadHandler_OnLoadEnd;

            InitializeComponent();


            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu;

            this.Chromium.ContextMenuHandler.OnContextMenuCommand += WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand;


            // Returning true from the drag-enter callback tells CEF to cancel the drag, so items
            // dropped on the page are not handled by the browser.
            this.DragHandler.OnDragEnter += (s, args) => args.SetReturnValue(true);


        }
        #region 事件方法
        private void frmQuestion_Load(object a, System.EventArgs b)
        {
        }
        /// <summary>
        /// Expects argument 0 to be a JSON object carrying successCallBack, the name of the page
        /// function that receives the upload result. The same object is returned to that function
        /// with the image fields added.
        /// </summary>
        private void UploadImage(object a, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                 var data = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());

                 if(data == null || data["successCallBack"] == null)
                 {
                     return;
                 }

                 var successCallBack = string.Empty;

                 successCallBack = WCClient.Code.Common.CheckData.Check_String(data["successCallBack"]);

                 // An empty callback name ends the call before any file dialog is shown.
                 if(string.IsNullOrEmpty(successCallBack))
                 {
                     return;
                 }

                OpenFileDialog openFileDlg = new OpenFileDialog();
                openFileDlg.Filter = (string)DialogProvider.AccountService.GetFileFilter();
    
                if (openFileDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                string filename = openFileDlg.FileName;
      


                System.IO.FileInfo fi = new System.IO.FileInfo(filename);

                // Files larger than Pic_Size_Max are refused with a message and never uploaded.
                if (fi.Length > WCClient.Code.Config.Pic_Size_Max)
                {
                    this.ExecuteJavascript("showmsg('" + DialogProvider.AccountService.GetSessionValue() + "');");
                    return;
                }
     

                // The upload runs through the delegate's BeginInvoke so the network call stays off
                // the UI thread; anything it touches on the form must go back through
                // this.BeginInvoke.
                Action action = () =>
                {
                    try
                    {
                        bool success = false;

                        System.Drawing.Size size = new System.Drawing.Size(0, 0);

                        // Width and height come from the file on disk, before any compression, so
                        // the page receives the original dimensions.
                        size = Code.Common.CImageLibrary.GetImageSize(filename);

                        // The Ticks value changes the query string on each call; AccountID is sent
                        // as the version parameter.
                        var url = $"{ WCClient.Code.Config.ServerURL}/Test/uploadimg?version={WCClient.Code.Config.AccountID.ToString()}&t={DateTime.Now.Ticks}";
                        string result = string.Empty;
                  
                        // Files between Pic_Normal_Size_Max and Pic_Size_Max are compressed to
                        // bytes with CompressToBytes before upload. Smaller files are sent
                        // unchanged.
                        if(fi.Length > Code.Config.Pic_Normal_Size_Max)
                        {
                            byte[] _bytes = Code.Common.CImageLibrary.CompressToBytes(filename, 50);
                            result = WCClient.Code.RequestCommon.HttpGetData(url, "file", _bytes, filename);
                        
                        }
                        else
                        {
                            result = WCClient.Code.RequestCommon.HttpGetData(url, "file", filename);

                        }

                        JObject o = null;

                        if(!string.IsNullOrEmpty(result))
                        {
                            o = JsonConvert.DeserializeObject(result) as JObject;

                            // The page's object must not already hold these four keys, because
                            // JObject.Add throws on a duplicate name and the catch below only logs
                            // it, so no callback runs.
                            if(!Code.Common.CheckData.Check_Bool(o["error"]))
                            {
                                success = true;
                                data.Add("imgbig", o["data"]["normal"]);
                                data.Add("imgpreview", Code.Config.UploadURL + o["data"]["normal"]);
                                data.Add("imgwidth", size.Width.ToString());
                                data.Add("imgheight", size.Height.ToString());
                            }
                        }

                        // The form may have closed while the upload was running, and calling
                        // BeginInvoke on a control without a handle would throw.
                        if(!this.IsHandleCreated || this.IsDisposed)
                        {
                            return;
                        }

                        this.BeginInvoke(new System.Action(() =>
                        {
                            if(success)
                            {
                                // The data is serialized to JSON and then wrapped as a
                                // single-quoted JavaScript string, so the callback receives text,
                                // not an object. For example, a callback named onImg runs as
                                // onImg('{"successCallBack":"onImg",...}').
                                this.ExecuteJavascript(successCallBack + "(" + JsonConvert.ToString(JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None), '\'') + ")");
                            }
                            else
                            {
                                this.ExecuteJavascript("showmsg('" + AppContextProvider.RuntimeHelper.GetDefaultValue() + "');");
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        Code.Common.LogHelper.Log("Question>UplaodPic>Exception:" + ex.ToString());
                    }

                };

                action.BeginInvoke(null, null);

            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("Question>UplaodPic>Exception:" + ex.ToString());
            }
        }



        /// <summary>
        /// Expects argument 0 to be a JSON object with every QU_ field read below. If a key is
        /// missing, ToString on the null token throws, the error is only logged, and the page gets
        /// no message.
        /// </summary>
        private void SaveQuestion(object a, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments == null || b.Arguments.Length == 0)
                {
                    return;
                }

                var data = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(b.Arguments[0].ToString());

                if (data == null)
                {
                    // Setting DialogResult on a modal form closes it, so an unreadable payload
                    // ends the dialog as Cancel.
                    this.DialogResult = DialogResult.Cancel;
                    return;
                }

                Action action = () =>
                {
                    try
                    {
                        bool success = false;

                        // A QU_ID of 0 marks a new question, which is sent with POST; any positive
                        // ID updates an existing question with PUT.
                        long id = Code.Common.CheckData.Check_Long(data["QU_ID"].ToString());

                        var param = new Dictionary<string, string>();
                        param.Add("QU_ID", data["QU_ID"].ToString());
                        // Free-text fields are URL-encoded, while the ID, type and score are sent
                        // as they are.
                        param.Add("QU_CONTENT", HttpUtility.UrlEncode(data["QU_CONTENT"].ToString()));
                        param.Add("QU_ITEM_A", HttpUtility.UrlEncode(data["QU_ITEM_A"].ToString()));
                        param.Add("QU_ITEM_B", HttpUtility.UrlEncode(data["QU_ITEM_B"].ToString()));
                        param.Add("QU_ITEM_C", HttpUtility.UrlEncode(data["QU_ITEM_C"].ToString()));
                        param.Add("QU_ITEM_D", HttpUtility.UrlEncode(data["QU_ITEM_D"].ToString()));
                        param.Add("QU_ITEM_E", HttpUtility.UrlEncode(data["QU_ITEM_E"].ToString()));
                        param.Add("QU_ITEM_F", HttpUtility.UrlEncode(data["QU_ITEM_F"].ToString()));
                        param.Add("QU_ITEM_G", HttpUtility.UrlEncode(data["QU_ITEM_G"].ToString()));
                        param.Add("QU_ITEM_H", HttpUtility.UrlEncode(data["QU_ITEM_H"].ToString()));
                        param.Add("QU_ITEM_I", HttpUtility.UrlEncode(data["QU_ITEM_I"].ToString()));
                        param.Add("QU_TYPE", data["QU_TYPE"].ToString());
                        param.Add("QU_ANALYSIS", HttpUtility.UrlEncode(data["QU_ANALYSIS"].ToString()));
                        param.Add("QU_SCORE", data["QU_SCORE"].ToString());

                        // The parent ID is sent only for new questions, and only when it parses to
                        // a positive number.
                        if (id == 0 && data["QU_PARENTID"] != null)
                        {
                            long parentId = Code.Common.CheckData.Check_Long(data["QU_PARENTID"]);

                            if (parentId > 0)
                            {
                                param.Add("QU_PARENTID", parentId.ToString());
                            }
                        }

                        var url = $"{ WCClient.Code.Config.ServerURL}/Test/savequestion?version={WCClient.Code.Config.AccountID.ToString()}&t={DateTime.Now.Ticks}";

                        string result = WCClient.Code.RequestCommon.HttpGetData(url, id > 0 ? "PUT" : "POST", param);

                        JObject jData = null;
                        string error = string.Empty;

                        if (!string.IsNullOrEmpty(result))
                        {
                            jData = JsonConvert.DeserializeObject(result) as JObject;

                            if (!Code.Common.CheckData.Check_Bool(jData["error"]))
                            {
                                success = true;
                            }
                            else
                            {
                                error = Code.Common.CheckData.Check_String(jData["message"]);
                            }
                        }

                        if (!this.IsHandleCreated || this.IsDisposed)
                        {
                            return;
                        }

                        this.BeginInvoke(new System.Action(() =>
                        {
                            if (success)
                            {
                                // For a new question the server's data object becomes JResult, and
                                // curtimestamp is read as DateTime ticks and formatted as
                                // yyyy-MM-dd HH:mm:ss.
                                if (id == 0)
                                {
                                    this.JResult = jData["data"] as JObject;
                                    this.JResult.Add("QU_TIMESTAMP", new DateTime(Code.Common.CheckData.Check_Long(this.JResult["curtimestamp"])).ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                else
                                {
                                    // For an update the page's own object is returned, stamped
                                    // with local time instead of a server value.
                                    this.JResult = data;
                                    this.JResult.Add("QU_TIMESTAMP", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                }

                                this.DialogResult = DialogResult.OK;
                                return;
                            }

                            string message = AppContextProvider.RuntimeHelper.GetDefaultValue();

                            // The "exists" error formats its message with QU_NO from the top level
                            // of the server response, not from the submitted data.
                            if (string.Compare(error, "exists") == 0)
                            {
                                message = string.Format(AppContextProvider.RuntimeHelper.GetSessionValue(), jData["QU_NO"].ToString());
                            }

                            // The message is escaped as a single-quoted JavaScript literal, so
                            // quotes in server text cannot break the showmsg call.
                            this.Chromium.ExecuteJavascript("showmsg(" + JsonConvert.ToString(message, '\'') + ");");
                        }));
                    }
                    catch (Exception ex)
                    {
                        Code.Common.LogHelper.Log("QUESTION>Save>Error:" + ex.ToString());
                    }

                };

                action.BeginInvoke(null, null);

            }
            catch (Exception ex)
            {
                 Code.Common.LogHelper.Log("QUESTION>EditContent>Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// Closes the dialog as Cancel and leaves JResult unset.
        /// </summary>
        private void CloseDialog(object a, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs b)
        {

            this.DialogResult = DialogResult.Cancel;
        }
        #endregion


        #region 页面事件
        /// <summary>
        /// Called from the constructor after the page functions and load handler are registered. It
        /// fixes the client size at 662×522 and centers the form on screen.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6.0f, 12.0f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(662, 522);
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "frmQuestion";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "编辑图片所见即所得";
            this.Load += frmQuestion_Load;
            this.ResumeLayout(false);
        }
        #region 释放
        /// <summary>
        /// Disposes the components container if one exists, then the Formium base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && ( components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);

        }
        #endregion
        #endregion

        /// <summary>
        /// Frames other than the main one are ignored, so JData is sent once per main-frame load,
        /// including reloads.
        /// </summary>
        private void LoadHandler_OnLoadEnd(object a, Chromium.Event.CfxOnLoadEndEventArgs b)
        {
            try
            {
                var isMainFrame = b.Frame.IsMain;

                if(isMainFrame)
                {
                     // JData is serialized and then quoted as a single-quoted string, so loaderror
                     // receives JSON text that it must parse itself.
                     this.ExecuteJavascript("loaderror(" + JsonConvert.ToString(JsonConvert.SerializeObject(JData), '\'') + ")");
                }

            }

            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("MAINFROM>LoadEnd>Exception:" + ex.ToString());
            }
        }


        /// <summary>
        /// Runs when the page calls opendevtools and opens the Chromium developer tools for this
        /// form.
        /// </summary>
        private void OpenDevTools(object a, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs b)
        {

            this.ShowDevTools();
        }
    }
}
