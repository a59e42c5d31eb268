/*
 * An about window that hosts a Chromium page. Once the page finishes loading, the form passes the
 * app title and version to the page's bindData script function as one JSON object. A close_window
 * function on the page's global object lets script close the form. The form also wires the shared
 * custom context menu and cancels drag events. Window strings come from a resource lookup by
 * numeric id.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using WCClient.Code;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Net.HtmlUI;
using WCClient.Code.Common;

namespace WCClient.Forms
{
    public class frmAbout : Formium
    {
        private IContainer components = null;
        public frmAbout()
            : base(LookupString(6880))
        {
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = AppSettingsHost.IconProvider.GetWindowIcon();

            this.InitializeComponent();

            this.LoadHandler.OnLoadEnd += (object sender, Chromium.Event.CfxOnLoadEndEventArgs e) =>
            {
                try
                {
                    JObject jo = new JObject();
                    jo.Add("CopyRight", AppSettingsHost.IconProvider.AppTitle);
                    jo.Add("AppVersion", Config.AppVersion);

                    this.ExecuteJavascript("bindData" + "(" + JsonConvert.SerializeObject(jo, Newtonsoft.Json.Formatting.None) + ")");
                }
                catch (Exception ex)
                {
                    // Failures are only logged, so the window stays open with unbound fields.
                    LogHelper.Log("JS绑定测试失败" + ex.ToString());
                }
            };

            // The handler ignores any arguments, so any call from script closes the form.
            this.Chromium.GlobalObject.AddFunction("close_window").Execute += delegate (object s, CfrV8HandlerExecuteEventArgs e)
            {
                this.Close();
            };

            //注册自定义右键菜单
            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu;
            this.Chromium.ContextMenuHandler.OnContextMenuCommand += WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand;

            this.LoadHandler.OnLoadStart += delegate (object s, Chromium.Event.CfxOnLoadStartEventArgs args)
            {
            };

            this.DragHandler.OnDragEnter += delegate (object s, Chromium.Event.CfxOnDragEnterEventArgs args)
            {
                // In CEF, returning true cancels the drag, so nothing can be dropped onto the
                // page.
                args.SetReturnValue(true);
            };
        }

        internal static string LookupString(int id)
        {
            // The as cast yields null when the looked-up entry is not a string.
            return StringTable.ResourceLookup.GDW0hjWIw4Y(id) as string;
        }


        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this class, so only base.Dispose does real work.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a 602x318 client area centred on screen and takes the caption from resource id
        /// 7118.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmAbout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(602, 318);
            this.Location = new System.Drawing.Point(0,0);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "AboutForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = LookupString(7118);
            this.ResumeLayout(false);
        }

    }
}
