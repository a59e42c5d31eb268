/*
 * Hosts an HTML page in an embedded Chromium browser, used as a dialog for choosing the operator a
 * chat session is transferred to. When the page finishes loading, the cached operator list is
 * serialized to JSON and passed to the page's editor.setContent. The page reports back through
 * registered global functions: sendTransferData stores the chosen operator and remark and closes
 * with OK, and closeWin closes with Cancel. CurrentOperatorid must be set before the page finishes
 * loading because it forms the cache key. Callers read the chosen values from the public fields
 * after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium.Remote.Event;
using Chromium;
using Chromium.Event;
using Net.HtmlUI;
using System.Web;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Newtonsoft.Json;

namespace WCClient.Forms
{
    /// <summary>
    /// 转接会话窗口
    /// </summary>
    public class frmTransferChat : Formium
    {
        /// <summary>
        /// ID of the operator picked in the page; it stays 0 unless sendTransferData ran with
        /// arguments.
        /// </summary>
        public long TransferOperatroID;
        /// <summary>
        /// 转接描述
        /// </summary>
        public string TransferRemark;
        /// <summary>
        /// 当前客服ID
        /// </summary>
        public long CurrentOperatorid;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public frmTransferChat()
        {
            // Zero and empty values mean no selection has been made yet.
            this.TransferOperatroID = 0;
            this.TransferRemark = string.Empty;
            this.CurrentOperatorid = 0;

            this.Text = string.Empty;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = AppSettingsHost.IconProvider.GetIcon();

            this.LoadHandler.OnLoadEnd += delegate(object sender, CfxOnLoadEndEventArgs args)
            {
                try
                {
                    string guid = WCFirmConfig.WP_TRANSFER_SESSION_OBJECT;
                    // Overwrites the previous assignment, so each operator gets its own cache key.
                    // For example, operator 42 gives the constant followed by "_42".
                    guid = WCFirmConfig.WP_TRANSFER_SESSION_OBJECT + "_" + CurrentOperatorid;

                    List<OperatorItem> oli = OperatorCacheManager.GetCacheList<OperatorItem>(guid, "");

                    // The list is embedded as a JSON literal in the script call, so the page
                    // receives an array of objects directly.
                    this.ExecuteJavascript("editor.setContent(" + JsonConvert.SerializeObject(oli, Formatting.None) + ")");

                }
                catch (Exception ex)
                {
                    // Errors are only logged, and the page keeps its initial content.
                    LogHelper.Log("frmTransferChat.LoadEnd:" + ex.ToString());
                }
            };

            this.Chromium.GlobalObject.AddFunction("sendTransferData").Execute += delegate(object sender, CfrV8HandlerExecuteEventArgs e)
            {
                // A call with no arguments does nothing and leaves the dialog open.
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }
                this.TransferOperatroID = this.TransferOperatroID = WCClient.Code.Common.CheckData.Check_Long(e.Arguments[0]);
                // The remark is URL-decoded, so the page must encode it; a missing second argument
                // gives an empty remark.
                this.TransferRemark = e.Arguments.Length>1 ? HttpUtility.UrlDecode(WCClient.Code.Common.CheckData.Check_String(e.Arguments[1])) : string.Empty;
                // Setting DialogResult closes a modal form, and ShowDialog returns OK.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;

            };

            this.Chromium.GlobalObject.AddFunction("closeWin").Execute += delegate(object sender, CfrV8HandlerExecuteEventArgs e)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            };

            this.Chromium.GlobalObject.AddFunction("showDevTools").Execute += delegate(object sender, CfrV8HandlerExecuteEventArgs e)
            {
                this.ShowDevTools();
            };

            this.InitializeComponent();

            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu;

            this.Chromium.ContextMenuHandler.OnContextMenuCommand += WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand;

            this.DragHandler.OnDragEnter += delegate(object s, CfxOnDragEnterEventArgs args)
            {
                // Returning true cancels the drag, so nothing dragged onto the page is handled.
                args.SetReturnValue(true);
            };
        }


       

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {         
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(459, 475);
            this.Load += new System.EventHandler(this.frmTransferChat_Load);
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTransferChat";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "chrome ui -spy";
            this.ResumeLayout(false);
        }

        #endregion

        private void frmTransferChat_Load(object sender, EventArgs e)
        {
            // Replaces the title set in InitializeComponent with localized text.
            this.Text = Localization.StringResources.LocalizedText09();
        
        }
    }
}
