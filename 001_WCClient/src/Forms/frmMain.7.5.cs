/*
 * Bridges actions from the embedded HTML chat page to the desktop side: opening a visitor's chat,
 * logging custom-field changes, opening downloads, and picking images or files to upload. Most
 * handlers first look up the visitor's SessionItem in SessionCacheManager under
 * Constant.SessionPrefix plus the visitor id. When none is cached, they call the page's
 * OpenSessionWindow script instead. Slow work such as selecting a session, writing operation logs
 * or uploading is handed to BeginInvoke or background threads so the calling thread returns at
 * once.
 */
using System;
using System.Drawing.Text;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Enums;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Controls;
using WCClient.Code.DialogHandlers;
using WCClient.Dialog;
using Newtonsoft.Json.Linq;
using WCClient.Core;
using WCObjects.Sockets;
using WCObjects;
using WCClient.Models;
using ThoughtWorks.QRCode.Codec;
using System.Diagnostics;
using NPOI.XWPF.UserModel;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
		public void DirectChat(string visitorid)
		{
			try
			{
				// A cached session is selected directly; otherwise the page script opens a session
				// window for the visitor. Any exception is only logged.
				SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(Constant.SessionPrefix + visitorid, string.Empty);
				if (session != null)
				{
					new Action(delegate ()
					{
						this.SelectSession(session);
					}).BeginInvoke(null, null);
				}
				else
				{
					this.m.LiveDocument.parentWindow.InvokeScript(string.Format("window.OpenSessionWindow('{0}', '{1}');", visitorid, "直接跳入"));
				}
			}
			catch (Exception ex)
			{
				WriteLog(string.Format("DirectChat error: {0}", ex.ToString()));
			}
		}

		private void UpdateSessionType(SessionItem session)
		{
			// Runs asynchronously and copies SessionType only when the chat control is still
			// showing the same visitor, so a session the user has switched away from does not
			// change the open chat.
			new Action(delegate ()
			{
				SessionItem current = this.chatctrl.Session;
				if (current.VisitorID == session.VisitorID)
				{
					this.chatctrl.Session.SessionType = session.SessionType;
				}
			}).BeginInvoke(null, null);
		}

		public void SaveCustomInfo(JObject data) {
			try {
				if (data == null) {
					return;
				}
				string visitorid = (string)data["visitor_id"];
				string column = (string)data["column"];
				string value = data["value"].ToString();
				string tagact = string.Empty;
				long tagid = 0L;
				// The act and id fields are read together. When act is absent, tagact stays empty,
				// tagid stays 0 and the log entry is typed Delete because the string does not
				// contain "add".
				if (data["act"] != null) {
					tagact = (string)data["act"];
					tagid = (long)data["id"];
				}
				new Action(delegate () {
					OperalogManager.AddTag(tagid, new OperalogItem { OperType = (int)(tagact.Contains("add") ? OperaType.Add : OperaType.Delete), OperText = $"添加自定义信息/{column}-{value}" }, visitorid);
				}).BeginInvoke(null, null);
			} catch (Exception ex) {
				WriteLog($"AppLog==>>保存自定义 ex.message={ex.ToString()}");
			}
		}

		public void SaveWeChatCustomInfo(JObject data) {
			try {
				if (data == null) {
					return;
				}
				string visitorid = data["visitor_id"].ToString();
				// visitor_id is expected as "token|openid". An id without '|' makes values[1]
				// throw, and the catch below only logs it.
				string[] values = visitorid.Split('|');
				string wxtk = values[0];
				string openid = values[1];
				// Missing chat context or user ends the method quietly without writing an
				// operation log.
				ChatContext chatctx = StreamCacheManager.Get<ChatContext>(wxtk);
				if (chatctx == null) {
					return;
				}
				WXUser wx = chatctx.WXUserContainer.Get(openid) as WXUser;
				if (wx == null) {
					return;
				}
				string column = (string)data["column"];
				string value = data["value"].ToString();
				string tagact = string.Empty;
				long tagid = 0L;
				if (data["act"] != null) {
					tagact = (string)data["act"];
					tagid = (long)data["id"];
				}
				new Action(delegate () {
					OperalogManager.AddTag(tagid, new OperalogItem { OperType = (int)(tagact.Contains("add") ? OperaType.Add : OperaType.Delete), OperText = $"添加自定义信息/{column}-{value}" }, visitorid);
				}).BeginInvoke(null, null);
			} catch (Exception ex) {
				WriteLog($"AppLog==>>保存微信标签 ex.message={ex.ToString()}");
			}
		}

		public void Download(string url, string name, int accessway) {
			try {
				// Non-http paths are wrapped in the file API address. For example "a/b.doc" named
				// "x" becomes domain + ApiFile + "?url=a/b.doc&filename=x&accountid=...". Only the
				// name is URL-encoded.
				if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) {
					url = $"{RequestApi.AppDoamin()}{Config.ApiFile}?url={url}&filename={HttpUtility.UrlEncode(name)}&accountid={Config.AccountID}&sid={Config.SID}&operatorid={Config.OperatorID}";
				}
				Uri target;
				// Only absolute http or https URIs reach Process.Start, which hands the address to
				// the shell's default handler. Anything else is logged and dropped.
				if (!Uri.TryCreate(url, UriKind.Absolute, out target)
					|| (!string.Equals(target.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
						&& !string.Equals(target.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))) {
					WriteLog($"AppLog==>>RequestDownload rejected url: {url}");
					return;
				}
				Process.Start(target.AbsoluteUri);
			} catch (Exception ex) {
				WriteLog($"AppLog==>>RequestDownload error: {ex.ToString()}");
			}
		}

        public void SendImage(string visitorid) {
			SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(Constant.SessionPrefix + visitorid, string.Empty);
			if (session == null) {
				this.m.LiveDocument.parentWindow.InvokeScript(string.Format("window.OpenSessionWindow('{0}', 'SendImage');", visitorid));
			} else if (session.SessionType == 1 || session.SessionType == 0) {
				ScriptInvoker.NotifyAddNotice("发送图片失败，您已不是当前最后接入的客服！");
			} else {
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Filter = "所有图片|*.jpeg;*.jpg;*.png;*.bmp";
				dialog.RestoreDirectory = true;
				dialog.Multiselect = true;
				if (dialog.ShowDialog() == DialogResult.OK) {
					string[] uploads = dialog.FileNames;
					if (uploads.Length != 0) {
						// At most 5 files. If any single file exceeds Send_Pic_Size_Max, the whole
						// selection is refused before anything uploads.
						if (uploads.Length > 5) {
							ScriptInvoker.NotifyAddNotice("发送图片数量超限，最多只能发送5张！");
						} else {
							string[] files = uploads;
							for (int i = 0; i < files.Length; i++) {
								string filename = files[i];
								if (new FileInfo(filename).Length > Config.Send_Pic_Size_Max) {
									ScriptInvoker.NotifyAddNotice("发送的图片超过大小限制5M，图片发送失败！");
									return;
								}
							}
							new Action(delegate {
								// One background thread uploads all selected images in a single
								// UploadImage call.
								Thread thread = new Thread(() => ScriptInvoker.InvokeUpload(session, "UploadImage", ScriptInvoker.CreateArgs("visitorid", visitorid, "uploads", uploads)));
								thread.IsBackground = true;
								thread.Start();
							}).BeginInvoke(null, null);
						}
					}
				}
			}
		}

		public void SendFile(string visitorid) {
			SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(Constant.SessionPrefix + visitorid, string.Empty);
			if (session == null) {
				this.m.LiveDocument.parentWindow.InvokeScript(string.Format("window.OpenSessionWindow('{0}', 'SendImage');", visitorid));
			} else if (session.SessionType == 1 || session.SessionType == 0) {
				ScriptInvoker.NotifyAddNotice("发送失败，您已不是当前最后接入的客服！");
			} else {
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Filter = "所有文件|*.*";
				dialog.RestoreDirectory = true;
				dialog.Multiselect = true;
				if (dialog.ShowDialog() == DialogResult.OK) {
					string[] uploads = dialog.FileNames;
					if (uploads.Length != 0) {
						if (uploads.Length > 5) {
							ScriptInvoker.NotifyAddNotice("发送数量超限，最多只能发送5个文件！");
						} else {
							string[] files = uploads;
							for (int i = 0; i < files.Length; i++) {
								string filename = files[i];
								string extension = Path.GetExtension(filename).ToLower();
								bool isimage = Constant.ImageTypes.Contains(extension);
								FileInfo fi = new FileInfo(filename);
								// The else-if chain means every file that passes its type-specific
								// check is also tested against Doc_Size_Max. For example, an image
								// within Send_Pic_Size_Max but over Doc_Size_Max is still rejected
								// by the last branch.
								if (isimage && fi.Length > Config.Send_Pic_Size_Max) {
									ScriptInvoker.NotifyAddNotice("发送的图片超过大小限制5M，发送失败！");
									return;
								} else if (Constant.VideoTypes.Contains(extension) && fi.Length > Config.MP4_Size_Max) {
									ScriptInvoker.NotifyAddNotice("发送的视频超过大小限制20M，发送失败！");
									return;
								} else if (fi.Length > Config.Doc_Size_Max) {
									ScriptInvoker.NotifyAddNotice("发送的文件超过大小限制20M，发送失败！");
									return;
								}
							}
							new Action(delegate {
								foreach (string upload in uploads) {
									// Copying to a local per iteration gives each thread's lambda
									// its own file path. Each file gets a separate background
									// thread and UploadFile call.
									string file = upload;
									Thread thread = new Thread(() => ScriptInvoker.InvokeUpload(session, "UploadFile", ScriptInvoker.CreateArgs("visitorid", visitorid, "file", file)));
									thread.IsBackground = true;
									thread.Start();
								}
							}).BeginInvoke(null, null);
						}
					}
				}
			}
		}
    }
}
