/*
 * Hosts the recent-chat web page in an embedded Chromium form and connects it to the backend. When
 * the main frame finishes loading, the form injects a gCommonResource global that holds
 * configuration and operator data. The public request methods build URLs from Config and pass them
 * to RequestCommon.HttpGetData. The two WeChat variants first need an access token and return an
 * empty string when none is available.
 */
namespace WCClient.Forms
{
	using Chromium.Event;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Runtime.CompilerServices;
	using System.Web;
	using System.Windows.Forms;
	using Chromium;
	using Chromium.WebBrowser;
	using Net.HtmlUI;
	using App.SystemMenu;
	using WCClient.Code;
	using WCClient.Code.Common;
	using WCClient.Code.Models;

	public class frmRecentChat : WinFormium
	{
		private IContainer components = null;

		public frmRecentChat()
		{
			InitializeComponent();
			// The load-end handler and the JS global object are both set up before LoadUrl, so the
			// first page load already sees them.
			this.LoadHandler.OnLoadEnd += RecentChatBrowser_LoadEnd;
			this.Chromium.GlobalObject.Add("JsRecentChatObject", new WCClient.Code.JSObjects.JsRecentChatObject(this));
			this.LoadUrl("ui/RecentChat/index.html");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();

			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(1008, 729);
			this.Name = "frmRecentChat";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "frmRecentChat";

			this.Load += new EventHandler(this.frmRecentChat_Load);
			this.ResumeLayout(false);

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void frmRecentChat_Load(object sender, System.EventArgs e)
		{
			// Only these three account IDs get the extra system-menu item; every other account
			// keeps the unchanged menu.
			if ((Config.AccountID == 100000) || (Config.AccountID == 100005) || (Config.AccountID == 100162))
			{
				SystemMenuHelper.AddMenuItems(this);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GetCommonResource()
		{
			JObject common = new JObject();
			common.Add("AppTitle", AppSettingsHost.IconProvider.AppTitle);
			common.Add("AccountID", Config.AccountID);
			common.Add("OperatorID", Config.OperatorID);
			common.Add("OperatorName", Config.OperatorName);
			common.Add("GroupID", Config.GroupID);
			common.Add("ServerURL", Config.ServerURL);
			common.Add("UploadURL", Config.UploadURL);
			common.Add("FaceURL", Config.FaceURL);
			common.Add("AvatarURL", Config.AvatarURL);
			common.Add("Avatar", Config.Avatar);
			common.Add("MPHost", Config.MPHost);
			common.Add("WeChatHost", Config.WeChatHost);
			common.Add("CustomerFieldsName", Config.CustomerFieldsName);
			common.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));

			var operators = OperatorCacheManager.GetOperators();
			// A null operator list is sent as JSON null instead of being passed to FromObject.
			common.Add("Operators", operators == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(operators));

			// This runs on each main-frame load, so a reload declares the global again with
			// current values.
			this.ExecuteJavascript("var gCommonResource=" + JsonConvert.SerializeObject(common, Formatting.None) + ";");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RecentChatBrowser_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
		{
			try
			{
				// The flag is true for non-main frames, so subframe loads return early and
				// injection happens only for the main frame.
				var isMainFrame = !e.Frame.IsMain;

				if (isMainFrame)
				{
					return;
				}

				GetCommonResource();
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed so they do not escape the browser event.
				LogHelper.Log("RecentChatBrowser_LoadEnd()：" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			// Default processing runs first, then the custom menu command opens the developer
			// tools.
			if (m.Msg == SystemMenuHelper.WmSysCommand && m.WParam.ToInt32() == SystemMenuHelper.CustomItemId)
			{
				this.Chromium.ShowDevTools(null);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string RecentChatHttpRequest(string act, Dictionary<string, string> dicdata)
		{
			// With AccountID 100000 this yields "?mid=100000&tt=" followed by the current tick
			// count, so each URL differs.
			var url = Config.ServerURL + "?mid=" + Config.AccountID + "&tt=" + DateTime.Now.Ticks;
			return RequestCommon.HttpGetData(url, act, dicdata);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string WeChatProgramClientHttpRequest(string act, Newtonsoft.Json.Linq.JObject obj, string file = "")
		{
			// The token getter is called with false first and then with true only if that yields
			// null; if both yield null, no request is sent.
			var token = SettingCacheManager.GetMPAccessToken(false);
			if (token == null)
			{
				token = SettingCacheManager.GetMPAccessToken(true);
			}
			if (token == null)
			{
				return "";
			}

			Dictionary<string, string> dicdata = new Dictionary<string, string>();
			// The object is serialized and URL-encoded under the key "datastr"; a null object
			// gives a null value.
			dicdata.Add("datastr", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

			var url = Config.MPHost + "?mid=" + Config.AccountID + "&tt=" + DateTime.Now.Ticks + "&tp=" + token.token;

			return RequestCommon.HttpGetData(url, act, dicdata, file);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string WeChatKfHttpRequest(string method, string act, Newtonsoft.Json.Linq.JObject obj, string file = "")
		{
			// The token is fetched once with true and only checked for null; it is not added to
			// the URL.
			var token = SettingCacheManager.GetWAccessToken(true);
			var returnvalue = "";
			if (token == null)
			{
				return returnvalue;
			}

			Dictionary<string, string> dicdata = new Dictionary<string, string>();
			dicdata.Add("datastr", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
			// The method name goes into the act query parameter, while act itself is passed
			// separately to HttpGetData.
			string url = Config.WeChatHost + "?act=" + method + "&mid=" + Config.AccountID + "&tt=" + DateTime.Now.Ticks;

			returnvalue = RequestCommon.HttpGetData(url, act, dicdata, file);
			return returnvalue;
		}
	}
}
