/*
 * Handles chat-screen actions that the HTML page calls on the main form: saving a visitor's custom
 * info column, opening a download, sending images or files, inviting a rating and opening an
 * internal chat. Most methods check their input or the cached session for the visitor on the
 * calling thread. They then hand the network work to a delegate started with BeginInvoke, so the
 * caller returns before it finishes. Sends branch on the session's DeviceType. Type 10 uploads
 * through FileTransfer and MasterClient, notifies the visitor and other agents, and queues a copy
 * in SendQueue. Any other value goes through managerGroup.SendWeChatMessage. Progress is shown
 * with the page's waitting script and cleared with waitted.
 */
using Net.HtmlUI;
using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.IO;
using WCClient.Code;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 保存资料栏目的数据
        /// </summary>
        /// <param name="data"></param>
        public void SaveCustomInfo(JObject data)
        {
            try
            {
                // A null payload is ignored; visitorid, column and value are always read, while
                // tagact and tagid are read only when tagact is present.
                if (data == null) return;
                string visitorid = (string)data["visitorid"];
                string column = (string)data["column"];
                string value = data["value"].Value<string>();
                string tagact = string.Empty;
                // tagid stays 0 unless the payload carries tagact, and 0 marks the record as new.
                // For example, a payload without tagact gives IsAdd true, Id 0 and an empty
                // TagAct, while tagact with tagid 12 gives IsAdd false and Id 12.
                long tagid = 0L;
                if (data["tagact"] != null)
                {
                    tagact = (string)data["tagact"];
                    // When tagact is present, tagid must be too: casting a missing token to long
                    // throws, and the catch below logs it.
                    tagid = (long)data["tagid"];
                }

                // The save runs on a background delegate, so this method returns before the server
                // call completes, and the catch here only covers reading the payload.
                new System.Action(() => {
                    WCClient.Code.Models.CustomInfo custom = new WCClient.Code.Models.CustomInfo { IsAdd = tagid == 0, Id = tagid, TagValue = value, Column = column, Visitorid = visitorid, TagAct = tagact };
                    int type = this.MasterClient.EditCustomInfo(custom);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { Logger.Error("浏览器客户端数据保存出错：" + ex.ToString()); }
        }

        /// <summary>
        /// Same save as SaveCustomInfo, but for a WeChat contact. The record is sent with Visitorid
        /// "0", plus the UserName and NickName of the WXUser found in managerGroup's chat context.
        /// </summary>
        public void SaveWeChatCustomInfo(JObject data)
        {
            try
            {
                if (data == null) return;
                var visitorid = data["visitorid"].ToString();
                // visitorid carries two parts separated by '|', and "abc|Tom" gives username "abc"
                // and nickname "Tom". An id without '|' makes uu[1] throw, which the catch logs.
                var uu = visitorid.Split('|');
                var username = uu[0];
                var nickname = uu[1];
                var chat = this.managerGroup.GetContext(username);
                if (chat == null) return;

                // The context's wx object must be a WXUser; a missing context or any other type
                // ends the call without saving.
                WCClient.Code.WeiXin.Models.WXUser user = chat.wx as WCClient.Code.WeiXin.Models.WXUser;

                if (user == null) return;

                string column = (string)data["column"];
                string value = data["value"].Value<string>();
                string tagact = string.Empty;
                long tagid = 0L;
                if (data["tagact"] != null)
                {
                    tagact = (string)data["tagact"];
                    tagid = (long)data["tagid"];
                }

                // As in SaveCustomInfo, the server call runs in the background after the payload
                // has been read on the calling thread.
                new System.Action(() =>
                {
                    WCClient.Code.Models.CustomInfo custom = new WCClient.Code.Models.CustomInfo { IsAdd = tagid == 0, Id = tagid, TagValue = value, Column = column, Visitorid = "0", TagAct = tagact, WeChatUserName = user.UserName, WeChatNickName = user.NickName };
                    int type = this.MasterClient.EditCustomInfo(custom);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { Logger.Error("浏览器客户端数据保存出错：" + ex.ToString()); }
        }

        /// <summary>
        /// 打开下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="name"></param>
        /// <param name="accessway"></param>
        public void Download(string url, string name, int accessway)
        {
            try
            {
                // Paths not ending in .do or .jsp are treated as stored file names and wrapped in
                // the web host's download.aspx link, with the encoded display name and the
                // account, session and operator ids. Links ending in .do or .jsp are opened as
                // given, but only when they are absolute http or https URLs.
                if (url.EndsWith(".do", StringComparison.OrdinalIgnoreCase) == false && url.EndsWith(".jsp", StringComparison.OrdinalIgnoreCase) == false)
                    url = $"{Config.WebHost}/download.aspx?file={url}&name={Code.Utilities.Tools.UrlEncode(name)}&aid={WCClient.Code.Config.AccountID}&sid={WCClient.Code.Config.SID}&op={WCClient.Code.Config.OperatorID}";
                else if (IsWebUrl(url) == false)
                {
                    Logger.Error("打开文件出错：" + url);
                    return;
                }
                // Process.Start hands the resulting URL to the shell, which opens it with the
                // default handler.
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex) { Logger.Error("打开文件出错：" + ex.ToString()); }
        }

        /// <summary>
        /// True only for absolute URIs whose scheme is http or https; relative paths, file: and
        /// other schemes return false.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
        /// <summary>
        /// 发送图片
        /// </summary>
        public void SendImage(string visitorid)
        {
            // The session is cached under SESSION_KEY followed by the visitor id, and no entry
            // means the chat has not been taken.
            var session = Code.SessionCacheManager.GetCacheModel<Code.Models.SessionItem>(string.Concat(Code.SessionCacheManager.SESSION_KEY, visitorid), string.Empty);

            if (session == null)
            {
                this.alert("会话未接入或者正在和其他客服通话中！", 2);
                return;
            }
            // When the session already has a first agent (FirstId > 0) and another operator is
            // talking, the call ends without sending or warning.
            if (session.FirstId > 0 && session.TalkingId != Config.OperatorID)
            {
                return;
            }
            var fd = new System.Windows.Forms.OpenFileDialog() { Filter = WCClient.Code.Config.Send_Pic_Filter, Multiselect = true };
            // Cancelling the dialog, or closing it with no file chosen, ends the call.
            if (fd.ShowDialog() != System.Windows.Forms.DialogResult.OK || fd.FileNames.Length == 0)
            {
                return;
            }
            var uploads = fd.FileNames;
            // At most five images per send; choosing six or more shows a warning and sends none.
            if (uploads.Length > 5)
            {
                this.alert("您最多可以选择5张图片进行发送");
                return;
            }
            for (int i = 0; i < uploads.Length; i++)
            {
                var name = uploads[i];
                // Every file is size-checked before any is sent, so one oversized picture cancels
                // the whole batch. The limit is shown in whole megabytes: a limit of 3,145,728
                // bytes divided by 1048576 floors to 3, and 2,621,440 bytes floors to 2.
                if (new System.IO.FileInfo(name).Length > Config.Send_Pic_Size_Max)
                {
                    this.alert($"您上传的图片不能超过{Math.Floor((decimal)Config.Send_Pic_Size_Max / 1048576)}MB！");
                    return;
                }
            }
            // All transfers run on one background delegate, so the dialog's caller is not held
            // while files upload.
            new System.Action(() =>
            {
                this.ExecScript($"waitting('{Code.LanguagePack.Packer.GetLanguageTextByKey(Code.LanguagePack.Constant.SENDINGLBL)}')");
                for (int i = 0; i < uploads.Length; i++)
                {
                    var name = uploads[i];
                    // Device type 10 goes through the upload server; 20 and every other value go
                    // to the WeChat sender.
                    switch (session.DeviceType)
                    {
                        case 10:
                            try
                            {
                                var stream = new System.IO.FileStream(name, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                // The whole file is read into one byte array before upload, and
                                // the length is cast to int for the buffer size.
                                byte[] bytes = new byte[(int)stream.Length];
                                stream.Read(bytes, 0, bytes.Length);
                                stream.Close();
                                //上传
                                var filename = IO.IOHelper.GetUploadName(System.IO.Path.GetExtension(name));

                                using (var client = new Code.FileTransfer())
                                {
                                    // A null or empty path from Upload is treated as a failed
                                    // upload and shown as a top alert on the page.
                                    var filepath = client.Upload(bytes, filename);
                                    if (string.IsNullOrEmpty(filepath) == false)
                                    {
                                        // The uploaded path is sent to the server with this form's
                                        // VisitorID as sender and the talking operator as
                                        // receiver.
                                        this.MasterClient.SendMsg(this.C, out int sendid, new MessageModel() { MessageType = 0, RawMessage = filepath, Sender = this.VisitorID, Receiver = session.TalkingId, Name = Code.Config.CurrentOperator.Name, CreateTime = DateTime.Now.ToTimeStamp() });
                                    }
                                    else
                                    {
                                        this.ExecScript($"topalert('{Code.LanguagePack.Packer.GetLanguageTextByKey(Code.LanguagePack.Constant.PIC_UPLOAD_ERR, "图片上传失败")}')");
                                    }
                                }
                            }
                            catch (Exception ex) { Logger.Error("发送图片Exec：" + ex.ToString()); }

                            // This block runs whether or not the upload above succeeded, because
                            // the first catch only logs. The visitor and other agents are notified
                            // with the local file path, and the progress counter shows, for
                            // example, (2/3) for the second of three files.
                            try
                            {
                                this.ExecScript($"waitting('{Code.LanguagePack.Packer.GetLanguageTextByKey(Code.LanguagePack.Constant.TRANSFERLBL)}({(i + 1)}/{uploads.Length})')");
                                //发送给访客
                                var clientmessage = new MessageModel()
                                {
                                    MessageType = 0,
                                    RawMessage = name,
                                    Direct = "S",
                                    Sender = Code.Config.OperatorID,
                                    Receiver = visitorid,
                                    Name = Code.Config.CurrentOperator.Name,
                                    CreateTime = DateTime.Now.ToTimeStamp(),
                                    RawSender = session.TalkingId
                                };
                                Sockets.NotifyProxy.SendMessageToClient(clientmessage);
                                //发送给其它客服
                                clientmessage.MessageType = 3;
                                // Other agents receive the same message object, re-typed as 3.
                                Sockets.NotifyProxy.SendMessageToSupports(clientmessage);
                            }
                            catch (Exception ex) { Logger.Error("发送图片Invoke：" + ex.ToString()); }

                            //加入队列
                            this.SendQueue.Add(new MessageModel() { MessageType = 0, Direct = "S", Sender = session.TalkingId, Receiver = visitorid, Name = Code.Config.CurrentOperator.Name, RawMessage = name, OrgMessage = name, CreateTime = DateTime.Now.ToTimeStamp() });
                            break;
                        case 20:
                        default:
                            // WeChat sessions pass the local file path; no upload is done here and
                            // no per-file progress is shown.
                            this.managerGroup.SendWeChatMessage(new MessageModel() { MessageType = 0, RawMessage = name, Direct = "S", Sender = Code.Config.OperatorID, Receiver = visitorid, Name = Code.Config.CurrentOperator.Name, CreateTime = DateTime.Now.ToTimeStamp(), RawSender = session.TalkingId });
                            break;
                    }
                }
                // Clearing the waiting overlay is started as one more background delegate after
                // every file has been handled.
                new System.Action(() => { this.ExecScript($"waitted()"); }).BeginInvoke(null, null);
            }).BeginInvoke(null, null);
        }
        /// <summary>
        /// 发送文件
        /// </summary>
        public void SendFile(string visitorid)
        {
            // Same session and current-operator checks as SendImage.
            var session = Code.SessionCacheManager.GetCacheModel<Code.Models.SessionItem>(string.Concat(Code.SessionCacheManager.SESSION_KEY, visitorid), string.Empty);
            OpenFileDialog fd = null;
            if (session == null)
            {
                this.alert("会话未接入或者正在和其他客服通话中！", 2);
                return;
            }
            if (session.FirstId > 0 && session.TalkingId != Config.OperatorID)
            {
                return;
            }
            fd = new OpenFileDialog() { Filter = WCClient.Code.Config.Send_File_Filter, Multiselect = true };
            if (fd.ShowDialog() != DialogResult.OK || fd.FileNames.Length == 0)
            {
                return;
            }
            var uploads = fd.FileNames;
            // Same five-file limit as SendImage, applied to any file type.
            if (uploads.Length > 5)
            {
                this.alert("您最多可以选择5图片文件进行发送");
                return;
            }
            var filename = string.Empty;
            var isimage = false;
            FileInfo fi = null;
            for (var i = 0; i < uploads.Length; i++)
            {
                filename = uploads[i];
                // A file counts as an image when its extension, lower-cased and without the dot,
                // is in GetImageFormats.
                isimage = Code.Utilities.Tools.GetImageFormats().Contains(Path.GetExtension(filename).Replace(".", string.Empty).ToLower());
                fi = new FileInfo(filename);
                // The size limits are checked in turn, and a file can hit more than one. An image
                // or .mp4 must pass its own limit, then every file must still be within
                // Doc_Size_Max. For example, a 9 MB .mp4 with MP4_Size_Max 20 MB and Doc_Size_Max
                // 8 MB is still rejected by the last check.
                if (isimage && fi.Length > WCClient.Code.Config.Send_Pic_Size_Max)
                {
                    this.alert($"上传的图片不能超过{Math.Floor((decimal)Config.Send_Pic_Size_Max / 1048576)}MB！");
                    return;
                }
                if (Path.GetExtension(filename).ToLower() == ".mp4" && fi.Length > WCClient.Code.Config.MP4_Size_Max)
                {
                    this.alert($"上传的视频不能超过{Math.Floor((decimal)WCClient.Code.Config.MP4_Size_Max / 1048576)}MB");
                    return;
                }
                if (fi.Length > WCClient.Code.Config.Doc_Size_Max)
                {
                    this.alert($"上传的文件不能超过{Math.Floor((decimal)WCClient.Code.Config.Doc_Size_Max / 1048576)}MB");
                    return;
                }
            }
            // Transfers run on one background delegate, with i shared by the loop and the progress
            // text.
            new System.Action(() =>
            {
                var i = 0;
                this.ExecScript($"waitting('{Code.LanguagePack.Packer.GetLanguageTextByKey(Code.LanguagePack.Constant.SENDINGLBL)}')");
                for (; i < uploads.Length; i++)
                {
                    filename = uploads[i];
                    fi = new FileInfo(filename);
                    // isimage and fi are recomputed for each file, because the shared variables
                    // still hold the values of the last file from the check loop.
                    isimage = false;
                    if (Code.Utilities.Tools.GetImageFormats().Contains(Path.GetExtension(filename).Replace(".", string.Empty).ToLower()))
                    {
                        isimage = true;
                    }
                    switch (session.DeviceType)
                    {
                        case 10:
                            try
                            {
                                this.ExecScript($"waitting('{Code.LanguagePack.Packer.GetLanguageTextByKey(Code.LanguagePack.Constant.TRANSFERLBL)}({(i + 1)}/{uploads.Length})')");
                                var stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                                byte[] bytes = new byte[(int)stream.Length];
                                stream.Read(bytes, 0, bytes.Length);
                                stream.Close();
                                //上传

                                var uploadname = IO.IOHelper.GetUploadName(System.IO.Path.GetExtension(filename));
                                using (var client = new Code.FileTransfer())
                                {
                                    var filepath = client.Upload(bytes, uploadname);
                                    if (string.IsNullOrEmpty(filepath) == false)
                                    {
                                        // Images go to the server as type 0 and other files as
                                        // type 2, with the original file name in Attach. A return
                                        // value of 4 shows a success alert.
                                        int type = this.MasterClient.SendMsg(this.C, out int sendid, new MessageModel() { MessageType = isimage ? 0 : 2, RawMessage = filepath, Attach = fi.Name, Sender = this.VisitorID, Receiver = session.TalkingId, Name = Code.Config.CurrentOperator.Name, CreateTime = DateTime.Now.ToTimeStamp() });
                                        if (type == 4)
                                        {
                                            base.alert("发送成功");
                                        }
                                    }
                                    else
                                    {
                                        // A failed upload shows the page's top alert and a
                                        // translated busy notice, then falls through to the
                                        // notifications below.
                                        this.ExecScript($"topalert('{Code.LanguagePack.Packer.GetLanguageTextByKey(Code.LanguagePack.Constant.FILE_UPLOAD_ERR, "文件上传失败")}')");
                                        this.Alert(this.TranslateMessage.GetDefinition("服务器繁忙"), 2);
                                    }
                                    this.ExecScript($"waitting('{Code.LanguagePack.Packer.GetLanguageTextByKey(Code.LanguagePack.Constant.TRANSFERLBL)}({(i + 1)}/{uploads.Length})')");
                                }

                                //发送给访客
                                var clientmessage = new MessageModel()
                                {
                                    MessageType = isimage ? 0 : 2,
                                    RawMessage = filename,
                                    Direct = "S",
                                    Sender = Code.Config.OperatorID,
                                    Receiver = visitorid,
                                    Name = Code.Config.CurrentOperator.Name,
                                    CreateTime = DateTime.Now.ToTimeStamp(),
                                    RawSender = session.TalkingId
                                };
                                Sockets.NotifyProxy.SendMessageToClient(clientmessage);
                                //发送给其它客服
                                clientmessage.MessageType = isimage ? 3 : 5;
                                // Other agents get type 3 for an image and 5 for a file, while the
                                // queued copy below uses 1 and 3.
                                Sockets.NotifyProxy.SendMessageToSupports(clientmessage);

                                //加入队列
                                this.SendQueue.Add(new MessageModel() { MessageType = isimage ? 1 : 3, Direct = "S", Sender = session.TalkingId, Receiver = visitorid, Name = Code.Config.CurrentOperator.Name, RawMessage = filename, Attach = fi.Name, OrgMessage = filename, CreateTime = DateTime.Now.ToTimeStamp() });
                            }
                            catch (Exception ex) { Logger.Error("发送文件出错Exec：" + ex.ToString()); }
                            break;
                        case 20:
                        default:
                            // On the WeChat path, progress is shown and the local path is passed
                            // with the file name in Attach.
                            this.ExecScript($"waitting('{Code.LanguagePack.Packer.GetLanguageTextByKey(Code.LanguagePack.Constant.TRANSFERLBL)}({(i + 1)}/{uploads.Length})')");
                            this.managerGroup.SendWeChatMessage(new MessageModel() { MessageType = isimage ? 0 : 2, RawMessage = filename, Direct = "S", Sender = Code.Config.OperatorID, Receiver = visitorid, Name = Code.Config.CurrentOperator.Name, CreateTime = DateTime.Now.ToTimeStamp(), RawSender = session.TalkingId, Attach = fi.Name });
                            break;
                    }
                }
                // The waiting overlay is cleared once, after the last file.
                new System.Action(() => { this.ExecScript($"waitted()"); }).BeginInvoke(null, null);
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// 发送评价
        /// </summary>
        public void InviteScore(string visitorid)
        {
            try
            {
                // The same session cache is read; without an entry, the invite is refused with a
                // warning.
                var session = Code.SessionCacheManager.GetCacheModel<Code.Models.SessionItem>($"{Code.SessionCacheManager.SESSION_KEY}{visitorid}", string.Empty);
                if (session == null)
                {
                    this.alert("会话未接入或为离线质询会话！", 2);
                    return;
                }
                new System.Action(() => {
                    // The invite is a type 9 message to session.Id whose text is "go:" plus the
                    // invite page link for this site and visitor, tagged with a new trace id.
                    this.MasterClient.SendMsg(this.C, out int sendid, new MessageModel() { MessageType = 9, Sender = Code.Config.OperatorID, Receiver = session.Id, Direct = "S", Message = $"go:{Config.WebHost}/invite.aspx?sid={Config.SID}&visitorid={visitorid}", Name = Code.Config.CurrentOperator.Name, TraceId = Sockets.BaseSocket.GenerateTraceId(), CreateTime = DateTime.Now.ToTimeStamp() });
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { Logger.Error("邀请评价出错：" + ex.ToString()); }
        }

        /// <summary>
        /// 开启内部沟通
        /// </summary>
        /// <param name="receiver"></param>
        public void StartInnerChat(long receiver)
        {
            try
            {
                new System.Action(() => {
                    // The inner chat is keyed by "op" plus the receiver id, so receiver 42 gives
                    // "op42".
                    int type = this.managerGroup.DoScreenChat($"op{receiver}", "内部信", receiver, Code.ChatType.InnerChat, new { });
                    // A result of -1 opens that chat screen on another background delegate; every
                    // other value shows the translated 'conversation ended' notice.
                    switch (type)
                    {
                        case -1:
                            new System.Action(() => { this.OpenScreenChat($"op{receiver}"); }).BeginInvoke(null, null);
                            break;
                        default:
                            this.Alert(this.TranslateMessage.GetDefinition("会话已结束"), 3);
                            break;
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { Logger.Error("开启内部沟通出错：" + ex.ToString()); }
        }
    }
}
