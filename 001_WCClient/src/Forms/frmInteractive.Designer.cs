using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using WCClient.Code;
using com.lormerex.utils;
using com.lormerex.OutSide;
using WCClient.Code.Models;
using WCClient.Code.JSObjects;
using WCClient.Code.Common;
using com.cysabex.bus;
using Net.HtmlUI;

namespace WCClient.Forms
{
    public partial class frmInteractive : WinFormium
    {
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
            // 
            // frmInteractive
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1344, 701);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MinimumSize = new System.Drawing.Size(1359, 738);
            this.Name = "frmInteractive";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmInteractive";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.AppTimer_Tick);
            this.ResumeLayout(false);
        }
    }
}
