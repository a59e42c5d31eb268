/*
 * Shows, hides and restores the main window from tray-menu items and mouse clicks, and sends
 * operator status changes to the server. It also turns incoming JObject callbacks into chat
 * messages. Send and RePushMsg read "visitorID" and "callbackID" from the callback and look the
 * visitor up in SessionCacheManager. If no session is found, they run a script in the browser
 * frame instead. Otherwise the message is built or fetched from MessageCacheManager and handed to
 * the UI thread through Invoke. Status changes and UI appends start on background delegates
 * through BeginInvoke, so the callers return right away. Config holds the shared logon state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Media;

using Net.HtmlUI;
using Net.HtmlUI.Controls;
using System.Windows.Forms;
using Net.HtmlUI.Events;
using WCClient.Code;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// A right-button release returns early and does nothing else. Any other button calls
        /// tsmi_OnClick with menuClick false, which can only show the window, never hide it.
        /// </summary>
        private void ctl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            bool stateret = false;

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
                stateret = true;

            if (stateret)
                return;

            tsmi_OnClick();
        }

        /// <summary>
        /// With menuClick true this toggles: a visible window is hidden, a hidden one is shown.
        /// With menuClick false the window is only ever made visible. In every non-hiding case it
        /// then restores _lastWindowState, shows, activates, switches to the main view and brings
        /// the window to the front.
        /// </summary>
        private void tsmi_OnClick(bool menuClick = false)
        {
            try
            {
                if (menuClick)
                {
                    if (this.Visible)
                    {
                        this.Visible = false;
                        // Returning here skips the restore steps below, which would otherwise make
                        // the window visible again.
                        return;
                    }
                    this.Visible = true;
                }
                else if (!this.Visible)
                {
                    this.Visible = true;
                }

                // The stored window state is reapplied before Show, so the window comes back in
                // the state kept in _lastWindowState.
                this.WindowState = _lastWindowState;
                this.Show();
                this.Activate();
                ShowMainView(true);
                this.BringToFront();
            }
            catch (Exception ex)
            {
                LogHelper.Error(EnumLanguage.GetStringValue(53), ex.ToString());
            }
            return;
        }

        /// <summary>
        /// 显示主窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tsmShow_Click(object sender, System.EventArgs e)
        {
            try
            {
                tsmi_OnClick(false);
                // The title is cleared after the window has been brought back.
                this.Text = "";
            }
            catch (Exception ex)
            {
                LogHelper.Error(EnumLanguage.GetStringValue(53), ex.ToString());
            }
        }

        #region void Logout()
        /// <summary>
        /// 注销
        /// </summary>
        public void Logout()
        {
            // The logon state is cleared first, so LogonFormUI runs after it is reset. LogonFormUI
            // then starts on a background delegate and Logout returns at once.
            ClearLogonState();
            new Action(LogonFormUI).BeginInvoke(null, null);
        }
        #endregion
        #region void Exit()
        /// <summary>
        /// 退出客户端
        /// </summary>
        public void Exit()
        {
            try
            {
                Application.Exit();
            }
            catch (Exception ex)
            {
                LogHelper.Error(EnumLanguage.GetStringValue(53), ex.ToString());
            }
        }
        #endregion



        /// <summary>
        /// 修改坐席状态
        /// </summary>
        /// <param name="status"></param>
        public void ChangeStatus(EnumOperatorStatus status)
        {
            // All of the request work runs on a background delegate, so ChangeStatus returns
            // before the server answers. The MessageBox on failure is also shown from that
            // background thread.
            new Action(() =>
            {
                DictCtx dcParam = new DictCtx();
                dcParam.Add("OperatorID", Config.OperatorID);
                dcParam.Add("Status", status.GetHashCode());

                User oLogonUser = Config.LogonUser;

                // Sets Status on the object read from Config.LogonUser before it is sent as the
                // request body.
                oLogonUser.Status = (int)status;

                var result = 
                    ProxyHelper.GetProxy().Request2<User>(
                                                    oLogonUser, 
                                                    ProxyConfig.ChangeStatus, 
                                                    dcParam);
                if (result != null)
                {
                    decimal decOperatorID = 0;
                    try
                    {
                        // Reads back the OperatorID that was placed in dcParam above. If the
                        // conversion fails, the error is logged and decOperatorID stays 0, so the
                        // comparison below differs unless Config.OperatorID is also 0.
                        decOperatorID = Convert.ToDecimal(dcParam["OperatorID"]);
                    }
                    catch (Exception ex) 
                    { 
                        LogHelper.Error(EnumLanguage.GetStringValue(53),ex.ToString()); 
                    }

                    // A mismatch only writes debug text 243; the returned user is still stored
                    // below.
                    if (decOperatorID != Config.OperatorID)
                        WriteDebug(EnumLanguage.GetStringValue(243));
                }
                else
                {
                    LogHelper.Record(EnumLanguage.GetStringValue(245));
                    MessageBox.Show(EnumLanguage.GetStringValue(246));
                }

                // On success the returned User replaces Config.LogonUser. On failure the object
                // modified above stays in place.
                if (result != null)
                    Config.LogonUser = result;
            }).BeginInvoke(null, null);
        }


        /// <summary>
        /// 工作状态，设置为上线
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tsmOnline_Click(object sender, System.EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.online);
        }

        /// <summary>
        /// 工作状态，设置为离开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tsmLeave_Click(object sender, System.EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.leave);
        }

        /// <summary>
        /// 工作状态，设置为忙碌
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tsmBusy_Click(object sender, System.EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.busy);
        }

        /// <summary>
        /// 工作状态，设置为隐身
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tsmHide_Click(object sender, System.EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.hide);
        }


        /// <summary>
        /// 显示/隐藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tsmLoginOut_Click(object sender, System.EventArgs e)
        {
            tsmi_OnClick(true);
        }

        /// <summary>
        /// 窗体关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void frmMain_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The show/hide label follows the current visibility. The status item that matches
            // Config.LoginStatus is then disabled so the current status cannot be chosen again.
            // For example, with LoginStatus busy, tsmBusy is disabled and tsmOnline, tsmLeave and
            // tsmHide stay enabled.
            this.tsmLoginOut.Text = (this.Visible ? ChromeUI.Resources.tsmi_LoginOut : ChromeUI.Resources.tsmi_Logout);
            EnumOperatorStatus emStatus = (EnumOperatorStatus)Config.LoginStatus;
            this.tsmOnline.Enabled = !(emStatus == EnumOperatorStatus.online);
            this.tsmBusy.Enabled = !(emStatus == EnumOperatorStatus.busy);
            this.tsmLeave.Enabled = !(emStatus == EnumOperatorStatus.leave);
            this.tsmHide.Enabled = !(emStatus == EnumOperatorStatus.hide);
        }

        /// <summary>
        /// For "p.message", a session found by SynchCommonData is added to the session cache and
        /// the method stops. If none is found, SelectState is reset to 0 on the SessionItem keyed
        /// by the bare id. For "p.select", the same reset uses the key "session" + id. Any other
        /// value of a does nothing.
        /// </summary>
        private void AddCacheModelToDB(long id, string a)
        {
            Dictionary<string, object> dic = null;
            if (a == "p.message")
            {
                DummySessionItem session = SynchCommonData.GetSession(id, "");
                if (session != null)
                {
                    SessionCacheManager.AddCacheModel<DummySessionItem>(session);
                    return;
                }

                dic = new Dictionary<string, object>();
                dic.Add("SelectState", 0);
                SessionCacheManager.UpdateCacheModel<SessionItem>(dic, "" + id);
            }
            else if (a == "p.select")
            {
                dic = new Dictionary<string, object>();
                dic.Add("SelectState", 0);
                SessionCacheManager.UpdateCacheModel<SessionItem>(dic, "session" + id);
            }
        }


        public void Send(JObject data)
        {
            try
            {
                if (data == null)
                {
                    return;
                }
                // Defaults apply when fields are missing: ret_code is 2 without "result" and
                // msgFlag is 0 without "sequenceID". A non-numeric value there makes the int cast
                // throw, which the outer catch logs.
                string cmsMsgId = (string)data["callbackID"];
                string visitorid = (string)data["visitorID"];
                int ret_code = 2;
                if (data["result"] != null)
                    ret_code = (int)data["result"];
                int msgFlag = data["sequenceID"] != null ? (int)data["sequenceID"] : 0;

                // A missing tacticsID falls back to an empty string, which is then serialized like
                // any other value.
                string tacticsID = JSON.Serialize(data["tacticsID"]?.Value<object>() ?? "");

                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("" + visitorid, "");

                // If no cached session exists for this visitor, no message is built. The
                // JSON-serialized visitor id is passed to a script in the browser frame instead.
                if (session == null)
                {
                    this.Chromium.Browser.GetFrame("").ExecuteJavascript("" + Newtonsoft.Json.JsonConvert.SerializeObject(visitorid));
                    return;
                }

                ProcessMessage(tacticsID, cmsMsgId, session, ret_code, msgFlag);
            }
            catch (Exception ex) { LogHelper.Error(EnumLanguage.GetStringValue(53), ex.ToString()); }
        }


        /// <summary>
        /// 处理消息:根据返回的临时ID准备插入数据库的console，包括更新数据库的处理
        /// </summary>
        /// <param name="tacticsID"></param>
        /// <param name="clientMsgId"></param>
        /// <param name="session"></param>
        /// <param name="ret_code"></param>
        /// <param name="msgFlag">the callback's sequenceID, kept as the message's sequence id</param>
        private void ProcessMessage(string tacticsID, string clientMsgId, SessionItem session, int ret_code, int msgFlag = 0)
        {
            // Builds a MessageItem from the callback values. tacticsID becomes the message id,
            // msgFlag the sequence id and ret_code the type, and the status is fixed at 1. The
            // callback id fills both the client message id and the content. Operator id and
            // display name come from Config, and the operator name comes from the session's
            // friendly name.
            try
            {

                MessageItem message = new MessageItem();

                message.UpdateMsgId(tacticsID);
                message.UpdateSessionId(session.GetKeySessionID());
                message.UpdateSequenceId(msgFlag);
                message.UpdateMsgType(ret_code);
                message.UpdateOperatorId(Config.OperatorID.ToString());
                message.UpdateDisplayName(Config.OperatorName);
                message.UpdateStatus(1);

                message.UpdateClientMsgId(clientMsgId);
                message.UpdateContent(clientMsgId);
                message.UpdateOperatorName(session.GetFriendlyName());

                // The action id is the largest tick value among the cached messages under
                // "session" + the session key.
                message.UpdateActionId(
                    MessageCacheManager.GetMaxTicks<MessageItem>("session" + session.GetKeySessionID()));

                // The message is cached before it is shown. RePushMsg later looks messages up in
                // this same cache by client message id.
                MessageCacheManager.AddCacheModel<MessageItem>(message);

                AddMessageToUI(session, message);
            }
            catch (Exception ex) { LogHelper.Error(EnumLanguage.GetStringValue(53), ex.ToString()); }
        }

        /// <summary>
        /// 向界面增加一条消息
        /// </summary>
        /// <param name="message"></param>
        private void AddMessageToUI(SessionItem session, MessageItem message,bool isHistroy = false)
        {
            // A background delegate calls Invoke, which blocks that delegate's thread until
            // AppendMessageDelegate has run on the UI thread. The caller is not blocked.
            new Action(() => this.Invoke(AppendMessageDelegate, session, message)).BeginInvoke(null, null);
        }

        /// <summary>
        /// A callback without a cached message for its callbackID is ignored. A message with status
        /// 2 is resent on a background delegate. A message with status 3 is only appended to the UI
        /// again. Any other status does nothing.
        /// </summary>
        public void RePushMsg(JObject data)
        {
            if (data == null)
            {
                return;
            }

            string visitorid = (string)data["visitorID"];
            string clientmsgid = (string)data["callbackID"];

            MessageItem sendmess = MessageCacheManager.GetCacheModel<MessageItem>("clientmessageid=" + clientmsgid, "");

            if (sendmess == null)
            {
                return;
            }

            SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("" + visitorid, "");
            // Same fallback as in Send: without a cached session, only the script in the browser
            // frame runs.
            if (session == null)
            {
                this.Chromium.Browser.GetFrame("").ExecuteJavascript("" + Newtonsoft.Json.JsonConvert.SerializeObject(visitorid));
                return;
            }

            if (sendmess.GetStatus() == 2)
            {
                //真的发送
                new Action(() => ResendMessage(data, clientmsgid, visitorid, session)).BeginInvoke(null, null);
                return;
            }

            if (sendmess.GetStatus() == 3)
            {
                //假发送
                AddMessageToUI(session, sendmess, true);
            }
        }

        public void SendMaterialMsg(string content, int contenttype, SessionItem session, string appdata)
        {
            // Marshals the material content to the UI thread in the same way AddMessageToUI does,
            // without blocking the caller.
            new Action(() => this.Invoke(ShowMaterialToChatBoxDelegate, content, contenttype, session, appdata)).BeginInvoke(null, null);
        }

    }
}
