/*
 * A WinFormium browser form that answers media requests with no registered web resource using a
 * local transparent image, and opens Chromium developer tools when a script calls its handler. The
 * resource handler stores the image in base.Chromium.WebResources under the request URL, so a
 * later request for the same URL finds the entry and skips the lookup.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Net.HtmlUI;
using Chromium.Event;
using Net.Common.UI.Core;
using Chromium;
using Chromium.WebBrowser;
using WCClient.Http;
using Chromium.Remote;

namespace WCClient.Forms
{
    public partial class frmBrowserTest : WinFormium
    {

        private void OnLoadEndHandle(object sender, Chromium.Event.CfxOnLoadEndEventArgs args)
        {

        }

        private void GlobalOnBeforeResourceLoadHandle(object sender, Chromium.Event.CfxOnBeforeResourceLoadEventArgs args)
        {
            try
            {
                // 请求MIME类型 //
                if (args.Request.ResourceType == CfxResourceType.Media)
                {
                    // 出现不存在文件的情况 //
                    if (!base.Chromium.WebResources.ContainsKey(args.Request.Url))
                    {
                        WebResource web = this.Chromium.GetLocalFile("icon_transparent.png");
                        // A null result leaves the dictionary unchanged, and the request still
                        // goes on.
                        if (web != null)
                        {
                            base.Chromium.WebResources.Add(args.Request.Url, web);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // 忽略所有错误 //
            }
            finally
            {
                // This sits in finally so the request is resumed with true even when the lookup or
                // Add throws, and the exception is swallowed.
                args.Callback.Continue(true);
            }
        }

        /// <summary>
        /// Chromium的调试方法，功能等同于网页上的 F12
        /// </summary>
        private void JsShowDevToolsExecute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs args)
        {
            base.Chromium.ShowDevTools();
        }

        private void frmBrowserTest_Load(object sender, EventArgs e)
        {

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
            // frmBrowserTest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(488, 422);
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "frmBrowserTest";
            this.Text = "frmBrowserTest";
            this.Load += new System.EventHandler(this.frmBrowserTest_Load);
            this.ResumeLayout(false);

        }

        #endregion


        /// <summary>
        /// 显示异常 //
        /// </summary>
        private void ShowException()
        {
            // Blocks the calling thread for 30 seconds first, so calling it on the UI thread would
            // freeze the form for that time.
            try
            {
                // 等待30秒 //
                System.Threading.Thread.Sleep(30000);

                // 如果未创建前置界面 //
                if (!base.IsHandleCreated)
                {
                    return;
                }

                // 如果已释放 //
                if (base.IsDisposed)
                {
                    return;
                }
                
                base.BeginInvoke(new Action(() => { }));


            }
            catch (Exception ex)
            {
                // Catches anything thrown by the sleep, the checks or BeginInvoke, and logs it
                // with its full text.
                Code.Common.LogHelper.Log("显示异常" + ex.ToString());

            }
        }

      
    }
}
