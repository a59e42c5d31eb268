/*
 * Handlers for calls from the embedded Chromium page, each reading its first argument as a JSON
 * object. Two handlers work synchronously: they show a modal dialog (a material picker, or a voice
 * recorder) and then send the result to the current session. Most of the others pack the parsed
 * object into a state object and start that object's delegate through BeginInvoke, returning at
 * once. Every handler stops quietly on missing or null input, and each logs exceptions instead of
 * rethrowing them.
 */
using System;
using System.IO;
using System.Timers;
using System.Web.Security;
using Chromium;
using Chromium.Remote.Event;
using ChromeUI;
using WCClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;
using WCClient.Forms;
using System.IO.Compression;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Services;
using System.Data.SQLite;
using Code;
using System.Windows.Forms;
using WCClient.UserControls.EmojiPanel;
using System.Linq;

namespace WCClient.Code.JSObjects
{
	//用于窗口1 通过js访问程序集
	public partial class JsMainDialogueObject : Chromium.WebBrowser.JSObject
	{
		/// <summary>
		/// Chooses a picker by the session's access way: 3 opens frmMPMaterial, 4 opens
		/// frmWeAppMaterial, and any other value ends the call. Cancelling either dialog also ends
		/// it without sending.
		/// </summary>
		void ProcessDialogueMessage(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				// Only the first argument is read, and its text must parse to a JSON object. An
				// absent or empty argument list does nothing.
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					JObject sObj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (sObj == null)
					{
						return;
					}
					// If the object has no "uuid" key, ToString on the null token throws. The
					// catch block below then logs it.
					string uuid = sObj[("uuid")].ToString();
					EnumSelectedKind et = (EnumSelectedKind)Convert.ToInt32(sObj[("type")]);
					// Sessions are cached under the key uuid + "|session". A cache miss ends the
					// call silently.
					WCClient.Code.Models.SessionItem currentsession = SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(uuid + "|session", "");
					if (currentsession == null)
					{
						return;
					}
					string retstr = string.Empty;
					string backData = string.Empty;
					int msgtype = 0;
					if (GetSessionAccessway(currentsession) == 3)
					{
						var FormMPMaterial = new WCClient.Forms.frmMPMaterial();
						SetMaterialAppId(FormMPMaterial, GetSessionAppId(currentsession));
						if (FormMPMaterial.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						retstr = (string)GetMaterialContent(FormMPMaterial);
						msgtype = GetMaterialContentType(FormMPMaterial);
						backData = (string)GetMaterialAppData(FormMPMaterial);
						// Content of type 3 is URL-decoded and parsed as a JSON array. For
						// example, two articles give a Count of 2, which takes the
						// ExecuteScriptSimple path and sends nothing.
						if (msgtype == 3)
						{
							JArray articles = JsonConvert.DeserializeObject<JArray>((string)UrlDecodeString(retstr));
							if (articles != null && articles.Count > 1)
							{
								// BeginInvoke queues the call on the form's UI thread without
								// waiting for it.
								mainForm.BeginInvoke(new Action(ExecuteScriptSimple));
								return;
							}
						}
					}
					else if (GetSessionAccessway(currentsession) == 4)
					{
						var FormWeAppMaterial = new WCClient.Forms.frmWeAppMaterial();
						SetWeAppAppId(FormWeAppMaterial, GetSessionAppId(currentsession));
						if (FormWeAppMaterial.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						retstr = (string)GetWeAppContent(FormWeAppMaterial);
						msgtype = GetWeAppContentType(FormWeAppMaterial);
						backData = (string)GetWeAppAppData(FormWeAppMaterial);
					}
					else
					{
						return;
					}
					// Reached only after a picker returned OK.
					SendMaterialMessage(mainForm, retstr, msgtype, currentsession, backData);
				}
			}
			catch (Exception ex)
			{
				Log.WriteMessage("JsMainDialogueObject-JS调用NET-NewWorkOrder发生异常:" + ex.ToString());
			}
		}

