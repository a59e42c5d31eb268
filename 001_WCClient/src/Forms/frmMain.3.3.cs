/*
 * Applies incoming MessageItem notifications to the local session, customer and message caches,
 * then pushes the changes into the embedded web page. Each handler parses or looks up data on the
 * calling thread and writes cache rows using filter strings built with SqlText. It then queues the
 * page update through EEL.UiTask, so script calls and view refreshes run on the form's UI thread.
 * Every handler catches its exceptions and writes them to the log instead of letting them
 * propagate. The closing handler chooses between exiting the application, logging out, or hiding
 * the window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        #region 与网页交互的具体方法

        /// <summary>
        /// 通知更新主视图的好友列表
        /// </summary>
        /// <param name="msg"></param>
        void UpdateCurrentContractList(Code.Models.MessageItem msg)
        {
            try
            {
                // msg.content must be a JSON object whose property names are session columns;
                // JObjectToDic turns it into the column/value pairs written to the cache.
                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(msg.content);
                if (obj == null)
                    return;
                var sourceid = msg.sessionid;
                var dir = Code.Common.CheckData.JObjectToDic<Code.Models.SessionItem>(obj);
                if (dir == null || dir.Count == 0)
                    return;
                // The cache is updated before the session is read back, so the session fetched
                // next already holds the new values; if the update fails, the page is left
                // untouched.
                var isupdate = Code.SessionCacheManager.UpdateCacheModel<Code.Models.SessionItem>(dir, "sessionid='" + SqlText(sourceid) + "'");
                if (!isupdate)
                    return;
                var session = Code.SessionCacheManager.GetCacheModel<Code.Models.SessionItem>("sessionid='" + SqlText(sourceid) + "'");
                if (session == null)
                    return;
                //同步客户昵称
                if (dir.ContainsKey("customername") && !dir["customername"].ToString().IsEmpty())
                {
                    // The customer name is copied to the CRM cache row whose sourceid equals this
                    // session's id, which keeps the customer record and the session in step.
                    Code.CRMCacheManager.UpdateCacheModel<Code.Models.CustomItem>(new Dictionary<string, object>() { { "customername", dir["customername"].ToString() } }, "sourceid='" + SqlText(session.sessionid) + "'");
                    // An empty CurrentSelected means no session is open, so only the session list
                    // is refreshed.
                    bool isupdatedurrent = !Code.AppGlobal.CurrentSelected.IsEmpty() && session.sessionid == Code.AppGlobal.CurrentSelected.sessionid;
                    //当前会话的 客户信息
                    if (isupdatedurrent)
                    {
                        // The customer is taken from the freshly reread session before queueing,
                        // so the UI task shows the updated name.
                        var custom = session.custom;
                        EEL.UiTask(this, () =>
                        {
                            dealCustomInfo(custom);
                        });
                    }
                }
                //更新网页端会话列表
                EEL.UiTask(this, () =>
                {
                    // The session list entry is refreshed after every successful cache update,
                    // whether or not the customer name changed.
                    UpdateSessionView(session);
                });
            }
            catch (Exception ex)
            {
                Code.LogManager.WriteLog(string.Format("UpdateCurrentContractList 更新网页端会话数据失败,原因:{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 通知更新会话客户信息
        /// </summary>
        /// <param name="msg"></param>
        bool UpdateCurrentContract(Code.Models.MessageItem msg)
        {
            bool result=false;
            try
            {
                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(msg.content);
                if (obj == null)
                    return result;
                // If the JSON has no "customer" key, the indexer yields null and ToString throws;
                // the catch below logs it.
                var custom = Newtonsoft.Json.JsonConvert.DeserializeObject<Code.Models.CustomItem>(obj["customer"].ToString());
                if (custom == null)
                    return result;
                Code.CRMCacheManager.AddCacheModel<Code.Models.CustomItem>(custom);
                // The customer is pushed into the session only when this operator sent the
                // notification; the ids are compared as strings.
                if (!msg.operatorid.IsEmpty() && msg.operatorid == Code.Config.OperatorID.ToString())
                    SyncCustomToSession(custom);
            }
            catch (Exception ex)
            {
                Code.LogManager.WriteLog(string.Format("UpdateCurrentContract 更新网页端会话数据失败,原因:{0}", ex.ToString()));
            }
            return result;
        }

        /// <summary>
        /// 通知更新指定会话
        /// </summary>
        /// <param name="sids"></param>
        void UpdateDesignContractList(string sids)
        {
            try
            {
                // sids is a comma-separated list of session ids; RemoveEmptyEntries drops blanks,
                // so "a,,b," becomes ["a","b"].
                if (sids.IsEmpty())
                    return;
                var jsids = sids.Split(new Char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
                if (jsids.Length == 0)
                    return;
                List<Code.Models.SessionItem> allsessions = new List<Code.Models.SessionItem>();
                // One dictionary is reused for every session because it only ever carries sendflag
                // = 0.
                var dir = new Dictionary<string, object>() { };
                for (int i = 0; i < jsids.Length; i++)
                {
                    var sourceid = jsids[i];
                    var session = Code.SessionCacheManager.GetCacheModel<Code.Models.SessionItem>("sessionid='" + SqlText(sourceid) + "'");
                    // Sessions not in the cache, or whose sendflag is already 0, need no change.
                    if (session == null || session.sendflag == 0)
                        continue;
                    // With ClickMode 1, sessions already read (isread 1) are skipped; with any
                    // other ClickMode, for example 2, they are processed whatever isread is.
                    bool noselect = Code.Config.UserSetting.ClickMode != 1;//单击了会话
                    if (!noselect && session.isread == 1)
                        continue;
                    // The in-memory object is changed as well as the cache row, so the serialized
                    // list sent to the page carries sendflag 0.
                    session.sendflag = 0;
                    dir["sendflag"] = session.sendflag;
                    Code.SessionCacheManager.UpdateCacheModel<Code.Models.SessionItem>(dir, "sessionid='" + SqlText(session.sessionid) + "'");
                    allsessions.Add(session);
                }

                // The script runs even when no session qualified, and then receives an empty list.
                EEL.UiTask(this, () =>
                {
                    EEL.Run("MD.listchat_updateoffline", Code.Common.JsonHelper.SerializeObject(allsessions));
                });
            }
            catch (Exception ex)
            {
                Code.LogManager.WriteLog(string.Format("UpdateDesignContractList 更新网页端会话数据失败,原因:{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 从本地缓存中删除会话
        /// </summary>
        /// <param name="msg"></param>
        void RemoveContractByID(Code.Models.MessageItem msg)
        {
            try
            {
                if (msg == null)
                    return;
                // Cached messages are matched by msg.sourceid, not by the session id.
                Code.MessageCacheManager.RemoveCacheModel<Code.Models.MessageItem>("sourceid='" + SqlText(msg.sourceid) + "'");
            }
            catch (Exception ex)
            {
                Code.LogManager.WriteLog(string.Format("RemoveContractByID 更新网页端会话数据失败,原因:{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 更新网页端会话消息(私有)
        /// </summary>
        /// <param name="msg"></param>
        void UpdateCurrentMessage_Privately(Code.Models.MessageItem msg)
        {
            try
            {
                EEL.UiTask(this, () =>
                {
                    // The serialized message is spliced into the script text as the literal
                    // argument of EMO.func, instead of being passed as a separate argument as the
                    // other calls do.
                    EEL.Run("EMO.func(" + JsonConvert.SerializeObject(msg) + ")");
                });
            }
            catch (Exception ex)
            {
                Code.LogManager.WriteLog(string.Format("UpdateCurrentMessage_Privately 更新网页端会话数据失败,原因:{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 检查连接状态并通知网页端
        /// </summary>
        void RefreshLMState()
        {
            try
            {
                // Item1 false means there is nothing to report; otherwise the whole tuple is
                // handed to dealLMState on the UI thread.
                var result = Code.SynchCommonData.CheckLMState();
                if (!result.Item1)
                    return;
                // No work is queued when the form has no window handle yet or is already disposed,
                // because there is no UI to update.
                if (!IsHandleCreated || IsDisposed)
                    return;
                EEL.UiTask(this, () =>
                {
                    dealLMState(result);
                });
            }
            catch (Exception ex)
            {
                Code.LogManager.WriteLog(string.Format("RefreshLMState 更新网页端状态失败,原因:{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 通知网页端重新统计会话状态
        /// </summary>
        /// <param name="msg"></param>
        void UpdateContractStatus(Code.Models.MessageItem msg)
        {
            try
            {
                if (msg == null)
                    return;
                if (!IsHandleCreated || IsDisposed)
                    return;
                EEL.UiTask(this, () =>
                {
                    // The page recounts session states by itself; apart from the null check,
                    // nothing from msg is sent.
                    EEL.Run("MD.calcontract_status");
                });
            }
            catch (Exception ex)
            {
                Code.LogManager.WriteLog(string.Format("UpdateContractStatus 更新网页端会话数据失败,原因:{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 更新网页端会话消息(共有)
        /// </summary>
        /// <param name="msg"></param>
        void UpdateCurrentMessage_Public(Code.Models.MessageItem msg)
        {
            try
            {
                if (msg == null)
                    return;
                // A null operatorid converts to 0, and a non-numeric one throws FormatException,
                // which is logged below; messages from other operators are ignored.
                if (Convert.ToInt32(msg.operatorid) != Code.Config.OperatorID)
                    return;
                if (!IsHandleCreated || IsDisposed)
                    return;
                EEL.UiTask(this, () =>
                {
                    // The message JSON and its msgid go to the page together with fixed zero and
                    // empty placeholder arguments.
                    EEL.Run("MD.dealMessage", 0, 0, 0, 0, Newtonsoft.Json.JsonConvert.SerializeObject(msg), "", msg.msgid.ValueToString());
                    // The selection is checked inside the UI task, so it reflects the session open
                    // when the task runs, not when it was queued.
                    bool isupdatedurrent = !Code.AppGlobal.CurrentSelected.IsEmpty() && msg.sessionid == Code.AppGlobal.CurrentSelected.sessionid;
                    if (isupdatedurrent)
                    {
                        dealMessageWindow(msg);
                    }
                });
            }
            catch(Exception ex)
            {
                Code.LogManager.WriteLog(string.Format("UpdateCurrentMessage_Public 更新网页端会话数据失败,原因:{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 更新会话的最后一条消息
        /// </summary>
        /// <param name="msg"></param>
        void UpdateSessionLastMessage(Code.Models.MessageItem msg)
        {
            try
            {
                // A null msg throws here and is logged; a session id with no cached row ends the
                // update quietly.
                var session = Code.SessionCacheManager.GetCacheModel<Code.Models.SessionItem>("sessionid='" + SqlText(msg.sessionid) + "'");
                if (session == null)
                    return;
                // The cached object is patched in memory so UpdateSessionView gets the new text
                // without reading the cache again.
                session.lastmessage = msg.content;
                Code.SessionCacheManager.UpdateCacheModel<Code.Models.SessionItem>(new Dictionary<string, object>() { { "lastmessage", msg.content } }, "sessionid='" + SqlText(session.sessionid) + "'");
                EEL.UiTask(this, () =>
                {
                    UpdateSessionView(session);
                });
            }
            catch (Exception ex)
            {
                Code.LogManager.WriteLog(string.Format("UpdateSessionLastMessage 更新网页端会话数据失败,原因:{0}", ex.ToString()));
            }
        }
        #endregion

        /// <summary>
        /// 转义SQL条件中的字符串值
        /// </summary>
        /// <param name="value"></param>
        static string SqlText(object value)
        {
            // Doubling single quotes lets the value sit inside a '...' SQL literal, so O'Neil
            // becomes O''Neil; a null value becomes an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // During a system shutdown the whole application exits instead of running the logout
            // or hide logic.
            if (SysShutDown)
            {
                Application.Exit();
                return;
            }
            // When CloseDotExit is off, closing the window logs out, and the form is kept open by
            // cancelling the close.
            if (!Code.Config.UserSetting.CloseDotExit)
            {
                Logout();
                e.Cancel = true;
                return;
            }
            // Otherwise a visible window is hidden rather than closed; once it is already hidden,
            // the close goes ahead.
            if (Visible)
            {
                Visible = false;
                ShowMainWindow(false);
                e.Cancel = true;
            }
        }

        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
        }
    }
}
