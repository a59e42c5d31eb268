/*
 * Hosts a local Chromium page for WeChat material work and connects it to the desktop side. The
 * constructor registers the page's JavaScript object and load-end handler, then loads the page.
 * When the main frame finishes loading, renderJSObject collects configuration values and AppID on
 * a worker thread and passes them to the page's init function on the UI thread.
 * WeChat_Token_HttpRequest gets an access token and sends an action with JSON data to the material
 * API.
 */
using Chromium.Event;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
	/// <summary>
	/// 微信素材
	/// </summary>
	public partial class frmMPMaterial : WinFormium
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 公众号ID
		/// </summary>
		public string AppID { get; set; }
		/// <summary>
		/// 内容
		/// </summary>
		public string Content { get; set; }
		public int Contenttype { get; set; }
		/// <summary>
		/// 来源格式数据
		/// </summary>
		public string AppData { get; set; }
		/// <summary>
		/// 启用浏览器的开发工具
		/// </summary>
		private void frmCloseAccount_Load(object sender, EventArgs e)
		{
			if (AppGlobal.DevToolsEnabled())
			{
				this.ShowDevTools();//DevTools 是浏览器的开发工具（Developer Tools)
			}

		}
		/// <summary>
		/// 处理打开开发工具的系统菜单命令
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// Base handling runs first, then a system command (0x0112 is WM_SYSCOMMAND) whose
			// WParam is 48 opens the Chromium dev tools.
			if (m.Msg == 0x0112 && (int)m.WParam == 48)
			{
				this.Chromium.ShowDevTools();
			}

		}
		/// <summary>
		/// 框架加载完毕后调用.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Chromium_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
		{
			try
			{

				// Subframe loads return here, so init runs once per main-frame load.
				if (!e.Frame.IsMain)
					return;
				// Runs renderJSObject on a thread-pool thread so the load-end callback returns at
				// once.
				new Action(renderJSObject).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				LogHelper.Log("Chromium_LoadEnd:" + ex.ToString());
			}

		}


		/// <summary>
		/// 调用微信接口
		/// </summary>
		/// <param name="act">具体的操作</param>
		/// <param name="obj">参数对象</param>
		/// <param name="file">上传的文件</param>
		/// <returns>返回的消息构成的JSON</returns>
		public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
		{
			// The cached token is tried first and a forced refresh only if that gives null; if
			// both fail, an empty string is returned and no request is sent.
			TokenItem result = SettingCacheManager.GetMPAccessToken(false);
			if (result == null)
			{
				result = SettingCacheManager.GetMPAccessToken(true);
			}
			if (result == null)
			{
				return "";
			}
			Dictionary<string, string> dic = new Dictionary<string, string>();
			// A null obj still adds the "data" key, with a null value.
			dic.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
			// Ticks makes each request URL unique.
			string url = string.Concat(new object[] { "https://", Config.MPHost, "/api/material?wcid=", Config.AccountID, "&timestamp=", DateTime.Now.Ticks, "&access_token=", result.token });
			return RequestCommon.HttpGetData(url, act, dic, file);
		}




		public frmMPMaterial()
		{
			InitializeComponent();
			// Both are registered before LoadUrl so the page can reach JsMPMaterialObject and its
			// load end is not missed.
			this.LoadHandler.OnLoadEnd += Chromium_LoadEnd;
			this.Chromium.GlobalObject.Add("JsMPMaterialObject", new WCClient.Code.JSObjects.JsMPMaterialObject(this));
			this.LoadUrl("ui/MPMaterial/index.html");
		}
		/// <summary>
		/// 清理资源
		/// </summary>
		/// <param name="disposing"></param>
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
			this.ClientSize = new System.Drawing.Size(1006, 721);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "frmMPMaterial";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "微信素材";
			this.Load += new System.EventHandler(this.frmCloseAccount_Load);
			this.ResumeLayout(false);

		}



		/// <summary>
		/// 用于JS对象、Winform对象之间交互处理
		/// </summary>
		private void renderJSObject()
		{

			try
			{
				JObject data = new JObject();
				data.Add("token", Config.OperatorID);
				data.Add("username", Config.OperatorName);
				data.Add("vlmidaddress", Config.GroupID);
				data.Add("current", Config.ServerURL);
				data.Add("vladdress", Config.UploadURL);
				data.Add("faceurl", Config.FaceURL);
				data.Add("avatarurl", Config.AvatarURL);
				data.Add("avatar", Config.Avatar);
				data.Add("wcid", Config.AccountID);
				data.Add("apiurl", Config.MPHost);
				data.Add("sucaihuoappid", AppID);

				// This runs off the UI thread, and Control.BeginInvoke needs a live window handle.
				if (!IsHandleCreated || IsDisposed)
					return;

				BeginInvoke(new Action(() => ExecuteJavascript("init(" + JsonConvert.SerializeObject(data, Formatting.None) + ")")));
			}
			catch (Exception ex)
			{
				LogHelper.Log("renderJSObject:" + ex.ToString());
			}

		}
	}
}
