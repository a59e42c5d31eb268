/*
 * Handles the different kinds of incoming MessageItem for the main form. Each handler reads or
 * updates the session, transfer, customer or message caches, then uses Invoke to run the visible
 * update on the form's UI thread: HTML counters, ChangeSessionDeal, ChatMgr calls or a dialog.
 * Every handler wraps its work in try/catch and writes any exception to the log, so a malformed
 * message stops only that handler and does not reach the caller.
 */
using ChromeUI;
using ChromeUI.ContextMenu;
using Microsoft.Win32;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.NetCore;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Builds a TransferItem only when this operator sent the transfer and the session is
        /// cached. It copies the ids from the message and KHHYZ/JKHYZ from the cached session, then
        /// refreshes the transfer list. Example: From_ID "12" with OperatorID 12 proceeds, while
        /// "13" returns at once.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void HandleTransferMessage(MessageItem msg)
        {
            try
            {
                // Convert.ToInt32 gives 0 for a null From_ID and throws FormatException for
                // non-numeric text, which the catch below logs.
                bool bOnline = Convert.ToInt32(msg.From_ID) == Config.OperatorID;
                if (!bOnline)
                {
                    return;
                }
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>($"{Code.CacheKeys.SESSION}{msg.SessionID}", "");
                if (session == null)
                {
                    return;
                }
                TransferItem t = new TransferItem();
                t.SessionID = msg.SessionID;
                t.Target = Convert.ToInt32(msg.To_ID);
                t.Timestamp = msg.Timestamp;
                t.MSFID = msg.MSFID;
                t.KHHYZ = session.KHHYZ;
                t.JKHYZ = session.JKHYZ;
                t.Type = msg.Type;
                // The entry is added before the Invoke, so SendTransferList runs only after the
                // cache already holds it.
                SessionCacheManager.AddCacheModel(t);
                // Invoke blocks this thread until SendTransferList finishes on the form's thread.
                Invoke(new Action(SendTransferList));
            }
            catch (Exception ex)
            {
                Log.WriteLog($"解析接收消息{ex.ToString()}");
            }
        }
        /// <summary>
        /// Writes the count of all cached TransferItem entries (null filter) into the element with
        /// id toa-uncount. It touches the document directly, so it must be called on the UI thread.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void UpdateTransferCount()
        {
            int count = SessionCacheManager.GetCacheCount<TransferItem>(null);
            this.RootWindow.Document.GetElementbyId("toa-uncount").InnerText = $"{count}";
        }
        /// <summary>
        /// Applies the fields in the JSON Params to the cached session whose key ends with
        /// msg.Content. Only when the update reports success does it re-read that session and
        /// re-render it through ChangeSessionDeal on the UI thread.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void UpdateSessionFromMessage(MessageItem msg)
        {
            try
            {
                JObject jobj = JsonConvert.DeserializeObject<JObject>(msg.Params);
                if (jobj == null)
                {
                    return;
                }
                // Turns the JSON object into a field-name/value map shaped by SessionItem. An
                // empty map means there is nothing to update, so the cache is left untouched.
                Dictionary<string, Object> item = CheckData.JObjectToDic<SessionItem>(jobj);
                if (item == null || item.Count == 0)
                {
                    return;
                }
                bool result = SessionCacheManager.UpdateCacheModel<SessionItem>(item, $"{Config.CACHE_SESSION_KEY}{msg.Content}");
                if (result)
                {
                    // The session is re-read after the update so ChangeSessionDeal gets the stored
                    // object rather than the partial field map.
                    SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>($"{Config.CACHE_SESSION_KEY}{msg.Content}", "");
                    if (session != null)
                    {
                        Invoke(new Action(() => { ChangeSessionDeal(session); }));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"解析接收消息{ex.ToString()}");
            }
        }
        /// <summary>
        /// Caches the customer record held under the "Member" property of the JSON Params. It shows
        /// that customer's details only when To_ID names this operator.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        bool ProcessCustomMessage(MessageItem msg)
        {
            bool result = false;
            CustomItem custom = null;
            try
            {
                JObject jobj = JsonConvert.DeserializeObject<JObject>(msg.Params);
                if (jobj == null)
                {
                    return result;
                }
                // If "Member" is missing, the indexer yields null and ToString throws, which ends
                // in the catch.
                custom = JsonConvert.DeserializeObject<CustomItem>(jobj["Member"].ToString());
                if (custom == null)
                {
                    return result;
                }
                CRMCacheManager.AddCacheModel(custom);
                // To_ID is compared as text, so "012" would not match operator 12.
                if (!string.IsNullOrEmpty(msg.To_ID) && string.Compare(msg.To_ID, Config.OperatorID.ToString()) == 0)
                {
                    AppGlobal.ShowCustomInfo(custom);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"解析接收消息{ex.ToString()}");
            }
            return result;
        }

        /// <summary>
        /// Takes a comma-separated list of session ids and sets STATE to 0 for each cached session
        /// that is not already 0 and not kept under keep mode. On the UI thread it then shows the
        /// unread total of those sessions and re-renders the selected one if it was among them.
        /// Example: "a,,b" yields "a" and "b", because empty entries are dropped.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void LoadSessionList(string sessions)
        {
            try
            {
                if (string.IsNullOrEmpty(sessions))
                {
                    return;
                }
                string[] items = sessions.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (items.Length == 0)
                {
                    return;
                }
                List<SessionItem> allsessions = new List<SessionItem>();
                Dictionary<string, Object> cache = new Dictionary<string, object>();
                SessionItem chatsession = null;
                for (int i = 0; i < items.Length; i++)
                {
                    string item = items[i];
                    SessionItem model = SessionCacheManager.GetCacheModel<SessionItem>($"{Code.CacheKeys.SESSION}{item}", "");
                    // Sessions already at STATE 0 are skipped, so a repeated id is counted and
                    // updated only once.
                    if (model == null || model.STATE == 0)
                    {
                        continue;
                    }
                    // When both the global KeepMode setting and the session's own KeepMode are 1,
                    // the session keeps its state and is left out of the unread total.
                    if (AppGlobal.Setting.KeepMode == 1 && model.KeepMode == 1)
                    {
                        continue;
                    }
                    model.STATE = 0;
                    // One dictionary is reused for every update; it only ever holds the STATE
                    // entry, always with value 0.
                    cache[Code.CacheFiledNames.STATE] = model.STATE;
                    SessionCacheManager.UpdateCacheModel<SessionItem>(cache, $"{Config.CACHE_SESSION_KEY}{model.KHHYZ}");
                    allsessions.Add(model);
                    // CurrentSelected is compared as a string with KHHYZ to find the session open
                    // in the chat pane.
                    if (string.Compare(model.KHHYZ, Convert.ToString(AppGlobal.CurrentSelected)) == 0)
                    {
                        chatsession = model;
                    }
                }
                Invoke(new Action(() =>
                {
                    this.RootWindow.Document.GetElementbyId("toa-unreadcount").InnerText = $"{GetSessionUnRead(allsessions)}";
                    if (chatsession != null)
                    {
                        ChangeSessionDeal(chatsession);
                    }
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLog($"解析接收消息{ex.ToString()}");
            }
        }
        /// <summary>
        /// Removes the cached message whose key ends with msg.Content, so Content carries the key
        /// suffix of the entry to drop.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void RemoveMessageFromCache(MessageItem msg)
        {
            try
            {
                if (msg == null)
                {
                    return;
                }
                MessageCacheManager.RemoveCacheModel<MessageItem>($"{Code.Config.CAHCE_MESSAGE_KEY}{msg.Content}");
            }
            catch (Exception ex)
            {
                Log.WriteLog($"解析接收消息{ex.ToString()}");
            }
        }
        /// <summary>
        /// Passes the message to ChatMgr.ReceiveShow on the UI thread. It makes no handle or
        /// disposal check, so an Invoke failure is only logged.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void DispatchMessageOnUi(MessageItem msg)
        {
            try
            {
                Invoke(new Action(() =>
                {
                    ChatMgr.Instance.ReceiveShow(msg);
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLog($"解析接收消息{ex.ToString()}");
            }
        }
        /// <summary>
        /// CheckLMState returns a pair. When its first value is true nothing happens; otherwise a
        /// dialog showing the second value is displayed for 5000 ms on the UI thread.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void RefreshLmState()
        {
            try
            {
                var result = SynchCommonData.CheckLMState();
                if (result.Item1)
                {
                    return;
                }
                // Invoke needs a live window handle, so this check skips the dialog while the form
                // is not yet created or is already disposed.
                if (!IsHandleCreated || IsDisposed)
                {
                    return;
                }
                Invoke(new Action(() =>
                {
                    // The using block disposes the dialog once ShowSmallWindow returns.
                    using (MsgDialog dialog = new MsgDialog("离目账号登录过期", result.Item2, "系统将退出登录后再重启软件!", ActiveForm))
                    {
                        dialog.ShowSmallWindow(5000);
                    }
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLog($"解析接收消息{ex.ToString()}");
            }
        }
        /// <summary>
        /// Runs ChatMgr.ToolSync on the UI thread for any non-null message; the message's fields
        /// are not read.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void NotifyMessageReceived(MessageItem msg)
        {
            try
            {
                if (msg == null)
                {
                    return;
                }
                if (!IsHandleCreated || IsDisposed)
                {
                    return;
                }
                Invoke(new Action(() => { ChatMgr.Instance.ToolSync(); }));
            }
            catch (Exception ex)
            {
                Log.WriteLog($"解析接收消息{ex.ToString()}");
            }
        }
        /// <summary>
        /// Reverts the chat row identified by MSFID and Type, but only for messages addressed to
        /// this operator.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void HandleChatMessage(MessageItem msg)
        {
            try
            {
                if (msg == null)
                {
                    return;
                }
                bool current = Convert.ToInt32(msg.To_ID) == Config.OperatorID;
                if (!current)
                {
                    return;
                }
                if (!IsHandleCreated || IsDisposed)
                {
                    return;
                }
                Invoke(new Action(() =>
                {
                    ChatMgr.Instance.RowRevert(msg.MSFID, msg.Type);
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLog($"解析接收消息{ex.ToString()}");
            }
        }
        /// <summary>
        /// Stores the message's Params as LastMsg both on the cached object and in the cache entry
        /// keyed by the session's KHHYZ, then re-renders the session on the UI thread.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void SaveSessionMessage(MessageItem msg)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>($"{Code.CacheKeys.SESSION}{msg.SessionID}", "");
                if (session == null)
                {
                    return;
                }
                session.LastMsg = msg.Params;
                // Only the LASTMSG field is sent, so the session's other cached fields stay as
                // they are.
                SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { Code.CacheFiledNames.LASTMSG, msg.Params } }, $"{Config.CACHE_SESSION_KEY}{session.KHHYZ}");
                Invoke(new Action(() =>
                {
                    ChangeSessionDeal(session);
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLog($"解析接收消息{ex.ToString()}");
            }
        }
    }
}
