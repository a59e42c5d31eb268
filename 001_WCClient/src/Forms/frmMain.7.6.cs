/*
 * Handles main-window startup, the status menu, and server results for sending and re-showing chat
 * messages. Server results arrive as JObject values, and sessions are looked up in
 * SessionCacheManager under a key built from the visitor ID. Send builds a MessageItem and caches
 * it, then hands it to AddMessage1, which runs AddMessageState.Run on a thread-pool thread.
 * RePushMsg finds the cached message by its client message ID and either runs RePushMsgState in
 * the background or re-adds the record. When no session is found, the HTML UI is told through a
 * script call, with the visitor ID written as a script literal by ToScriptValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Windows.Forms;

using Net.HtmlUI;
using ThoughtWorks.QRCode.Codec;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using WCClient.Code;
using WCClient.Code.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class frmMain : Formium
    {
        #region UI

        /// <summary>
        /// 窗口加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmMain_Load(object sender, EventArgs e)
        {
            // Startup errors are shown in a message box rather than thrown out of the Load
            // handler.
            try
            {
                // The exit menu item calls the same method with true.
                UI_AddTabPage(false);
                this.Text = "旺聊旺商配套工具";
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("主窗口创建失败" + ex.ToString());
            }
        }

        /// <summary>
        /// Each status item passes a fixed EnumOperatorStatus to ChangeStatus; the menu's Opening
        /// handler disables the item that matches the current Config.LoginStatus.
        /// </summary>
        private void tsmOnline_Click(object sender, EventArgs e)
        {
            this.ChangeStatus(EnumOperatorStatus.online);
        }
        private void tsmLeave_Click(object sender, EventArgs e)
        {
            this.ChangeStatus(EnumOperatorStatus.leave);
        }
        private void tsmBusy_Click(object sender, EventArgs e)
        {
            this.ChangeStatus(EnumOperatorStatus.busy);
        }
        private void tsmHidden_Click(object sender, EventArgs e)
        {
            this.ChangeStatus(EnumOperatorStatus.hide);
        }

        private void tsmExit_Click(object sender, EventArgs e)
        {
            this.UI_AddTabPage(true);
        }

        /// <summary>
        /// 状态菜单打开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UI_contextMenuStatus_Opening(object sender, CancelEventArgs e)
        {
            //在线菜单
            this.UI_toolStripOnline.Enabled = WCClient.Code.Config.LoginStatus != (int)EnumOperatorStatus.online;
            //离开菜单
            this.UI_toolStripLeave.Enabled = WCClient.Code.Config.LoginStatus != (int)EnumOperatorStatus.leave;
            //忙碌菜单
            this.UI_toolStripBusy.Enabled = WCClient.Code.Config.LoginStatus != (int)EnumOperatorStatus.busy;
            //隐身菜单
            this.UI_toolStripHidden.Enabled = WCClient.Code.Config.LoginStatus != (int)EnumOperatorStatus.hide;

            // The strip colour depends on IsLanChat and is reset every time the menu opens.
            this.UI_toolStripStatus.BackColor = this.IsLanChat ? Util.HexColor(Constants.Color_Top_Blue) : Util.HexColor(Constants.Color_Logined_Top);
        }
        #endregion

        #region demoCode

        /// <summary>
        /// 对接服务端返回的[有新的聊天记录]消息
        /// </summary>
        /// <param name="visitorid">访客ID</param>
        /// <param name="msgtype">消息类型</param>
        private void NotifyNewMessage(Int64 visitorid, String msgtype)
        {
            // fields stays null when msgtype matches neither branch, and then nothing is changed.
            Dictionary<String, Object> fields = null;

            // String.Compare here is case-sensitive, so "Open" would match neither branch.
            if (String.Compare("open", msgtype) == 0)
            {
                // 获取会话信息
                var session = WCClient.Code.SynchCommonData.GetSession(visitorid, "");

                // A session returned by the server is added to the cache, and the flag update
                // below is skipped.
                if (session != null)
                {
                    SessionCacheManager.AddCacheModel<DummySessionItem>(session);
                    return;
                }

                // With no session from the server, only the Flag field of the cached session entry
                // is set to 0.
                fields = new Dictionary<String, Object>();
                fields.Add(Constants.SessionField_Flag, 0);
                SessionCacheManager.UpdateCacheModel<SessionItem>(fields, Constants.CachePrefix_SESSION + visitorid + Constants.CacheSuffix);
            }
            else if (String.Compare(Constants.MsgType_Reset, msgtype) == 0)
            {
                fields = new Dictionary<String, Object>();
                fields.Add(Constants.SessionField_Flag, 0);
                SessionCacheManager.UpdateCacheModel<SessionItem>(fields, $"{Constants.CachePrefix_MESSAGE}{visitorid}");
            }
        }

        /// <summary>
        /// 对接服务端返回的[发送消息]结果
        /// </summary>
        /// <param name="data"></param>
        public void Send(Newtonsoft.Json.Linq.JObject data)
        {
            try
            {
                // Null data is ignored without any message.
                if (data == null) return;

                var clientmsgid = (String)data["clientmsgid"];
                var visitorid = (String)data["visitorid"];
                // contenttype defaults to 2 and result to 0 when the fields are missing; a value
                // that won't convert throws into the catch below.
                var contenttype = 2;
                if (data["contenttype"] != null)
                {
                    contenttype = Convert.ToInt32(data["contenttype"]);
                }
                var code = (data["result"] == null) ? 0 : Convert.ToInt32(data["result"]);
                // The sender arrives URL-encoded and is decoded before it is stored.
                var sender = HttpUtility.UrlDecode((String)data["sender"]);

                // 获取会话信息
                var session = SessionCacheManager.GetCacheModel<SessionItem>(Constants.CachePrefix_SESSION + visitorid + Constants.CacheSuffix, "");

                // Without a cached session the UI gets UTILS.alertMsg(1, visitorid), and no
                // message is recorded.
                if (session == null)
                {
                    UI.ExecuteJavascriptScheme($"UTILS.alertMsg(1,{ToScriptValue(visitorid)});");
                    return;
                }

                // The server's result code becomes the message status.
                AddMessage(sender, clientmsgid, session, contenttype, code);
            }
            catch (Exception ex)
            {
                MessageBox.Show("[Send]执行异常" + ex.ToString());
            }
        }

        /// <summary>
        /// 将值转换为脚本字面量:数字原样输出,其他内容输出为字符串字面量
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static String ToScriptValue(String value)
        {
            // Only an optional leading sign is allowed: "123" gives 123, "-5" gives -5, while "
            // 5", "12a" or a value past Int64's range such as "99999999999999999999" fall through
            // to a quoted string.
            Int64 number;
            if (Int64.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
            {
                // Writing the parsed value back out normalizes it, so "+007" becomes 7.
                return number.ToString(CultureInfo.InvariantCulture);
            }
            // Serializing produces a quoted, escaped JSON string, so the value can't close the
            // script call; a null value becomes null.
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// 添加聊天记录
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="clientmsgid">客户端消息ID</param>
        /// <param name="session">会话</param>
        /// <param name="contenttype">内容类型</param>
        /// <param name="status">状态,0默认</param>
        private void AddMessage(String sender, String clientmsgid, SessionItem session, Int32 contenttype, Int32 status = 0)
        {
            try
            {
                // msgtype is fixed at 1, and the client message ID also serves as msgid.
                var msg = new MessageItem();
                msg.sender = sender;
                msg.visitorid = session.visitorid;
                msg.contenttype = contenttype;
                msg.status = status;
                msg.operatorid = Config.OperatorID.ToString();
                msg.operatorname = Config.OperatorName;
                msg.msgtype = 1;
                msg.msgid = clientmsgid;
                msg.clientmsgid = clientmsgid;
                msg.sessionid = session.sessionid;

                // ticks comes from GetMaxTicks over this visitor's message key and is read before
                // the new message is added.
                msg.ticks = MessageCacheManager.GetMaxTicks<MessageItem>($"{Constants.CachePrefix_MESSAGE}{session.visitorid}");

                // The message is cached before AddMessage1 hands it to a background thread.
                MessageCacheManager.AddCacheModel<MessageItem>(msg);

                // 添加聊天记录
                AddMessage1(session, msg, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show("[AddMessage]执行异常" + ex.ToString());
            }
        }

        #endregion

        #region 重新显示接待记录

        /// <summary>
        /// 对接服务端返回的[重新显示消息]
        /// </summary>
        /// <param name="data"></param>
        public void RePushMsg(Newtonsoft.Json.Linq.JObject data)
        {
            // The state object carries the form, data, IDs and session, so the background Run
            // needs nothing else.
            var state = new RePushMsgState();
            state.form = this;
            state.data = data;
            // Null data returns before any lookup.
            if (state.data == null) return;

            state.visitorid = (String)state.data["visitorid"];
            state.clientmsgid = (String)state.data["clientmsgid"];

            // 获取消息记录对象
            var msg = MessageCacheManager.GetCacheModel<MessageItem>(Constants.CachePrefix_CLIENTMSG + state.clientmsgid + Constants.CacheSuffix, "");
            // A message not found under its client message ID is dropped without notice.
            if (msg == null) return;

            // 获取会话信息
            state.session = SessionCacheManager.GetCacheModel<SessionItem>(Constants.CachePrefix_SESSION + state.visitorid + Constants.CacheSuffix, "");

            if (state.session == null)
            {
                // Same missing-session script as AcceptChat and TransferChat, with the visitor ID
                // written as a literal.
                UI.ExecuteJavascriptScheme(Constants.Script_NoSession_Begin + ToScriptValue(state.visitorid) + Constants.Script_NoSession_End);
                return;
            }

            // Status 2 re-pushes in the background and status 3 re-adds the window record; any
            // other status does nothing.
            if (msg.status == 2)
            {
                // BeginInvoke queues Run on the thread pool with no callback or EndInvoke, so this
                // method neither waits for Run nor sees its result.
                new Action(state.Run).BeginInvoke(null, null);
                return;
            }

            if (msg.status == 3)
            {
                // 添加聊天窗口记录
                AddMessage1(state.session, msg, true);
            }
        }

        /// <summary>
        /// 添加聊天窗口记录
        /// </summary>
        /// <param name="session">会话</param>
        /// <param name="msg">聊天记录</param>
        /// <param name="closeBefore"></param>
        private void AddMessage1(SessionItem session, MessageItem msg, bool closeBefore = false)
        {
            // The work runs on a thread-pool thread, and AddMessage1 returns at once.
            var state = new AddMessageState();
            state.form = this;
            state.msg = msg;
            state.session = session;
            new Action(state.Run).BeginInvoke(null, null);
        }
        #endregion
    }
}
