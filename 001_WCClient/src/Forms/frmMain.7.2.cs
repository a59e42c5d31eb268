/*
 * Handles calls from the page hosted in this form. The handlers resend or undo messages, rate a
 * chat, manage the visitor blacklist, cancel wait countdowns, open secondary windows and shut the
 * client down. Most visitor handlers first read a SessionItem from SessionCacheManager and return
 * quietly if none is cached. They then run the network call through ThreadExtended.RunTask and
 * report back by building a JavaScript call whose arguments pass through JsString before
 * ExecuteJavascript runs it. Each public entry point wraps its work in try/catch and logs through
 * WriteError.
 */
#region using...

using ChromeUI;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.DirectX.DirectSound;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Media;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Config;
using WCClient.Code.DBManagers;
using WCClient.Code.EWinSDK;
using WCClient.Code.Models;
using WCClient.Code.Net;
using WCClient.Code.Net.NetData;
using WCClient.Code.Net.NetData.CookieData;
using WCClient.Code.PluginSystem;
using WCClient.Code.RuntimeCodeProvider;
using WCClient.Code.Session;
using WCClient.Code.Socket;
using WCClient.Code.Socket.ServerMethod;
using WCClient.Controls;
using WCClient.Properties;
using ThoughtWorks.QRCode;
using NPOI.SS.Formula.PTG;
using WCClient.Code.LayoutForms;

