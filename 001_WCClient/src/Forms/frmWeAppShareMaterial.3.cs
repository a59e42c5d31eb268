/*
 * Hosts a browser page for sharing app material and passes it the account and config values it
 * needs. When the load-end handler sees the main frame, loadPara builds a JSON object on a
 * thread-pool delegate and marshals a script call back to the UI thread. Dev tools open from a
 * system command when enabled. A helper sends token-authenticated requests to the admin API.
 */
using Chromium.Event;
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
using WCClient.Properties;
namespace WCClient.Forms
{
	public partial class frmWeAppShareMaterial : WinFormium
	{
		private IContainer components = null;
		public string AppID
		{
			get;
			set;
		}
		public int Media_type
		{
			get;
			set;
		}
		public int Replytype
		{
			get;
			set;
		}
		public string MediaContent
		{
			get;
			set;
		}
		private void Instance_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
		{
			try
			{
				if (e.Frame.IsMain)
				{
					// Subframe loads are ignored. BeginInvoke runs loadPara off the UI thread, so
					// the handler returns at once.
					new Action(this.loadPara).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(Settings.Default.Language + ex.ToString());
			}
		}
		private void frmWeAppShareMaterial_Load(object sender, EventArgs e)
		{
			// The message hook is skipped unless dev tools are enabled.
			if (!AppGlobal.DevToolsEnabled())
			{
				return;
			}
			Win32Api.WndProcCallMessageMethod(this);
		}
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// Base handling runs first. Only a WM_SYSCOMMAND whose WParam matches the dev-tools id
			// goes further.
			if (m.Msg != Win32Api.WM_SYSCOMMAND || (int)m.WParam != Win32Api.IdevToolsMessage)
			{
				return;
			}
			this.Chromium.ShowDevTools(null);
		}
		public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
		{
			TokenItem mPAccessToken = SettingCacheManager.GetMPAccessToken(true);
			if (mPAccessToken == null)
			{
				// Without a cached token no request is sent, and callers get an empty string.
				return "";
			}
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// A null obj stores a null para. Otherwise the compact JSON is URL-encoded.
			dictionary.Add("para", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
			// The current tick count makes each request URL differ.
			string text = string.Concat(new object[]
			{
				"",
				Config.MPHost,
				"/admin/api.php?opuid=",
				Config.AccountID,
				"&_=",
				DateTime.Now.Ticks,
				"&access_token=",
				mPAccessToken.token
			});
			return RequestCommon.HttpGetData(text, act, dictionary, file);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			base.SuspendLayout();
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(768, 526);
			base.Name = "frmWeAppShareMaterial";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "frmWeAppShareMaterial";
			base.Load += new EventHandler(this.frmWeAppShareMaterial_Load);
			base.ResumeLayout(false);
		}
		private void loadPara()
		{
			try
			{
				JObject data = new JObject();
				data.Add("operateid", Config.OperatorID);
				data.Add("operator", Config.OperatorName);
				data.Add("groupid", Config.GroupID);
				data.Add("picurl", Config.ServerURL);
				data.Add("uploadurl", Config.UploadURL);
				data.Add("faceurl", Config.FaceURL);
				data.Add("avatarurl", Config.AvatarURL);
				data.Add("avatar", Config.Avatar);
				data.Add("totalset", Config.AccountID);
				data.Add("mphost", Config.MPHost);
				data.Add("appid", this.AppID);
				data.Add("media_type", this.Media_type);
				data.Add("replytype", this.Replytype);
				// Control.BeginInvoke throws without a window handle, so a closed or unshown form
				// skips the call.
				if (this.IsHandleCreated && !base.IsDisposed)
				{
					base.BeginInvoke(new Action(delegate
					{
						// The compact JSON is spliced in as a literal argument, for example
						// AppShareMaterialLoaded({"operateid":...}).
						base.ExecuteJavascript("AppShareMaterialLoaded(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
					}));
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(Settings.Default.Language + ex.ToString());
			}
		}
	}
}
