/*
 * Handles push messages for the main window and the window's own close, tray and logout actions.
 * Handlers for incoming messages update the session, message, customer and recent-contact caches
 * first, then pass any screen work to InvokeOnMainThread so that drawing happens through the
 * form's own dispatcher. Several handlers skip UI work when the form handle is missing or
 * disposed. Each handler catches its own exceptions and logs them to the "minik" log file, so a
 * bad payload ends only that handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


using WCClient.Code;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using System.Media;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {

        /// <summary>
        /// PC端发来的文字消息处理
        /// </summary>
        /// <param name="message"></param>
        private bool PCRecivedText(MessageItem message)
        {
            bool result = false;
            try
            {
                // The message content is itself a JSON string, so it is parsed again into a
                // JObject before the customer is read from it.
                var chatmessage = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(message.content.ToString());
                if (chatmessage == null)
                {
                    return result;
                }
                // A payload with no "chatObjectItem" key makes the indexer return null, and the
                // ToString call then throws; the catch below logs that.
                var customerItem = Newtonsoft.Json.JsonConvert.DeserializeObject<CustomItem>(chatmessage["chatObjectItem"].ToString());
                //顾客对象
                if (customerItem == null)
                {
                    return result;
                }
                // The customer is cached for every client, but the info panel is shown only when
                // the message's client matches this operator's ID as a string.
                CRMCacheManager.AddCacheModel<CustomItem>(customerItem);
                if (!String.IsNullOrEmpty(message.client) && String.Compare(message.client, WCClient.Code.Config.OperatorID.ToString()) == 0)
                {
                    ShowCustomInfo(customerItem);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogToFile("minik", "PCRecivedText Error:" + ex.ToString());
            }
            return result;
        }
        /// <summary>
        /// Clears unread counts for a comma-separated list of session IDs and redraws those
        /// sessions. For example, "12,,15" splits into "12" and "15" because empty entries are
        /// dropped.
        /// </summary>
        private void PCUpdateCurrentSelectSession(string message)
        {
            try
            {

                SessionItem chatsession = null;
                List<SessionItem> allsessions;
                if (String.IsNullOrEmpty(message))
                {
                    return;
                }
                string[] ids = message.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (ids.Length == 0)
                {
                    return;
                }
                allsessions = new List<SessionItem>();
                // One dictionary is reused for every session, since each update writes only the
                // single "unReadCount" key.
                Dictionary<string, object> keyValue = new Dictionary<string, object>();
                SessionItem item = null;
                for (int i = 0; i < ids.Length; i++)
                {
                    string id = ids[i];
                    item = SessionCacheManager.GetCacheModel<SessionItem>(id);
                    // Sessions not in the cache, or with nothing unread, are left out of the
                    // redraw list entirely.
                    if (item == null || item.unReadCount == 0)
                    {
                        continue;
                    }
                    // An operator with role 1 leaves sessions with status 1 untouched, so their
                    // unread counts stay as they are.
                    if (AppGlobal.CurrentOperator.role == 1 && item.status == 1)
                    {
                        continue;
                    }
                    item.unReadCount = 0;
                    keyValue["unReadCount"] = item.unReadCount;
                    SessionCacheManager.UpdateCacheModel<SessionItem>(keyValue, $"{item.id}");
                    allsessions.Add(item);
                    // The session whose ID equals AppGlobal.CurrentSelected becomes the one passed
                    // as selected; if none of the IDs match, chatsession stays null.
                    bool needselect = String.Compare(item.id, Convert.ToString(AppGlobal.CurrentSelected)) == 0;
                    if (needselect)
                    {
                        chatsession = item;
                    }
                }
                this.InvokeOnMainThread(() => ShowSessions(allsessions, chatsession));
            }
            catch (Exception ex)
            {
                Logger.Instance.LogToFile("minik", "PCUpdateCurrentSelectSession:" + ex.ToString());
            }
        }
        private void UISwitchNotAssignedItems()
        {
            try
            {
                // Item1 of the returned tuple decides whether anything is shown; the whole tuple
                // is then handed to ShowNotAssignedItems.
                var result = SynchCommonData.CheckLMState();
                if (!result.Item1)
                {
                    return;
                }
                // Checked before invoking, because a form with no handle, or one already disposed,
                // cannot take work on its UI thread.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                this.InvokeOnMainThread(() => ShowNotAssignedItems(result));
            }
            catch (Exception ex)
            {
                Logger.Instance.LogToFile("minik", "UISwitchNotAssignedItems:" + ex.ToString());
            }
        }
        private void PCRemoveSessions(MessageItem message)
        {
            try
            {
                if (message == null)
                {
                    return;
                }
                // Only the cached message with this message's id is removed; the session cache is
                // not changed here.
                MessageCacheManager.RemoveCacheModel<MessageItem>($"{message.id}");
            }
            catch (Exception ex)
            {
                Logger.Instance.LogToFile("minik", "PCRemoveSessions:" + ex.ToString());
            }
        }
        /// <summary>
        /// 处理历史数据
        /// </summary>
        /// <param name="message"></param>
        private void PCRemoveOldData(MessageItem message)
        {
            try
            {
                // The null check and all three deletions run inside the invoked delegate. The
                // session cache loses only the entry keyed by message.session, while the message
                // and recent-contact caches are cleared with calls that take no key.
                this.InvokeOnMainThread(() =>
                {
                    if (message == null)
                    {
                        return;
                    }
                    SessionCacheManager.DeleteCacheModel(message.session.ToString());
                    MessageCacheManager.DeleteCacheModel();
                    RecentContactCacheManager.DeleteCacheModel();
                });
            }
            catch (Exception ex)
            {
                Logger.Instance.LogToFile("minik", "PCRemoveOldData Error:" + ex.ToString());
            }
            
        }
        /// <summary>
        /// 保存聊天会话
        /// </summary>
        /// <param name="message"></param>
        private void PCUpdateSessions(MessageItem message)
        {
            try
            {
                // A null message throws on message.session, and the catch logs it.
                SessionItem item = SessionCacheManager.GetCacheModel<SessionItem>(message.session.ToString());
                if (item == null)
                {
                    return;
                }
                // The in-memory item and the cache are both given the new archived value, but only
                // the "archived" field is written to the cache before the row is redrawn.
                item.archived = message.content;
                Dictionary<string, object> keyValue = new Dictionary<string, object>();
                keyValue["archived"] = message.content;
                SessionCacheManager.UpdateCacheModel<SessionItem>(keyValue, $"{item.id}");
                this.InvokeOnMainThread(() => UpdateSessionItem(item));
            }
            catch (Exception ex)
            {
                Logger.Instance.LogToFile("minik", "PCUpdateSessions:" + ex.ToString());
            }
        }
        /// <summary>
        /// 刷新机器人sessionlist
        /// </summary>
        /// <param name="message"></param>
        private void PCUpdateRobotSessions(MessageItem message)
        {
            try
            {
                if (message == null)
                {
                    return;
                }
                // Convert.ToInt64 turns a null client into 0 and throws FormatException on
                // non-numeric text, which the catch logs. Only pushes addressed to this operator
                // refresh the robot session list.
                if (Convert.ToInt64(message.client) != WCClient.Code.Config.OperatorID)
                {
                    return;
                }
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                this.InvokeOnMainThread(() => RefreshRobotSessions(message));
            }
            catch (Exception ex)
            {
                Logger.Instance.LogToFile("minik", "PCUpdateRobotSessions:" + ex.ToString());
            }
        }
        private void PCSwitchAutoDirect(MessageItem message)
        {
            try
            {
                if (message == null)
                {
                    return;
                }
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                // The message content is not used; any non-null push flips the auto-direct setting
                // through AppGlobal.
                this.InvokeOnMainThread(() => AppGlobal.SwitchAutoDirect());
            }
            catch (Exception ex)
            {
                Logger.Instance.LogToFile("minik", "PCSwitchAutoDirect:" + ex.ToString());
            }
        }
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The order of checks matters. A system shutdown exits the program and lets the close
            // go ahead. With CloseDotExit off, closing logs out instead and keeps the form.
            // Otherwise a visible form is hidden and the close is cancelled, and a form that is
            // already hidden is allowed to close.
            if (SysShutDown == true)
            {
                exitSystem();
                return;
            }
            if (!WCClient.Code.Config.UserSetting.CloseDotExit)
            {
                Logout();
                e.Cancel = true;
                return;
            }
            if (this.Visible)
            {
                this.Visible = false;
                this.SetMainShown(false);
                e.Cancel = true;
            }
        }
        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            // The right button is ignored here, so only other buttons bring the window back.
            if (e.Button == MouseButtons.Right)
            {
                return;
            }
            ShowMainForm(false);
        }

        /// <summary>
        /// 显示主窗体，toggle为true时已显示则隐藏
        /// </summary>
        private void ShowMainForm(bool toggle = false)
        {
            try
            {
                // With toggle set, a visible form is only hidden; SetMainShown is not called on
                // this path.
                if (toggle && this.Visible)
                {
                    this.Visible = false;
                    return;
                }
                if (!this.Visible)
                {
                    this.Visible = true;
                }
                // The window state saved in lastWindowState is restored before Show and Activate,
                // so a minimized window comes back in its earlier state.
                this.WindowState = lastWindowState;
                Show();
                Activate();
                this.SetMainShown(true);
                this.BringToFront();
            }
            catch (Exception ex)
            {
                Logger.Instance.LogToFile("minik", "还原窗体出错:" + ex.ToString());
            }
        }
        /// <summary>
        /// 退出系统
        /// </summary>
        public void Exit()
        {
            try
            {
                // The catch logs any exception from exitSystem, so the call itself does not throw
                // to its caller.
                exitSystem();
            }
            catch (Exception ex)
            {
                Logger.Instance.LogToFile("minik", "关闭主程序出错:" + ex.ToString());
            }
        }
        ///// <summary>
        ///// 修改操作员的状态
        ///// </summary>
        ///// <param name="status"></param>
        public void ChangeStatus(EnumOperatorStatus status)
        {
            // The status change goes through InvokeOnControl so UpdateOperatorStatus runs on the
            // control's thread whichever thread calls this.
            InvokeOnControl(() =>
            {
                UpdateOperatorStatus(status);
            });
        }

        /// <summary>
        /// 退出账号
        /// </summary>
        public void Logout()
        {
            // The login state is reset first, and CloseDocument is then run through
            // InvokeOnControl.
            ResetLoginState();
            InvokeOnControl(new Action(CloseDocument));
        }
    }
}
