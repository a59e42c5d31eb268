/*
 * Handles calls from page JavaScript through a Chromium V8 handler for Douyin keyword auto-reply,
 * card-reply and card-cover features. Each handler takes its first argument as a JSON object of
 * string fields and does its work inside Run. There it forwards chosen fields to a Config.Backup
 * method, and a non-null JObject result is returned to the page through window.onUpdateOrder,
 * along with Config.DYHost and Config.LoginId. UploadCardImage first picks and checks a file on
 * the calling thread. CheckUserTiktok and CheckTiktokLogin send the OpenLike_CheckLogin request,
 * and the second reports the outcome to the page function TiktokIsCheckLogin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.HttpService;
using WCClient.Code.ProtocolEx.Backup;
using WCClient.Code.ProtocolEx.Config;
using WCClient.Code.Tools;
using WCClient.Code.Tools.DB;

namespace WCClient.Code.JSObjects
{
    public partial class JsDouyinObject : JSObject
	{
		/// <summary>
		/// 关键词自动回复：保存关键词
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateKeyWordReply(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			// A null or empty argument list ends the call silently, and the page receives no
			// callback.
			if (e.Arguments == null)
			{
				return;
			}
			if (((object[])e.Arguments).Length == 0)
			{
				return;
			}
			// The first argument is parsed as a flat JSON object with string values. Keys read
			// below that are absent make the Dictionary indexer throw KeyNotFoundException when
			// the delegate evaluates them.
			Dictionary<string, string> pams = JsonConvert.DeserializeObject<Dictionary<string, string>>(((object[])e.Arguments)[0].ToString());
			// The parsed pams dictionary is captured by the delegate, so the Backup call and the
			// script reply both happen inside Run.
			this.Run(delegate
			{
                // An empty url skips the Backup call, so nothing is sent back to the page.
                if (pams["url"] != "")
				{
					// Sixteen string fields are passed positionally, so their order must match
					// AddOrUpdateTiktokKeyWordInfo's parameter list.
					JObject keywordJobj = Config.Backup.AddOrUpdateTiktokKeyWordInfo(pams["OrderID"], pams["IsValid"], pams["url"], pams["Key"], pams["ReplyType"], pams["ReplyText"], pams["ReplyPic"], pams["ReplyEffect"], pams["Ggen"], pams["Ghui"], pams["Gzhan"], pams["Guan"], pams["IS_GZ"], pams["IS_GH"], pams["IS_GZH"], pams["IS_GU"]);
					if (keywordJobj != null)
					{
						// The result JSON is spliced into script text as an object literal. For
						// example, DYHost "h" and LoginId "a" give "var item = { Host: 'h',
						// account:'a', result: {...} }". onUpdateOrder is called only if the page
						// defines it as a function.
						base.ExecJs(string.Concat(new string[]
						{
							"var item = { Host: '",
							Config.DYHost,
							"', account:'",
							Config.LoginId,
							"', result: "+keywordJobj.ToString()+" }; if(typeof(window.onUpdateOrder) == \"function\"){onUpdateOrder(item);};"
						}), 0, 0);
					}
				}
			});
		}

		/// <summary>
		/// 关键词自动回复：删除关键词
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DelKeyWordReply(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			if (e.Arguments == null)
			{
				return;
			}
			if (((object[])e.Arguments).Length == 0)
			{
				return;
			}
			Dictionary<string, string> pams = JsonConvert.DeserializeObject<Dictionary<string, string>>(((object[])e.Arguments)[0].ToString());
			this.Run(delegate
			{
                if (pams["url"] != "")
				{
                    // Deletion uses only the ID and url fields, with ID passed first.
                    JObject keywordJobj = Config.Backup.DelokTiktokKeyWordInfo(pams["ID"], pams["url"]);
					if (keywordJobj != null)
					{
						base.ExecJs(string.Concat(new string[]
						{
							"var item = { Host: '",
							Config.DYHost,
							"', account:'",
							Config.LoginId,
							"', result: "+keywordJobj.ToString()+" }; if(typeof(window.onUpdateOrder) == \"function\"){onUpdateOrder(item);};"
						}), 0, 0);
					}
				}
			});
		}

		/// <summary>
		/// 初始化关键词
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InitKeyword(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			if (e.Arguments == null)
			{
				return;
			}
			if (((object[])e.Arguments).Length == 0)
			{
				return;
			}
			Dictionary<string, string> pams = JsonConvert.DeserializeObject<Dictionary<string, string>>(((object[])e.Arguments)[0].ToString());
			this.Run(delegate
			{
                if (pams["url"] != "")
				{
                    // UserID comes before url here, while InitCard passes url first.
                    JObject keywordJobj = Config.Backup.TiktokKeyWordDefault(pams["UserID"], pams["url"],pams["ShopID"],pams["ShopName"]);
					if (keywordJobj != null)
					{
						base.ExecJs(string.Concat(new string[]
						{
							"var item = { Host: '",
							Config.DYHost,
							"', account:'",
							Config.LoginId,
							"', result: "+keywordJobj.ToString()+" }; if(typeof(window.onUpdateOrder) == \"function\"){onUpdateOrder(item);};"
						}), 0, 0);
					}
				}
			});
		}

		/// <summary>
		/// 获取已安装的卡片
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetUsedCard(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			if (e.Arguments == null)
			{
				return;
			}
			if (((object[])e.Arguments).Length == 0)
			{
				return;
			}
			Dictionary<string, string> pams = JsonConvert.DeserializeObject<Dictionary<string, string>>(((object[])e.Arguments)[0].ToString());
			this.Run(delegate
			{
				// Without a usedCard key, the method argument stays "list".
				bool has2 = pams.ContainsKey("usedCard");
				string method = "list";
				if (has2)
				{
					// The value is serialized again as JSON, so a string x is passed as "x" with
					// the quote characters included.
					method = JsonConvert.SerializeObject(pams["usedCard"]);
				}
				if (pams["url"] != "")
				{
                    JObject usedCardJobj = Config.Backup.GetUsedAccountCardListTiktok(pams["url"], method);
					if (usedCardJobj != null)
					{
						base.ExecJs(string.Concat(new string[]
						{
							"var item = { Host: '",
							Config.DYHost,
							"', account:'",
							Config.LoginId,
							"', result: "+usedCardJobj.ToString()+" }; if(typeof(window.onUpdateOrder) == \"function\"){onUpdateOrder(item);};"
						}), 0, 0);
					}
				}
			});
		}

		/// <summary>
		/// 获取卡片消息回复列表
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetMsgCard(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			if (e.Arguments == null)
			{
				return;
			}
			if (((object[])e.Arguments).Length == 0)
			{
				return;
			}
			Dictionary<string, string> pams = JsonConvert.DeserializeObject<Dictionary<string, string>>(((object[])e.Arguments)[0].ToString());
			this.Run(delegate
			{
                if (pams["url"] != "")
				{
                    // Ghui, Gzhan and Guan are passed as given; the other fields in pams are
                    // ignored.
                    JObject msgCardJobj = Config.Backup.GetTiktokCardMsgList(pams["url"], pams["Ghui"], pams["Gzhan"], pams["Guan"]);
					if (msgCardJobj != null)
					{
						base.ExecJs(string.Concat(new string[]
						{
							"var item = { Host: '",
							Config.DYHost,
							"', account:'",
							Config.LoginId,
							"', result: "+msgCardJobj.ToString()+" }; if(typeof(window.onUpdateOrder) == \"function\"){onUpdateOrder(item);};"
						}), 0, 0);
					}
				}
			});
		}

		/// <summary>
		/// 卡片自动回复——初始化填充
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InitCard(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			if (e.Arguments == null)
			{
				return;
			}
			if (((object[])e.Arguments).Length == 0)
			{
				return;
			}
			Dictionary<string, string> pams = JsonConvert.DeserializeObject<Dictionary<string, string>>(((object[])e.Arguments)[0].ToString());
			this.Run(delegate
			{
                if (pams["url"] != "")
				{
                    // Card initialization passes url first, then UserID, ShopID and ShopName.
                    JObject initJobj = Config.Backup.TiktokCardReplyDefaultInit(pams["url"], pams["UserID"], pams["ShopID"], pams["ShopName"]);
					if (initJobj != null)
					{
						base.ExecJs(string.Concat(new string[]
						{
							"var item = { Host: '",
							Config.DYHost,
							"', account:'",
							Config.LoginId,
							"', result: "+initJobj.ToString()+" }; if(typeof(window.onUpdateOrder) == \"function\"){onUpdateOrder(item);};"
						}), 0, 0);
					}
				}
			});
		}

		/// <summary>
		/// 卡片消息回复——新增或者修改
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddOrUpdateMsgCard(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			if (e.Arguments == null)
			{
				return;
			}
			if (((object[])e.Arguments).Length == 0)
			{
				return;
			}
			Dictionary<string, string> pams = JsonConvert.DeserializeObject<Dictionary<string, string>>(((object[])e.Arguments)[0].ToString());
			this.Run(delegate
			{
				if (pams["url"] != "")
				{
                    // This takes the same reply fields as UpdateKeyWordReply, but CardID and
                    // MessageID replace OrderID, and url is passed first.
                    JObject msgCardJobj = Config.Backup.AddOrUpdateMsgCardTiktok(pams["url"], pams["IsValid"], pams["CardID"], pams["MessageID"], pams["ReplyType"], pams["ReplyText"], pams["ReplyPic"], pams["ReplyEffect"], pams["Ggen"], pams["Ghui"], pams["Gzhan"], pams["Guan"], pams["IS_GZ"], pams["IS_GH"], pams["IS_GZH"], pams["IS_GU"]);
					if (msgCardJobj != null)
					{
						base.ExecJs(string.Concat(new string[]
						{
							"var item = { Host: '",
							Config.DYHost,
							"', account:'",
							Config.LoginId,
							"', result: "+msgCardJobj.ToString()+" }; if(typeof(window.onUpdateOrder) == \"function\"){onUpdateOrder(item);};"
						}), 0, 0);
					}
				}
			});
		}

		/// <summary>
		/// 删除卡片回复消息
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DelMsgCard(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			if (e.Arguments == null)
			{
				return;
			}
			if (((object[])e.Arguments).Length == 0)
			{
				return;
			}
			Dictionary<string, string> pams = JsonConvert.DeserializeObject<Dictionary<string, string>>(((object[])e.Arguments)[0].ToString());
			this.Run(delegate
			{
                if (pams["url"] != "")
				{
                    // url comes before ID here, which is the reverse of DelKeyWordReply.
                    JObject msgCardJobj = Config.Backup.DelMsgCardTiktok(pams["url"], pams["ID"]);
					if (msgCardJobj != null)
					{
						base.ExecJs(string.Concat(new string[]
						{
							"var item = { Host: '",
							Config.DYHost,
							"', account:'",
							Config.LoginId,
							"', result: "+msgCardJobj.ToString()+" }; if(typeof(window.onUpdateOrder) == \"function\"){onUpdateOrder(item);};"
						}), 0, 0);
					}
				}
			});
		}

		/// <summary>
		/// 上传卡片封面
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UploadCardImage(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			if (e.Arguments == null)
			{
				return;
			}
			if (((object[])e.Arguments).Length == 0)
			{
				return;
			}
			Dictionary<string, string> pams = JsonConvert.DeserializeObject<Dictionary<string, string>>(((object[])e.Arguments)[0].ToString());
			// The dialog runs synchronously before Run, so a cancelled pick or a rejected image
			// ends the call before any upload starts.
			string filename = "";
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.AddExtension = true;
			openFileDialog.CheckFileExists = true;
			openFileDialog.Multiselect = false;
			if (openFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			filename = openFileDialog.FileName;
			// Bitmap decodes the chosen file. Either side above 1500 pixels rejects it; for
			// example, 1600x800 fails and 1500x1500 passes.
			Image image = new Bitmap(filename);
			if (image.Height > 1500 || image.Width > 1500)
			{
				System.Windows.Forms.MessageBox.Show("图片尺寸过大，请小于1500像素!");
				return;
			}
			FileInfo info = new FileInfo(filename);
			// The file's byte length is compared with Config.Pic_Size_Max; the message shown names
			// 2MB as the limit.
			if (info.Length > (long)Config.Pic_Size_Max)
			{
				System.Windows.Forms.MessageBox.Show("文件过大，请小于2MB!");
				return;
			}

			this.Run(delegate
			{
                if (pams["url"] != "")
				{
                    // UploadDouyinFile runs inside the delegate on the captured filename, and its
                    // return value is the second argument to UpLoadCardImageFiletikok.
                    JObject uploadCardImageJobj = Config.Backup.UpLoadCardImageFiletikok(pams["url"], this.UploadDouyinFile(filename));
					if (uploadCardImageJobj != null)
					{
						this.ExecJs(string.Concat(new string[]
						{
							"var item = { Host: '",
							Config.DYHost,
							"', account:'",
							Config.LoginId,
							"', result: "+uploadCardImageJobj.ToString()+" }; if(typeof(window.onUpdateOrder) == \"function\"){onUpdateOrder(item);};"
						}), 0, 0);
					}
				}
			});
		}

		/// <summary>
		/// 校验抖店登录
		/// </summary>
		/// <param name="signum">登录标识</param>
		/// <param name="host">请求地址</param>
		/// <returns>校验结果</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string CheckUserTiktok(string signum, string host)
		{
			// The method returns an empty string unless the reply parses and carries an ISOPEN
			// key.
			string result = string.Empty;
			try
			{
				Dictionary<string, string> reqData = new Dictionary<string, string>();
				reqData["signum"] = signum;
				string reqRet = Config.Backup.DoYinHttpRequest("OpenLike_CheckLogin", reqData, host);
				// retOK is true whenever the reply text differs from the literal "IsSuccess", so
				// only that exact text skips parsing.
				bool retOK = string.Compare("IsSuccess", reqRet) != 0;
				if (retOK)
				{
					JObject jData = JsonConvert.DeserializeObject(reqRet) as JObject;
					// The presence of ISOPEN is the gate, but the value returned is the IsValid
					// field, converted with ToString.
					if (jData.GetValue("ISOPEN") != null)
					{
						result = jData.GetValue("IsValid").ToString();
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged under "check login" and the empty result is returned.
				Log.e("check login", ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Sends the login check without data or host, and reports the result to the page's
		/// TiktokIsCheckLogin function on Config.Backup's UI thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CheckTiktokLogin()
		{
			try
			{
				bool success = false;
				// The request is sent with null data and an empty host, unlike CheckUserTiktok,
				// which passes signum and a host.
				string retContent = Config.Backup.DoYinHttpRequest("OpenLike_CheckLogin", null, "");
				JObject jData = JsonConvert.DeserializeObject(retContent) as JObject;
				// The service counts as open when the ISOPEN key is present at all, whatever its
				// value.
				bool ret_open = jData.GetValue("ISOPEN") != null;
				if (ret_open == true)
				{
					success = true;
				}
				// Invoke marshals the script call onto the thread that owns Config.Backup. When
				// its handle is not yet created or it is disposed, nothing is reported.
				if (Config.Backup.IsHandleCreated && !Config.Backup.IsDisposed)
				{
					Config.Backup.Invoke(new Action(delegate
					{
						if (success == true)
						{
							// The first argument is always "True" from bool.ToString. Status,
							// AgentInfo, Begdate and Enddate follow, each inserted raw between
							// single quotes.
							this.ExecJs(string.Concat(new string[] { "TiktokIsCheckLogin('", true.ToString(), "','", jData.GetValue("Status").ToString(), "','", jData.GetValue("AgentInfo").ToString(), "','", jData.GetValue("Begdate").ToString(), "','", jData.GetValue("Enddate").ToString(), "');" }), 0, 0);
						}
						else
						{
							// Without ISOPEN, the page gets "Lose" as the status and a
							// not-activated message in place of the agent details.
							this.ExecJs(string.Concat(new string[] { "TiktokIsCheckLogin('", true.ToString(), "','Lose','未开通抖店服务');" }), 0, 0);
						}
					}));
				}
			}
			catch (Exception ex)
			{
				// Errors, including a reply that does not parse, are logged under "is douyinlogin
				// err", and the page is not called.
				Log.e("is douyinlogin err", ex.ToString());
			}
        }
	}
}
