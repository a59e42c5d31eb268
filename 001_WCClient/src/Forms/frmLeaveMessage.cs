using App.SystemMenu;
using Chromium;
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
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
	public class frmLeaveMessage : WinFormium
	{
		/// <summary>
		/// Returns null when the resolved path escapes baseDir or resolution throws, e.g. baseDir
		/// "C:\cache" with "..\x" resolves to "C:\x", which lacks the "C:\cache\" prefix.
		/// </summary>
		private static string GetCacheFilePath(string baseDir, string relativePath)
		{
			try
			{
				string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
				// The trailing separator keeps a sibling such as "C:\cache2\a" from passing the
				// prefix check against "C:\cache".
				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
				{
					root += Path.DirectorySeparatorChar;
				}
				string fullPath = Path.GetFullPath(Path.Combine(root, relativePath));
				return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private void OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
		{
			try
			{
				// Returning true cancels the in-browser popup, so the target URL opens only
				// through CheckData.OpenBrowser.
				e.SetReturnValue(true);
				if (!string.IsNullOrEmpty(e.TargetUrl))
				{
					CheckData.OpenBrowser(e.TargetUrl);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log("OnBeforePopup->" + ex.ToString());
			}
		}

		private void OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
		{
			try
			{
				if (e.Request.Url.StartsWith("wcf://"))
				{
					// Each URL is registered once; skipping existing keys avoids a duplicate-key
					// exception from Add on repeated requests.
					if (!base.Chromium.WebResources.ContainsKey(e.Request.Url))
					{
						string text = GetCacheFilePath(Config.CacheVoiceDir, e.Request.Url.Replace("wcf://", ""));
						if (text != null && File.Exists(text))
						{
							WebResource webResource = (WebResource)base.Chromium.GetLocalFile(text);
							if (webResource != null)
							{
								base.Chromium.WebResources.Add(e.Request.Url, webResource);
							}
						}
					}
				}
				else if (e.Request.Url.StartsWith("wcv://"))
				{
					if (!base.Chromium.WebResources.ContainsKey(e.Request.Url))
					{
						string text2 = GetCacheFilePath(Config.CacheVideoDir, e.Request.Url.Replace("wcv://", ""));
						if (text2 != null && File.Exists(text2))
						{
							WebResource webResource2 = (WebResource)base.Chromium.GetLocalFile(text2);
							if (webResource2 != null)
							{
								base.Chromium.WebResources.Add(e.Request.Url, webResource2);
							}
						}
					}
				}
				// Requests go on whether or not a cached file was found.
				e.Callback.Continue(true);
			}
			catch (Exception ex)
			{
				LogHelper.Log("OnBeforeResourceLoad->" + ex.ToString());
			}
		}

		private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
		{
			try
			{
				JObject jObject = new JObject();
				jObject.Add("appTitle", AppSettingsHost.IconProvider.AppTitle);
				jObject.Add("serviceId", Config.AccountID);
				jObject.Add("operatorID", Config.OperatorID);
				jObject.Add("operatorName", Config.OperatorName);
				jObject.Add("groupID", Config.GroupID);
				jObject.Add("appURL", Config.ServerURL);
				jObject.Add("uploadURL", Config.UploadURL);
				jObject.Add("uisURL", Config.FaceURL);
				jObject.Add("picURL", Config.AvatarURL);
				jObject.Add("avatarId", Config.Avatar);
				jObject.Add("mpURL", Config.MPHost);
				jObject.Add("attachmentURL", Config.WeChatHost);
				RoleItem cacheModel = OperatorCacheManager.GetCacheModel<RoleItem>("RoleList" + Config.RoleID, "");
				// Sends an empty string when no role model is cached for the current RoleID.
				jObject.Add("operatorPermissions", (cacheModel != null) ? PermissionHelper.GetOperatorPermissionString(cacheModel.permission) : "");
				jObject.Add("customerFields", Config.CustomerFieldsName);
				jObject.Add("visibleFields", Config.CustomerVisibleFields);
				List<DictionaryItem> cacheList = SettingCacheManager.GetCacheList<DictionaryItem>("Dicts_" + 4, "");
				jObject.Add("customerDictionary", JToken.FromObject(cacheList));
				// The JSON text is wrapped as a single-quoted JavaScript string literal, so
				// localConfig holds a string the page must parse, not an object.
				string javascript = "localConfig=" + JsonConvert.ToString(JsonConvert.SerializeObject(jObject, Formatting.None), '\'');
				ExecuteJavascript(javascript);
			}
			catch (Exception ex)
			{
				LogHelper.Log("OnLoadEnd->" + ex.ToString());
			}
		}

		private void frmMessageSender_Load(object sender, EventArgs e)
		{
			// Only these three account IDs get the system-menu item that WndProc maps to dev
			// tools.
			if (Config.AccountID == 100000L || Config.AccountID == 100005L || Config.AccountID == 100162L)
			{
				SystemMenuHelper.AddMenuItems(this);
			}
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// The base handler runs first, then the custom menu command is matched by its item ID.
			if (m.Msg == SystemMenuHelper.WmSysCommand && (int)m.WParam == SystemMenuHelper.CustomItemId)
			{
				Chromium.ShowDevTools();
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
			base.SuspendLayout();
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(1008, 729);
			Margin = new Padding(2, 2, 2, 2);
			MinimumSize = new Size(772, 648);
			Name = "frmMessageSender";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "frmMessageSender";
			WindowState = FormWindowState.Maximized;
			Load += frmMessageSender_Load;
			ResumeLayout(false);
		}
	}
}
