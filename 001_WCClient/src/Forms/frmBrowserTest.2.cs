/*
 * Builds a Chromium-hosted form that opens the developer tools whenever a page finishes loading,
 * exposes script-callable hooks, and adjusts resource and drag handling. All handlers are attached
 * in the constructor before InitializeComponent runs, and they share the form's Chromium browser
 * and its WebResources map.
 */
using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WCClient.Code.JSObjects;
using Net.HtmlUI;


namespace WCClient.Forms
{
    public class frmBrowserTest : Formium
    {
        private IContainer components = null;

        public frmBrowserTest()
        {
            this.Text = "小兵-PC端";
            this.FormBorderStyle = FormBorderStyle.FixedSingle;

            #region 加载完成打开调试
            this.Chromium.LoadHandler.OnLoadEnd += (a, c) =>
            {
                this.Chromium.ShowDevTools();
            };
            #endregion

            #region 添加缓存

            // Only media requests are handled here, and each URL is added at most once, mapped to
            // whatever GetLocalFile returns for index.html when that result is not null.
            this.Chromium.RequestHandler.OnBeforeResourceLoad += (a, c) =>
            {
                try
                {
                    if (c.Request.ResourceType == CfxResourceType.Media)
                    {
                        if (!this.Chromium.WebResources.ContainsKey(c.Request.Url))
                        {
                            var wr = this.Chromium.GetLocalFile("index.html");
                            if (wr != null)
                            {
                                this.Chromium.WebResources.Add(c.Request.Url, wr);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs even when the lookup throws and the empty catch swallows the error, so
                    // every request is continued rather than left waiting.
                    c.Callback.Continue(true);
                }
            };
            #endregion

            #region 打开调试
            this.Chromium.GlobalObject.AddFunction("openDebugWindow").Execute += (a, c) =>
             {
                 this.Chromium.ShowDevTools();
             };
            // Page script can reach this form through the settingobj global.
            this.Chromium.GlobalObject.Add("settingobj", new JsSettingObject1(this));
            #endregion

            this.Chromium.DragHandler.OnDragEnter += (a, args) =>
            {
                args.SetReturnValue(true);
            };

            // Called last, so its Text assignment replaces the title set at the top of the
            // constructor.
            InitializeComponent();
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

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(488, 422);
            this.Location = new Point(0, 0);
            this.Margin = new Padding(2, 2, 2, 2);
            this.Name = "frmBrowserTest";
            this.Text = "frmBrowserTest";
            this.Load += new EventHandler(this.frmBrowserTest_Load);
            this.ResumeLayout(false);
        }
    }
}
