using System;
using System.Drawing;
using System.Web;
using System.Web.Configuration;
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Chromium.WebBrowser.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Resources;
using System.Drawing.Imaging;
using System.Timers;
using ThoughtWorks.QRCode.Codec;
using System.Windows.Forms;
using System.Security.Cryptography;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code;
using ChromeUI;
namespace WCClient.Forms
{
    partial class frmSetting : WinFormium
    {
        private System.ComponentModel.IContainer components = null;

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
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1342, 713);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(1360, 760);
            this.Name = "frmSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmSetting";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmSetting_Load);
            this.ResumeLayout(false);
        }
    }

}
