/*
 * Hosts a Chromium page for editing company info as a dialog. The caller sets JCompanyInfo before
 * showing the form, and it is sent to the page's RevCompanyInfo function when loading ends. The
 * page closes the dialog by calling the OnClickOK or OnClickCancel functions registered here,
 * which set DialogResult. OK also parses its first argument into JUpdate for the caller.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;

namespace WCClient.Forms
{
    public partial class frmSettingEditCompanyInfo : Formium
    {
        /// <summary>
        /// Must be set before loading ends, because PRopertyShow_OnLoadEnd reads it then.
        /// </summary>
        public JObject JCompanyInfo = null;
        /// <summary>
        /// Stays null if OK arrives with no argument or the argument fails to parse.
        /// </summary>
        public JObject JUpdate = null;

        public frmSettingEditCompanyInfo()
        {
            LoadStartPage(this, StringTable.ResourceLookup.GetString(42232));
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = AppSettingsHost.IconProvider.GetIcon();
            this.Chromium.GlobalObject.AddFunction("OnClickOK").Execute += delegate(Object a, CfrV8HandlerExecuteEventArgs b)
            {
                try
                {
                    if (b.Arguments != null && b.Arguments.Length > 0)
                    {
                        this.JUpdate = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("获取修改后的窗口属性设置数据失败：" + ex.ToString());
                }
                // Runs even after a parse failure, so a result of OK does not guarantee JUpdate is
                // set.
                this.DialogResult = DialogResult.OK;
            };
            this.Chromium.GlobalObject.AddFunction("OnClickCancel").Execute += delegate(Object a, CfrV8HandlerExecuteEventArgs b)
            {
                this.DialogResult = DialogResult.Cancel;
            };
            this.LoadHandler.OnLoadEnd += new CfxOnLoadEndEventHandler(this.PRopertyShow_OnLoadEnd);
            this.InitializeComponent();
            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += new CfxOnBeforeContextMenuEventHandler(CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu);
            this.Chromium.ContextMenuHandler.OnContextMenuCommand += new CfxOnContextMenuCommandEventHandler(CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand);
            // In CEF a true return cancels the drag, so nothing can be dragged into the page.
            this.DragHandler.OnDragEnter += delegate(Object a, CfxOnDragEnterEventArgs args) { args.SetReturnValue(true); };
        }

        private void PRopertyShow_OnLoadEnd(Object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // The object is serialized to JSON and then escaped into a single-quoted
                // JavaScript string, so the page receives text, not an object. For example,
                // {"n":"it's"} becomes '{"n":"it\'s"}'.
                this.ExecuteJavascript("RevCompanyInfo(" + JsonConvert.ToString(JsonConvert.SerializeObject(JCompanyInfo, Formatting.None), '\'') + ",'500')");
            }
            catch (Exception ex)
            {
                LogHelper.Log("接收窗口设置的数据失败：" + ex.ToString());
            }
        }

        private void frmPRopertyShow_Load(Object sender, EventArgs e)
        {
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(565, 490);
            this.Location = new Point(0, 0);
            this.Margin = new Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSettingEditCompanyInfo";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "公司信息";
            this.Load += new EventHandler(this.frmPRopertyShow_Load);
            this.ResumeLayout(false);
        }

        private IContainer components = null;
    }
}
