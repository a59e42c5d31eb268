/*
 * Hosts a web page in a WinFormium window and passes it the signed-in session's settings. When the
 * main frame finishes loading, InitPageData sends the page a JSON object of account, operator,
 * server and permission values through injected script. WeChatKfHttpRequest sends GET requests
 * signed with the cached access token. WndProc opens the developer tools when the custom system
 * menu item is chosen. The static helpers take and return object and cast to the browser and form
 * types.
 */
using App.SystemMenu;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
	public partial class frmContacts : WinFormium
	{
		private void frmContacts_Load(object sender, EventArgs e)
		{
			// Replaces the smaller 1024x622 minimum set in InitializeComponent, which runs first
			// and attaches this handler.
			base.MinimumSize = new Size(1237, 768);
			// Only these three account IDs get the extra system menu items, so WndProc's
			// developer-tools command can only be reached for them.
			if (Config.AccountID == 100000L || Config.AccountID == 100005L || Config.AccountID == 100162L)
			{
				SystemMenuHelper.AddMenuItems(this);
			}
		}

		private void InitPageData()
		{
			// Keys come from the string table by ID. Values are read from Config when this runs,
			// so the page gets the settings as they are at load end.
			JObject jobject = new JObject();
			jobject.Add(LookupString(4396), (string)AppSettingsHost.IconProvider.AppTitle);
			jobject.Add(LookupString(3834), Config.AccountID);
			jobject.Add(LookupString(3884), Config.OperatorID);
			jobject.Add(LookupString(3856), Config.OperatorName);
			jobject.Add(LookupString(7816), Config.GroupID);
			jobject.Add(LookupString(7834), Config.ServerURL);
			jobject.Add(LookupString(7856), Config.UploadURL);
			jobject.Add(LookupString(7878), Config.FaceURL);
			jobject.Add(LookupString(7896), Config.AvatarURL);
			jobject.Add(LookupString(7918), Config.Avatar);
			jobject.Add(LookupString(8824), Config.MPHost);
			jobject.Add(LookupString(10136), Config.WeChatHost);
			jobject.Add(LookupString(10160), Config.WeChatMode);
			jobject.Add(LookupString(10184), Config.CustomerFieldsName);
			jobject.Add(LookupString(9958), PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
			List<SimpleOperatorItem> list = OperatorCacheManager.GetOperators();
			// A null operator list is sent as a JSON null under the same key, not left out.
			jobject.Add(LookupString(7988), list == null ? null : JToken.FromObject(list));
			// The compact JSON sits between two table strings, and the result runs in the page as
			// one script.
			base.ExecuteJavascript(LookupString(10224) + JsonConvert.SerializeObject(jobject, Formatting.None) + LookupString(500));
		}

		public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
		{
			TokenItem wAccessToken = SettingCacheManager.GetWAccessToken(true);
			// With no token, no request is sent and the caller gets an empty string.
			if (wAccessToken == null)
			{
				return "";
			}
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// The body is serialized and then URL-encoded. A null obj puts a null value under the
			// same key.
			dictionary.Add(LookupString(9636), (obj == null) ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
			// The URL joins the host, method, account ID, current tick count and token, with table
			// strings between them. act and file go to HttpGet unchanged.
			string text = string.Concat(new object[]
			{
				LookupString(9738),
				Config.WeChatHost,
				LookupString(10262),
				method,
				LookupString(10290),
				Config.AccountID,
				LookupString(9726),
				DateTime.Now.Ticks,
				LookupString(9912),
				wAccessToken.token
			});
			return RequestCommon.HttpGet(text, act, dictionary, file);
		}

		private void OnBrowserLoadEnd(object sender, CfxOnLoadEndEventArgs e)
		{
			try
			{
				// Sub-frames also raise load end. Only the main frame triggers the data push.
				if (e.Frame.IsMain)
				{
					this.InitPageData();
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown, so it does not leave the browser
				// callback.
				LogHelper.Log(LookupString(10326) + ex.ToString());
			}
		}

		protected override void WndProc(ref Message m)
		{
			// The base handler runs first, so every message still gets its default handling before
			// the menu check.
			base.WndProc(ref m);
			if (m.Msg == SystemMenuHelper.WmSysCommand && m.WParam.ToInt32() == SystemMenuHelper.CustomItemId)
			{
				base.Chromium.ShowDevTools(null);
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

		private void InitializeComponent()
		{
			base.SuspendLayout();
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(1008, 630);
			base.Margin = new Padding(2, 2, 2, 2);
			base.MinimumSize = new Size(1024, 622);
			base.Name = LookupString(10398);
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = LookupString(10398);
			base.Load += this.frmContacts_Load;
			base.ResumeLayout(false);
		}

		/// <summary>
		/// Every string on this form is looked up here by its numeric ID.
		/// </summary>
		internal static string LookupString(int id)
		{
			return (string)StringTable.ResourceLookup.GetString(id);
		}

		internal static object GetAppSettingValue()
		{
			return AppSettingsHost.IconProvider.GetValue();
		}

		/// <summary>
		/// This and the helpers below cast their object arguments to the concrete types. An
		/// argument of the wrong type throws InvalidCastException.
		/// </summary>
		internal static void SetFormIcon(object form, object icon)
		{
			((Form)form).Icon = (Icon)icon;
		}

		internal static object GetBrowserCore(object form)
		{
			return ((WinFormium)form).Chromium;
		}

		internal static object GetGlobalObject(object browser)
		{
			return ((BrowserCore)browser).GlobalObject;
		}

		internal static void AddJSProperty(object jsObject, object name, object property)
		{
			((JSObject)jsObject).Add((string)name, (JSProperty)property);
		}

		internal static object GetLoadHandler(object form)
		{
			return ((WinFormium)form).LoadHandler;
		}

		internal static void SubscribeLoadEnd(object handler, object callback)
		{
			((CfxLoadHandler)handler).OnLoadEnd += (CfxOnLoadEndEventHandler)callback;
		}

		internal static object GetBrowserSettings()
		{
			return BrowserSettingsProvider.GetSettings();
		}

		internal static void SetControlText(object control, object text)
		{
			((Control)control).Text = (string)text;
		}

		internal static object GetContextMenuHandler(object browser)
		{
			return ((BrowserCore)browser).ContextMenuHandler;
		}

		internal static void SubscribeBeforeContextMenu(object handler, object callback)
		{
			((CfxContextMenuHandler)handler).OnBeforeContextMenu += (CfxOnBeforeContextMenuEventHandler)callback;
		}

		internal static void SubscribeContextMenuCommand(object handler, object callback)
		{
			((CfxContextMenuHandler)handler).OnContextMenuCommand += (CfxOnContextMenuCommandEventHandler)callback;
		}

		internal static object GetDragHandler(object form)
		{
			return ((WinFormium)form).DragHandler;
		}

		internal static void SubscribeDragEnter(object handler, object callback)
		{
			((CfxDragHandler)handler).OnDragEnter += (CfxOnDragEnterEventHandler)callback;
		}
	}
}
