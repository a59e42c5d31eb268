/*
 * Exposes the actions the embedded chat page triggers on the main form: file sending, rating
 * invitations, inner and WeChat chats, resending and undoing messages, evaluations, the blacklist
 * and the waiting countdown. Most visitor-based actions first fetch the cached SessionItem under
 * the key "session_" plus the visitor id and stop when it is null. Network work is passed to
 * NewApi on a newly started thread so the caller returns at once. Feedback goes back to the page
 * as JavaScript calls, and exceptions are only written to debug output.
 */
using System;
using System.Windows.Forms;
using System.IO;
using WCClient.Code.Models;
using WCClient.Code.SQLite;
using WCClient.Code;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using System.Media;
using System.Threading;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using WCClient.Forms.Control;
using WCClient.Resources;

namespace WCClient.Forms
{
    public partial class frmMain
    {
        #region 交互方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendFile(string visitorid) {
            // The session must exist before a file dialog is shown; its token and last message id
            // are passed to the upload below.
            SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid, "");

            if (session == null)
            {
                // Unlike the other lookups in this form, a missing session here is reported to the
                // "chat" frame so the page can react.
                Chromium.Browser.GetFrame("chat").ExecuteJavascript("SessionNotFound('" + visitorid + "')");
                return;
            }

            // For a session of type 0 whose state is 0 or 1 the request is ignored without any
            // message to the page.
            if (session.sessiontype == 0 && (session.state == 0 || session.state == 1)) return;

            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Title = Lang.select_file;
            dialog.Multiselect = true;

            // ShowDialog is modal and blocks the calling thread until the user closes the dialog;
            // cancelling sends nothing.
            if (dialog.ShowDialog() != DialogResult.OK) return;

            if (dialog.FileNames.Length == 0) return;

            string[] uploads = dialog.FileNames;

            // The batch is all or nothing: picking 6 files shows a tip and uploads none of them.
            if (uploads.Length > 5) {
                ExecuteJavascript("ShowTips('" + Lang.send_too_manly_files + "')");
                return;
            }

            string filename = string.Empty;
            bool isimage = false;
            FileInfo fi = null;

            string[] files = uploads;

            // Every selected file is checked before anything is sent, and the first file that
            // fails a check ends the method, so no file in the batch is uploaded.
            for (int i = 0; i < files.Length; i++) {
                string file = files[i];
                filename = file;
                var finfo = new System.IO.FileInfo(filename);
                // Matching uses IndexOf on the lowercased extension, so ".JPG" counts as an image
                // and so does ".tiff", because it contains ".tif".
                isimage = finfo.Extension.ToLower().IndexOf(".jpg") > -1 || 
                          finfo.Extension.ToLower().IndexOf(".jpeg") > -1 ||
                          finfo.Extension.ToLower().IndexOf(".bmp") > -1 ||
                          finfo.Extension.ToLower().IndexOf(".gif") > -1 ||
                          finfo.Extension.ToLower().IndexOf(".png") > -1 ||
                          finfo.Extension.ToLower().IndexOf(".tif") > -1;
                fi = new System.IO.FileInfo(filename);

                // Images and .mp4 files get their own limits first, but they still fall through to
                // the general limit below. A .png under Send_Pic_Size_Max but over Doc_Size_Max is
                // therefore rejected as too large a file.
                if (isimage && fi.Length > Config.Send_Pic_Size_Max) {
                    ExecuteJavascript("ShowTips('" + Lang.pic_is_too_large + "')");
                    return;
                }

                if (fi.Extension.ToLower().Equals(".mp4") && fi.Length > Config.MP4_Size_Max) {
                    ExecuteJavascript("ShowTips('" + Lang.mp4_is_too_large + "')");
                    return;
                }

                if (fi.Length > Config.Doc_Size_Max) {
                    ExecuteJavascript("ShowTips('" + Lang.file_is_too_large + "')");
                    return;
                }
            }

