/*
 * Event handlers on the main Formium window that act on a WeChat conversation, identified by a
 * visitor id, a wxid or a JSON payload. Most first check the cached session or contact and
 * validate user input on the calling thread. The slower work then goes to a delegate started with
 * BeginInvoke, which runs on a thread-pool thread. That work either runs ChromeWindow.FireEvents
 * in the page through ExecJavascript or is forwarded to mainform and its frmcriteria. Each
 * try/catch covers only the synchronous steps, so an exception thrown inside a started delegate is
 * not shown by these MsgBox calls.
 */
using System;
using System.Windows.Forms;
using System.Media;
using System.IO;
using WCClient.Code;
using WCClient.Code.Helper;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.Models;
using WCConversation;
using Newtonsoft.Json;
using WCClient.Code.WeiXin.Services;
using Newtonsoft.Json.Linq;
using ChromeUI;
using WCClient.Code.Memory;
using Net.HtmlUI;
namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 保存微信自定义数据
        /// </summary>
        /// <param name="data"></param>
        public void SaveWeChatCustomInfo(Newtonsoft.Json.Linq.JObject data)
        {
            try
            {
                string tagact = string.Empty;
                if (data == null)
                {
                    return;
                }
                // The "value" entry is expected as "wxid|text": "abc|hi" gives wxid "abc". If
                // "value" is missing, or the value has no '|', the code throws here and the catch
                // below shows the error.
                string info = data["value"].ToString();
                string[] sp = info.Split('|');
                string wxid = sp[0];
                string text = sp[1];
                WXUser wx = null;
                // The contact must be a ChatContext; any other type throws InvalidCastException,
                // which reaches the catch. A null result ends the method silently.
                ChatContext chat = (ChatContext)WeChatContactManager.GetContact(wxid);//聊天对像
                if (chat == null)
                {
                    return;
                }
                wx = chat.WXUser;
                if (wx == null)
                {
                    return;
                }
                string column = (string)data["column"];
                // The saved text comes from the "text" entry, trimmed, not from the part after the
                // pipe. A missing "text" entry throws.
                string value = ((string)data["text"]).Trim();
                tagact = string.Empty;
                long tagid = 0;
                if (data["tagact"] != null)
                {
                    tagact = (string)data["tagact"];
                    // When "tagact" is present, "tagid" must be present too and convertible to
                    // long, or the cast throws.
                    tagid = (long)data["tagid"];
                }
                new System.Action(() =>
                {
                    // Locking the shared WXUser instance keeps two concurrent saves from
                    // interleaving the field writes and the persist.
                    lock (wx)
                    {
                        // The same trimmed value goes into both Compellation and Remark. It is
                        // persisted before the contact cache is updated.
                        wx.Compellation = value;
                        wx.Remark = value;
                        wx.InsertOrUpdate();
                        WeChatContactManager.UpdateContact(wx);
                    }
                    // The contact list is a control, so its refresh is marshalled onto mainform's
                    // UI thread rather than run on this worker thread.
                    this.mainform.BeginInvoke(new System.Action(() =>
                    {
                        if (mainform.lstContact != null)
                        {
                            mainform.lstContact.multiContactManage1.RefreshContactList();//更新主界面的联系人列表头
                        }
                    }));
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                MsgBox.ShowError("微信自定义数据方法出错：" + ex.ToString());
            }
        }
        /// <summary>
        /// 微信下载附件，需判断url双协议的问题
        /// </summary>
        /// <param name="url"></param>
        /// <param name="name"></param>
        public void Download(string url, string name,int accessway)
        {
            try
            {
                // Absolute URLs with file, http or https schemes, compared case-insensitively, are
                // opened as they are. Anything else is treated as a path on the server.
                if (!url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                  && !url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                  && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    // For example, "a/b.doc" becomes RemoteHttp_Base +
                    // "CRM/Download.ashx?path=a/b.doc&flag=…". Only name is URL-encoded; the path
                    // is appended raw.
                    url = Config.RemoteHttp_Base + "CRM/Download.ashx?path=" + url + "&flag=" + Utils.EncodingUrl( name) + "&accountid=" + Config.AccountID
                      + "&sid=" + Config.SID + "&op=" + Config.OperatorID  ;
                }

                Utils.OpenUrl(url);
            }
            catch (Exception ex)
            {
                MsgBox.ShowError("微信下载附件到本地时出错：" + ex.ToString());
            }
        }
        /// <summary>
        /// 微信上发送图片
        /// </summary>
        public void SendImage(string visitorid)
        {
            // Sessions are cached under Keys.WX_Account_ID followed by the visitor id; SendFile
            // and InviteScore use the same key.
            SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(Keys.WX_Account_ID + visitorid, "");
            if (session == null)//如果客户端tab上面的SESSION为空，就需要报错，不允许发消息
            {
                // Invoke shows the error on the form's own thread and waits for it before
                // returning.
                this.Invoke(new System.Action(() =>
                {
                    MsgBox.ShowError("获取不到客户端对像，发送失败！");
                }));
                return;
            }
            // No dialog opens when WX_Login is 0 and SessionType is 0 or 1; the method returns
            // without a message.
            if (session.WX_Login == 0 && (session.SessionType == 0 || session.SessionType == 1))
            {
                return;
            }
            OpenFileDialog fd = new OpenFileDialog();
            fd.Filter = @"图片文件(*.jpg,*.jpeg,*.bmp,*.png,*.gif)|*.jpg;*.jpeg;*.bmp;*.png;*.gif";
            fd.Multiselect = true;
            if (fd.ShowDialog() != DialogResult.OK) return;
            if (fd.FileNames.Length == 0) return;
            string[] paths = fd.FileNames;
            // At most five files per batch. Selecting six rejects the whole batch, and nothing is
            // sent.
            if (paths.Length > 5)
            {
                MsgBox.ShowError("同时发送图片最多支持5张，请重新选择！");
                return;
            }
            // All sizes are checked before anything is sent, so one oversized image aborts the
            // batch.
            for (int i = 0; i < paths.Length; i++)
            {
                string path = paths[i];
                FileInfo fi = new FileInfo(path);
                if (fi.Length > Config.Send_Pic_Size_Max)
                {
                    MsgBox.ShowError("所选择的图片超过了最大限制：" + Config.Send_Pic_Size_Max + "byte");
                    return;
                }
            }
            new System.Action(() =>
            {
                foreach (string path in paths)
                {
                    // The format puts the event key ({1}) before the visitor id ({0}), followed by
                    // the file path. One event is fired per image, in selection order.
                    ExecJavascript(Utils.Format("ChromeWindow.FireEvents(\"{1}\",\"{0}\",\"{2}\")", visitorid, Keys.WX_NOtifyText_MulImg, path), true);
                }
            }).BeginInvoke(null, null);

        }
        /// <summary>
        /// 微信上发送文件
        /// </summary>
        public void SendFile(string visitorid)
        {
            SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(Keys.WX_Account_ID + visitorid, "");
            if (session == null)//如果客户端tab上面的SESSION为空，就需要报错，不允许发消息
            {
                this.Invoke(new System.Action(() =>
                {
                    MsgBox.ShowError("获取不到客户端对像，发送失败！");
                }));
                return;
            }
            if (session.WX_Login == 0 && (session.SessionType == 0 || session.SessionType == 1))
            {
                return;
            }
            OpenFileDialog fd = new OpenFileDialog();
            fd.Filter = comm.AllFileFilter;
            fd.Multiselect = true;
            if (fd.ShowDialog() != DialogResult.OK) return;
            if (fd.FileNames.Length == 0) return;//考虑发送视频时，字节会超标，要处理下
            string[] paths = fd.FileNames;
            if (paths.Length > 5)
            {
                MsgBox.ShowError("同时发送图片最多支持5张，请重新选择！");
                return;
            }
            string filename = string.Empty;
            bool isimage = false;
            FileInfo fi = null;
            // Each file passes up to three checks in order: the image limit if it is an image,
            // then the MP4 limit if it is an MP4, then Doc_Size_Max for every file. An MP4 must
            // therefore fit both the MP4 limit and the document limit.
            for (int i = 0; i < paths.Length; i++)
            {
                filename = paths[i];
                isimage = Utils.IsImageFile(Path.GetExtension(filename).ToLower());
                fi = new FileInfo(filename);
                if (isimage && fi.Length > Config.Send_Pic_Size_Max)
                {
                    // The limit is cast to int for formatting, so only limits that fit in an int
                    // display correctly.
                    MsgBox.ShowError("所选择的图片超过了最大限制：" + OtherHelper.FormatByteSize((int)Config.Send_Pic_Size_Max));
                    return;
                }
                if (Utils.IsMP4File(Path.GetExtension(filename).ToLower()) && fi.Length > Config.MP4_Size_Max)
                {
                    MsgBox.ShowError("所选择的MP4文件超过了最大限制：" + OtherHelper.FormatByteSize((int)Config.MP4_Size_Max));
                    return;
                }
                if (fi.Length > Config.Doc_Size_Max)
                {
                    MsgBox.ShowError("所选择的文件超过了最大限制：" + OtherHelper.FormatByteSize((int)Config.Doc_Size_Max));
                    return;
                }
            }

            new System.Action(() =>
            {
                foreach (string upload in paths)
                {
                    // The worker reuses the filename and isimage locals captured from the method
                    // body instead of declaring new ones.
                    filename = upload;
                    isimage = Utils.IsImageFile(Path.GetExtension(filename).ToLower());
                    // Images are routed to the multi-image event and other files to the multi-file
                    // event. Unlike SendImage, a fourth argument, false, is passed.
                    ExecJavascript(Utils.Format("ChromeWindow.FireEvents(\"{1}\",\"{0}\",\"{2}\",{3})"
                     , visitorid, (isimage ? Keys.WX_NOtifyText_MulImg : Keys.WX_NOtifyText_MulFile), filename, false), true);
                }
            }).BeginInvoke(null, null);

        }
        /// <summary>
        /// 微信事件通知发送微聊_邀评
        /// </summary>
        public void InviteScore(string visitorid)
        {
            try
            {
                // Only the session's existence is checked here; the WX_Login and SessionType test
                // used by SendImage and SendFile is not applied.
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(Keys.WX_Account_ID + visitorid, "");
                if (session == null)//如果客户端tab上面的SESSION为空，就需要报错，不允许发消息
                {
                    this.Invoke(new System.Action(() =>
                    {
                        MsgBox.ShowError("获取不到客户端对像，发送失败！");
                    }));
                    return;
                }
                new System.Action(() =>
                    {
                        ExecJavascript(Utils.Format("ChromeWindow.FireEvents(\"{0}\",\"{1}\")"
                       , visitorid, Keys.WX_NOtifyText_InviteScore), true);
                    }).BeginInvoke(null, null);

            }
            catch (Exception ex)
            {
                MsgBox.ShowError("微信事件方法InviteScore出错：" + ex.ToString());
            }
        }
        public void StartInnerChat(long receiver)
        {
            try
            {
                // StartConversion runs on the worker thread with false as its second argument.
                new System.Action(() =>
                { mainform.StartConversion(receiver, false); }).BeginInvoke(null, null);

            }
            catch (Exception ex)
            {
                MsgBox.ShowError("开启微聊出错：" + ex.ToString());
            }
        }
        public void StartWeChat(JObject data)
        {
            try
            {
                new System.Action(() =>
                {
                    // The "wx" and "tagid" entries are read inside the worker. A missing entry
                    // therefore throws there, outside this catch. This window is passed to
                    // OpenCriteria.
                    this.mainform.frmcriteria.OpenCriteria(data["wx"].ToString(), this,data["tagid"].ToString());
                }).BeginInvoke(null, null);

            }
            catch (Exception ex)
            {
                MsgBox.ShowError("打开微信对象出错：" + ex.ToString());
            }
        }
        /// <summary>
        /// 重发微信信息
        /// </summary>
        /// <param name="session">session对象</param>
        /// <param name="clientmsgid">已经发送出错的消息的msgid</param>
        public void ResendMsg(SessionItem session, string clientmsgid)
        { 
            try
            {
                new System.Action(() =>
                {
                    // Resending is handed to frmcriteria with the session and the failed message's
                    // client id; this method does no checks of its own.
                    mainform.frmcriteria.ResendMsg(session, clientmsgid);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                MsgBox.ShowError("微信事件方法InviteScore出错：" + ex.ToString());
            }
        }
        /// <summary>
        /// 撤销微信信息
        /// </summary>
        /// <param name="session"></param>
        /// <param name="clientmsgid"></param>
        public void UndoMsg(SessionItem session, string clientmsgid)
        {
            try
            {
                new System.Action(() =>
                {
                    // Like ResendMsg, the undo goes straight to frmcriteria on a worker thread,
                    // with no session check here.
                    mainform.frmcriteria.UndoMsg(session, clientmsgid);
                }).BeginInvoke(null, null);

            }
            catch (Exception ex)
            {
                MsgBox.ShowError("微信事件方法InviteScore出错：" + ex.ToString());
            }
        }
    }
}
