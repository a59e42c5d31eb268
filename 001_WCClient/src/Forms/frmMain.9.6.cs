/*
 * Part of the main chat window: visitor-related actions look up the cached session through
 * SessionCacheManager, keyed by ScriptGlobalFunction.GetVisitorCID, and silently do nothing when
 * no session is cached. Otherwise they either send a contact message over WebSocketClient with a
 * numeric state code (8 evaluation, 14 and 13 blacklist add and remove, 12 blacklist edit) or run
 * a script built by ScriptGlobalFunction in the page. Other members open secondary windows or
 * refresh parts of the dialogue view through DialogInvoke. The form event handlers run startup
 * work when the form is shown, flip the toggle button between two states and track whether page
 * script is ready, which ParentChanged clears and ScriptDocumentCreated sets.
 */
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing.Imaging;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Config;
using WCClient.Code.Enums;
using WCClient.Code.Javascripts;
using WCClient.Code.Models;
using WCClient.Code.Services;
using WCClient.Code.TaskEntities;
using WCClient.Code.VirtualDialogue;
using WCClient.Code.WebSocket;
using WCClient.Resources;
using System.Windows.Forms;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Sends state 8 with the rating id, text and remark. The message is addressed by the
        /// cached session's visitorid, not by the argument; the argument is used only to find the
        /// session. Every exception is logged with the method name and not rethrown, like the other
        /// handlers here.
        /// </summary>
        public void EvaluateChat(string visitorid, int evaluateid, string evaluate, string remark)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(ScriptGlobalFunction.GetVisitorCID(visitorid), "");
                if (session == null)
                {
                    return;
                }
                this.DialogInvoke(delegate
                {
                    WebSocketClient.SendContactMessage(session.visitorid, new
                    {
                        state = 8,
                        evaluateid = evaluateid,
                        evaluate = evaluate,
                        remark = remark
                    });
                });
            }
            catch (Exception ex)
            {
                Logger.Error("EvaluateChat" + ex.ToString());
            }
        }

        public void ShowChatEvaluate(string visitorid)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(ScriptGlobalFunction.GetVisitorCID(visitorid), "");
                if (session == null)
                {
                    return;
                }
                // Only ssid and visitorid are passed to the page. They are serialized as compact
                // JSON, with no indentation, for the ShowChatEvaluate script.
                JObject obj = new JObject();
                obj.Add("ssid", session?.ssid);
                obj.Add("visitorid", session?.visitorid);

                this.ExecuteScript(ScriptGlobalFunction.ShowChatEvaluate(JsonConvert.SerializeObject(obj, Formatting.None)));
            }
            catch (Exception ex)
            {
                Logger.Error("ShowChatEvaluate" + ex.ToString());
            }
        }

        /// <summary>
        /// Sends state 14 to the visitor. The cached session is only checked for existence and is
        /// not used in the message.
        /// </summary>
        public void AddVisitorBlack(string visitorid)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(ScriptGlobalFunction.GetVisitorCID(visitorid), "");
                if (session == null)
                {
                    return;
                }
                this.DialogInvoke(delegate
                {
                    WebSocketClient.SendContactMessage(visitorid, new
                    {
                        state = 14
                    });
                });
            }
            catch (Exception ex)
            {
                Logger.Error("AddVisitorBlack" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns early when UserSetting.TurnoffWaiting is 1. It also returns when Navigation is
        /// null or its IsInDialogueTabPage script call returns true, so the countdown script only
        /// runs outside the dialogue tab page.
        /// </summary>
        public void CancelCountDown(string visitorid)
        {
            try
            {
                if (UserSetting.TurnoffWaiting == 1)
                {
                    return;
                }
                if (this.Navigation == null
                    || this.Navigation.Invoke<bool>("IsInDialogueTabPage"))
                {
                    return;
                }
                this.DialogInvoke(() =>
                {
                    this.ExecuteScript(ScriptGlobalFunction.CancelCountDown(visitorid));
                });
            }
            catch (Exception ex)
            {
                Logger.Error("CancelCountDown" + ex.ToString());
            }
        }

        /// <summary>
        /// Sends state 13 to the visitor; apart from the state value it is the same as
        /// AddVisitorBlack.
        /// </summary>
        public void RemoveVisitorBlack(string visitorid)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(ScriptGlobalFunction.GetVisitorCID(visitorid), "");
                if (session == null)
                {
                    return;
                }
                this.DialogInvoke(delegate
                {
                    WebSocketClient.SendContactMessage(visitorid, new
                    {
                        state = 13
                    });
                });
            }
            catch (Exception ex)
            {
                Logger.Error("RemoveVisitorBlack" + ex.ToString());
            }
        }

        /// <summary>
        /// Sends state 12 together with expirekind, which defaults to 1 when the caller leaves it
        /// out.
        /// </summary>
        public void EditVisitorBlack(string visitorid, int expirekind = 1)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(ScriptGlobalFunction.GetVisitorCID(visitorid), "");
                if (session == null)
                {
                    return;
                }
                this.DialogInvoke(delegate
                {
                    WebSocketClient.SendContactMessage(visitorid, new
                    {
                        state = 12,
                        expirekind = expirekind
                    });
                });
            }
            catch (Exception ex)
            {
                Logger.Error("EditVisitorBlack" + ex.ToString());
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

        /// <summary>
        /// frmPersonalSetting and frmAbout are opened as forms owned by this window; the other Show
        /// methods open forms through FormHelper.OpenForm without an owner.
        /// </summary>
        public void ShowPersonalSetting()
        {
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
        /// <summary>
        /// Reuses the first open form named "frmWorkOrder". It restores that form from minimized,
        /// brings it forward and selects the work order with the given id. Otherwise it creates a
        /// new window with Selected set to id before showing it. An id of 0 is passed through
        /// unchanged in both cases.
        /// </summary>
        public void ShowWorkOrder(long id = 0)
        {
            try
            {
                frmWorkOrder frm = null;
                for (int i = 0; i < Application.OpenForms.Count; i++)
                {
                    if (Application.OpenForms[i].Name == "frmWorkOrder")
                    {
                        frm = Application.OpenForms[i] as frmWorkOrder;
                        frm.WindowState = FormWindowState.Normal;
                        frm.Activate();
                        frm.BringToFront();
                        frm.SelectWorkOrder(id);
                        return;
                    }
                }
                frm = new frmWorkOrder();
                frm.Selected = id;
                frm.Show();
            }
            catch (Exception ex)
            {
                Logger.Error("ShowWorkOrder" + ex.ToString());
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

        /// <summary>
        /// Creates a new guide window on each call instead of going through FormHelper.
        /// </summary>
        public void ShowGuide()
        {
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

        public void InitDialogue()
        {
            this.DialogInvoke(delegate
            {
                this.InitDialogues();
            });
        }
        public void InitRightTabContent()
        {
            this.DialogInvoke(() =>
            {
                this.InitVisitorItemDetail();
            });
        }

        /// <summary>
        /// Refreshes the work orders only for the visitor currently selected. If visitorid is
        /// empty, or AppGlobal.CurrentSelected is a different string, or CurrentSelected is null,
        /// CompareTo returns nonzero and nothing happens.
        /// </summary>
        public void UpdateWorkOrders(string visitorid)
        {
            try
            {
                if (string.IsNullOrEmpty(visitorid)
           || visitorid.CompareTo(AppGlobal.CurrentSelected) != 0)
                {
                    return;
                }
                this.DialogInvoke(() =>
                {
                    this.InitVisitorWorkOrders();
                });
            }
            catch (Exception ex)
            {
                Logger.Error("UpdateWorkOrders" + ex.ToString());
            }
        }

        /// <summary>
        /// Variable objects are set up before the WebSocket so that their DialogInvoke calls are
        /// queued in that order. An exception in either step is logged, and a failure in the first
        /// skips the second.
        /// </summary>
        private void frmMain_Shown(object sender, EventArgs e)
        {
            try
            {
                InitVeriableObject();
                InitWebSocket();
            }
            catch (Exception ex)
            {
                Logger.Error("frmMain_Shown" + ex.ToString());
            }
        }

        private void InitVeriableObject()
        {
            this.DialogInvoke(() =>
            {
                this.InitVeriableObjects();
            });
        }

        /// <summary>
        /// Opens the WebSocket at form show only when UserSetting.OpenWebSocketBeforePageLoad is 1.
        /// </summary>
        private void InitWebSocket()
        {
            this.DialogInvoke(() =>
            {
                if (UserSetting.OpenWebSocketBeforePageLoad == 1)
                {
                    this.WSInit();
                }
            });
        }

        /// <summary>
        /// The Tag holds the button state: values of 0 or less, including a null Tag that Convert
        /// turns into 0, leave the button alone. For example, Tag 1 becomes 2 with the on image,
        /// and Tag 2 becomes 1 with the off image. Any value above 1 goes back to 1, and a
        /// non-numeric Tag throws and is logged.
        /// </summary>
        private void btnToggle_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.IsToggleLocked())
                {
                    return;
                }
                int state = Convert.ToInt32(this.btnToggle.Tag);
                if (state <= 0)
                {
                    return;
                }
                if (state == 1)
                {
                    this.btnToggle.Image = Properties.Resources.toggle_on;
                    this.btnToggle.Tag = 2;
                }
                else
                {
                    this.btnToggle.Tag = 1;
                    this.btnToggle.Image = Properties.Resources.toggle_off;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("btnToggle_Click" + ex.ToString());
            }
        }

        /// <summary>
        /// Moving the form under a new parent marks page script as not ready until a new script
        /// document is created.
        /// </summary>
        private void frmMain_ParentChanged(object sender, EventArgs e)
        {
            SetScriptReady(false);
        }

        private void bwvp_ScriptDocumentCreated(object sender, EventArgs e)
        {
            try
            {
                // Readiness is restored only when Action is FormiumAction.Implementation; other
                // actions leave the flag as it was.
                if (this.Action == FormiumAction.Implementation)
                {
                    this.SetScriptReady(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("bwvp_ScriptDocumentCreated" + ex.ToString());
            }
        }
    }
}
