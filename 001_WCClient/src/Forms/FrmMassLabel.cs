/*
 * Shows a Chromium-based WinFormium window for tag lists and sends tag list commands to the API
 * page on Config.MPHost. On load, three specific account IDs get extra system menu items, and
 * WndProc opens the developer tools when the custom item is chosen. Errors raised while handling
 * the page load-end event are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Net.HtmlUI;
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using WCClient.Code;
using Newtonsoft.Json;
using System.Web;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Properties;
using Chromium.Event;
using App.SystemMenu;

namespace WCClient.Forms
{
    public partial class frmMassLabel : WinFormium
    {
        private IContainer components = null;

        // 标签列表ID
        public string AppID { get; set; }

        // 填充标签列表数据
        public string TagList { get; set; }

        // 页面加载完成事件
        void Chromium_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                if (e.Frame.IsMain)  // 主框架
                {
                    Action t = () => { };
                    t.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("页面加载失败：" + ex.ToString());
            }
        }
        
        // 窗体加载事件，指定账号添加系统菜单
        void frmMassLabel_Load(object sender, EventArgs e)
        {
            if (Config.AccountID == 100005 || Config.AccountID == 100000 || Config.AccountID==100162)
            {
                SystemMenuHelper.AddMenuItems(this);
            }          
        }

        // 窗体消息
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Base processing runs first so other system commands keep working; dev tools open
            // only for a system command whose WParam equals the custom item ID.
            if (m.Msg == SystemMenuHelper.WmSysCommand && m.WParam.ToInt32() == SystemMenuHelper.CustomItemId)
            {
                // 系统菜单打开开发人员工具
                this.Chromium.ShowDevTools();
            }
        }

        // 执行标签列表命令
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Fields is null when obj is null; otherwise it is compact JSON, URL-encoded, so
            // {"a":1} becomes %7b%22a%22%3a1%7d.
            dic.Add("Fields", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            // The current tick count as t gives each call a different URL.
            string url = "http://"+Config.MPHost+ "/API.aspx?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, dic, file);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here, and only on an explicit dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(282, 253);
            this.Name = "frmMassLabel";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmMassLabel";
            this.Load += new EventHandler(this.frmMassLabel_Load);
            this.ResumeLayout(false);
        }
    }
}
