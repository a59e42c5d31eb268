/*
 * A Chromium-hosted form that sends popups to an external browser, serves matching resource
 * requests from local voice and video cache directories, and posts the signed-in operator's
 * settings to the page once loading ends. For a resource request, the URL prefix is stripped to
 * form a cache path, IsInsideDir confines that path to its cache directory, and an existing file
 * is registered with the browser before the request continues. Failures in the popup, resource and
 * load-end handlers are logged rather than rethrown.
 */
using Chromium.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WCClient;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
	public class frmLeaveMessage : WinFormium
	{
		private IContainer components = null;

		/// <summary>
		/// Setting the return value to true cancels the in-browser popup; a non-empty target URL is
		/// handed to CheckData.OpenBrowser instead.
		/// </summary>
		private void Chromium_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
		{
			try
			{
				e.SetReturnValue(true);
				if (!string.IsNullOrEmpty(e.TargetUrl))
				{
					CheckData.OpenBrowser(e.TargetUrl);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(":LMRulePopup" + ex.ToString());
			}
		}

		private void Chromium_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
		{
			try
			{
				BrowserCore browser = (BrowserCore)Chromium;
				string url = e.Request.Url;
				// The voice prefix is tested first because voice URLs also start with the general
				// prefix in the next branch, which would otherwise map them into the video cache.
				if (url.StartsWith("https://res.wx.qq.com/mmtalkmood/plugins/voice/"))
				{
					// URLs already registered are skipped, so each URL is added to WebResources at
					// most once.
					if (!browser.WebResources.ContainsKey(url))
					{
						// Stripping the prefix yields a relative path, so a URL ending in
						// "voice/a.mp3" becomes "a.mp3" under CacheVoiceDir.
						string text = Path.Combine(WCClient.Code.Config.CacheVoiceDir, url.Replace("https://res.wx.qq.com/mmtalkmood/plugins/voice/", ""));
						// The containment check rejects relative paths such as "../x" that would
						// resolve outside the cache directory.
						if (File.Exists(text) && IsInsideDir(text, WCClient.Code.Config.CacheVoiceDir))
						{
							WebResource file = browser.GetLocalFile(Path.Combine(WCClient.Code.Config.CacheVoiceDir, text));
							if (file != null)
							{
								browser.WebResources.Add(url, file);
							}
						}
					}
				}
				else if (url.StartsWith("https://res.wx.qq.com/"))
				{
					// The same lookup as the voice branch, against CacheVideoDir.
					if (!browser.WebResources.ContainsKey(url))
					{
						string text3 = Path.Combine(Config.CacheVideoDir, url.Replace("https://res.wx.qq.com/", ""));
						if (File.Exists(text3) && IsInsideDir(text3, Config.CacheVideoDir))
						{
							WebResource file = browser.GetLocalFile(Path.Combine(Config.CacheVideoDir, text3));
							if (file != null)
							{
								browser.WebResources.Add(url, file);
							}
						}
					}
				}
				// The request is continued whether or not a local file was registered.
				e.Callback.Continue(true);
			}
			catch (Exception ex)
			{
				LogHelper.Log(":LMRuleLoadResource" + ex.ToString());
			}
		}

		/// <summary>
		/// Returns true only when path resolves to a location under dir; any exception from
		/// resolving either path yields false.
		/// </summary>
		private static bool IsInsideDir(string path, string dir)
		{
			try
			{
				// Trimming and then appending one separator turns "C:\cache" into "C:\cache\", so
				// a sibling such as "C:\cache2\x" fails the prefix test; the comparison ignores
				// case.
				string root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void LeaveMessage_Load(object sender, EventArgs e)
		{
			// The dev-tools menu entry is added only when AppGlobal allows dev tools.
			if (AppGlobal.DevToolsEnabled())
			{
				DevToolsMenu.Append(this);
			}
		}

		/// <summary>
		/// Account, operator, server URLs, role permissions, customer field settings, fixed-text
		/// tags and the operator list are gathered into one JSON object for the page.
		/// </summary>
		private void SendParams()
		{
			JObject jObject = new JObject();
			jObject.Add("AppTitle", Utils.AppTitle);
			jObject.Add("AccountID", WCClient.Code.Config.AccountID);
			jObject.Add("OperatorID", WCClient.Code.Config.OperatorID);
			jObject.Add("OperatorName", WCClient.Code.Config.OperatorName);
			jObject.Add("GroupID", WCClient.Code.Config.GroupID);
			jObject.Add("ServerURL", WCClient.Code.Config.ServerURL);
			jObject.Add("UploadURL", WCClient.Code.Config.UploadURL);
			jObject.Add("FaceURL", WCClient.Code.Config.FaceURL);
			jObject.Add("AvatarURL", WCClient.Code.Config.AvatarURL);
			jObject.Add("Avatar", WCClient.Code.Config.Avatar);
			jObject.Add("MPHost", WCClient.Code.Config.MPHost);
			jObject.Add("WeChatHost", WCClient.Code.Config.WeChatHost);
			// A missing cached role yields an empty permission string rather than null.
			RoleItem roleItem = OperatorCacheManager.GetCacheModel<RoleItem>("RoleID" + Config.RoleID, "");
			jObject.Add("RolePermission", (roleItem == null) ? "" : PermissionHelper.GetOperatorPermissionString(roleItem.permission));
			jObject.Add("CustomFieldsName", WCClient.Code.Config.CustomerFieldsName);
			jObject.Add("CustomerVisibleFields", WCClient.Code.Config.CustomerVisibleFields);
			// Missing cached lists are sent as JSON null here and for the operator list.
			List<DictionaryItem> cacheList = SettingCacheManager.GetCacheList<DictionaryItem>("TagTypeID" + 4, "");
			jObject.Add("TagTypeFixedTextList", (cacheList == null) ? null : JToken.FromObject(cacheList));
			List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
			jObject.Add("OperatorList", (operators == null) ? null : JToken.FromObject(operators));
			// The object is serialized without indentation and embedded directly as the
			// postMessage argument.
			ExecuteJavascript("postMessage(" + JsonConvert.SerializeObject(jObject, Formatting.None) + ")");
		}

		private void LeaveMessage_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
		{
			try
			{
				SendParams();
			}
			catch (Exception ex)
			{
				LogHelper.Log(":LMRuleLoadEnd" + ex.ToString());
			}
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// After default processing, only the dev-tools system menu command opens the Chromium
			// dev tools.
			if (m.Msg == DevToolsMenu.SysCommandMessage && (int)m.WParam == DevToolsMenu.ShowDevToolsCommand)
			{
				((BrowserCore)Chromium).ShowDevTools();
			}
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
			SuspendLayout();
			AutoScaleDimensions = new SizeF(6f, 12f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(1008, 729);
			Margin = new Padding(2, 2, 2, 2);
			MinimumSize = new Size(772, 648);
			Name = "LeaveMessage";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "LeaveMessage";
			WindowState = FormWindowState.Maximized;
			Load += LeaveMessage_Load;
			ResumeLayout(false);
		}
	}
}
