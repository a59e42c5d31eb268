/*
 * Handlers for incoming messages, mostly running off the form's thread, that update the local
 * session, transfer, customer and message caches and then use Invoke to run the matching refresh
 * on the form's thread. Each cache lookup or update filters with a quoted string literal built
 * from a message field, and every such field passes through SqlEscape first. Most handlers catch
 * every exception and write it to the application logger, so a malformed message is logged and
 * dropped rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Turns a transfer message addressed to this operator into a cached TransferItem. The
        /// message lacks LocalWxid and NickName, so they are copied from the cached session for the
        /// same user name; with no such session, nothing is stored.
        /// </summary>
        void msgsession_progress(MessageItem session)
        {
            try
            {
                // A non-numeric ToOperatorID makes Convert.ToInt32 throw, which ends in the catch
                // block and the logger.
                if (Convert.ToInt32(session.ToOperatorID) != Config.OperatorID)
                {
                    return;
                }
                SessionItem chatsession = SessionCacheManager.GetCacheModel<SessionItem>(string.Format("username = '{0}'", SqlEscape(session.UserName)), "");
                if (chatsession == null)
                {
                    return;
                }
                TransferItem transfer = new TransferItem();
                transfer.UserName = session.UserName;
                transfer.FromOperatorID = Convert.ToInt32(session.FromOperatorID);
                transfer.Content = session.Content;
                transfer.MsgId = session.MsgId;
                transfer.LocalWxid = chatsession.LocalWxid;
                transfer.NickName = chatsession.NickName;
                transfer.CreateTime = session.CreateTime;
                SessionCacheManager.AddCacheModel<TransferItem>(transfer);
                // The badge is redrawn only after the new item is in the cache, so a count read
                // there includes it.
                this.Invoke(new Action(RefreshTransferBadge));
            }
            catch (Exception ex)
            {
                AppGlobal.Logger.Error(string.Format("frmMain.msgsession_progress错误信息：{0}", ex.ToString()));
            }
        }

        public void UpdateTransferCount()
        {
            // The count is placed in the label as HTML inside a span with class number, for
            // example "待确认：<span class="number">3</span>" for three cached transfers.
            int count = SessionCacheManager.GetCacheCount<TransferItem>();
            (FindViewById("badge-transfercount") as Label).Text = string.Format("待确认：<span class=\"number\">{0}</span>", count);
        }

        /// <summary>
        /// Applies a partial session update carried as JSON, keyed by LocalWxid. Only the fields
        /// returned by CheckData.JObjectToDic are written, and processing stops if no cached row
        /// was updated. The session is then reloaded so the UI refresh sees the merged values.
        /// </summary>
        void operatormanage_progress(MessageItem msg)
        {
            try
            {
                JObject json = JsonConvert.DeserializeObject<JObject>(msg.Json);
                if (json == null)
                {
                    return;
                }
                Dictionary<string, object> di = CheckData.JObjectToDic<SessionItem>(json);
                if (di == null || di.Count == 0)
                {
                    return;
                }
                bool updated = SessionCacheManager.UpdateCacheModel<SessionItem>(di, "localwxid = '" + SqlEscape(msg.LocalWxid) + "'");
                if (!updated)
                {
                    return;
                }
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("localwxid = '" + SqlEscape(msg.LocalWxid) + "'", "");
                if (session == null)
                {
                    return;
                }
                // A non-empty remark name is also copied to the customer record with the same
                // wxid; an empty one leaves the customer remark unchanged.
                if (di.ContainsKey("remarkname") && !string.IsNullOrEmpty(di["remarkname"].ToString()))
                {
                    CRMCacheManager.UpdateCacheModel<CustomItem>(new Dictionary<string, object>() { { "remark", di["remarkname"].ToString() } }, "wxid = '" + SqlEscape(session.LocalWxid) + "'");
                    // The customer panel is redrawn only when the changed session is the one
                    // currently selected.
                    if (!string.IsNullOrEmpty(AppGlobal.CurrentSelected) && string.Compare(AppGlobal.CurrentSelected, session.LocalWxid) == 0)
                    {
                        CustomItem custom = (CustomItem)CRMCacheManager.GetCustomModel(session);
                        this.Invoke(new Action(() => ShowCustomInfo(custom)));
                    }
                }
                this.Invoke(new Action(() => RefreshSessionItem(session)));
            }
            catch (Exception ex)
            {
                AppGlobal.Logger.Error(string.Format("frmMain.operatormanage_progress错误信息：{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Caches the customer object found under the "custom" property of the message JSON. A
        /// missing property makes json["custom"] null and the ToString call throw, which is caught
        /// and logged. As written, result is never changed, so every path returns false.
        /// </summary>
        bool custom_progress(MessageItem msg)
        {
            bool result = false;
            try
            {
                JObject json = JsonConvert.DeserializeObject<JObject>(msg.Json);
                if (json == null)
                {
                    return result;
                }
                CustomItem custom = JsonConvert.DeserializeObject<CustomItem>(json["custom"].ToString());
                if (custom == null)
                {
                    return result;
                }
                CRMCacheManager.AddCacheModel<CustomItem>(custom);
                // IDs are compared as text, so a FromOperatorID of "07" would not match an
                // operator ID of 7 and no notice is shown.
                if (!string.IsNullOrEmpty(msg.FromOperatorID) && string.Compare(msg.FromOperatorID, Config.OperatorID.ToString()) == 0)
                {
                    AppGlobal.ShowCustomNotice(custom);
                }
            }
            catch (Exception ex)
            {
                AppGlobal.Logger.Error(string.Format("frmMain.custom_progress错误信息：{0}", ex.ToString()));
            }
            return result;
        }

        /// <summary>
        /// Marks the sessions named in a comma-separated list as logged out by setting status 0.
        /// Empty entries are dropped, so "a,,b" yields two names. Sessions that are missing or
        /// already at status 0 are skipped, and so are locked sessions when the current operator
        /// has role 1.
        /// </summary>
        void logout_progress(string msg)
        {
            try
            {
                string[] sessions = null;
                if (string.IsNullOrEmpty(msg))
                {
                    return;
                }
                sessions = msg.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (sessions.Length == 0)
                {
                    return;
                }
                List<SessionItem> allsessions = new List<SessionItem>();
                // One dictionary is reused for every update; it holds only the status key,
                // overwritten each pass.
                Dictionary<string, object> di = new Dictionary<string, object>();
                SessionItem chatsession = null;
                SessionItem session = null;
                foreach (string username in sessions)
                {
                    session = SessionCacheManager.GetCacheModel<SessionItem>(string.Format("username = '{0}'", SqlEscape(username)), "");
                    if (session == null || session.Status == 0)
                    {
                        continue;
                    }
                    if (AppGlobal.CurrentOperator.Role == 1 && session.IsLock == 1)
                    {
                        continue;
                    }
                    session.Status = 0;
                    di["status"] = session.Status;
                    SessionCacheManager.UpdateCacheModel<SessionItem>(di, "localwxid = '" + SqlEscape(session.LocalWxid) + "'");
                    allsessions.Add(session);
                    // Remembers the session that is currently selected so the refresh can treat
                    // the open chat specially; it stays null if none matches.
                    if (string.Compare(session.LocalWxid, Convert.ToString(AppGlobal.CurrentSelected)) == 0)
                    {
                        chatsession = session;
                    }
                }
                // The refresh is invoked even when no session changed, in which case it gets an
                // empty list.
                this.Invoke(new Action(() => RefreshLogoutSessions(allsessions, chatsession)));
            }
            catch (Exception ex)
            {
                AppGlobal.Logger.Error(string.Format("frmMain.logout_progress错误信息：{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Drops a queued chat message from the message cache by its MsgId; a null message does
        /// nothing.
        /// </summary>
        void SendChatQueue(MessageItem msg)
        {
            try
            {
                if (msg == null)
                {
                    return;
                }
                MessageCacheManager.RemoveCacheModel<MessageItem>("msgid = '" + SqlEscape(msg.MsgId) + "'");
            }
            catch (Exception ex)
            {
                AppGlobal.Logger.Error(string.Format("frmMain.SendChatQueue错误信息：{0}", ex.ToString()));
            }
        }

        void messageremove_progress(MessageItem msg)
        {
            try
            {
                this.Invoke(new Action(() => RemoveMessageView(msg)));
            }
            catch (Exception ex)
            {
                AppGlobal.Logger.Error(string.Format("frmMain.messageremove_progress错误信息：{0}", ex.ToString()));
            }
        }

        void CheckData_progress()
        {
            try
            {
                // CheckLMState returns a success flag, a string and a DataSet; when the flag is
                // false no result is shown.
                Tuple<bool, string, DataSet> dsr = SynchCommonData.CheckLMState();
                if (!dsr.Item1)
                {
                    return;
                }
                // Invoke on a form without a window handle or already disposed would throw, so the
                // call is skipped in those states.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                this.Invoke(new Action(() => ShowCheckDataResult(dsr)));
            }
            catch (Exception ex)
            {
                AppGlobal.Logger.Error(string.Format("frmMain.CheckData_progress错误信息：{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// The message is only checked for null; its content is not used, and the whole list of
        /// these sessions is refreshed.
        /// </summary>
        void kfmsgsession_progress(MessageItem msg)
        {
            try
            {
                if (msg == null)
                {
                    return;
                }
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                this.Invoke(new Action(RefreshKfSessions));
            }
            catch (Exception ex)
            {
                AppGlobal.Logger.Error(string.Format("frmMain.kfmsgsession_progress错误信息：{0}", ex.ToString()));
            }
        }

        private static string SqlEscape(object value)
        {
            // Doubling single quotes keeps a value inside a quoted filter literal, so O'Neil
            // becomes O''Neil. A null value becomes an empty string through Convert.ToString.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
