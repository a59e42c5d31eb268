/*
 * Entry points on the main form that look up cached chat sessions or users and then call into the
 * embedded browser page, hand the session to a controller, or open other windows. Sessions are
 * read from SessionCacheManager with keys built by SessionItemCacheKey, and a missing session or
 * user ends the call silently. Most action methods act only when InvokeRequired is true: they
 * queue the work onto the UI thread with BeginInvoke and do nothing when already called on the UI
 * thread. Each try block catches only what is thrown before the delegate is queued, because the
 * queued delegate runs later on the UI thread, outside that try. The Show methods delegate window
 * creation to FormHelper.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ChromeUI;
using WCClient.Code.Common;
using Net.HtmlUI;
using Net.BridgeForm;
using WCClient.Code;
using WCClient.Code.Controls;
using WCClient.Code.Forms;
using WCClient.Code.Models;
using WCClient.Code.Naming;
using WCClient.Code.Services;
using WCClient.Code.Controllers;
using WCClient.Code.Enum;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        public void InviteScore(string visitorid)
        {
            try
            {
                // The session is read on the calling thread before marshaling, so the queued call
                // captures this session object.
                var session = SessionCacheManager.GetCacheModel<SessionItem>(SessionItemCacheKey.USER_TO_SERVER_(visitorid));
                if(session == null)
                {
                    return;
                }
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() =>
                    {
                        // The page function receives the session's own visitorid rather than the
                        // argument, plus the flag true.
                        WebBrowserBase.ExecuteJavascriptWithResult("InviteScore", session.visitorid, true);
                    }));
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("error at InviteScore:" + e.ToString());
            }
        }

        public void StartInnerChat(long receiver)
        {
            try
            {
                if(InvokeRequired)
                {
                    BeginInvoke(new Action(() =>
                    {
                        // Runs on the UI thread; an internal chat needs the receiver in the user
                        // cache, otherwise nothing is shown.
                        var user = SessionCacheManager.GetCacheModel<AllUserItem>(SessionCacheManager.USER_(receiver));
                        if (user == null)
                        {
                            return;
                        }
                        // Internal chats are keyed by the pair sender.id and receiver, so each
                        // pair maps to one cached session.
                        var session = SessionCacheManager.GetCacheModel<SessionItem>(SessionItemCacheKey.USERS_TO_ROOM_(sender.id, receiver));
                        if (session == null)
                        {
                            // A fresh internal session uses sender.id as its id and the receiver
                            // number as doname, and is marked fromGroup.
                            session = new SessionItem()
                            {
                                id = sender.id.ToString(),
                                chattype = ChatTypes.Inernal,
                                starttime = DateTime.Now.TimeText(),
                                doname = receiver.ToString(),
                                fromGroup = true
                            };

                            // The new session is cached before the list is initialised, so a
                            // repeated call for the same pair takes the else branch.
                            SessionCacheManager.SetCacheModel(SessionItemCacheKey.USERS_TO_ROOM_(sender.id, receiver), session);
                            // Fills visitorid from the receiver only when it is unset, giving the
                            // page a key to address this session by.
                            if (session.visitorid == null)
                            {
                                session.visitorid = SessionItemCacheKey.USER_(receiver);
                            }

                            // Registers only the newly created session with the session list. An
                            // existing session is not registered again.
                            User_InitSessionList(new List<SessionItem>() { session });
                        }
                        else
                        {
                            // Raises valid to at least qianjian; a session already at or above
                            // that level keeps its value.
                            if(session.valid < ValidType.qianjian)
                            {
                                session.valid = ValidType.qianjian;
                            }
                        }

                        // Sends the receiver's user details and the whole session object to the
                        // page so it can open or focus the conversation.
                        WebBrowserBase.ExecuteJavascriptWithResult("recvStartUserSession", new
                        {
                            senderId = user.id,
                            senderType = user.type,
                            senderName = user.nickname,
                            senderPhotoUrl = user.photo,
                            sendTime = DateTime.Now.TimeText(),
                            ui = session
                        }, true);
                    }));
                }
            }
            catch(Exception e)
            {
                LogHelper.Error("error at StartInnerChat:" + e.ToString());
            }
        }

        public void StartWeChat(JObject data)
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() =>
                    {

                        // Continues only when the cache holds an entry keyed by the CorpID text
                        // itself.
                        if (!SessionCacheManager.ContainKey(data["CorpID"].ToString()))
                        {
                            return;
                        }

                        // UserID is converted to long so it can build the same user key used by
                        // StartInnerChat.
                        long receiver = data["UserID"].ToValue<long>();

                        var user = SessionCacheManager.GetCacheModel<AllUserItem>(SessionCacheManager.USER_(receiver));
                        if (user == null)
                        {
                            return;
                        }
                        // Writes the nickname into the caller's JObject, so the same object, now
                        // changed, is what gets sent.
                        data["Nickname"] = user.nickname;
                        wechatController.Send("StartChat", data);
                    }));
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("error at StartWeChat:" + e.ToString());
            }
        }

        public void ResendMsg(SessionItem session,string clientmsgid)
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() => 
                    {
                        // Passes the session's visitorid and the client message id to the page
                        // function of the same name.
                        webBrowserBase.ExecuteJavascriptWithResult("ResendMsg",session.visitorid, clientmsgid);
                    }));
                }
            }
            catch(Exception e)
            {
                LogHelper.Error("error at ResendMsg:" + e.ToString());
            }
        }

        public void UndoMsg(SessionItem session, string clientmsgid)
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() =>
                    {
                        // Same call pattern as ResendMsg, but invokes the page's UndoMsg.
                        webBrowserBase.ExecuteJavascriptWithResult("UndoMsg", session.visitorid, clientmsgid);
                    }));
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("error at ResendMsg:" + e.ToString());
            }
        }

        public void EvaluateChat(string visitorid,int evaluateid, string evaluate, string remark)
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() =>
                    {
                        // Unlike InviteScore, the session is looked up inside the delegate, on the
                        // UI thread.
                        var session = SessionCacheManager.GetCacheModel<SessionItem>(SessionItemCacheKey.USER_TO_SERVER_(visitorid));
                        if (session == null)
                        {
                            return;
                        }

                        // The evaluation id, text and remark go to the evaluate controller
                        // together with the whole session.
                        evaluateController.Grade(session, evaluateid, evaluate, remark);
                    }));
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("error at ResendMsg:" + e.ToString());
            }
        }

        public void ShowChatEvaluate(string visitorid)
        {
            try
            {
                // This method neither checks InvokeRequired nor marshals, so the lookup and the
                // script call run on whatever thread calls it.
                var session = SessionCacheManager.GetCacheModel<SessionItem>(SessionItemCacheKey.USER_TO_SERVER_(visitorid));
                JObject data;
                if (session == null)
                {
                    return;
                }
                else
                {
                    // Builds the payload from the session's stored evaluation; for example, with
                    // evaluateid 3 and evaluate "good" the page receives
                    // ShowChatEvaluate({"Id":3,"Content":"good"}).
                    data = new JObject();
                    data.Add("Id", session.evaluateid);
                    data.Add("Content", session.evaluate);
                }
                // Formatting.None keeps the JSON on one line, so the whole call is a single script
                // expression.
                ExecuteJavascript("ShowChatEvaluate(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
            }
            catch (Exception e)
            {
                LogHelper.Error("error at ShowChatEvaluate:" + e.ToString());
            }
        }

        public void AddVisitorBlack(string visitorid)
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() =>
                    {
                        var session = SessionCacheManager.GetCacheModel<SessionItem>(SessionItemCacheKey.USER_TO_SERVER_(visitorid));
                        if (session == null)
                        {
                            return;
                        }

                        // Blacklisting takes the whole session, not only the visitor id.
                        visitorController.AddVisitorBlack(session);
                    }));
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("error at AddVisitorBlack:" + e.ToString());
            }
        }

        public void CancelCountDown(string visitorid)
        {
            try
            {
                // When waiting is turned off in the user settings, there is no countdown to
                // cancel.
                if(Config.UserSetting.TurnoffWaiting == 1)
                {
                    return;
                }

                // BeginInvoke throws when the form has no window handle, so a form that is not yet
                // created or already disposed is skipped.
                if (!IsHandleCreated || IsDisposed)
                {
                    return;
                }

                // Unlike the other actions, this always queues the call, even when already on the
                // UI thread.
                BeginInvoke(new Action(() =>
                {
                    serviceController.CancelCountDown(visitorid);
                }));
            }
            catch (Exception e)
            {
                LogHelper.Error("error at CancelCountDown:" + e.ToString());
            }
        }

        public void RemoveVisitorBlack(string visitorid)
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() =>
                    {
                        var session = SessionCacheManager.GetCacheModel<SessionItem>(SessionItemCacheKey.USER_TO_SERVER_(visitorid));
                        if (session == null)
                        {
                            return;
                        }

                        // Same lookup and guard as AddVisitorBlack, but the controller removes the
                        // entry.
                        visitorController.RemoveVisitorBlack(session);
                    }));
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("error at RemoveVisitorBlack:" + e.ToString());
            }
        }

        public void EditVisitorBlack(string visitorid, int expirekind = 1)
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() =>
                    {
                        var session = SessionCacheManager.GetCacheModel<SessionItem>(SessionItemCacheKey.USER_TO_SERVER_(visitorid));
                        if (session == null)
                        {
                            return;
                        }

                        // expirekind is passed through unchanged and is 1 when the caller leaves
                        // it out.
                        visitorController.EditVisitorBlack(session, expirekind);
                    }));
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("error at EditVisitorBlack:" + e.ToString());
            }
        }

        public void ShowSetting()
        {
            FormHelper.OpenForm<frmSetting>();
        }

        public void ShowLeaveMessage()
        {
            FormHelper.OpenForm<frmLeaveMessage>();
        }

        public void ShowHelp()
        {
            FormHelper.OpenForm<frmHelp>();
        }

        public void ShowPersonalSetting()
        {
            // Opened as an owned window of this form, unlike most other windows here.
            FormHelper.OpenOwnedForm<frmPersonalSetting>(this);
        }

        public void ShowAbout()
        {
            FormHelper.OpenOwnedForm<frmAbout>(this);
        }

        public void ShowCRM()
        {
            FormHelper.OpenForm<frmSCRM>();
        }

        public void ShowReport()
        {
            FormHelper.OpenForm<frmReport>();
        }

        public void ShowHistory()
        {
            FormHelper.OpenForm<frmHistory>();
        }

        public void ShowWorkOrder(long id = 0)
        {
            try
            {
                // Looks for an existing work order window so that only one is used, searching by
                // type name.
                for(int i = 0; i < Application.OpenForms.Count; i++)
                {
                    var form = Application.OpenForms[i];
                    if(form.GetType().Name == typeof(frmWorkOrder).Name)
                    {
                        frmWorkOrder workOrder = form as frmWorkOrder;
                        // Restores a minimised window before activating it, then points it at the
                        // requested id.
                        form.WindowState = FormWindowState.Normal;
                        form.Activate();
                        workOrder.Selected = id;
                        return;
                    }
                }
                // Without an open window a new one is created, and its Selected is set to id
                // through the callback; the default id 0 is passed unchanged.
                FormHelper.OpenForm<frmWorkOrder>((f) => 
                {
                    f.Selected = id;
                });
            }
            catch (Exception e)
            {
                LogHelper.Error("error at ShowWorkOrder:" + e.ToString());
            }
        }

        public void ShowInteractive()
        {
            FormHelper.OpenForm<frmInteractive>();
        }

        public void ShowCloudTask()
        {
            FormHelper.OpenForm<frmCloudTask>();
        }

        public void ShowGuide()
        {
            // Creates and shows a new guide window on every call instead of going through
            // FormHelper.
            new frmGuidePage().Show();
        }

        public void ShowRecentChat()
        {
            FormHelper.OpenForm<frmRecentChat>();
        }

        public void ShowContacts()
        {
            FormHelper.OpenForm<frmContacts>();
        }

        public void ShowNews()
        {
            FormHelper.OpenForm<frmNews>();
        }

        public void ShowMarketTasks()
        {
            FormHelper.OpenForm<frmMarketing>();
        }
    }
}
