/*
 * A WinFormium browser form that pushes its AppID and OpenID to the loaded page by calling the
 * page's changeApp script function. A load-end handler starts _pushAppData on a background
 * delegate, and that method marshals the script call back onto the UI thread. For three configured
 * account IDs, a system-menu item is added whose command opens the browser dev tools.
 * WeChat_Token_HttpRequest gets an access token from the settings cache, asking again with true if
 * the first lookup returns null, and sends a URL-encoded JSON payload through a GET helper.
 */
using App.SystemMenu;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
	public partial class frmMPTemplate : WinFormium
	{
		private IContainer components = null;

		public string AppID { get; set; }

		public string OpenID { get; set; }

		public int Contenttype { get; set; }

		public string Content { get; set; }

		public string AppData { get; set; }

		private void frmMPTemplate_Load(object sender, EventArgs e)
		{
			if (Config.AccountID == 100000L || Config.AccountID == 100005L || Config.AccountID == 100162L)
			{
				SystemMenuHelper.AddMenuItems(this);
			}
		}

		protected override void WndProc(ref Message m)
		{
			// Base handling runs first; the dev tools open only when WParam equals the custom item
			// ID.
			base.WndProc(ref m);
			if (m.Msg == SystemMenuHelper.WmSysCommand && (int)m.WParam == SystemMenuHelper.CustomItemId)
			{
				((BrowserCore)base.Chromium).ShowDevTools(null);
			}
		}

		private void _mLoadingPage_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
		{
			try
			{
				// Only the main frame triggers the push, so subframe loads do not resend the data.
				if (e.Frame.IsMain)
				{
					// Delegate BeginInvoke runs the push on a thread-pool thread, so the load
					// callback returns without waiting.
					new Action(this._pushAppData).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log("Error, " + ex.ToString());
			}
		}

		public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
		{
			TokenItem mPAccessToken = SettingCacheManager.GetMPAccessToken(false);
			if (mPAccessToken == null)
			{
				mPAccessToken = SettingCacheManager.GetMPAccessToken(true);
			}
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// A null obj sends a null data value; otherwise compact JSON is URL-encoded, e.g.
			// {"a":1} becomes %7b%22a%22%3a1%7d.
			dictionary.Add("data", (obj == null) ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
			string text = string.Concat(new object[]
			{
				"http://",
				Config.MPHost,
				"/cgi-bin/webwx?account=",
				Config.AccountID,
				"&time=",
				DateTime.Now.Ticks,
				"&access_token=",
				mPAccessToken.token
			});
			return RequestCommon.HttpGetData(text, act, dictionary, file);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			base.SuspendLayout();
			this.AutoScaleDimensions = new SizeF(8f, 15f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(1006, 721);
			this.Location = new Point(0, 0);
			this.Name = "frmEVRARAQuickReply";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "消息编辑器";
			base.Load += new EventHandler(this.frmMPTemplate_Load);
			base.ResumeLayout(false);
		}

		private void _pushAppData()
		{
			try
			{
				JObject data = new JObject();
				data.Add("act", this.AppID);
				data.Add("openid", this.OpenID);
				// BeginInvoke needs a live handle, so the push is skipped before the handle exists
				// or after disposal.
				if (this.IsHandleCreated && !this.IsDisposed)
				{
					this.BeginInvoke(new Action(delegate
					{
						this.ExecuteJavascript("changeApp(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
					}));
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log("Error, " + ex.ToString());
			}
		}
	}
}
