/*
 * Handles requests from the hosted page to open or invite a visitor chat, save visitor custom
 * fields or tags, build download links and send images. Most methods first look up the visitor's
 * cached SessionItem under the key "Visitor_" plus the visitor id. When no session is cached, they
 * only run the page's attempt_open_serving script. Slower work such as refreshing visitor info,
 * connecting, tagging and uploading is queued with BeginInvoke, so the caller returns before it
 * finishes. The surrounding catch blocks log errors raised on the calling thread.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Models.Cloud;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.WeiXin.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 邀请会话
        /// <summary>
        /// 邀请会话
        /// </summary>
        /// <param name="visitorid"></param>
        public void InviteChat(string visitorid)
        {
            try
            {
                // JsonConvert.ToString turns the id into a quoted, escaped JavaScript string
                // literal; for example, id abc gives attempt_open_serving("abc");.
                string _jscript = "attempt_open_serving(" + JsonConvert.ToString(visitorid) + ");";
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("Visitor_" + visitorid, "");
                // With no cached session there is nothing to reconnect, so the page is just asked
                // to open serving.
                if (session == null)
                {
                    this.ExecuteScript(_jscript);
                    return;
                }
                // Refreshes the visitor info, then re-reads the cache inside the callback, because
                // the refresh may replace or remove the cached session.
                Action del = delegate
                {
                    Load_Newest_Visitor_Info(visitorid, delegate
                    {
                        session = SessionCacheManager.GetCacheModel<SessionItem>("Visitor_" + visitorid, "");
                        if (session == null)
                            return;
                        // The connection request is sent before the script runs, so the page opens
                        // serving after the reconnect has been issued.
                        NewConnect(new AgentVersionChatConnectRequest { sessionid = session.SessionID, siteid = Config.SITE_ID });
                        this.ExecuteScript(_jscript);
                        // Clears the captured local that the outer method and this callback share.
                        session = null;
                    });
                };
                // BeginInvoke queues the refresh, so InviteChat returns before the connection is
                // made.
                del.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                Logger.WriteErrorLog(string.Format("InviteChat方法出现异常，详细信息：{0}", ex.ToString()));
            }
        }
        #endregion
        #region 单聊会话
        /// <summary>
        /// 邀请单聊会话
        /// </summary>
        /// <param name="visitorid"></param>
        public void DirectChat(string visitorid)
        {
            // Runs the same lookup, refresh, connect and script sequence as InviteChat; only the
            // log text differs.
            try
            {
                string _jscript = "attempt_open_serving(" + JsonConvert.ToString(visitorid) + ");";
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("Visitor_" + visitorid, "");
                if (session == null)
                {
                    this.ExecuteScript(_jscript);
                    return;
                }
                Action del = delegate
                {
                    Load_Newest_Visitor_Info(visitorid, delegate
                    {
                        session = SessionCacheManager.GetCacheModel<SessionItem>("Visitor_" + visitorid, "");
                        if (session == null)
                            return;
                        NewConnect(new AgentVersionChatConnectRequest { sessionid = session.SessionID, siteid = Config.SITE_ID });
                        this.ExecuteScript(_jscript);
                        session = null;
                    });
                };
                // Queued like InviteChat, so this method also returns before the connection is
                // made.
                del.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                Logger.WriteErrorLog(string.Format("DirectChat方法出现异常，详细信息：{0}", ex.ToString()));
            }
        }
        #endregion
        #region 保存客户信息
        /// <summary>
        /// 保存会话
        /// </summary>
        /// <param name="session"></param>
        private void StoreSession(SessionItem session)
        {
            Action del = delegate
            {
                // The assignment runs on the queued delegate, so Session may not be set yet when
                // StoreSession returns.
                this.Session = session;
            };
            del.BeginInvoke(null, null);
        }
        /// <summary>
        /// 保存客户信息
        /// </summary>
        /// <param name="data"></param>
        public void SaveCustomInfo(JObject data)
        {
            try
            {
                if (data == null)
                    return;
                // The payload carries the visitor id in tuuid, the field name in key and a
                // URL-encoded value in value.
                string visitorid = (string)data["tuuid"];
                string column = (string)data["key"];
                string value = ((string)data["value"]).UrlDecode();
                string tagact = string.Empty;
                long tagid = 0L;
                // Tag fields are optional; without tagact, tagact stays empty and tagid stays 0
                // for a plain field save.
                if (data["tagact"] != null)
                {
                    tagact = (string)data["tagact"];
                    tagid = (long)data["tagid"];
                }

                Action del = delegate
                {
                    // Sends the field or tag change for this visitor id and writes the returned
                    // JSON to the info log.
                    Action_Take_Mark(visitorid, tagid, value, tagact, column, delegate(JObject Result)
                    {
                        Logger.WriteInfoLog(Result);
                    });
                };
                del.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                Logger.WriteErrorLog(string.Format("SaveCustomInfo方法出现异常，详细信息：{0}", ex.ToString()));
            }
        }
        #endregion
        #region 保存使用微信引擎的访客的信息
        /// <summary>
        /// 保存使用微信引擎的访客的信息
        /// </summary>
        /// <param name="data"></param>
        public void SaveWeChatCustomInfo(JObject data)
        {
            try
            {
                if (data == null)
                    return;
                // For WeChat visitors tuuid has the form "sessionid|openid"; for example, "s1|o9"
                // gives session s1 and openid o9. Without a '|', indexing pathInfos[1] throws, and
                // the catch logs it.
                string pathInfo = data["tuuid"].ToString();//访客ID
                string[] pathInfos = pathInfo.Split('|');
                string sessionid = pathInfos[0];//会话ID
                string openid = pathInfos[1];//微信用户OpenID
                // The WeChat chat context is cached under the bare session id, with no "Visitor_"
                // prefix.
                ChatContext context = SessionCacheManager.GetCacheModel<ChatContext>(sessionid);
                if (context == null)
                    return;
                // The as cast yields null if the returned object is not a WXUser, which also ends
                // the save.
                WXUser wx = Facade.WeChatFacade.GetWXUserByID(context, openid) as WXUser;
                if (wx == null)
                    return;
                #region 获取属性
                string column = (string)data["key"];
                string value = ((string)data["value"]).UrlDecode();
                string tagact = string.Empty;
                long tagid = 0L;
                if (data["tagact"] != null)
                {
                    tagact = (string)data["tagact"];
                    tagid = (long)data["tagid"];
                }
                #endregion
                #region Action_Take_Mark
                Action del = delegate
                {
                    // The WeChat user's openid is passed where SaveCustomInfo passes the visitor
                    // id.
                    Action_Take_Mark(wx.openid, tagid, value, tagact, column, delegate(JObject Result)
                    {
                        Logger.WriteInfoLog(Result);
                    });
                };
                del.BeginInvoke(null, null);
                #endregion
            }
            catch (Exception ex)
            {
                Logger.WriteErrorLog(string.Format("SaveWeChatCustomInfo方法出现异常，详细信息：{0}", ex.ToString()));
            }
        }
        #endregion
        #region 自定义下载监听
        /// <summary>
        /// 自定义下载监听
        /// </summary>
        /// <param name="url"></param>
        public void Download(string url, string name, int accessway)
        {
            try
            {
                // The values "#" and "javascript:" are compared without regard to case and pass to
                // save unchanged; any other value is treated as a file id.
                if (!string.Equals(url, "#", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(url, "javascript:", StringComparison.OrdinalIgnoreCase))
                {
                    // Builds the file-server download URL from the id, the encoded display name
                    // and the account, SID and operator ids held in Config.
                    url = ServiceUrls.GetFileServer() + "download?id=" + url + "&name=" + UrlCoder.Encode(name) + "&siteid=" + Config.AccountID + "&visitorid=" + Config.SID + "&operatorid=" + Config.OperatorID;
                }
                // save receives either the placeholder value or the full download URL.
                save(url);
            }
            catch (Exception ex)
            {
                Logger.WriteErrorLog(string.Format("Download方法出现异常，详细信息：{0}", ex.ToString()));
            }
        }
        #endregion

        #region 发送图片
        /// <summary>
        /// 发送图片
        /// </summary>
        public void SendImage(string visitorid)
        {
            // Uses the same session lookup as the chat methods; with no cached session the page is
            // asked to open serving and no dialog is shown.
            SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("Visitor_" + visitorid, "");
            if (session == null)
            {
                ExecuteScript(@"attempt_open_serving(" + JsonConvert.ToString(visitorid) + ");");
                return;
            }
            // When Joiner is 0 and Status is 0 or 1, the method returns without a message.
            if (session.Joiner == 0 && (session.Status == 0 || session.Status == 1))
                return;

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = Localization.ImageFilter;
            fileDialog.Multiselect = true;
            if (fileDialog.ShowDialog() != DialogResult.OK)
                return;
            if (fileDialog.FileNames.Length == 0)
                return;
            string[] uploads = fileDialog.FileNames;
            // More than five selected files shows the too-many-images message, and nothing is
            // sent.
            if (uploads.Length > 5)
            {
                ExecuteScript(@"attempt_chat('" + Localization.TooManyImages + "');");
                return;
            }
            // Each file is checked against Config.Send_Pic_Size_Max in bytes; one oversized file
            // cancels the whole batch.
            for (int i = 0; i < uploads.Length; i++)
            {
                var file = uploads[i];
                if (new FileInfo(file).Length > Config.Send_Pic_Size_Max)
                {
                    ExecuteScript(@"attempt_chat('" + Localization.ImageTooLarge + "');");
                    return;
                }
            }

            Action Send_Pic = delegate
            {
                try
                {
                    // The lock on csend_pic lets only one send_pic run at a time, so batches from
                    // repeated clicks go out one after another.
                    lock (csend_pic)
                    {
                        send_pic(session, uploads);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteErrorLog(string.Format("SendImage方法执行Send_Pic委托出现异常，详细信息：{0}", ex.ToString()));
                }
            };
            // The upload runs on the queued delegate, and its own catch logs any send error.
            Send_Pic.BeginInvoke(null, null);
        }
        #endregion
    }
}
