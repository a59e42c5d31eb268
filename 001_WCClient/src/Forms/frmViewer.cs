/*
 * A single reused Chromium-hosted window that pushes ViewerData into its HTML page and saves files
 * the page asks for. ShowViewer and the load-end handler both send the data through the page's
 * SetInterface script. Before the first load end, ShowViewer only stores the data, and the
 * load-end handler sends it later. The download handler shows a save dialog, then fetches an image
 * or a general file on a background delegate. Closing a visible window hides it instead of
 * destroying it, so Instance keeps returning the same form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Net.HtmlUI;
using ThoughtWorks.QRCode.Codec;
using System.IO;
using System.Web;
using System.Media;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using ICSharpCode.SharpZipLib.Zip;
using System.Data.SQLite;
using System.Data.OleDb;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Chromium.Remote;
using Chromium.Event;
namespace WCClient.Forms
{
    public partial class frmViewer : WinFormium
    {

        /// <summary>
        /// Backing field for Instance, created on first read and kept afterwards.
        /// </summary>
        public static frmViewer instance = null;
        /// <summary>
        /// Set true at the first load end and never reset here, so it marks whether the page can
        /// run SetInterface yet.
        /// </summary>
        private bool pageload;
        /// <summary>
        /// The payload last sent or waiting to be sent; closing clears it so the next ShowViewer
        /// sends again even with equal data.
        /// </summary>
        private ViewerData data;
        private System.ComponentModel.IContainer components = null;
        public static frmViewer Instance
        {
            get
            {
                if (instance == null)
                    instance = new frmViewer();
                return instance;
            }
        }
        private void Chromium_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                pageload = true;
                if (data != null)
                {
                    this.ExecuteJavascript(string.Format(@"SetInterface({0},{1})", JsonConvert.SerializeObject(data, Formatting.None), "\"\""));
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("[frmviewer.OnLoadEnd] error:" + ex.ToString());
            }
        }

        private void localhostDLL_DownLoad(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Only the first argument is read, as JSON text holding kind and src; a null
                // result returns before any dialog opens.
                JObject args = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (args == null)
                    return;
                int kind = CheckData.Check_Int(args["kind"]);
                string src = CheckData.Check_String(args["src"]);
                SaveFileDialog o = new SaveFileDialog();
                o.FileName = string.Empty;
                // Kind 0 takes the image path; every other value is saved as a plain file.
                if (kind == 0)
                {
                    o.Filter = LanguageHelper.GetText("frmViewer_Picturefile");
                }
                else
                {
                    o.Filter = LanguageHelper.GetText("frmViewer_Allfile");
                }
                o.Title = LanguageHelper.GetText("frmViewer_Savefile");
                // The dialog runs synchronously first, so cancelling it returns without
                // downloading anything.
                if (o.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                string savepath = o.FileName;
                // BeginInvoke runs the work on a pool thread so the handler returns at once.
                // Nothing calls EndInvoke, so errors are caught and logged inside the delegate.
                new Action(() =>
                {
                    try
                    {
                        if (kind == 0)
                        {
                            Image img = null;
                            // A data URI is decoded locally; any other src is downloaded as bytes
                            // and decoded as an image, without the upload-URL prefix.
                            if (src.StartsWith(@"data:image/"))
                            {
                                img = CImageLibrary.FromBase64(src);
                                img.Save(savepath);
                            }
                            else
                            {
                                byte[] byteArray = WCClient.Code.Common.DownLoadFile.DownloadFile(src);
                                Image bmp = Image.FromStream(new System.IO.MemoryStream(byteArray));
                                bmp.Save(savepath);
                            }
                        }
                        else
                        {
                            // A relative src such as "/f/a.zip" becomes Config.UploadURL +
                            // "/f/a.zip"; anything starting with "http", including https, is used
                            // as is.
                            if (!src.StartsWith("http"))
                            {
                                src = Config.UploadURL + src;
                            }
                            DownLoadFile.DownloadFile(savepath, src);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("[frmviewer.localhostDLL_DownLoad] error:" + ex.ToString());
                    }
                }).BeginInvoke(null, null);

                return;
            }
            catch (Exception ex)
            {
                LogHelper.Log("[frmviewer.localhostDLL_DownLoad] error:" + ex.ToString());
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Base handling runs first; only the custom system-menu item opens DevTools.
            if ((m.Msg == App.SystemMenu.SystemMenuHelper.WmSysCommand) && ((int)m.WParam == App.SystemMenu.SystemMenuHelper.CustomItemId))
                this.Chromium.ShowDevTools();
        }
        void Dragenter(object sender, CfxOnDragEnterEventArgs args)
        {
             
                // Returns true for every drag, whatever it carries.
                args.SetReturnValue(true);
            
        }
        public void ShowViewer(ViewerData data)
        {
            try
            {
                this.Text = LanguageHelper.GetText("frmViewer_Pictureviewer");
                this.Visible = true;
                this.SetMid();
                this.BringToFront();
                // The page cannot take scripts yet, so the data waits for Chromium_OnLoadEnd.
                if (!pageload)
                {
                    this.data = data;
                    return;
                }
                // Matching MD5 hashes of the serialized old and new data skip the resend, so
                // repeated calls only show and centre the window.
                if (this.data != null && string.Compare(Encryption.GetMD5(JsonConvert.SerializeObject(this.data)), Encryption.GetMD5(JsonConvert.SerializeObject(data))) == 0)
                {
                    return;
                }
                this.data = data;
                
                this.ExecuteJavascript(string.Format(@"SetInterface({0},{1})", JsonConvert.SerializeObject(data, Formatting.None), "\"\""));
            }
            catch (Exception ex)
            {
                LogHelper.Log("[frmviewer.showviewer] error：" + ex.ToString());
            }

        }
        public void SetMid()
        {
            // Uses the full screen bounds and changes only the location; a 1920x1080 screen and a
            // 1262x753 form give (960-631, 540-376) = (329, 164).
            this.SetBounds(Screen.GetBounds(this).Width / 2 - this.Width / 2, Screen.GetBounds(this).Height / 2 - this.Height / 2, this.Width, this.Height, BoundsSpecified.Location);
        }
        private void frmViewer_Load(object sender, EventArgs e)
        {
            // The DevTools menu item is added only when the application enables it.
            if (AppGlobal.DevToolsEnabled())
                App.SystemMenu.SystemMenuHelper.AddMenuItems(this);
        }
        private void frmViewer_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing a visible form hides it and cancels the close. Clearing data and calling
            // SendMessage happen on every closing, cancelled or not.
            if (this.Visible == true)
            {
                this.Visible = false;
                e.Cancel=true;
            }
            data = null;
            ExecuteJavascript("SendMessage()");
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
           
            this.SuspendLayout();
            // 
            // frmViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1262, 753);
            this.Name = LanguageHelper.GetText("frmViewer_Name");
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = LanguageHelper.GetText("frmViewer_Name");
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmViewer_FormClosing);
            this.Load += new System.EventHandler(this.frmViewer_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