		/// <summary>
		/// Records a voice clip and sends it. For wchat, the uuid is split on '|': the first part
		/// selects the chat context and the second selects the user. Other kinds use the cached
		/// session instead.
		/// </summary>
		void ProcessVoiceMessage(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					FileSendState state = new FileSendState();
					state.dst = this;
					JObject sObj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (sObj == null)
					{
						return;
					}
					string uuid = sObj["uuid"].ToString();
					EnumSelectedKind kind = (EnumSelectedKind)Convert.ToInt32(sObj["type"]);
					state.msg = new MessageItem();
					//给文件命名
					state.filename = Path.Combine((string)GetVoiceCacheDir(), GetMessageClientMsgId(state.msg) + ".wav");
					frmRecorder uForm = new frmRecorder();
					uForm.OutPutFile = state.filename;
					// AudioLength is read again once the recorder dialog has closed.
					state.voicelength = uForm.AudioLength;
					state.currentsession = null;
					bool isWchatMan = kind == EnumSelectedKind.wchat;
					if (isWchatMan)
					{
						// A uuid without '|' makes session[1] throw, and the catch block logs it.
						var session = uuid.Split('|');
						ChatContext chatcontext = (ChatContext)GetChatContextForUser(session[0]);
						if (chatcontext == null)
						{
							return;
						}
						// An offline context shows a page message before the recorder ever opens.
						if (GetChatStatus(chatcontext) == ChatStatus.offline)
						{
							RunJavascript(mainForm, ResolveString(20198) + GetGlobalState() + ResolveString(20186));
							return;
						}
						WXUser useritem = chatcontext.GetWXUser(session[1]) as WXUser;
						if (useritem == null)
						{
							return;
						}
						// Cancelling, or a recorder that wrote no file, ends the call quietly.
						if (uForm.ShowDialog() != DialogResult.OK || !File.Exists(state.filename))
						{
							return;
						}
						FileInfo fw = new FileInfo(state.filename);
						// The limit is on file size in bytes. A file exactly at Voice_Size_Max is
						// still sent; anything larger only produces a message.
						if (fw.Length > WCClient.Code.Config.Voice_Size_Max)
						{
							RunJavascript(mainForm, ResolveString(20198) + GetServiceHost() + ResolveString(7358));
							return;
						}
						((WeiXinApp)GetWeiXinAppInstance()).SendFileToWXUser(state.filename, useritem, chatcontext.me, (string)GetAppCache());
					}
					else
					{
						state.currentsession = SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(uuid + "|session", "");
						if (state.currentsession == null)
						{
							return;
						}
						// A session status of 0 stops the call before recording starts.
						if (GetSessionStatus(state.currentsession) == 0)
						{
							return;
						}
						if (uForm.ShowDialog() != DialogResult.OK || !File.Exists(state.filename))
						{
							return;
						}
						state.voicelength = uForm.AudioLength;
						FileInfo fw = new FileInfo(state.filename);
						if (fw.Length > WCClient.Code.Config.Voice_Size_Max)
						{
							RunJavascript(mainForm, ResolveString(20198) + GetServiceHost() + ResolveString(7358));
							return;
						}
						// dsu runs on a thread-pool thread with no EndInvoke, so its exceptions
						// never reach this catch block.
						new Action(state.dsu).BeginInvoke(null, null);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteMessage("JsMainDialogueObject-JS调用NET-JsSendVoice发生异常:" + ex.ToString());
			}
		}

		/// <summary>
		/// Wraps the parsed object, together with this instance, in a DataRequestState and starts
		/// dsy in the background.
		/// </summary>
		void RequestDataCallback(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					DataRequestState state = new DataRequestState();
					state.dsx = this;
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null)
					{
						return;
					}
					new Action(state.dsy).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				Log.WriteMessage("JsMainDialogueObject-JS调用NET-JsSplitSession发生异常:" + ex.ToString());
			}
		}

        /// <summary>
        /// Runs synchronously on the calling thread. It passes uuid, the numeric type and null
        /// straight to SubmitWorkOrder.
        /// </summary>
        void HandleWorkOrderRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject JObj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (JObj == null)
                    {
                        return;
                    }
                    string uuid = JObj["uuid"].ToString();
                    // A "type" that is missing or not numeric makes Convert.ToInt32 return 0 or
                    // throw, depending on the token. A throw is logged below.
                    int type = Convert.ToInt32(JObj["type"]);
                    SubmitWorkOrder(uuid, type, null);
                }
            }
            catch (Exception ex)
            {
                Log.WriteMessage("JsMainDialogueObject-JsCreateOrder发生异常:" + ex.ToString());
            }
        }

		/// <summary>
		/// Same pattern as the other background handlers, with this instance stored as Dialogue so
		/// that DownloadVideo can reach it.
		/// </summary>
		void HandleContextCallback(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					ContextRequestState state = new ContextRequestState();
					state.Dialogue = this;
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null)
					{
						return;
					}
					new Action(state.DownloadVideo).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				Log.WriteMessage(ResolveString(150948) + ex.ToString());
			}
		}

		/// <summary>
		/// Stores this instance as Dialogue on a DataCallbackState and starts dtg asynchronously
		/// after a successful parse.
		/// </summary>
		void HandleCallbackRequest(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					DataCallbackState state = new DataCallbackState();
					state.Dialogue = this;
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null)
					{
						return;
					}
					new Action(state.dtg).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				Log.WriteMessage(ResolveString(151014) + ex.ToString());
			}
		}

		/// <summary>
		/// Unlike the other background handlers, this one sets no back-reference on its state
		/// object; dtj receives only the parsed data.
		/// </summary>
		void HandleProcessRequest(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					ProcessDataState state = new ProcessDataState();
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null)
					{
						return;
					}
					new Action(state.dtj).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				Log.WriteMessage(ResolveString(151080) + ex.ToString());
			}
		}

    }
}