            // The upload runs off the calling thread. The catch inside the thread is needed
            // because an unhandled exception on a worker thread ends the whole process in .NET.
            new Thread(() => {
                try {
                    NewApi.SendFile(visitorid, session.token, session.lastmsgid, uploads);
                } catch (Exception ex) {
                    Debug.WriteLine("send_file_exception\n" + ex.ToString());
                }
            }).Start();
        }
        #endregion

        /// <summary>
        /// Asks the server, through NewApi, to invite the visitor to rate the session, using the
        /// cached session found by visitor id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InviteScore(string visitorid)
        {
            // The outer try covers the cache lookup and the thread start. The inner try covers the
            // API call, which runs after this method has returned.
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid, "");
                if (session == null)
                {
                    // A missing session is reported to the page just as SendFile does.
                    Chromium.Browser.GetFrame("chat").ExecuteJavascript("SessionNotFound('" + visitorid + "')");
                    return;
                }

                new Thread(() =>
                {
                    try {
                        NewApi.InviteScore(visitorid, session);
                    } catch (Exception ex) {
                        Debug.WriteLine("invite score error\r\n" + ex.ToString());
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("invite score error\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Needs no cached session: the receiver id goes straight to NewApi on a worker thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartInnerChat(long receiver)
        {
            try
            {
                Thread th = new Thread(() =>
                {
                    try {
                        NewApi.StartInnerChat(receiver);
                    } catch (Exception ex) {
                        Debug.WriteLine("open_chat_exception\n" + ex.ToString());
                    }                    
                });
                th.Start();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("send_request_invite_score_exception\n" + ex.ToString());
            }
        }

        /// <summary>
        /// The JObject from the page is handed to NewApi unchanged; nothing is checked here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartWeChat(JObject data)
        {
            try
            {
                Thread th = new Thread(() =>
                {
                    try
                    {
                        NewApi.StartWeChat(data);
                    }
                    catch (Exception exception)
                    {
                        Debug.WriteLine("start_wechat_exception\n" + exception.ToString());
                    }  
                });
                th.Start();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("start_wechat_exception\n" + ex.ToString());
            }
        }

        /// <summary>
        /// The caller supplies the session itself, so there is no cache lookup or null check in
        /// this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResendMsg(SessionItem session, string clientmsgid)
        {
            try
            {                   
                Thread th = new Thread(() =>
                {
                    try {
                        NewApi.ResendMsg(session, clientmsgid);
                    } catch (Exception ex) {
                        Debug.WriteLine("open_chat_exception\n" + ex.ToString());
                    }
                });
                th.Start();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("invite score error\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Same pattern as ResendMsg: the given session and client message id go to NewApi on a
        /// worker thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UndoMsg(SessionItem session, string clientmsgid)
        {
            try
            {
                Thread th = new Thread(() =>
                {
                    try
                    {
                        NewApi.UndoMsg(session, clientmsgid);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("open_chat_exception\n" + ex.ToString());
                    }
                    
                });
                th.Start();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("invite score error\r\n" + ex.ToString());
            }
        }

       

        #region 客户评价
        /// <summary>
        /// Sends the visitor's evaluation, made of an id, its text and a remark, for the cached
        /// session.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EvaluateChat(string visitorid, int evaluateid, string evaluate, string remark)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid, "");
                // A missing session is silently ignored here; the page is not told.
                if (session == null) return;

                Thread th = new Thread(() =>
                {
                    try {
                        NewApi.EvaluateChat(session, evaluateid, evaluate, remark);
                    } catch (Exception ex) {
                        Debug.WriteLine("evaluate_exception\n" + ex.ToString());
                    }
                    
                });
                th.Start();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("evaluate_exception\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the calling thread and only builds data for the page; no network call is made.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowChatEvaluate(string visitorid)
        {           
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid, "");
                if (session == null) return;
                // The object carries the session's visitorid, evaluateid and starControlText, the
                // last under the key "evaluate".
                JObject json = new JObject();
                json.Add("visitorid", session.visitorid);
                json.Add("evaluateid", session.evaluateid);
                json.Add("evaluate", session.starControlText);
                // Formatting.None writes the JSON on one line, so it forms a single object literal
                // argument in the generated call.
                ExecuteJavascript("ShowChatEvaluate(" + json.ToString(Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                Debug.WriteLine("show_chat_evaluate\n" + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Blacklists the visitor of the cached session through NewApi on a worker thread; a
        /// missing session ends the call quietly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddVisitorBlack(string visitorid)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid, "");
                if (session == null) return;

                Thread th = new Thread(() =>
                {
                    try {
                        NewApi.AddVisitorBlack(session);
                    } catch (Exception ex) {
                        Debug.WriteLine("blacklist_exception\n" + ex.ToString());
                    }
                    
                });
                th.Start();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("add_black_list_exception\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Clears the page's waiting countdown for a visitor unless the user setting TurnoffWaiting
        /// equals 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelCountDown(string visitorid) {
            try {
                if (!Config.UserSetting.TurnoffWaiting.Equals(1)) {
                    // Control.Invoke throws when the window handle does not exist, and it cannot
                    // run on a disposed form, so the call is skipped in those states.
                    if (IsHandleCreated && !IsDisposed) {
                        // Invoke runs the script on the form's UI thread and blocks the caller
                        // until it finishes, so this method can be called from worker threads.
                        Invoke(new Action(() => {
                            ExecuteJavascript("CancelCountDown('" + visitorid + "')");
                        }));
                    }
                }
            } catch (Exception ex) {
                Debug.WriteLine("cancel_tips\n" + ex.ToString());
            }                         
        }

        /// <summary>
        /// Reverses AddVisitorBlack in the same way: cached session lookup, silent return on null,
        /// then the NewApi call on its own thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveVisitorBlack(string visitorid)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid, "");
                if (session == null) return;

                Thread th = new Thread(() =>
                {
                    try {
                        NewApi.RemoveVisitorBlack(session);
                    } catch (Exception ex) {
                        Debug.WriteLine("undo_blacklist_exception\n" + ex.ToString());
                    }
                    
                });
                th.Start();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("undo_blacklist_exception\n" + ex.ToString());
            }
        }
    }
}
