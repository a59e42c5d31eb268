/*
 * Handles calls from the page in the embedded Chromium browser about enterprise contacts, message
 * updates, remarks, member additions, picture selection and upload, and last-time data. Most
 * handlers follow one pattern: check that an argument was passed, parse the first one as a JSON
 * object, then queue a delegate that converts it to a typed response and hands it to the
 * singleton's Wechat object or to the singleton itself. Several handlers first read an integer
 * field from the payload and stop if it is nonzero. The image picker instead works on the calling
 * thread: it shows a file dialog and reports back to the page by running script. Every handler
 * logs any exception it catches rather than rethrowing it.
 */
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WCClient.Code.DBHelpers;
using WCClient.Code.DBModels;
using WCClient.Code.Enums;
using WCClient.Code.Extensions;
using WCClient.Code.Helpers;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatQiyeObject : JSObject
    {
		private void OnGetQiyeContactsInfo(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				// A missing or empty argument list makes the handler do nothing, and only the
				// first argument is ever read.
				bool flag = e.Arguments != null && e.Arguments.Length != 0;
				if (flag)
				{
					// The argument is turned into text and parsed as JSON. Malformed text throws
					// and is logged by the catch below, and a null result is skipped by the next
					// check.
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					bool flag2 = data == null;
					if (!flag2)
					{
						// BeginInvoke runs the delegate on a thread-pool thread, and the handler
						// returns without waiting for it. Conversion and filling therefore happen
						// outside this try block.
						new Action(delegate
						{
							RespGetQiyeContactsInfo resp = data.ToObject<RespGetQiyeContactsInfo>();
							// Only a Ret of zero fills the contacts. Any other value drops the
							// response silently.
							bool flag3 = resp.Ret == 0;
							if (flag3)
							{
								// The flag is set before FillQiyeContacts runs, so it already
								// reads true while the contacts are still being filled.
								SingletonWechat.GetInstance().IsInitQiyeContactList = true;
								SingletonWechat.GetInstance().Wechat.FillQiyeContacts(resp.ContactCount, resp.ContactList, resp.MemberCount, resp.MemberList);
							}
						}).BeginInvoke(null, null);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("" + ex.ToString());
			}
		}

		private void OnGetQiyeMsgUpdate(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				bool flag = e.Arguments != null && e.Arguments.Length != 0;
				if (flag)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					bool flag2 = data == null;
					if (!flag2)
					{
						// The script runs synchronously in the named frame before the update is
						// queued. So the page is called even if the later handling fails.
						owner.Browser.Browser.GetFrame("").ExecuteJavascript("");
						new Action(delegate
						{
							SingletonWechat.GetInstance().Wechat.HandleQiyeUpdateMsg(data.ToObject<RespGetQiyeMsgUpdate>());
						}).BeginInvoke(null, null);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("" + ex.ToString());
			}
		}

		private void OnDownloadQiyeWxContext(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				bool flag = e.Arguments != null && e.Arguments.Length != 0;
				if (flag)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					bool flag2 = data == null;
					if (!flag2)
					{
						new Action(delegate
						{
							SingletonWechat.GetInstance().Wechat.HandleDownloadQiyeWxContext(data.ToObject<RespDownloadQiyeWxContextCallBack>());
						}).BeginInvoke(null, null);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("" + ex.ToString());
			}
		}

		private void OnGetQiyeRemarks(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				bool flag = e.Arguments != null && e.Arguments.Length != 0;
				if (flag)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					bool flag2 = data == null;
					if (!flag2)
					{
						// The field is cast to int, and a missing or non-numeric field throws into
						// the catch. Any nonzero value, such as 1 or -1, ends handling, and only
						// zero lets the response through.
						bool flag3 = Convert.ToBoolean((int)data[""]);
						if (!flag3)
						{
							new Action(delegate
							{
								RespGetQiyeRemarks resp = data.ToObject<RespGetQiyeRemarks>();
								SingletonWechat.GetInstance().Wechat.FillQiyeRemarks(resp.Remark, resp.Remarks);
							}).BeginInvoke(null, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("" + ex.ToString());
			}
		}

		private void OnFindQiyeRemarks(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				bool flag = e.Arguments != null && e.Arguments.Length != 0;
				if (flag)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					bool flag2 = data == null;
					if (!flag2)
					{
						bool flag3 = Convert.ToBoolean((int)data[""]);
						if (!flag3)
						{
							new Action(delegate
							{
								// The account, skey buffer, ticket and remark list are passed on
								// as separate values rather than as the whole response.
								RespFindQiyeRemarks respFindQiyeRemarks = data.ToObject<RespFindQiyeRemarks>();
								SingletonWechat.GetInstance().Wechat.HandleQiyeFindRemarks(respFindQiyeRemarks.Remark, respFindQiyeRemarks.Account, respFindQiyeRemarks.SkeyBuff, respFindQiyeRemarks.Ticket, respFindQiyeRemarks.Remarks);
							}).BeginInvoke(null, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("" + ex.ToString());
			}
		}

		private void OnFindQiyeRemarksByUsername(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				bool flag = e.Arguments != null && e.Arguments.Length != 0;
				if (flag)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					bool flag2 = data == null;
					if (!flag2)
					{
						bool flag3 = Convert.ToBoolean((int)data[""]);
						if (!flag3)
						{
							new Action(delegate
							{
								RespFindQiyeRemarks1 respFindQiyeRemarks = data.ToObject<RespFindQiyeRemarks1>();
								// This shares HandleQiyeFindRemarks with OnFindQiyeRemarks but
								// uses a different response shape. Username takes the account's
								// place, and the SKey inside Ticket is passed instead of the
								// ticket itself.
								SingletonWechat.GetInstance().Wechat.HandleQiyeFindRemarks(respFindQiyeRemarks.Remark, respFindQiyeRemarks.Username, respFindQiyeRemarks.SkeyBuff, respFindQiyeRemarks.Ticket.SKey, respFindQiyeRemarks.Remarks);
							}).BeginInvoke(null, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("" + ex.ToString());
			}
		}

		private void OnQiyeMemberAdd(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				bool flag = e.Arguments != null && e.Arguments.Length != 0;
				if (flag)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					bool flag2 = data == null;
					if (!flag2)
					{
						bool flag3 = Convert.ToBoolean((int)data[""]);
						if (!flag3)
						{
							new Action(delegate
							{
								RespMemberAddMsgUpdate resp = data.ToObject<RespMemberAddMsgUpdate>();
								// Two gates must pass: the payload flag above must be zero, and
								// Ret must be zero as well.
								bool flag4 = resp.Ret == 0;
								if (flag4)
								{
									SingletonWechat.GetInstance().Wechat.HandleQiyeMemberAdd(resp.Item);
								}
							}).BeginInvoke(null, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("" + ex.ToString());
			}
		}

		private void OnSelectImage(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				// The dialog is modal and blocks the thread that raised the callback until the
				// user closes it. Cancel or any result other than OK leaves the page unnotified.
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = Config.Pic_Filter;
				bool flag = openFileDialog.ShowDialog() != DialogResult.OK;
				if (!flag)
				{
					string fileName = openFileDialog.FileName;
					FileInfo fileInfo = new FileInfo(fileName);
					// The size is compared in bytes, and a file exactly at Pic_Size_Max is still
					// accepted.
					bool flag2 = fileInfo.Length > Config.Pic_Size_Max;
					if (flag2)
					{
						owner.Browser.ExecuteJavascript("" + Config.Pic_Size_Max_Text + "");
					}
					else
					{
						string fileExt = Path.GetExtension(fileName);
						// Only the full path is base64-encoded, as UTF-8 bytes, not the file's
						// content. For C:\pics\a.png, the page gets ".png", the encoded path and
						// "a.png" from SafeFileName.
						string fileBase = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName));
						owner.Browser.Browser.GetFrame("").ExecuteJavascript(string.Concat(new string[]
						{
							"",
							fileExt,
							"",
							fileBase,
							"",
							openFileDialog.SafeFileName,
							""
						}));
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("" + ex.ToString());
			}
		}

		private void OnUploadPic(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				bool flag = e.Arguments != null && e.Arguments.Length != 0;
				if (flag)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					bool flag2 = data == null;
					if (!flag2)
					{
						bool flag3 = Convert.ToBoolean((int)data[""]);
						if (!flag3)
						{
							new Action(delegate
							{
								// Unlike the other handlers, the upload result goes to the
								// singleton itself rather than to its Wechat object.
								SingletonWechat.GetInstance().HandleUploadPicCallBack(data.ToObject<RespUploadPicCallBack>());
							}).BeginInvoke(null, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("" + ex.ToString());
			}
		}

		private void OnGetQiyeLastTime(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				bool flag = e.Arguments != null && e.Arguments.Length != 0;
				if (flag)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					bool flag2 = data == null;
					if (!flag2)
					{
						// The same nonzero-flag gate applies here before the last-time data is
						// queued for handling.
						bool flag3 = Convert.ToBoolean((int)data[""]);
						if (!flag3)
						{
							new Action(delegate
							{
								SingletonWechat.GetInstance().Wechat.HandleQiyeLastTime(data.ToObject<RespGetQiyeLastTime>());
							}).BeginInvoke(null, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("" + ex.ToString());
			}
		}
    }
}
