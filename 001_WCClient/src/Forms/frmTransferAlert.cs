/*
 * Shows a single, reused popup window whose Chromium page lists the pending transfer items held in
 * the session cache, and lets the page accept, reject, hide or drop them. The page calls global
 * JavaScript functions that the constructor registers, and each one lands in a handler here.
 * Accept and reject are passed on to the main form, and then the matching cache entries are
 * removed and the main form's count is refreshed. ShowAlert must run before any page action,
 * because it supplies the main form and the list snapshot. Closing the window only hides it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;
using System.Drawing;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.WebBrowser;
using Net.HtmlUI;

namespace WCClient.Forms
{
    public class frmTransferAlert : Formium
    {
        /// <summary>
        /// Holds the one window that Instance creates lazily and hands out on every later access.
        /// </summary>
        private static frmTransferAlert instance;
        /// <summary>
        /// Set only by ShowAlert; handlers that reach it before then throw, and their catch blocks
        /// log the exception.
        /// </summary>
        private frmMain mainForm;
        /// <summary>
        /// Snapshot taken on each ShowAlert; until then it is null, which JsonConvert serializes as
        /// the literal null.
        /// </summary>
        private System.Collections.Generic.List<WCClient.Code.Models.TransferItem> transferList;
        /// <summary>
        /// Decides who pushes the list to the page: ShowAlert once the page has loaded,
        /// Browser_LoadEnd before that.
        /// </summary>
        private bool isPageLoaded = false;
        private System.ComponentModel.IContainer components;
        public static frmTransferAlert Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new frmTransferAlert();
                }
                return instance;
            }
        }
        public frmTransferAlert()
        {
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = WCClient.Properties.Resources.media;
            // Registered before the page can finish loading, so the first load end always pushes
            // the list.
            this.LoadHandler.OnLoadEnd += new Chromium.Event.CfxOnLoadEndEventHandler(this.Browser_LoadEnd);
            this.Chromium.GlobalObject.AddFunction("ShowDevToolsForce").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(this.ShowDevTools_Execute);
            this.Chromium.GlobalObject.AddFunction("AcceptTransferChat").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(this.AcceptTransfer_Execute);
            // The page-side names differ from the handler names: StartForward only hides the
            // window, and ChatOut removes entries without notifying the main form.
            this.Chromium.GlobalObject.AddFunction("StartForward").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(this.HideAlert_Execute);
            this.Chromium.GlobalObject.AddFunction("RejectTransferChat").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(this.RejectTransfer_Execute);
            this.Chromium.GlobalObject.AddFunction("ChatOut").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(this.RemoveTransfers_Execute);
            InitializeComponent();
            // The window starts hidden even when first created through Instance; ShowAlert makes
            // it visible.
            this.Hide();
            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += new Chromium.Event.CfxOnBeforeContextMenuEventHandler(WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu);
            this.Chromium.ContextMenuHandler.OnContextMenuCommand += new Chromium.Event.CfxOnContextMenuCommandEventHandler(WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand);
            
            this.DragHandler.OnDragEnter += (object sender, Chromium.Event.CfxOnDragEnterEventArgs args) => args.SetReturnValue(true); // 禁止拖动
        }
        
        /// <summary>
        /// Hides the window and leaves the cached transfers and the snapshot untouched.
        /// </summary>
        private void HideAlert_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                this.Visible = false;
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("StartForward 异常：" + ex.ToString());
            }
        }
        
        private void ShowDevTools_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools(null);
        }
        
        /// <summary>
        /// The first JavaScript argument carries the ids as one comma-separated string. The main
        /// form is told first; if that call throws, the cache removal is skipped and the exception
        /// is logged.
        /// </summary>
        private void RejectTransfer_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            string ids = null;
            try
            {
                if (e.Arguments != null && e.Arguments.Length != 0)
                {
                    ids = WCClient.Code.Common.CheckData.Check_String(e.Arguments[0]);
                    this.mainForm.RejectTransferChat(ids);
                    this.RemoveTransfers(ids);
                }
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("RejectTransferChat 异常：" + ex.ToString());
            }
        }
        
        /// <summary>
        /// Mirrors RejectTransfer_Execute, but calls AcceptTransferChat on the main form.
        /// </summary>
        private void AcceptTransfer_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            string ids = null;
            try
            {
                if (e.Arguments != null && e.Arguments.Length != 0)
                {
                    ids = WCClient.Code.Common.CheckData.Check_String(e.Arguments[0]);
                    this.mainForm.AcceptTransferChat(ids);
                    this.RemoveTransfers(ids);
                }
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("AcceptTransferChat 异常：" + ex.ToString());
            }
        }
        
        /// <summary>
        /// Drops the entries from the cache and refreshes the count without calling the accept or
        /// reject paths.
        /// </summary>
        private void RemoveTransfers_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            string ids = null;
            try
            {
                if (e.Arguments != null && e.Arguments.Length != 0)
                {
                    ids = WCClient.Code.Common.CheckData.Check_String(e.Arguments[0]);
                    this.RemoveTransfers(ids);
                }
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("ChatOut 异常：" + ex.ToString());
            }
        }
        
        /// <summary>
        /// Empty pieces are discarded, so "12,,34" removes the keys "wx_12" and "wx_34". An empty
        /// string removes nothing but still refreshes the count. A null ids throws at Split, and
        /// the calling handler's catch logs it.
        /// </summary>
        private void RemoveTransfers(string ids)
        {
            string[] array = ids.Split(new char[]{','}, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < array.Length; i++)
            {
                string id = array[i];
                WCClient.Code.SessionCacheManager.RemoveCacheModel<WCClient.Code.Models.TransferItem>("wx_" + id);
            }
            // Runs once after all removals, not once per id.
            this.mainForm.UpdateTransferCount();
        }
        
        public void ShowAlert(frmMain parent)
        {
            try
            {
                this.mainForm = parent;
                // Re-read on every call, so items removed since the last showing no longer appear.
                this.transferList = WCClient.Code.SessionCacheManager.GetCacheList<WCClient.Code.Models.TransferItem>(null, "");
                // Setting Owner to the main form keeps this window above it and ties its
                // minimizing to the owner.
                this.Owner = this.mainForm;
                this.Visible = true;
                this.BringToFront();
                // When the page is still loading, Browser_LoadEnd sends this same snapshot once
                // loading ends.
                if (this.isPageLoaded)
                {
                    this.ExecuteJavascript("SetTransferList(" + Newtonsoft.Json.JsonConvert.SerializeObject(this.transferList) + ",true);");
                }
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("显示转账弹框 异常：" + ex.ToString());
            }
        }
        
        /// <summary>
        /// Runs on every load-end event, including reloads, and resends the current snapshot each
        /// time. The flag stays true from then on.
        /// </summary>
        private void Browser_LoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                this.isPageLoaded = true;
                this.ExecuteJavascript("SetTransferList(" + Newtonsoft.Json.JsonConvert.SerializeObject(this.transferList) + ",true);");
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("FrmTransferAlert Load 异常：" + ex.ToString());
            }
        }
        
        private void frmTransferAlert_Load(object sender, System.EventArgs e)
        {
        }
        
        /// <summary>
        /// Handles the FormClosing event that InitializeComponent wires to this form.
        /// </summary>
        private void frmTransferAlert_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // A visible window is hidden and the close is cancelled, which keeps the singleton
            // usable. The close goes through when the window is already hidden or the close
            // was not started by the user on this window.
            if (this.Visible && e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
            {
                this.Visible = false;
                e.Cancel = true;
            }
        }
        
        /// <summary>
        /// Releases designer components only when disposing explicitly, then lets Formium release
        /// the browser.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Fixed 600x446 client size, centered on screen, with no maximize or minimize box. The
        /// closing handler is wired here, so the hide-instead-of-close behavior depends on this
        /// running in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 446);
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CZ_转账弹窗";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "待收款";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmTransferAlert_FormClosing);
            this.Load += new System.EventHandler(this.frmTransferAlert_Load);
            this.ResumeLayout(false);
        }
    }
}
