/*
 * Handlers the embedded HTML page calls on the main form. Each one moves its work onto the UI
 * thread with Invoke, finds the chat context for the visitor, and passes the request to the
 * session or user object stored in that context. Results and validation failures go back to the
 * page as script calls on Config.Funtion_AcceptWaitStatus. Exceptions are caught and logged, and
 * Control.Invoke rethrows errors raised inside the delegate, so those are caught too.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using NPOI.XSSF.UserModel;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Pages;
using WCClient.Code.Utilities;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Resources;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Saves one custom field for the visitor served by the form's own web view. The field goes
        /// through the WXSession held in the bridge handle's context, not through a per-visitor
        /// session lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveCustomInfo(JObject data)
        {
            try
            {
                if (data == null)
                {
                    return;
                }
                // A missing "adminid" becomes null here, and Convert.ToInt64 turns a null object
                // into 0 instead of throwing.
                long tagid = Convert.ToInt64(data["adminid"]);
                string visitorid = (string)data["visitorid"];
                string tagact = "";
                // A missing "tagact" is passed on as an empty string rather than null.
                if (data["tagact"] != null)
                {
                    tagact = (string)data["tagact"];
                }
                string column = (string)data["column"];
                string value = (string)data["value"];
                this.Invoke(new Action(() =>
                {
                    // If the bridge handle is not a ChatContext, or its State is not a WXSession,
                    // the cast throws InvalidCastException and the outer catch logs it.
                    ChatContext Server_Context = (ChatContext)this._WCWeb.HtmlUIBridge.Handle;
                    WXSession Server_Session = (WXSession)Server_Context.State;
                    Server_Session.SaveCustomInfo(tagid, visitorid, tagact, column, value);
                }));
            }
            catch (Exception ex)
            {
                NLog.Error(string.Format("{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// The WeChat version of SaveCustomInfo. Here "visitorid" packs a session id and an event
        /// id, and the session is looked up by id instead of taken from the bridge.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveWeChatCustomInfo(JObject data)
        {
            try
            {
                if (data == null)
                {
                    return;
                }
                // For example, "abc|42" gives session "abc" and event "42". A value with no '|'
                // makes session[1] throw IndexOutOfRangeException, and a missing key makes
                // ToString throw NullReferenceException. Both are only logged.
                string j = data["visitorid"].ToString();
                string[] session = j.Split(new char[] { '|' });
                string _sessionid = session[0];
                string _eventid = session[1];
                long tagid = Convert.ToInt64(data["adminid"]);
                string tagact = "";
                bool exist = data["tagact"] != null;
                if (exist)
                {
                    tagact = (string)data["tagact"];
                }
                string column = (string)data["column"];
                string value = (string)data["value"];
                this.Invoke(new Action(() =>
                {
                    // An unknown session, or a State that is not a WXUser, ends the call silently
                    // with nothing saved and nothing reported to the page.
                    ChatContext context = Context.GetSession(_sessionid);
                    if (context == null)
                    {
                        return;
                    }
                    WXUser _wx = context.State as WXUser;
                    if (_wx == null)
                    {
                        return;
                    }
                    _wx.SaveCustomInfo(tagid, _eventid, tagact, column, value);
                }));
            }
            catch (Exception ex)
            {
                NLog.Error(string.Format("{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Opens a file link through the operating system instead of downloading it inside the app.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Download(string url, string name, int accessway)
        {
            try
            {
                // A value without an http prefix is treated as a server-side file reference. It is
                // wrapped in the service's DownloadFile endpoint together with the URL-encoded
                // display name and the account, SID and operator ids from Config.
                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    url = string.Concat(new object[] { Config.Service_Url, "/common.ashx?method=DownloadFile&url=", url, "&filename=", HttpUtility.UrlEncode(name), "&accountid=", Config.AccountID, "&sid=", Config.SID, "&operatorid=", Config.OperatorID });
                }
                Uri target;
                // After the rewrite, only absolute http or https URIs pass. Anything else, such as
                // a relative path or another scheme, is logged and dropped.
                if (!Uri.TryCreate(url, UriKind.Absolute, out target) || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
                {
                    NLog.Error(string.Format("{0}", "Download url rejected: " + url));
                    return;
                }
                // Process.Start with a URL hands it to the shell's default handler for that
                // scheme.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                NLog.Error(string.Format("{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Lets the agent pick up to five images and send them to the visitor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendImage(string visitorid)
        {
            try
            {
                this.Invoke(new Action(() =>
                {
                    // The page context for this visitor must be set first, because the helpers
                    // called below work from it.
                    Context.SetContext(new FormPageContext(this, visitorid), false);
                    // Sending is allowed only while the cached "ws_<visitorid>" session exists and
                    // its WxAccepttype is 1. Otherwise the page is told the visitor has moved on.
                    SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>((string)Utility.Format("ws_{0}", visitorid), "");
                    if (session == null || session.WxAccepttype != 1)
                    {
                        this._WCWeb.ExecuteScript((string)Utility.Format("{0}.ConnectFailed('{1}')", Config.Funtion_AcceptWaitStatus, "访客已跳转"));
                        return;
                    }
                    OpenFileDialog ofd = new OpenFileDialog();
                    ofd.Filter = "jpg image files(*.jpg;*.jpeg)|*.jpg;*.jpeg|png image files(*.png)|*.png|All files(*.*)|*.*";
                    ofd.Multiselect = true;
                    // Cancelling the dialog returns quietly without notifying the page.
                    if (ofd.ShowDialog() != DialogResult.OK || ofd.FileNames.Length == 0)
                    {
                        return;
                    }
                    string[] files = ofd.FileNames;
                    // The limit applies to the whole selection. Six files, for example, reject the
                    // batch and send nothing.
                    bool largesize = files.Length > 5;
                    if (largesize)
                    {
                        this._WCWeb.ExecuteScript((string)Utility.Format("{0}.ConnectFailed('{1}')", Config.Funtion_AcceptWaitStatus, "上传图片不能超过5张"));
                        return;
                    }
                    for (int i = 0; i < files.Length; i++)
                    {
                        string filename = files[i];
                        // One file above Config.Send_Pic_Size_Max aborts the whole batch before
                        // anything is sent.
                        bool overfilesize = new FileInfo(filename).Length > Config.Send_Pic_Size_Max;
                        if (overfilesize)
                        {
                            this._WCWeb.ExecuteScript((string)Utility.Format("{0}.ConnectFailed('{1}')", Config.Funtion_AcceptWaitStatus, "上传图片不能大于10M"));
                            return;
                        }
                    }
                    // RefreshReceiveServer runs before the session is fetched and the files are
                    // sent.
                    this.RefreshReceiveServer();
                    ChatContext context = Context.GetSession(visitorid);
                    // If no session exists for visitorid, context is null and this throws. The
                    // outer catch logs it, and the page never receives UploadSuccessed.
                    User user = (User)context.State;
                    user.SendImage(files);
                    this._WCWeb.ExecuteScript((string)Utility.Format("{0}.UploadSuccessed()", Config.Funtion_AcceptWaitStatus));
                }));
            }
            catch (Exception ex)
            {
                NLog.Error(string.Format("{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Works like SendImage but accepts documents, spreadsheets, PDF and MP4, and checks each
        /// file's size against a limit chosen by its extension.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendFile(string visitorid)
        {
            try
            {
                this.Invoke(new Action(() =>
                {
                    Context.SetContext(new FormPageContext(this, visitorid), false);
                    SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>((string)Utility.Format("ws_{0}", visitorid), "");
                    if (session == null || session.WxAccepttype != 1)
                    {
                        this._WCWeb.ExecuteScript((string)Utility.Format("{0}.ConnectFailed('{1}')", Config.Funtion_AcceptWaitStatus, "访客已跳转"));
                        return;
                    }
                    OpenFileDialog ofd = new OpenFileDialog();
                    ofd.Filter = "jpg image files(*.jpg;*.jpeg)|*.jpg;*.jpeg|png image files(*.png)|*.png|word|*.doc;*.docx|excel|*.xls;*.xlsx|mp4|*.mp4|pdf|*.pdf";
                    ofd.Multiselect = true;
                    if (ofd.ShowDialog() != DialogResult.OK || ofd.FileNames.Length == 0)
                    {
                        return;
                    }
                    string[] files = ofd.FileNames;
                    bool largesize = files.Length > 5;
                    if (largesize)
                    {
                        this._WCWeb.ExecuteScript((string)Utility.Format("{0}.ConnectFailed('{1}')", Config.Funtion_AcceptWaitStatus, "上传图片不能超过5张"));
                        return;
                    }
                    for (int i = 0; i < files.Length; i++)
                    {
                        string filename = files[i];
                        FileInfo fi = new FileInfo(filename);
                        // The extension is lowercased so that ".MP4" or ".JPG" match the
                        // comparisons below.
                        string extention = ApplicationAssistant.GetExtention(filename).ToLower();
                        bool overfilesize = fi.Length > Config.Send_Pic_Size_Max;
                        bool isimage = ApplicationAssistant.IsImageExtention(extention);
                        // Image files are checked against the picture limit here. Because they are
                        // not ".mp4", the else branch below also checks them against
                        // Config.Doc_Size_Max, so an image must pass both limits.
                        if (isimage)
                        {
                            if (overfilesize)
                            {
                                this._WCWeb.ExecuteScript((string)Utility.Format("{0}.ConnectFailed('{1}')", Config.Funtion_AcceptWaitStatus, "上传图片不能大于10M"));
                                return;
                            }
                        }
                        // Only ".mp4" uses Config.MP4_Size_Max. Every other extension falls to the
                        // document limit.
                        if (extention == ".mp4")
                        {
                            if (fi.Length > Config.MP4_Size_Max)
                            {
                                this._WCWeb.ExecuteScript((string)Utility.Format("{0}.ConnectFailed('{1}')", Config.Funtion_AcceptWaitStatus, "上传视频不能大于30M"));
                                return;
                            }
                        }
                        else
                        {
                            if (fi.Length > Config.Doc_Size_Max)
                            {
                                this._WCWeb.ExecuteScript((string)Utility.Format("{0}.ConnectFailed('{1}')", Config.Funtion_AcceptWaitStatus, "上传文件不能大于10M"));
                                return;
                            }
                        }
                    }
                    // Reached only when all of the selected files pass their checks, so a batch is
                    // sent completely or not at all.
                    this.RefreshReceiveServer();
                    ChatContext context = Context.GetSession(visitorid);
                    User user = (User)context.State;
                    user.SendFile(files);
                    this._WCWeb.ExecuteScript((string)Utility.Format("{0}.UploadSuccessed()", Config.Funtion_AcceptWaitStatus));
                }));
            }
            catch (Exception ex)
            {
                NLog.Error(string.Format("{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Sends the visitor a rating invitation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InviteScore(string visitorid)
        {
            try
            {
                this.Invoke(new Action(() =>
                {
                    Context.SetContext(new FormPageContext(this, visitorid), false);
                    SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>((string)Utility.Format("ws_{0}", visitorid), "");
                    // Unlike the send methods, an inactive or missing session returns here without
                    // any message to the page.
                    if (session == null || session.WxAccepttype != 1)
                    {
                        return;
                    }
                    this.RefreshReceiveServer();
                    ChatContext context = Context.GetSession(visitorid);
                    User user = (User)context.State;
                    user.InviteScore();
                }));
            }
            catch (Exception ex)
            {
                NLog.Error(string.Format("{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Moves the call onto the UI thread and delegates it to StartSuperBackChat with the
        /// receiver id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartInnerChat(long receiver)
        {
            try
            {
                this.Invoke(new Action(() =>
                {
                    this.StartSuperBackChat(receiver);
                }));
            }
            catch (Exception ex)
            {
                NLog.Error(string.Format("{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Passes the page's JSON unchanged to StartWeChat_WORK on the UI thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartWeChat(JObject data)
        {
            try
            {
                this.Invoke(new Action(() =>
                {
                    this.StartWeChat_WORK(data);
                }));
            }
            catch (Exception ex)
            {
                NLog.Error(string.Format("{0}", ex.ToString()));
            }
        }
    }
}
