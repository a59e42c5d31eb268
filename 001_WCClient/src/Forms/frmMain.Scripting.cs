/*
 * Provides the main window's public handlers for visitor sessions, child windows and background
 * refreshes. The session handlers build a cache key from the visitor id and
 * AppGlobal.CurrentSelected and fetch the SessionItem from SessionCacheManager. If the session is
 * found, they hand the work to a thread-pool thread through Action.BeginInvoke, so the caller
 * returns before that work runs. The window handlers open forms through FormHelper, and
 * ShowWorkOrder reuses an open work-order window when there is one. Failures caught in each method
 * are written through AppLogger, tagged with the method name.
 */
using WCClient.Forms;
using Newtonsoft.Json.Linq;
using System;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Config;
using WCClient.Code.Models;
using WCClient.Code.ExtendTools;
using WCClient.Code.Helpers;
using System.Windows.Forms;

using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// 打开企业微信
        /// </summary>
        /// <param name="data">启动参数</param>
        public void StartWeChat(JObject data)
        {
            try
            {
                // Action.BeginInvoke queues the delegate on a thread-pool thread and returns at
                // once. The surrounding catch therefore logs only failures raised before that
                // hand-off, not failures inside the delegate. The delegate copies the weChatPath
                // setting into data's "path" key, replacing any value already there.
                new Action(delegate
                {
                    data["path"] = AppConfigurationHelper.GetValue("weChatPath");
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppLogger.WriteLog("StartWeChat", ex.ToString());
            }
        }

        /// <summary>
        /// 重发消息
        /// </summary>
        /// <param name="session"></param>
        /// <param name="clientmsgid"></param>
        public void ResendMsg(SessionItem session, string clientmsgid)
        {
            try
            {
                new Action(delegate
                {
                    // The id is logged before the null check, so every resend request leaves a log
                    // line, even when the session turns out to be missing.
                    AppLogger.WriteLog("EnterpriseWeChat-ReSendMsg", $"clientmsgid：{clientmsgid}");
                    // A null session, or one without VisitorInfo, ends the work after logging
                    // "会话内容不存在".
                    if (session == null || session.VisitorInfo == null)
                    {
                        AppLogger.WriteLog("EnterpriseWeChat-ReSendMsg", $"会话内容不存在");
                        return;
                    }

                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppLogger.WriteLog("EnterpriseWeChat-Msg", ex.ToString());
            }

        }

        /// <summary>
        /// 撤消消息
        /// </summary>
        /// <param name="session"></param>
        /// <param name="clientmsgid"></param>
        public void UndoMsg(SessionItem session, string clientmsgid)
        {
            try
            {
                new Action(delegate
                {
                    // This uses the same guard as ResendMsg: a missing session or VisitorInfo is
                    // logged and the delegate returns.
                    if (session == null || session.VisitorInfo == null)
                    {
                        AppLogger.WriteLog("EnterpriseWeChat-UndoMsg", $"会话内容不存在");
                        
                        return;
                    }

                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppLogger.WriteLog("EnterpriseWeChat-Msg", ex.ToString());
            }
        }

        /// <summary>
        /// 发送在线评价
        /// </summary>
        /// <param name="visitorid">用户id</param>
        /// <param name="evaluateid">评价id</param>
        /// <param name="evaluate">评语</param>
        /// <param name="remark">备注</param>
        public void EvaluateChat(string visitorid, int evaluateid, string evaluate, string remark)
        {
            try
            {
                // The cache key joins the two ids with an underscore; for example, visitorid "abc"
                // and CurrentSelected "xyz" give "abc_xyz". The lookup therefore depends on which
                // item is selected when the call arrives.
                var session = SessionCacheManager.GetCacheModel<SessionItem>($"{visitorid}_{AppGlobal.CurrentSelected}", "");
                // A missing session returns silently and writes no log line.
                if (session == null)
                {
                    return;
                }

                new Action(delegate
                {
                    // The steps run in order on one background thread. The evaluation and
                    // LastUpdateTime are set on the session before CrmEvent builds its action from
                    // it, so the invoked action sees the new values.
                    session.HandleEvaluateChat(evaluateid, evaluate, remark);
                    session.LastUpdateTime = DateTime.Now;
                    var action = CrmEvent.GetCustomerSatisfaction<CrmEvent>(session);
                    action.Invoke();
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppLogger.WriteLog("EvaluateChat", ex.ToString());
            }
        }

        /// <summary>
        /// 显示聊天评价
        /// </summary>
        /// <param name="visitorid"></param>
        public void ShowChatEvaluate(string visitorid)
        {
            try
            {
                // This lookup runs on the calling thread, unlike the background work in the other
                // session handlers.
                var session = SessionCacheManager.GetCacheModel<SessionItem>($"{visitorid}_{AppGlobal.CurrentSelected}", "");
                if (session == null)
                {
                    return;
                }

                // Formatting.None serializes the three flags onto a single line, so the JSON can
                // be embedded directly as the argument of the CallBackShowEvaluation call.
                var param = new JObject();
                param.Add("HideEva", session.HideEva);
                param.Add("HideWon", session.HideWon);
                param.Add("HideRemark", session.HideRemark);
                ExecuteJavaScript($"CallBackShowEvaluation({param.ToString(Newtonsoft.Json.Formatting.None)})");
            }
            catch (Exception ex)
            {
                AppLogger.WriteLog("ShowChatEvaluate", ex.ToString());
            }
        }

        /// <summary>
        /// 访客黑名单
        /// </summary>
        /// <param name="visitorid">访客id</param>
        public void AddVisitorBlack(string visitorid)
        {
            try
            {
                // Same cache key as EvaluateChat; AddBlack is called here without the expirekind
                // argument that EditVisitorBlack passes.
                var session = SessionCacheManager.GetCacheModel<SessionItem>($"{visitorid}_{AppGlobal.CurrentSelected}", "");
                if (session == null)
                {
                    return;
                }

                new Action(delegate
                {
                    session.AddBlack();

                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppLogger.WriteLog("AddVisitorBlack", ex.ToString());
            }
        }
        
        /// <summary>
        /// 取消倒计时提示
        /// </summary>
        /// <param name="visitorid">访客id</param>
        public void CancelCountDown(string visitorid)
        {
            try
            {
                // When TurnoffWaiting is 1, the method returns before any UI work.
                if (UserSetting.TurnoffWaiting == 1)
                {
                    return;
                }

                // Control.Invoke throws if the window handle does not exist yet or the form is
                // disposed, so both cases return early instead.
                if (!IsHandleCreated || IsDisposed)
                {
                    return;
                }

                // Invoke runs the delegate on the UI thread and blocks the caller until it
                // finishes.
                Invoke(new Action(delegate
                {
                }));
            }
            catch (Exception ex)
            {
                AppLogger.WriteLog("CancelCountDown", ex.ToString());
            }
        }

        /// <summary>
        /// 删除黑名单
        /// </summary>
        /// <param name="visitorid">访客id</param>
        public void RemoveVisitorBlack(string visitorid)
        {
            try
            {
                // Removal uses the same session lookup and background hand-off as AddVisitorBlack.
                var session = SessionCacheManager.GetCacheModel<SessionItem>($"{visitorid}_{AppGlobal.CurrentSelected}", "");
                if (session == null)
                {
                    return;
                }

                new Action(delegate
                {
                    session.RemoveBlack();
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppLogger.WriteLog("RemoveVisitorBlack", ex.ToString());
            }
        }

        /// <summary>
        /// 编辑黑名单
        /// </summary>
        /// <param name="visitorid">访客id</param>
        /// <param name="expirekind"></param>
        public void EditVisitorBlack(string visitorid, int expirekind = 1)
        {
            try
            {
                var session = SessionCacheManager.GetCacheModel<SessionItem>($"{visitorid}_{AppGlobal.CurrentSelected}", "");
                if (session == null)
                {
                    return;
                }

                new Action(delegate
                    {
                        // expirekind is 1 when the caller omits it, and it is passed through to
                        // AddBlack unchanged.
                        session.AddBlack(expirekind);

                    }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppLogger.WriteLog("EditVisitorBlack", ex.ToString());
            }
        }

        /// <summary>
        /// 系统设置
        /// </summary>
        public void ShowSetting()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmSetting>();
        }

        /// <summary>
        /// 留言
        /// </summary>
        public void ShowLeaveMessage()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmLeaveMessage>();
        }

        /// <summary>
        /// 帮助
        /// </summary>
        public void ShowHelp()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmHelp>();
        }

        /// <summary>
        /// 消息提醒设置
        /// </summary>
        public void ShowPersonalSetting()
        {
            // Unlike the OpenForm calls, OpenOwnedForm receives this main form as an argument.
            WCClient.Code.Common.FormHelper.OpenOwnedForm<frmPersonalSetting>(this);
        }

        /// <summary>
        /// 显示关于我们
        /// </summary>
        public void ShowAbout()
        {
            WCClient.Code.Common.FormHelper.OpenOwnedForm<frmAbout>(this);
        }

        /// <summary>
        /// 显示客户资料
        /// </summary>
        public void ShowCRM()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmSCRM>();
        }

        /// <summary>
        /// 显示接待报表
        /// </summary>
        public void ShowReport()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmReport>();
        }

        /// <summary>
        /// 显示聊天记录
        /// </summary>
        public void ShowHistory()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmHistory>();
        }

        /// <summary>
        /// 显示工单
        /// </summary>
        /// <param name="id"></param>
        public void ShowWorkOrder(long id = 0)
        {
            try
            {
                frmWorkOrder form = null;
                // The loop scans FormHelper.Forms by form Name and breaks on the next pass after a
                // match, so the first frmWorkOrder found is the one used.
                for (int idx = 0; idx < FormHelper.Forms.Count; idx++)
                {
                    if (form != null) break;
                    var flag = FormHelper.Forms[idx].Name == "frmWorkOrder";
                    if (flag)
                    {
                        form = FormHelper.Forms[idx] as frmWorkOrder;
                    }
                }
                if (form == null)
                {
                    // With no open work-order window, a new one is created. Otherwise, setting
                    // WindowState to Normal restores an existing window that was minimized or
                    // maximized.
                    form = new frmWorkOrder();
                }
                else
                {
                    form.WindowState = FormWindowState.Normal;
                }
                // Selected is set on both the new and the reused form. It is 0 when the caller
                // passes no id.
                form.Selected = id;
                form.Activate();
            }
            catch (Exception ex)
            {
                AppLogger.WriteLog("ShowWorkOrder", ex.ToString());
            }
        }

        /// <summary>
        /// 显示智能看板
        /// </summary>
        public void ShowInteractive()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmInteractive>();
        }

        /// <summary>
        /// 显示云端任务
        /// </summary>
        public void ShowCloudTask()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmCloudTask>();
        }

        /// <summary>
        /// 显示用户指引页
        /// </summary>
        public void ShowGuide()
        {
            // A new guide page is created on every call; there is no lookup for an open one,
            // unlike ShowWorkOrder.
            var form = new frmGuidePage();
            form.Activate();
        }

        /// <summary>
        /// 显示最近联系
        /// </summary>
        public void ShowRecentChat()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmRecentChat>();
        }

        /// <summary>
        /// 显示通讯录
        /// </summary>
        public void ShowContacts()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmContacts>();
        }

        /// <summary>
        /// 打开公众号文章
        /// </summary>
        public void ShowNews()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmNews>();
        }

        /// <summary>
        /// 打开精准营销界面
        /// </summary>
        public void ShowMarketTasks()
        {
            WCClient.Code.Common.FormHelper.OpenForm<frmMarketing>();
        }

        /// <summary>
        /// 初始化正在咨询列表
        /// </summary>
        public void InitDialogue()
        {
            // RefreshDialogueList runs on a thread-pool thread, so this method returns before the
            // list is refreshed.
            new Action(RefreshDialogueList).BeginInvoke(null, null);
        }

        /// <summary>
        /// 初始化右侧聊天背景色
        /// </summary>
        public void InitRightTabContent()
        {
            new Action(delegate
            {
                // SetChatBodyStyle is called from a thread-pool thread rather than the UI thread.
                SetChatBodyStyle();
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// 更新进行中的工单信息
        /// </summary>
        /// <param name="visitorid"></param>
        public void UpdateWorkOrders(string visitorid)
        {
            try
            {
                // Only the currently selected visitor triggers a refresh. A null or empty id, or
                // an id for any other visitor, returns without work.
                if (string.IsNullOrEmpty(visitorid) || visitorid != AppGlobal.CurrentSelected)
                {
                    return;
                }
                new Action(delegate
                {
                    RefreshWorkOrders();
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppLogger.WriteLog("UpdateWorkOrders", ex.ToString());
            }
        }

        /// <summary>
        /// 写入界面打开记录日志
        /// </summary>
        private void frmMain_Shown(object sender, EventArgs e)
        {
            try
            {
                // Both calls run synchronously on the UI thread inside one try, so an exception
                // from RefreshWorkOrders skips WriteOpenLog.
                RefreshWorkOrders();
                WriteOpenLog();
            }
            catch (Exception exception)
            {
                AppLogger.WriteLog("frmMain_Shown", exception.ToString());
            }
        }
    }
}