#endregion

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {        
        #region Can bot eval js end
        /// <summary>
        /// Resends the message identified by clientmsgid and reports the outcome to the page, keyed
        /// by the visitor's user name and the session's unread count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResendMsg(SessionItem session, string clientmsgid)
        {
            try
            {
                // The send and the script call run inside RunTask, and the enclosing try/catch
                // wraps only the call to RunTask.
                ThreadExtended.RunTask(() =>
                {
                    // Loadrelevantinformation runs for the session on the same task, before
                    // SendMessage is called.
                    this.Loadrelevantinformation(session);

                    // The reply is a status code string: "2000" selects the success callback, and
                    // every other value goes to SendMessageFailed.
                    var content = NetManager.Instance().SendMessage(session.User.UserName,
                        clientmsgid, session.SessionID);

                    if (content == "5000005") //消息已撤回
                    {
                        // Example: user "u1", unread count 3, code "5000005" and id "m9" give
                        // SendMessageFailed('u1','3','5000005','m9'); the count reaches the page
                        // as a quoted string because JsString converts everything to text.
                        var eval =
                            $"SendMessageFailed({JsString(session.User.UserName)},{JsString(session.UnreadCount)},{JsString(content)},{JsString(clientmsgid)});";
                        this.ExecuteJavascript(eval);
                    }
                    else if (content == "2000") //发送成功
                    {
                        var eval =
                            $"SendMessageSucceed({JsString(session.User.UserName)},{JsString(session.UnreadCount)},{JsString(clientmsgid)});";
                        this.ExecuteJavascript(eval);
                    }
                    else
                    {
                        // Any code other than "2000" or "5000005" also lands here, and the raw
                        // code is passed on so the page receives it.
                        var eval =
                            $"SendMessageFailed({JsString(session.User.UserName)},{JsString(session.UnreadCount)},{JsString(content)},{JsString(clientmsgid)});";
                        this.ExecuteJavascript(eval);
                    }
                });
            }
            catch (Exception ex)
            {
                this.WriteError(String.Format("ResendMsg: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Unlike ResendMsg, this passes the whole session to UndoMessage and forwards the reply to
        /// MessageUndoUpdate without checking it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UndoMsg(SessionItem session, string clientmsgid)
        {
            try
            {
                ThreadExtended.RunTask(() =>
                {
                    this.Loadrelevantinformation(session);

                    var content = NetManager.Instance().UndoMessage(session,
                        clientmsgid, session.SessionID);

                    var eval =
                        $"MessageUndoUpdate({JsString(session.User.UserName)},{JsString(session.UnreadCount)},{JsString(content)},{JsString(clientmsgid)});";
                    this.ExecuteJavascript(eval);
                });
            }
            catch (Exception ex)
            {
                this.WriteError(String.Format("UndoMsg: {0}", ex.ToString()));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EvaluateChat(string visitorid, int evaluateid, string evaluate, string remark)
        {
            try
            {
                // The cache key is the prefix, the visitor id, an underscore and the currently
                // selected id, e.g. visitor "v1" with selection "c2" gives prefix + "v1_c2";
                // CurrentSelected is read when the method is called, not inside the task.
                var session = SessionCacheManager.GetCacheModel<SessionItem>(
                    String.Format("{0}{1}_{2}",
                    AppConstants.SessionRedisPhotoFix,
                    visitorid,
                    AppGlobal.CurrentSelected), "");

                // With no cached session nothing is sent and EvaluateChatResult is never called,
                // so the page gets no reply.
                if (session == null) return;
                ThreadExtended.RunTask(() =>
                {
                    string content = NetManager.Instance().SendEvaluation(session, evaluateid, evaluate, remark);

                    // The server reply is written through ErrorLog whether or not the evaluation
                    // succeeded.
                    this.ErrorLog("SendEvaluation:{0}", content);

                    string eval = String.Format("EvaluateChatResult({0},{1});", JsString(visitorid), JsString(content));
                    this.ExecuteJavascript(eval);
                });
            }
            catch (Exception ex)
            {
                this.WriteError(String.Format("EvaluateChat: {0}", ex.ToString()));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowChatEvaluate(string visitorid)
        {
            try
            {
                // Runs entirely on the calling thread with no network call; it only turns cached
                // user fields into a JSON object for the page.
                var session = SessionCacheManager.GetCacheModel<SessionItem>(
                    String.Format("{0}{1}_{2}",
                    AppConstants.SessionRedisPhotoFix,
                    visitorid,
                    AppGlobal.CurrentSelected), "");
                if (session == null)
                    return;

                var json = new JObject();
                json.Add("previewImg", session.User.HeadUrl);
                json.Add("name", session.User.NickName);
                json.Add("evaluatetitle", session.User.EvaluateScript);
                json.Add("orderedevaluate", session.User.OrderedEvaluates);

                // Formatting.None yields single-line JSON, which is inserted directly as an object
                // literal argument rather than passed through JsString.
                string eval = String.Format("ReceiveChatEvaluate({0});", json.ToString(Newtonsoft.Json.Formatting.None));
                this.ExecuteJavascript(eval);
            }
            catch (Exception ex)
            {
                this.WriteError(String.Format("ShowChatEvaluate: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 添加黑名单
        /// </summary>
        /// <param name="visitorid">游客id</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddVisitorBlack(string visitorid)
        {
            try
            {
                // Same session lookup as EvaluateChat; a missing session ends the call with no
                // callback to the page.
                var session = SessionCacheManager.GetCacheModel<SessionItem>(
                    String.Format("{0}{1}_{2}",
                    AppConstants.SessionRedisPhotoFix,
                    visitorid,
                    AppGlobal.CurrentSelected), "");
                if (session == null)
                    return;
                ThreadExtended.RunTask(() =>
                {
                    var result = NetManager.Instance().ClientVisitorBlack(session);
                    // On failure the page receives only the quoted visitor id. On success
                    // result.Data is appended unquoted as raw script text, e.g. Data 1 gives
                    // ReceiveMessageBlackResult('v1',1).
                    this.ExecuteJavascript(
                        $"ReceiveMessageBlackResult({JsString(visitorid)}{(result.IsSuccess ? "," + result.Data.ToString() : "")});");
                });
            }
            catch (Exception ex)
            {
                this.WriteError(String.Format("AddVisitorBlack: {0}", ex.ToString()));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelCountDown(string visitorid)
        {
            try
            {
                // A setting of 1 returns before any UI or socket work is done.
                if (UserSetting.TurnoffWaiting == 1) return; //只要设置了系统通知，那么就关闭，不用在界面上现实不同的文字

                // Invoke needs a live window handle, so the call returns early once the form is
                // not created yet or already disposed.
                if (!this.IsHandleCreated || this.IsDisposed) return;

                // Invoke runs the lambda on the UI thread and blocks the caller until it finishes;
                // the lambda reads this form's TransferServeId and SessionID rather than anything
                // derived from visitorid.
                this.Invoke(new Action(() =>
                {
                    if (this.TransferServeId <= 0) //该会话不是转移会话
                    {
                        string eval = String.Format("CleanSessionWaitTime({0});", JsString(this.SessionID)); //不用取消客户端的计时，只需要取消界面以及服务端的时间即可
                        this.ExecuteJavascript(eval);
                        return;
                    }

                    // Only a false result from CancelTimeout leads to ResetChatSessionPhoto; a
                    // true result does nothing further here.
                    bool successed = AppGlobal.Socket.CancelTimeout(visitorid, AppGlobal.CurrentSelected);
                    if (!successed)//这条消息如果直接发往对方服务器，那么就不用发有没超时的消息
                    {
                        string eval = String.Format("ResetChatSessionPhoto({0});", JsString(this.SessionID));
                        this.ExecuteJavascript(eval);
                    }
                }));
            }
            catch (Exception ex)
            {
                this.WriteError(String.Format("CancelCountDown: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 移除黑名单
        /// </summary>
        /// <param name="visitorid">游客id</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveVisitorBlack(string visitorid)
        {
            try
            {
                var session = SessionCacheManager.GetCacheModel<SessionItem>(
                    String.Format("{0}{1}_{2}",
                    AppConstants.SessionRedisPhotoFix,
                    visitorid,
                    AppGlobal.CurrentSelected), "");
                if (session == null)
                    return;
                // Mirrors AddVisitorBlack, but replies through ReceiveCancelMessageBlackResult,
                // appending result.Data unquoted on success.
                ThreadExtended.RunTask(() =>
                {
                    var result = NetManager.Instance().ClientVisitorRemoveBlack(session);
                    this.ExecuteJavascript(
                        $"ReceiveCancelMessageBlackResult({JsString(visitorid)}{(result.IsSuccess ? "," + result.Data.ToString() : "")});");
                });
            }
            catch (Exception ex)
            {
                this.WriteError($"ReceiveCancelMessageBlack方法:{ex.ToString()}");
            }
        }

        /// <summary>
        /// 编辑黑名单
        /// </summary>
        /// <param name="visitorid">游客id</param>
        /// <param name="expirekind">黑名单失效类型 2一小时后 3 一天后 4 一周后 5 一年后 6 永久</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EditVisitorBlack(string visitorid, int expirekind = 1)
        {
            try
            {
                var session = SessionCacheManager.GetCacheModel<SessionItem>(String.Format("{0}{1}_{2}",
                    AppConstants.SessionRedisPhotoFix,
                    visitorid,
                    AppGlobal.CurrentSelected), "");
                if (session == null)
                    return;
                ThreadExtended.RunTask(() =>
                {
                    // expirekind is passed to ClientVisitorEditBlack unchecked, including the
                    // default of 1 that the documented list omits; the reply reuses
                    // AddVisitorBlack's ReceiveMessageBlackResult callback.
                    var result = NetManager.Instance().ClientVisitorEditBlack(session, expirekind);
                    this.ExecuteJavascript(
                        $"ReceiveMessageBlackResult({JsString(visitorid)}{(result.IsSuccess ? "," + result.Data.ToString() : "")});");
                });
            }
            catch (Exception ex)
            {
                this.WriteError(String.Format("EditVisitorBlack: {0}", ex.ToString()));
            }
        }
        #endregion

        #region Business Method

        //更改当前客户端的状态
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowSetting()
        {
            // Each of these handlers opens one form type through FormHelper and has no error
            // handling of its own.
            FormHelper.OpenForm<frmSetting>();
        }

        //显示留言表单
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowLeaveMessage()
        {
            FormHelper.OpenForm<frmLeaveMessage>();
        }

        //显示客户端帮助部分
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowHelp()
        {
            FormHelper.OpenForm<frmHelp>();
        }

        //显示个人设置界面
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowPersonalSetting()
        {
            // OpenOwnedForm receives this form as the owner, unlike the OpenForm calls around it.
            FormHelper.OpenOwnedForm<frmPersonalSetting>(this);
        }

        //显示关于界面
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowAbout()
        {
            FormHelper.OpenOwnedForm<frmAbout>(this);
        }

        //显示CRM界面
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowCRM()
        {
            FormHelper.OpenForm<frmSCRM>();
        }

        //显示统计界面
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowReport()
        {
            FormHelper.OpenForm<frmReport>();
        }

        //显示历史会话界面
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowHistory()
        {
            FormHelper.OpenForm<frmHistory>();
        }

        //显示工单
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowWorkOrder(long id = 0)
        {
            try
            {
                frmWorkOrder wOrder = null;
                // Scans the open forms and stops at the first frmWorkOrder, so at most one
                // existing instance is reused.
                for (int i = 0; i < Application.OpenForms.Count; i++)
                {
                    if (Application.OpenForms[i] is frmWorkOrder)
                    {
                        wOrder = Application.OpenForms[i] as frmWorkOrder;
                        break;
                    }
                }

                if (wOrder == null)
                {
                    // For a new window, Selected is set before Show.
                    wOrder = new frmWorkOrder();
                    wOrder.Selected = id;
                    wOrder.Show();
                }
                else
                {
                    // For an existing window, it is restored from minimized, reloaded and
                    // reinitialised, and Selected is assigned last, after loadWorkOrders and init
                    // have run.
                    wOrder.WindowState = FormWindowState.Normal;
                    wOrder.loadWorkOrders();//重新加载该工单
                    wOrder.init();//重新初始化
                    wOrder.Selected = id;
                }
            }
            catch (Exception ex)
            {
                this.WriteError(String.Format("ShowWorkOrder: {0}", ex.ToString()));
            }
        }


        //显示调查问卷
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowInteractive()
        {
            FormHelper.OpenForm<frmInteractive>();
        }

        //工作任务
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowCloudTask()
        {
            FormHelper.OpenForm<frmCloudTask>();
        }

        //显示指南
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowGuide()
        {
            // Each call creates a new frmGuidePage and calls addTabPage on it.
            new frmGuidePage().addTabPage();
        }

        /// <summary>
        /// 点击"最近会话"标签后的操作
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowRecentChat()
        {
            FormHelper.OpenForm<frmRecentChat>();
        }

        /// <summary>
        /// 显示联系人界面
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowContacts()
        {
            FormHelper.OpenForm<frmContacts>();
        }

        /// <summary>
        /// 显示平台公告界面
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowNews()
        {
            FormHelper.OpenForm<frmNews>();
        }

        /// <summary>
        /// 显示营销任务界面
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowMarketTasks()
        {
            FormHelper.OpenForm<frmMarketing>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitDialogue()
        {
            // Returns at once; LoadDialogue runs on a background task, as LoadRightTabContent does
            // below.
            ThreadExtended.RunTask(new Action(this.LoadDialogue));
        }

        /// <summary>
        /// 末尾的右侧界面显示工作绩效等等
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitRightTabContent()
        {
            ThreadExtended.RunTask(new Action(this.LoadRightTabContent));
        }
        #endregion

        #region Business Method
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateWorkOrders(string visitorid)
        {
            try
            {
                // string.Compare is case-sensitive and culture-aware; the count is refreshed only
                // when visitorid is non-empty and equals the current selection.
                if (!string.IsNullOrEmpty(visitorid) && string.Compare(visitorid, AppGlobal.CurrentSelected) == 0)
                    ThreadExtended.RunTask(() =>
                    {
                        this.GetWorkOrderNum();
                    });
            }
            catch (Exception ex)
            {
                this.WriteError(String.Format("UpdateWorkOrders: {0}", ex.ToString()));
            }
        }
        #endregion

        #region Private Method

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmMain_FormClosed(object sender, EventArgs e)
        {
            try
            {
                // Both shutdown and blacklist cleanup are started as tasks, and the handler
                // returns without waiting for either.
                this.StartShutdownClient();
                this.ClearExpiredBlacklist();
            }
            catch (Exception ex)
            {
                this.WriteError(string.Format("客户端关闭事件:{0}", ex.ToString()));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartShutdownClient()
        {
            ThreadExtended.RunTask(new Action(this.ShutdownClient));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearExpiredBlacklist()
        {
            ThreadExtended.RunTask(() =>
            {
                // The current local time is passed to BatchDeleteEntity on the visitor blacklist
                // table.
                DBManagerFactory.Instance().TableVisitorInBlacklist.BatchDeleteEntity(DateTime.Now);
            });
        }

        private static string JsString(object value)
        {
            // Converts any value to text and emits it as a single-quoted, escaped JavaScript
            // string, e.g. O'Neil becomes 'O\'Neil' and 3 becomes '3', so quotes or backslashes in
            // values cannot break the script passed to ExecuteJavascript.
            return JsonConvert.ToString(Convert.ToString(value) ?? string.Empty, '\'');
        }
        #endregion
    }
}
