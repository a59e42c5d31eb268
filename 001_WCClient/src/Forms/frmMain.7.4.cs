/*
 * Acts on a visitor's chat session and opens the main window's secondary windows. Most session
 * methods first read the cached session from the file named "session_" plus the visitor id plus
 * ".json", stop quietly when none is cached, and then run the real work on a thread-pool thread
 * through a delegate's BeginInvoke so the caller is not blocked. Failures caught here are written
 * to the log with WriteLog, but those catches only cover the code on the calling thread. Most
 * window openers hand off to FormHelper, while the work-order window is reused if one is already
 * open.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Media;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Net.HtmlUI;
using Net.HtmlUI.Native;
using ThoughtWorks.QRCode.Codec;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using IxteRio;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Config;
using WCClient.Code.Models;
using WCClient.Code.Helper;
using WCClient.Code.Services;
using WCClient.Code.Controls;
using WCClient.SDK;
using File = System.IO.File;
using WCClient.API;
using DotNet4.Utilities;
using WCClient.Code.Enums;

namespace WCClient.Forms
{
    //主界面
    partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// Event-handler shaped entry point; any exception from either step is logged rather than
        /// passed back to the event source.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private void OnResetTitleBar(object sender, EventArgs e)
        {
            try
            {
                // The refresh is first queued to the thread pool and then run once more directly
                // on the calling thread, so UpdateTitleBar runs twice per reset, in no fixed
                // order.
                ResetTitleBarState();
                UpdateTitleBar();
            }
            catch (Exception ex) 
            {
                WriteLog("重置标题栏状态失败" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private void ResetTitleBarState()
        {
            // BeginInvoke returns at once and EndInvoke is never called, so an exception inside
            // this delegate is not seen by the caller's catch block.
            new Action(() => 
            {
                UpdateTitleBar();
            }).BeginInvoke(null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void StartWeChat(JObject data)
        {
            try
            {
                // The try/catch around this only guards queuing the delegate; errors raised inside
                // StartWeChat_WORK happen on the pool thread and are not logged here.
                new Action(() => 
                {
                    JObject json = data;
                    this.StartWeChat_WORK(json);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) 
            {
                WriteLog("开启微信服务失败!" + ex.ToString());
            }
        }

        /// <summary>
        /// Overload taking a SessionItem: it forwards the session's id to the string-based
        /// ResendMsg on a pool thread, so session must be non-null when the delegate runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void ResendMsg(SessionItem session, string clientmsgid)
        {
            try
            {
                new Action(() => 
                {
                    this.ResendMsg(session.sessionid, clientmsgid);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { 
                WriteLog("消息转发失败" + ex.ToString()); 
            }
        }

        /// <summary>
        /// Same pattern as ResendMsg, forwarding session.sessionid to the string-based UndoMsg on a
        /// pool thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void UndoMsg(SessionItem session, string clientmsgid)
        {
            try
            {
                new Action(() => 
                {
                    this.UndoMsg(session.sessionid, clientmsgid);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { WriteLog("消息转发失败" + ex.ToString()); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void EvaluateChat(string visitorid, int evaluateid, string evaluate, string remark)
        {
            try
            {
                // The cache key is built from the visitor id, for example visitorid "abc" reads
                // "session_abc.json"; a null result means no session is cached and nothing is
                // sent.
                SessionItem session = SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>("session_" + visitorid + ".json", "");
                if (session == null)
                {
                    return;
                }
                // The lambda captures the session read above, so the evaluation uses the cached
                // visitor and talk ids even if the cache changes before the pool thread runs.
                new Action(() => 
                {
                    //发送评价
                    SendEvaluate(new JObject
                    {
                        { "gvisitoruid", session.gvisitoruid },//访客唯一id
                        { "gservicetalkid", session.gservicetalkid },//服务id
                        { "id", evaluateid },//选择的评价id
                        { "evaluate", evaluate },//选择的评价类型
                        { "remark", remark },//评价备注
                    });
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { WriteLog("访客评价失败" + ex.ToString()); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowChatEvaluate(string visitorid)
        {
            try
            {
                // Unlike the other session methods, this one runs synchronously on the calling
                // thread and hands its result to the page instead of a pool thread.
                SessionItem session = SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>("session_" + visitorid + ".json", "");
                if (session == null)
                {
                    return;
                }
                JObject json = new JObject();
                json.Add("gvisitoruid", session.gvisitoruid);//访客唯一id
                json.Add("gservicetalkid", session.gservicetalkid);//对话ID
                json.Add("gThirdPartyOpenid", session.gThirdPartyOpenid);
                // Formatting.None serialises the object onto one line, so the call becomes
                // showChatEvaluate({...}); with the JSON object passed directly as the script
                // argument.
                ExecuteJavascript("showChatEvaluate(" + json.ToString(Newtonsoft.Json.Formatting.None) + ");");
            }
            catch (Exception ex) 
            {
                WriteLog("加载访客评价失败" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void AddVisitorBlack(string visitorid)
        {
            try
            {
                // Returns without queuing anything when the visitor has no cached session.
                SessionItem session = SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>("session_" + visitorid + ".json", "");
                if (session == null)
                {
                    return;
                }
                new Action(() => 
                {
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { WriteLog("加入访客黑名单失败" + ex.ToString()); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void CancelCountDown(string visitorid)
        {
            try
            {
                // A TurnoffWaiting setting of 1 skips all countdown handling before any window
                // state is checked.
                if (UserSetting.TurnoffWaiting == 1)
                {
                    return;
                }
                // Control.Invoke throws when the window handle does not exist yet or the form is
                // disposed, so both cases return early instead.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                // Invoke blocks the caller until the delegate has run on the UI thread, so the
                // session lookup here happens on the UI thread.
                this.Invoke(new Action(() => 
                {
                    SessionItem session = SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>("session_" + visitorid + ".json", "");
                    if (session == null)
                    {
                        return;
                    }
                }));
            }
            catch (Exception ex) { WriteLog("访客离开失败" + ex.ToString()); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void RemoveVisitorBlack(string visitorid)
        {
            try
            {
                // Same guard as AddVisitorBlack: no cached session means nothing is queued.
                SessionItem session = SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>("session_" + visitorid + ".json", "");
                if (session == null)
                {
                    return;
                }
                new Action(() => 
                {
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { WriteLog("移除访客黑名单失败" + ex.ToString()); }
        }

        /// <summary>
        /// expirekind defaults to 1 when callers omit it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void EditVisitorBlack(string visitorid, int expirekind = 1)
        {
            try
            {
                // Returns without queuing anything when no session is cached for the visitor.
                SessionItem session = SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>("session_" + visitorid + ".json", "");
                if (session == null)
                {
                    return;
                }
                new Action(() => 
                {
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { WriteLog("修改访客黑名单失败" + ex.ToString()); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowSetting()
        {
            FormHelper.OpenForm<WCClient.Forms.frmSetting>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowLeaveMessage()
        {
            FormHelper.OpenForm<WCClient.Forms.frmLeaveMessage>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowHelp()
        {
            FormHelper.OpenForm<frmHelp>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowPersonalSetting()
        {
            // Unlike the other openers, this one and ShowAbout pass the main form to FormHelper as
            // the owner.
            FormHelper.OpenOwnedForm<WCClient.Forms.frmPersonalSetting>(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowAbout()
        {
            FormHelper.OpenOwnedForm<WCClient.Forms.frmAbout>(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowCRM()
        {
            FormHelper.OpenForm<frmSCRM>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowReport()
        {
            FormHelper.OpenForm<WCClient.Forms.frmReport>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowHistory()
        {
            FormHelper.OpenForm<frmHistory>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowWorkOrder(long id = 0)
        {
            try
            {
                frmWorkOrder frm = null;
                // Windows are matched by their title text, not their type; string.Compare here is
                // case-sensitive.
                for(int i = 0; i < Application.OpenForms.Count; i++)
                {
                    if(string.Compare(Application.OpenForms[i].Text, "工单") == 0)
                    {
                        // If a window titled "工单" is not a frmWorkOrder, the cast yields null and
                        // a new work-order window is created below.
                        frm = Application.OpenForms[i] as frmWorkOrder;
                        break;
                    }
                }
                if (frm != null)
                {
                    // Restoring to Normal brings back a minimised window before it is activated
                    // and raised.
                    frm.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    frm.Activate();
                    frm.BringToFront();
                    // An already open window is told which work order to select; the default id 0
                    // is passed on unchanged.
                    frm.SelectWorkOrder(id);
                    return;
                }
                frm = new frmWorkOrder();
                // A new window gets the id through its Selected property before Show, so it is set
                // before the window is displayed.
                frm.Selected = id;
                frm.Show();
            }
            catch (Exception ex) { WriteLog("工单服务窗口开启失败" + ex.ToString()); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowInteractive()
        {
            FormHelper.OpenForm<frmInteractive>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowCloudTask()
        {
            FormHelper.OpenForm<frmCloudTask>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowGuide()
        {
            // ShowDialog blocks the calling thread until the guide window closes, unlike the other
            // openers.
            new frmGuidePage().ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowRecentChat()
        {
            FormHelper.OpenForm<frmRecentChat>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowContacts()
        {
            FormHelper.OpenForm<frmContacts>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowNews()
        {
            FormHelper.OpenForm<frmNews>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void ShowMarketTasks()
        {
            FormHelper.OpenForm<frmMarketing>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void InitDialogue()
        {
            new Action(() => 
            {
                // LoadDialogue runs on a thread-pool thread, so this method returns before the
                // dialogue is loaded.
                LoadDialogue();
            }).BeginInvoke(null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void InitRightTabContent()
        {
            new Action(() => 
            {
            }).BeginInvoke(null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void UpdateWorkOrders(string visitorid)
        {
            try
            {
                // Work orders are only loaded for the visitor currently selected; for example
                // visitorid "v1" with CurrentSelected "v2" returns, as does a null or empty
                // visitorid.
                if (string.IsNullOrEmpty(visitorid) || string.Compare(visitorid, AppGlobal.CurrentSelected) != 0)
                {
                    return;
                }
                new Action(() => 
                {
                    // Loading happens on a pool thread, so the selection may have changed again by
                    // the time LoadWorkOrders runs.
                    LoadWorkOrders(visitorid);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { WriteLog("更新访客工单失败" + ex.ToString()); }
        }
    }
}
