/*
 * Sends session data to the server's evaluate endpoint on a thread-pool thread, copies a
 * successful result into local caches and stores, then switches to the UI thread to push fresh
 * data into embedded Chromium frames. Both methods follow the same pattern of request, parse,
 * update and refresh. Each checks that the form still has a live handle before calling
 * BeginInvoke, because the HTTP call can finish after the form is gone.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using ChromeUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using ICSharpCode.SharpZipLib.Zip;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.Extractor;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using WCClient.Code;
using WCClient.Code.Analysis.Audio;
using WCClient.Code.Class.Model;
using WCClient.Code.Common;
using WCClient.Code.Common.Log;
using WCClient.Code.Controls;
using WCClient.Code.Data;
using WCClient.Code.Data.Casting;
using WCClient.Code.Data.CustomerUidata;
using WCClient.Code.Data.History;
using WCClient.Code.Data.Robot;
using WCClient.Code.Data.UIData;
using WCClient.Code.Hotkey;
using WCClient.Code.model;
using WCClient.Code.Models;
using WCClient.Code.Models.CustomContact;
using WCClient.Code.Models.QuickReply;
using WCClient.Code.Models.ZYMevaluate;
using WCClient.Code.NetWorks;
using WCClient.Code.Service.DownFilesService;
using WCClient.Code.Tcp.Message;
using WCClient.Code.Voice.Analysis;
using WCClient.Code.Voice.Model;
using WCClient.Controls;
using WCClient.Controls.Widget;
using WCClient.External.Office;
using Application = System.Windows.Forms.Application;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		/// <summary>
		/// Returns at once. The HTTP call, cache updates and frame refresh all run later on a pool
		/// thread and then on the UI thread, so callers get no result back.
		/// </summary>
		public void CommitEvaluate(SessionItem session, int evaluateid, string evaluate, string remark)
		{
			ThreadPool.QueueUserWorkItem(delegate(object obj)
			{
				// The Ticks value gives each request URL a distinct query string.
				string text = Config.ServerURL + "/api/v2/session/evaluate?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary.Add("sessionid", session.sessionid.ToString());
				dictionary.Add("visitorid", session.visitorid);
				dictionary.Add("evaluateid", evaluateid.ToString());
				// Evaluate and remark are URL-encoded only for the request; the stores below keep
				// remark unencoded.
				dictionary.Add("evaluate", HttpUtility.UrlEncode(evaluate));
				dictionary.Add("note", HttpUtility.UrlEncode(remark));
				string text2 = RequestCommon.HttpGetData(text, "10000", dictionary);
				bool success = false;
				JObject val = null;
				// An empty response leaves success false, so nothing is cached and the frame is
				// not refreshed.
				if (!"".Equals(text2))
				{
					val = JsonConvert.DeserializeObject(text2) as JObject;
					// The update branch runs only when Check_Bool returns false for the success
					// field.
					bool flag = !CheckData.Check_Bool(val["success"]);
					if (flag)
					{
						success = true;
						// The same evaluateid and remark go to three places: the cached session
						// model (as note), the HSessionData rows matched by sessionid, and TmpData
						// for that session (both as remark).
						SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
						{
							{
								"evaluateid",
								evaluateid
							},
							{
								"note",
								remark
							}
						}, "_session_" + session.sessionid);
						new HSessionData().UpdateColumns(new Dictionary<string, object>
						{
							{
								"sessionid",
								session.sessionid
							}
						}, new Dictionary<string, object>
						{
							{
								"evaluateid",
								evaluateid
							},
							{
								"remark",
								remark
							}
						});
						new TmpData().UpdateColumns(session.sessionid, new Dictionary<string, object>
						{
							{
								"evaluateid",
								evaluateid
							},
							{
								"remark",
								remark
							}
						});
					}
				}
				// BeginInvoke needs a live window handle, so if the form was closed or never
				// shown, the result is dropped here.
				if (IsDisposed || !IsHandleCreated)
				{
					return;
				}
				BeginInvoke((Action)delegate
				{
					if (success)
					{
						// Reloads the session from cache so the frame receives the values just
						// merged in, rather than the caller's copy.
						session = SessionCacheManager.GetCacheModel<SessionItem>("_session_" + session.sessionid, "");
						CfxFrame frame = Chromium.Browser.GetFrame("if_evaluate");
						frame.ExecuteJavaScript("ServerData = " + JsonConvert.SerializeObject(session, Formatting.None) + ";");
					}
				});
			});
		}

		/// <summary>
		/// Calls the same endpoint as CommitEvaluate but sends visitorname and type im. The cache
		/// key uses the visitorid argument, while the request sends session.visitorid.
		/// </summary>
		public void CommitBlock(SessionItem session, string visitorid)
		{
			ThreadPool.QueueUserWorkItem(delegate(object obj)
			{
				string text = Config.ServerURL + "/api/v2/session/evaluate?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary.Add("sessionid", session.sessionid.ToString());
				dictionary.Add("visitorid", session.visitorid);
				dictionary.Add("visitorname", session.visitorname);
				dictionary.Add("type", "im");
				string text2 = RequestCommon.HttpGetData(text, "10000", dictionary);
				bool success = false;
				BlockStatusMsg blockStatusMsg = null;
				JObject val = null;
				if (!"".Equals(text2))
				{
					val = JsonConvert.DeserializeObject(text2) as JObject;
					bool ok = !CheckData.Check_Bool(val["success"]);
					if (ok)
					{
						success = true;
						// A missing data field still counts as success but leaves blockStatusMsg
						// null.
						if (val["data"] != null)
						{
							blockStatusMsg = JsonConvert.DeserializeObject<BlockStatusMsg>(val["data"].ToString());
							bool flag = blockStatusMsg != null;
							if (flag)
							{
								SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
								{
									{
										"block",
										blockStatusMsg.block
									},
									{
										"expiretime",
										blockStatusMsg.expiretime
									}
								}, "_statusblock_" + visitorid + "_wvc");
							}
						}
					}
				}
				if (IsDisposed || !IsHandleCreated)
				{
					return;
				}
				BeginInvoke((Action)delegate
				{
					// Without a parsed message, block is 0. Example: block 2 with success gives
					// RefreshSession(2, 1); block 0 gives RefreshSession(0, 0).
					int block = (blockStatusMsg != null) ? Convert.ToInt32(blockStatusMsg.block) : 0;
					if (success)
					{
						int seessioblocked = ((block > 0) ? 1 : 0);
						lblUserInfo1.RefreshSession(block, seessioblocked);
					}
					// Unlike CommitEvaluate, this updates the if_block frame of chatFrom even on
					// failure, and a null message is sent as ServerData = null.
					CfxFrame frame = chatFrom.Chromium.Browser.GetFrame("if_block");
					frame.ExecuteJavaScript("ServerData = " + JsonConvert.SerializeObject(blockStatusMsg, Formatting.None) + ";", "", 0);
				});
			});
		}
	}
}
