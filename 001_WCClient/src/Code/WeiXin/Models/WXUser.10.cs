/*
 * Sends automatic replies for a chat whose account is listed for proxying. ProcessMessage only
 * continues when the chat user has group members, the message kind is 1, and the pipe-separated
 * proxy list holds the key built from the logged-in account's nickname and the chat's display
 * name. Text messages then go to keyword replies, and type 10000 system messages with the marker
 * text go to a greeting. Both paths build a new WXMsg from the logged-in account to the chat user,
 * notify the owner's ChatService when one is registered, and send through User. A keyword reply
 * that names a file is fetched, converted to JPEG if needed and thumbnailed first.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Code.WeiXin.Models
{
    public partial class WXUser
    {
        private sealed partial class MessageHandler
        {
            internal void ProcessMessage()
            {
                if (User.GroupMembers.Count == 0 || msg.Kind != 1)
                {
                    return;
                }
                // RemoveEmptyEntries makes an empty or all-separator setting yield no ids, so
                // nothing is proxied.
                string[] ids = Config.ChatProxyWxIds.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (ids.Length == 0 || Array.IndexOf(ids, string.Concat(context.me.NickName, "", User.ShowName)) == -1)
                {
                    return;
                }
                if (msg.Kind == 1 && msg.MsgType == 1)
                {
                    this.ReplyKeyword();
                }
                else if (msg.MsgType == 10000 && msg.Text.IndexOf("你已添加") > -1)
                {
                    this.SendGreeting();
                }
            }

            private void ReplyKeyword()
            {
                string text = string.Empty;
                // text stays empty unless the pattern matches; only then is the message cleaned
                // into the text used for keyword matching.
                Match match = Regex.Match(msg.Text, "", RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    text = Regex.Replace(msg.Text, "", "", RegexOptions.IgnoreCase);
                    text = text.Replace("", "");
                }
                // The reply feature must be switched on with value 1 and have at least one
                // configured item.
                if (msg.MsgType != 1 || Config.GroupReplyEnabled != 1 || Config.GroupReplyList == null || Config.GroupReplyList.Count == 0)
                {
                    return;
                }
                string reply = string.Empty;
                foreach (GroupReplyItem item in Config.GroupReplyList)
                {
                    string[] keywords = item.Keywords.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (keywords.Length == 0)
                    {
                        continue;
                    }
                    // The break leaves only this keyword loop, so if a later item also matches, it
                    // overwrites reply and the last matching item wins.
                    foreach (string keyword in keywords)
                    {
                        // Mode 1 is a substring test and any other mode needs equality: for text
                        // "price list please" and keyword "price", mode 1 matches but mode 0 does
                        // not.
                        bool matched = Config.GroupReplyMatchMode == 1
                            ? text.IndexOf(keyword) > -1
                            : string.Compare(text, keyword) == 0;
                        if (matched)
                        {
                            reply = item.Content;
                            break;
                        }
                    }
                }
                if (string.IsNullOrEmpty(reply))
                {
                    return;
                }

                WXMsg msg2 = new WXMsg();
                msg2.FromUserName = context.me.UserName;
                msg2.IsSendByPhone = false;
                msg2.ToUserName = User.UserName;
                msg2.MsgType = 1;
                msg2.CreateTime = DateTime.Now;
                // The tick count gives a local id that differs between replies sent at different
                // moments.
                msg2.LocalID = DateTime.Now.Ticks.ToString();
                msg2.Status = 0;
                msg2.Text = reply;
                string file = string.Empty;
                // File replies become type 3 messages whose file name is derived from the reply
                // text.
                if (GlobalHelper.IsFileContent(msg2.Text))
                {
                    msg2.MsgType = 3;
                    string name = msg2.Text.Replace("", "");
                    file = GlobalHelper.DownloadPath;
                    if (!Directory.Exists(file))
                    {
                        Directory.CreateDirectory(file);
                    }
                    file = Path.Combine(file, name);
                    // A file already in the download folder is reused; a failed download is logged
                    // and the whole reply is dropped.
                    if (!File.Exists(file))
                    {
                        string url = string.Concat(new string[] { Config.ServerURL, "", WeiXinApp.SiteID, "", name });
                        if (!GlobalHelper.DownloadFile(file, url))
                        {
                            GlobalHelper.WriteLog("");
                            return;
                        }
                    }
                    FileInfo info = new FileInfo(file);
                    // The extension test ignores case; any other extension is re-saved as JPEG at
                    // the path with its extension replaced, and later steps use that new file.
                    if (string.Compare("", info.Extension, true) != 0)
                    {
                        Image image = Image.FromFile(file);
                        file = info.FullName.Replace(info.Extension, "");
                        image.Save(file, ImageFormat.Jpeg);
                    }
                    // Re-read so the name and size describe the converted file, not the downloaded
                    // one.
                    info = new FileInfo(file);
                    msg2.FileName = info.Name;
                    msg2.FileSize = info.Length.ToString();
                    string thumbnail;
                    using (Bitmap bitmap = new Bitmap(file))
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // The thumbnail is scaled with 75 as the size argument and stored as
                        // Base64 JPEG text.
                        Image small = GlobalHelper.MakeThumbnail(bitmap, 75);
                        small.Save(stream, ImageFormat.Jpeg);
                        thumbnail = string.Concat("", Convert.ToBase64String(stream.ToArray()));
                    }
                    if (!string.IsNullOrEmpty(thumbnail))
                    {
                        // The image cache is shared, so it is locked, and only the first thumbnail
                        // stored for a file name is kept.
                        lock (GlobalHelper.MsgImages)
                        {
                            if (!GlobalHelper.MsgImages.ContainsKey(name))
                            {
                                GlobalHelper.MsgImages.Add(name, thumbnail);
                            }
                        }
                    }
                }
                // The delay is in seconds and blocks this thread: a setting of 3 waits 3000 ms
                // before sending.
                if (Config.ReplyDelay > 0)
                {
                    Thread.Sleep(Config.ReplyDelay * 1000);
                }
                ChatService service = (ChatService)GlobalService.GetService(User.Owner);
                if (service != null)
                {
                    service.StatusNotify(context.me.UserName, User.UserName);
                }
                // Files go through SendFile with the local path; plain text goes through SendMsg.
                if (msg2.MsgType == 3)
                {
                    User.SendFile(msg2, file);
                }
                else
                {
                    User.SendMsg(msg2, false);
                }
            }

            private void SendGreeting()
            {
                // Greetings need the switch set to 1 and a non-empty template.
                if (Config.GreetedEnabled != 1 || string.IsNullOrEmpty(Config.GreetedText))
                {
                    return;
                }
                WXMsg msg2 = new WXMsg();
                msg2.FromUserName = context.me.UserName;
                msg2.IsSendByPhone = false;
                msg2.ToUserName = User.UserName;
                msg2.MsgType = 1;
                msg2.CreateTime = DateTime.Now;
                msg2.LocalID = DateTime.Now.Ticks.ToString();
                msg2.Status = 0;

                string text = Config.GreetedText;
                string otherName = string.Empty;
                string selfName = string.Empty;
                // The first pattern supplies both names; the fallback gives only the other party's
                // name and takes the account's own display name.
                Match match = Regex.Match(msg.Text, "", RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    selfName = match.Groups[1].Value;
                    otherName = match.Groups[2].Value;
                }
                else
                {
                    match = Regex.Match(msg.Text, "", RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        otherName = match.Groups[1].Value;
                        selfName = context.me.ShowName;
                    }
                }
                // Without both names the greeting is not sent, so no placeholder is left unfilled.
                if (string.IsNullOrEmpty(selfName) || string.IsNullOrEmpty(otherName))
                {
                    return;
                }
                // Each placeholder is replaced by a name, either bare or with added surrounding
                // text.
                text = text.Replace("", otherName)
                    .Replace("", string.Concat("", otherName, ""))
                    .Replace("", selfName)
                    .Replace("", string.Concat("", selfName, ""));
                msg2.Text = text;
                // Only kind 1 messages trigger the status notification before the greeting is
                // sent.
                if (msg.Kind == 1)
                {
                    ChatService service = (ChatService)GlobalService.GetService(User.Owner);
                    if (service != null)
                    {
                        service.StatusNotify(context.me.UserName, User.UserName);
                    }
                }
                User.SendMsg(msg2, false);
            }
        }
    }
}
