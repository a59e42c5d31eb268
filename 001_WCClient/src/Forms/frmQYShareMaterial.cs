/*
 * Hosts a Chromium page window that, once its main frame finishes loading, packs configuration
 * values and this form's AppID, Media_type and Replytype into JSON and calls the page's ready
 * function on the UI thread. Those three properties are read only at that moment, so they should
 * be set before the page load ends. The constructor exposes a script object to the page and wires
 * a custom context menu and drag handling. The form also offers two request helpers: a
 * token-authenticated POST and a URL-encoded request through RequestCommon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Properties;

namespace WCClient.Forms
{
	public class frmQYShareMaterial : WinFormium
	{
		private IContainer components = null;

		private void InitializeComponent()
		{
			base.SuspendLayout();
			AutoScaleDimensions = new SizeF(8F, 15F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(1006, 721);
			Location = new Point(0, 0);
			base.Name = "frmWXLocation";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "【秘钥】选择发表位置";
			base.Load += this.frmQYShareMaterial_Load;
			base.ResumeLayout(false);
		}

		/// <summary>
		/// The extra system menu item is added only when dev tools are enabled; WndProc reacts to
		/// it.
		/// </summary>
		private void frmQYShareMaterial_Load(object sender, EventArgs e)
		{
			if (AppGlobal.DevToolsEnabled())
			{
				App.SystemMenu.SystemMenuHelper.AddMenuItems(this);
			}
		}

		private void InitializeLoadHandler()
		{
			base.LoadHandler.OnLoadEnd += this.OnBrowserLoadEnd;
		}

		private void OnBrowserLoadEnd(object sender, CfxOnLoadEndEventArgs e)
		{
			try
			{
				// Subframe loads are ignored so ready is sent once per main-page load; the
				// delegate's BeginInvoke runs SendReadyData on a thread-pool thread, keeping the
				// load callback from blocking.
				if (e.Frame.IsMain)
				{
					new Action(this.SendReadyData).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log("【" + Properties.Resources.Info_Error + "】 " + ex.ToString());
			}
		}

		private void InitializeBrowserHandlers()
		{
			this.Chromium.ContextMenuHandler.OnBeforeContextMenu += delegate(object sender, CfxOnBeforeContextMenuEventArgs args)
			{
				// Clearing drops Chromium's default entries, so only the two items below appear.
				args.Model.Clear();
				args.Model.AddItem(new CfxMenuItem("关闭")
				{
					CommandId = 26501
				});
				args.Model.AddItem(new CfxMenuItem("内置浏览器调试")
				{
					CommandId = 26502,
					Enabled = true
				});
			};
			this.Chromium.ContextMenuHandler.OnContextMenuCommand += delegate(object sender, CfxOnContextMenuCommandEventArgs e)
			{
				// The command IDs must match those assigned in OnBeforeContextMenu: 26501 closes
				// the form and 26502 opens dev tools.
				if (e.CommandId == 26501)
				{
					base.Close();
				}
				if (e.CommandId == 26502)
				{
					this.Chromium.ShowDevTools(null);
				}
			};
			base.DragHandler.OnDragEnter += delegate(object sender, CfxOnDragEnterEventArgs args)
			{
				// Every drag-enter is accepted.
				args.SetReturnValue(true);
			};
		}

		private void SendReadyData()
		{
			try
			{
				JObject data = new JObject();
				data.Add("operator_id", Config.OperatorID);
				data.Add("operator_name", Config.OperatorName);
				data.Add("group_id", Config.GroupID);
				data.Add("skey", Config.ServerURL);
				data.Add("upload_url", Config.UploadURL);
				data.Add("face_url", Config.FaceURL);
				data.Add("avatar_url", Config.AvatarURL);
				data.Add("nickname", Config.Avatar);
				data.Add("account_id", Config.AccountID);
				data.Add("device_id", Config.QYHost);
				data.Add("AppID", this.AppID);
				data.Add("media_type", this.Media_type);
				data.Add("reply_type", this.Replytype);
				// SendReadyData runs off the UI thread, so the script call is marshalled with
				// BeginInvoke, which needs a live handle; if the form is closed or not yet
				// created, nothing is sent.
				if (base.IsHandleCreated && !base.IsDisposed)
				{
					base.BeginInvoke(new Action(delegate()
					{
						// The data is inlined as compact JSON, producing a call such as
						// ready({"operator_id":...}).
						this.ExecuteJavascript("ready(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
					}));
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log("【" + Properties.Resources.Info_Error + "】 " + ex.ToString());
			}
		}

		public frmQYShareMaterial()
		{
			this.InitializeComponent();
			this.InitializeLoadHandler();
			this.InitializeBrowserHandlers();
			// The page's script reaches the form through this global name.
			this.Chromium.GlobalObject.Add("JsQYShareMaterialObject", new WCClient.Code.JSObjects.JsQYShareMaterialObject(this));
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// Base processing runs first; only a system command carrying the custom item ID opens
			// dev tools.
			if (m.Msg == App.SystemMenu.SystemMenuHelper.WmSysCommand && (int)m.WParam == App.SystemMenu.SystemMenuHelper.CustomItemId)
			{
				this.Chromium.ShowDevTools(null);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		public HttpResult Http_Qy_Post(string cmd, JObject data = null)
		{
			TokenItem qyaccessToken = SettingCacheManager.GetQYAccessToken(true);
			if (qyaccessToken == null)
			{
				// Callers get null when no token is available, not an HttpResult.
				return null;
			}
			AdvHttpHelper advHttpHelper = new AdvHttpHelper();
			HttpItem httpItem = new HttpItem();
			// For example, cmd "list" posts to QYHost followed by "/cgi-bin/forcetalk/list".
			httpItem.URL = Config.QYHost + "/cgi-bin/forcetalk/" + cmd;
			httpItem.Method = "POST";
			httpItem.PostDataType = PostDataType.String;
			httpItem.Accept = "text/html, application/xhtml+xml, */*";
			httpItem.ContentType = "application/x-www-form-urlencoded";
			httpItem.ResultType = ResultType.String;
			httpItem.Allowautoredirect = false;
			httpItem.Encoding = Encoding.UTF8;
			httpItem.PostEncoding = Encoding.UTF8;
			HttpItem httpItem2 = httpItem;
			WebHeaderCollection webHeaderCollection = new WebHeaderCollection();
			webHeaderCollection.Add("account_id", Config.AccountID.ToString());
			webHeaderCollection.Add("access_token", qyaccessToken.token);
			webHeaderCollection.Add("operator_id", Config.OperatorID.ToString());
			httpItem2.Header = webHeaderCollection;
			HttpItem httpItem3 = httpItem;
			// Without data the request is sent with no body; otherwise the body is compact JSON.
			if (data != null)
			{
				httpItem3.Postdata = JsonConvert.SerializeObject(data, Formatting.None);
			}
			return advHttpHelper.GetHtml(httpItem3);
		}

		public string QyHttpRequest(string act, JObject obj, string file = "")
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// The request value is null when obj is null, else URL-encoded compact JSON.
			dictionary.Add("request", (obj == null) ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
			// The current tick count makes each URL distinct.
			string strURL = string.Concat(new object[]
			{
				Config.QYHost,
				"/cm/zHandler.ashx?app_id=",
				Config.AccountID,
				"&timestamp=",
				DateTime.Now.Ticks
			});
			return RequestCommon.HttpGet(strURL, act, dictionary, file);
		}

		public string AppID { get; set; }

		public int Media_type { get; set; }

		public int Replytype { get; set; }

		public string MediaContent { get; set; }
	}
}
