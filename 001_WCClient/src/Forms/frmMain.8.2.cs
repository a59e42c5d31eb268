using System;
using System.Collections.Generic;
using System.Security;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using System.Management;
using System.Threading;
using System.Drawing;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using System.Timers;
using LitJson;
using WCClient.Code.Net;
using WCClient.Code.Extend;
using WCClient.Code.Office;
using WCClient.Code.StaticData;
using WCClient.Resources;
using Gecko;
using System.Net.Sockets;
using WeChatLib.Messages;
using WeChatLib.Scan;
using WeChatLib.TCP;
using WeChatLib;
using Newtonsoft.Json;
using WeChatLib.Contacts;
using WeChatLib.Messages.MessageBody;
using WeChatLib.Core;
using Microsoft.DirectX.DirectSound;
using ThoughtWorks.QRCode.Codec;
using WeChatLib.DBStorage;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using WCClient.Code.Models.NPOI;
using WCClient.Code.Utils;
using NPOI.HSSF.Util;

namespace WCClient.Forms
{
    /// <summary>
    /// 客户端 主窗体
    /// </summary>
    public partial class frmMain : Formium
    {
        private void frmMain_Activated(object sender, EventArgs e)
        {
            try
            {
                if (this.Visible)
                {
                    SetWindowActive(true);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(GetText(27582) + exp.ToString());
            }
        }

        private void frmMain_Deactivate(object sender, EventArgs e)
        {
            SetWindowActive(false);
        }

        private void flashTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (!IsWindowActive())
                {
                    int flashState = Convert.ToInt32(notifyIcon.Tag);
                    if (flashState > 0)
                    {
                        if (flashState == 1)
                        {
                            notifyIcon.Icon = Resource.TrayIconBlank;
                            notifyIcon.Tag = 2;
                        }
                        else
                        {
                            notifyIcon.Icon = Resource.TrayIcon;
                            notifyIcon.Tag = 1;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(GetText(27526) + exception.ToString());
            }
        }

        private void frmMain_SizeChanged(object sender, EventArgs e)
        {
            if (this.WindowState != FormWindowState.Minimized)
            {
                lastWindowState = this.WindowState;
            }
        }

        private void LoadUserTags(SessionItem sessionItem, ref JObject obj)
        {
            UserTag user = null;
            obj[GetText(27638)] = null;
            user = SettingCacheManager.GetCacheModel<UserTag>(GetText(27662) + sessionItem.Account + GetText(584), "");
            if (user != null)
            {
                obj[GetText(27638)] = user.Tags == null ? null : JToken.FromObject(JsonConvert.DeserializeObject(user.Tags));
                return;
            }
            if (sessionItem.Version != 3 && sessionItem.Version != 4)
            {
                return;
            }
            string response = string.Empty;
            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            if (token == null)
            {
                return;
            }
            JObject postData = new JObject();
            postData[GetText(27680)] = token.AccessToken.ToString();
            postData[GetText(9088)] = sessionItem.Account;
            if (sessionItem.Version == 3)
            {
                response = SynchCommonData.WeChat_Token_HttpRequest(GetText(27694), postData, "");
            }
            else if (sessionItem.Version == 4)
            {
                response = SynchCommonData.WeChatProgramClientHttpRequest(GetText(27718), postData, "");
            }
            if (string.Compare(GetText(27736), response) == 0)
            {
                return;
            }
            JObject responseObj = JsonConvert.DeserializeObject(response) as JObject;
            if (responseObj == null)
            {
                return;
            }
            if ((bool)responseObj[GetText(27762)])
            {
                if (responseObj[GetText(27780)].ToString() == GetText(27790))
                {
                    HandleTokenInvalid();
                }
                return;
            }
            user = new UserTag();
            user.Account = sessionItem.Account;
            user.Tags = Newtonsoft.Json.JsonConvert.SerializeObject(responseObj[GetText(27816)], Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonConverter[] { Code.Consts.DateTimeConverter });
            SettingCacheManager.AddCacheModel<UserTag>(user);
            obj[GetText(27638)] = responseObj[GetText(27816)] == null ? null : JToken.FromObject(responseObj[GetText(27816)]);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            this.secondTimer = new System.Windows.Forms.Timer(this.components);
            this.flashTimer = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon.Text = GetText(27828);
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.toolStripMenuItem2,
            this.toolStripMenuItem3,
            this.toolStripMenuItem4,
            this.toolStripSeparator1,
            this.toolStripMenuItem5,
            this.toolStripSeparator2,
            this.toolStripMenuItem6});
            this.contextMenuStrip.Name = GetText(27854);
            this.contextMenuStrip.Size = new System.Drawing.Size(154, 160);
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Image = Resource.MenuIcon1;
            this.toolStripMenuItem1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripMenuItem1.Name = GetText(27876);
            this.toolStripMenuItem1.Size = new System.Drawing.Size(153, 24);
            this.toolStripMenuItem1.Text = GetText(27900);
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Image = Resource.MenuIcon2;
            this.toolStripMenuItem2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripMenuItem2.Name = GetText(27908);
            this.toolStripMenuItem2.Size = new System.Drawing.Size(153, 24);
            this.toolStripMenuItem2.Text = GetText(27930);
            this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Image = Resource.MenuIcon3;
            this.toolStripMenuItem3.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripMenuItem3.Name = GetText(27938);
            this.toolStripMenuItem3.Size = new System.Drawing.Size(153, 24);
            this.toolStripMenuItem3.Text = GetText(27958);
            this.toolStripMenuItem3.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Image = Resource.MenuIcon4;
            this.toolStripMenuItem4.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripMenuItem4.Name = GetText(27966);
            this.toolStripMenuItem4.Size = new System.Drawing.Size(153, 24);
            this.toolStripMenuItem4.Text = GetText(27986);
            this.toolStripMenuItem4.Click += new System.EventHandler(this.toolStripMenuItem4_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = GetText(27994);
            this.toolStripSeparator1.Size = new System.Drawing.Size(150, 6);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = GetText(28034);
            this.toolStripMenuItem5.Size = new System.Drawing.Size(153, 24);
            this.toolStripMenuItem5.Text = GetText(28062);
            this.toolStripMenuItem5.Click += new System.EventHandler(this.toolStripMenuItem5_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = GetText(28076);
            this.toolStripSeparator2.Size = new System.Drawing.Size(150, 6);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = GetText(28116);
            this.toolStripMenuItem6.Size = new System.Drawing.Size(153, 24);
            this.toolStripMenuItem6.Text = GetText(28140);
            this.toolStripMenuItem6.Click += new System.EventHandler(this.toolStripMenuItem6_Click);
            // 
            // secondTimer
            // 
            this.secondTimer.Interval = 1000;
            this.secondTimer.Tick += new System.EventHandler(this.secondTimer_Tick);
            // 
            // flashTimer
            // 
            this.flashTimer.Tick += new System.EventHandler(this.flashTimer_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1363, 982);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = GetText(28148);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = GetText(28148);
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Activated += new System.EventHandler(this.frmMain_Activated);
            this.Deactivate += new System.EventHandler(this.frmMain_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.SizeChanged += new System.EventHandler(this.frmMain_SizeChanged);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
