/*
 * Uploads chat files and images to the upload service one by one, and asks the session service to
 * open or check a session. Each call sends its parameters with the configured account and a tick
 * value on the query string. Images may first be converted, shrunk or recompressed, and large
 * non-image files are sent in chunks. Both methods report their result to a callback, which is
 * posted to the UI thread through BeginInvoke.
 */
using System;
using Net.HtmlUI;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Newtonsoft.Json;
using WCClient.Code.Models;
using WCClient.Code.Common.Chrome;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.HandlerUI;
using WCClient.Code;
using WCClient.Code.HandlerData;
using WCClient.Chrome;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		#region 上传统一方法

		/// <summary>
		/// 上传统一方法
		/// </summary>
		private void UploadFiles(SessionItem session, string[] uploads, string visitorid, Action<bool> onCompleted)
		{
			try
			{
				// Stays false for an empty uploads array, and ends true only if every file was
				// uploaded, because the loop stops at the first failure.
				bool success = false;
				JObject jobj = null;
				foreach (string upload in uploads)
				{
					string filename = upload;
					bool isimage = CheckData.IsImage(Path.GetExtension(filename).ToLower());
					FileInfo fi = new FileInfo(filename);

					Dictionary<string, string> para = new Dictionary<string, string>();
					// Each file gets its own parameter set with a new uuid.
					para.Add("uuid", StringHelper.GetGuidLongString());
					para.Add("sessionid", session.sessionid.ToString());
					para.Add("visitorid", visitorid);
					para.Add("accessway", session.accessway.ToString());

					string upservice = WCClient.Code.Config.ServerURL + "UploadService.ashx?t=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;
					string url = string.Empty;

					if (isimage)
					{
						if (fi.Extension.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
						{
							// For example, "Photo.BMP" becomes "photo.jpg" in the cache image
							// folder.
							string tofilename = Path.Combine(WCClient.Code.Config.CacheImageDir, fi.Name.ToLower().Replace(".bmp", "") + ".jpg");
							bool saveok = CImageLibrary.SaveBmpToJpg(filename, tofilename);
							if (!saveok)
							{
								// Returning here skips onCompleted, so the caller gets no result.
								return;
							}

							filename = tofilename;
							fi = new FileInfo(filename);
							if (fi.Length > WCClient.Code.Config.Send_Pic_Size_Max)
							{
								if (this.IsHandleCreated && !this.IsDisposed)
								{
									this.BeginInvoke(new Action(this.ShowFileTooLarge));
								}
								return;
							}
						}

						Size size = CImageLibrary.GetImageSize(filename);
						// For example, a 2000x900 image counts as oversize when accessway is 10,
						// whatever its byte size.
						bool oversize = session.accessway == 10 && (size.Width > 1500 || size.Height > 1500);

						if (fi.Length > WCClient.Code.Config.Pic_Normal_Size_Max || oversize)
						{
							byte[] bs = null;
							// Very large or oversize images become an 800x1024 thumbnail. Those
							// only above the normal limit are recompressed at quality 50.
							if (fi.Length > WCClient.Code.Config.Pic_Size_Max || oversize)
							{
								bs = CImageLibrary.GetThumbnail(filename, 800, 1024);
							}
							else
							{
								bs = CImageLibrary.CompressToBytes(filename, 50L);
							}
							url = WCClient.Code.RequestCommon.HttpGetData(upservice, "uploadimage", bs, filename, para);
						}
						else
						{
							url = WCClient.Code.RequestCommon.HttpGetData(upservice, "uploadimage", filename, para);
						}
					}
					else
					{
						// 3145728 bytes is 3 MB, and larger non-image files go through the chunked
						// sender.
						if (fi.Length > 3145728L)
						{
							url = WCClient.Code.RequestCommon.HttpChunkSendFile(upservice, "upload", filename, para);
						}
						else
						{
							url = WCClient.Code.RequestCommon.HttpGetData(upservice, "uploadfile", filename, para);
						}
					}

					// An empty reply or an error flag stops the loop, so the remaining files are
					// not sent.
					if (string.Compare("", url) == 0)
					{
						success = false;
						break;
					}

					jobj = JsonConvert.DeserializeObject(url) as JObject;
					if (CheckData.Check_Bool(jobj["error"]))
					{
						success = false;
						break;
					}

					success = true;
				}

				// The callback runs only while the form handle exists and the form is not
				// disposed.
				if (this.IsHandleCreated && !this.IsDisposed)
				{
					this.BeginInvoke(new Action(() =>
					{
						if (onCompleted != null)
						{
							onCompleted(success);
						}
					}));
				}
			}
			catch (Exception ex)
			{
				// After an exception onCompleted is not called, and the error is only logged.
				LogHelper.Log("UploadFile.Error:" + ex.ToString());
			}
		}
		#endregion

		private void RequestSession(SessionItem session, Action<bool> onCompleted)
		{
			Dictionary<string, string> para = new Dictionary<string, string>();
			para.Add("sessionid", session.sessionid.ToString());
			para.Add("visitorid", session.visitorid);

			string url = WCClient.Code.Config.ServerURL + "SessionService.ashx?t=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;
			string result = WCClient.Code.RequestCommon.HttpGetData(url, "session", para);

			bool success = false;
			JObject jobj = null;
			string msg = string.Empty;

			// Success needs a non-empty reply whose error flag is false.
			if (string.Compare("", result) != 0)
			{
				jobj = JsonConvert.DeserializeObject(result) as JObject;
				if (CheckData.Check_Bool(jobj["error"]))
				{
					msg = Convert.ToString(jobj["msg"]);
					if (string.Compare("", msg) != 0)
					{
						// The server's message is shown from the calling thread, before the
						// callback is posted.
						this.ShowSessionMessage(session.sessionid, msg);
					}
				}
				else
				{
					success = true;
				}
			}

			if (this.IsHandleCreated && !this.IsDisposed)
			{
				this.BeginInvoke(new Action(() =>
				{
					if (onCompleted != null)
					{
						onCompleted(success);
					}
				}));
			}
		}
	}
}
