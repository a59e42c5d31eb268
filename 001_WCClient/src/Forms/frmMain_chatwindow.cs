/*
 * Part of the main form that handles chat-window actions called from the embedded HTML page:
 * inviting or directly chatting with a visitor, saving custom fields or tag changes for ordinary
 * and WeChat visitors, downloading attachments and picking images to send. Most methods first look
 * up the visitor's SessionItem in SessionCacheManager under Config.Cache_Visitor plus the visitor
 * id. When nothing is cached, they ask the page to load the chat box through $.chatbox.get with
 * type '1' and stop there. Follow-up work is queued with Action.BeginInvoke, so the caller returns
 * before that work runs. Failures are reported through showError with the method name as a prefix,
 * except in SendImage, which has no try block.
 */
#region Imports

using System;
using System.IO;
using System.Net.Cache;
using System.Windows.Forms;
using ChromeUI.Chrome;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Controls;
using WCClient.Library;
using WCClient.Library.Entity;
using WCClient.Library.Helper;
using WCClient.Properties;
using Net.HtmlUI;

#endregion Imports

namespace WCClient.Forms
{
    /// <summary>
    /// 主窗体对象
    /// </summary>
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 邀请访客
        /// </summary>
        public void InviteChat(string visitorid)
        {
            try
            {
                var session = SessionCacheManager.GetCacheModel<SessionItem>(Config.Cache_Visitor + visitorid, "");

                if (session == null)
                {
                    // JsonConvert.ToString with a single-quote delimiter turns the id into an
                    // escaped JavaScript string literal, so a quote inside the id stays inside the
                    // literal; for example ab'c becomes 'ab\'c'.
                    this.ExecuteScript(string.Format(@"$.chatbox.get({0},'1')", JsonConvert.ToString(visitorid, '\'')));
                    return;
                }

                // The delegate runs on a thread-pool thread and EndInvoke is never called, so the
                // surrounding catch only covers the cache lookup and the queuing.
                new Action(() =>
                {
                    this.OpenChatWindow(visitorid);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                showError("InviteChat-> " + ex.ToString());
            }
        }

        /// <summary>
        /// 直接跟访客聊天
        /// </summary>
        public void DirectChat(string visitorid)
        {
            try
            {
                var session = SessionCacheManager.GetCacheModel<SessionItem>(Config.Cache_Visitor + visitorid, "");

                if (session == null)
                {
                    this.ExecuteScript(string.Format(@"$.chatbox.get({0},'1')", JsonConvert.ToString(visitorid, '\'')));
                    return;
                }

                new Action(() =>
                {
                    // The current user becomes the session's proxy before the window is shown and
                    // opened; SendImage returns early for Native and WeChat sessions whose ProxyID
                    // is still 0.
                    session.ProxyID = Config.UserID;
                    this.ShowChatWindow(session);
                    this.OpenChatWindow(visitorid);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                showError("DirectChat-> " + ex.ToString());
            }
        }

        /// <summary>
        /// Passes the visitor id and the numeric value of session.Type to $.chatbox.get; the
        /// doubled braces are literal braces for string.Format, and the script's own try/catch logs
        /// page errors to the console.
        /// </summary>
        private void ShowChatWindow(SessionItem session)
        {
            new Action(() =>
            {
                this.ExecuteScript(
                    string.Format(@"try{{$.chatbox.get({0},'{1}');}}catch(e){{console.log(e)}}",
                    JsonConvert.ToString(session.VisitorID, '\''),
                    Convert.ToInt32(session.Type)));
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// 保存自定义信息
        /// </summary>
        public void SaveCustomInfo(JObject data)
        {
            try
            {
                if (data == null)
                {
                    return;
                }

                string visitorid = (string)data["visitorid"];
                var column = (string)data["column"];
                var value = ((string)data["value"]).value();
                string tagact = string.Empty;
                long tagid = 0L;
                // Tag fields are read only when tagact is present; otherwise tagact stays empty
                // and tagid stays 0.
                if (data["tagact"] != null)
                {
                    tagact = (string)data["tagact"];
                    tagid = data["tagid"].value_l();
                }

                new Action(() =>
                {
                    // A non-empty tagact takes precedence, so column and value are ignored for tag
                    // changes.
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        this.SaveTagAction(visitorid, tagid, tagact);
                    }
                    else
                    {
                        this.SaveCustomInfo(visitorid, column, value);
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                showError("SaveCustomInfo-> " + ex.ToString());
            }
        }

        public void SaveWeChatCustomInfo(JObject data)
        {
            string visitorid = null;

            try
            {
                if (data == null)
                {
                    return;
                }

                // The id is expected as "visitorid|openid"; without a '|' the read of array[1]
                // throws, and the catch below reports it.
                visitorid = data["visitorid"].ToString();

                //parse visitorid and wechat openid.
                string[] array = visitorid.Split(new char[]{'|'});
                visitorid = array[0];
                string openid = array[1];

                // Returns silently when there is no chat context for the visitor or when the
                // handler for the openid is not a WXUser.
                ChatContext chatcontext = ChannelManager.GetChatContextByVisitorId(visitorid);
                if (chatcontext == null)
                {
                    return;
                }

                var wx = chatcontext.GetMessageHandler(openid) as WXUser;
                if (wx == null)
                {
                    return;
                }

                var column = (string)data["column"];
                var value = ((string)data["value"]).value();
                string tagact = string.Empty;
                long tagid = 0L;
                if (data["tagact"] != null)
                {
                    tagact = (string)data["tagact"];
                    tagid = data["tagid"].value_l();
                }

                new Action(() =>
                {
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        this.SaveTagAction(visitorid, tagid, tagact);
                    }
                    else
                    {
                        //微信用户本地标记改变时，服务端下次发来消息时，会反向传回；
                        //当服务与本地不一样时，系统会尝试更新用户信息从而获得服务端最新的信息；所以这里没有必要向微信服务端发送“修改备注名”请求；
                        this.SaveCustomInfo(visitorid, column, value);
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                showError("SaveWeChatCustomInfo-> " + ex.ToString());
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        public void Download(string url, string name, int accessway)
        {
            try
            {
                // A URL that already starts with either service base is used as given; anything
                // else is treated as an attachment reference and expanded into a RequestAttachment
                // URL that carries the decoded name plus the account, SID and operator ids.
                if (!url.StartsWith(AppSettings.SERVICE_URL_RUNTIME, StringComparison.OrdinalIgnoreCase) &&
                            !url.StartsWith(AppSettings.SERVICE_URL_TEST, StringComparison.OrdinalIgnoreCase))
                {
                    url = LocalApi.OperatorAPIURLWEB() + "RequestAttachment/" + url + "?AttachmentName=" + System.Web.HttpUtility.UrlDecode(name)
                        + "&accountid=" + Config.AccountID + "&sid=" + Config.SID + "&operatorid=" + Config.OperatorID;
                }
                CommonAPI.DownFile(url);
            }
            catch (Exception ex)
            {
                showError("Download-> " + ex.ToString());
            }
        }

        public void SendImage(string visitorid)
        {
            var session = SessionCacheManager.GetCacheModel<SessionItem>(Config.Cache_Visitor + visitorid, "");

            if (session == null)
            {
                this.ExecuteScript(string.Format(@"$.chatbox.get({0},'1')", JsonConvert.ToString(visitorid, '\'')));
                return;
            }

            // Native and WeChat sessions with no proxy assigned return here before any file dialog
            // opens.
            if (session.ProxyID == 0 && (session.Type == VisitorType.Native || session.Type == VisitorType.WeChat))
            {
                return;
            }

            var ofd = new OpenFileDialog();
            ofd.Filter = "图片文件|*.jpg;*.jpeg;*.gif;*.png;*.bmp;";
            ofd.Multiselect = true;

            // ShowDialog is modal and runs on the caller's thread; the size checks below run
            // before anything is queued.
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                if (ofd.FileNames.Length > 0)
                {
                    string[] uploads = ofd.FileNames;
                    // Selecting six or more files shows a tip and sends nothing.
                    if (uploads.Length > 5)
                    {
                        this.RunJs(string.Format(@"$.ChatHelp.tip('{0}')", "一次最多只能发送5张图片！"));
                        return;
                    }

                    // Every file is checked against Config.Send_Pic_Size_Max, and the first
                    // oversized file cancels the whole batch.
                    for (int i = 0; i < uploads.Length; i++)
                    {
                        string n = uploads[i];
                        if (new System.IO.FileInfo(n).Length > Config.Send_Pic_Size_Max)
                        {
                            this.RunJs(string.Format(@"$.ChatHelp.tip('{0}')", "发送图片不能大于2M！"));
                            return;
                        }
                    }

                    new Action(() =>
                    {
                        // The chosen paths are stored on the cached session before the page's
                        // ChatHelp.SendImg() is called.
                        session.uploads = uploads;
                        this.ExecuteScript(@"ChatHelp.SendImg();");
                    }).BeginInvoke(null, null);
                }
            }
        }
    }
}
