/*
 * Pushed notices are handled here. Each handler reads a MessageItem and updates the session,
 * customer or message cache rows found by customer ID (mostly with a "State=1" filter). UI work is
 * then run on the form's thread through InvokeIfNeeded. Every method catches its own exceptions
 * and writes them to the log, so a bad notice does not reach the caller. Several handlers first
 * check IsHandleCreated and IsDisposed so that nothing touches a form that is not ready or already
 * disposed. LoadSession rebuilds the session list from a comma-separated customer ID string and
 * resets unread counts as it goes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ChromeUI;
using DevComponents.AdvTree;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Common;
using WCClient.MessageListen;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common.TCPTool;
using MC;
using YPLite;
using ThoughtWorks.QRCode.Codec;
using System.Drawing.Imaging;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System.Management;
using Net.DesignUI;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using ICSharpCode.SharpZipLib.Zip;
using MessageBox = System.Windows.Forms.MessageBox;
using Formium.HtmlRenderer.DirectUI.Core.Gif;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnRecvEventProcCustomMsgNotice(MessageItem msg)
        {
            try
            {
                // An input of "null" gives a null JObject and ends the handler here; malformed
                // JSON throws instead and lands in the catch below.
                JObject obj = JsonConvert.DeserializeObject<JObject>(msg.message);
                if (obj == null)
                {
                    return;
                }

                // The JSON is turned into a field dictionary for SessionItem; a null or empty
                // result means there is nothing to merge, so no cache is changed.
                Dictionary<string, object> dic_sess_source = CheckData.JObjectToDic<SessionItem>(obj);
                if (dic_sess_source == null || dic_sess_source.Count == 0)
                {
                    return;
                }

                // Only the State=1 session of the message's customer is updated; a false result
                // stops the handler before anything is read back.
                bool bupdatesession = SessionCacheManager.UpdateCacheModel<SessionItem>(dic_sess_source, "CustomID=" + CheckData.GetMessageItemCustom(msg) + " and State=1");
                if (bupdatesession == false)
                {
                    return;
                }

                // The session is read back after the merge, so session.CustomID below comes from
                // the cached row rather than from the notice.
                var session = SessionCacheManager.GetCacheModel<SessionItem>("CustomID=" + CheckData.GetMessageItemCustom(msg) + " and State=1", "");
                if (session == null)
                {
                    return;
                }

                // This runs only when the notice carries a non-empty custom ID value. That value
                // is written into the CRM cache column ConstCacheColumnName of the matching
                // State=1 customer.
                if (dic_sess_source.ContainsKey(Config.CONST_Custom_ID) && CheckData.StringIsNullOrEmpty(dic_sess_source[Config.CONST_Custom_ID].ToString()) == false)
                {
                    var dic_cus = new Dictionary<string, object>();
                    dic_cus.Add(CRMCacheManager.ConstCacheColumnName, dic_sess_source[Config.CONST_Custom_ID].ToString());
                    CRMCacheManager.UpdateCacheModel<CustomItem>(dic_cus
                                    ,Config.Field_CustomID + "=" + session.CustomID
                                        + " and State=1");

                    // The chat form is rebuilt only when the changed customer is the one currently
                    // selected, so notices for other customers never switch the open chat.
                    if (CheckData.StringIsNullOrEmpty(AppGlobal.CurrentSelected) == false && AppGlobal.CurrentSelected == session.CustomID)
                    {
                        var curCust = (CustomItem)SynchCommonData.checkCachSessnData(session);
                        this.InvokeIfNeeded(() =>
                        {
                            OnCreateCustomChatForm(curCust);
                        });
                    }
                }

                // pictureBox6 is shown on every path that reaches this point, even when the CRM
                // branch above was skipped.
                this.InvokeIfNeeded(() =>
                {
                    pictureBox6.Visible = true;
                });
            }
            catch (Exception ex)
            {
                CommonFunction.WriteLog("接收事件异常:OnRecvEventProcCustomMsgNotice"+ ex.ToString());
            }
        }

        /// <summary>
        /// Processes the code message notice.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool OnRecvEventProcCodeMsgNotice(MessageItem msg)
        {
            CustomItem custom;
            // result is never set to true, so this method returns false on every path.
            var result = false;
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(msg.message);
                if (obj == null)
                {
                    return result;
                }

                // If CONST_CustomInfo is absent, the indexer yields null and ToString throws a
                // NullReferenceException, which the catch logs.
                custom = JsonConvert.DeserializeObject<CustomItem>(obj[Config.CONST_CustomInfo].ToString());
                if (custom != null)
                {
                    // The customer is added to the CRM cache only when the deserialisation
                    // produced an object.
                    CRMCacheManager.AddCacheModel(custom);
                }

                // The chat form opens only when the message's custom value equals this operator's
                // ID written as a string, for example "15" with OperatorID 15.
                if (CheckData.StringIsNullOrEmpty(CheckData.GetMessageItemCustom(msg)) == false
                    && CheckData.GetMessageItemCustom(msg) == Config.OperatorID.ToString())
                {
                    this.InvokeIfNeeded(() =>
                    {
                        OnCreateCustomChatForm(custom);
                    });
                }
            }
            catch (Exception ex)
            {
                CommonFunction.WriteLog("接收事件异常:OnRecvEventProcCustomMsgNotice" + ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Loads the session.
        /// </summary>
        /// <param name="selCusts">The sel custs.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadSession(string selCusts)
        {
            try
            {
                string[] origCustArray = null;
                // Null or empty input returns at once, so the current list box contents stay as
                // they were.
                if (CheckData.StringIsNullOrEmpty(selCusts))
                {
                    return;
                }

                // RemoveEmptyEntries drops blanks, so "3,,7," yields ["3","7"].
                origCustArray = selCusts.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (origCustArray.Length == 0)
                {
                    return;
                }

                var allsessions = new List<SessionItem>();
                var request = new Dictionary<string, object>();
                SessionItem cursel = null;

                foreach (string custid in origCustArray)
                {
                    // This lookup filters on CustomID alone, without the State=1 condition used by
                    // the update below.
                    var s = SessionCacheManager.GetCacheModel<SessionItem>(SessionItem.Field_CustomID + "=" + custid, "");
                    // Sessions with no unread notices are left out. With NoticeCount values 0, 2
                    // and 5, only the last two reach the list.
                    if (s == null || s.NoticeCount == 0)
                    {
                        continue;
                    }

                    // When HideRobotSession converts to 1, robot sessions are skipped. A
                    // non-numeric setting throws and ends the whole load through the catch.
                    if (Convert.ToInt32(Config.HideRobotSession) == 1 && s.IsRobot == 1)
                    {
                        continue;
                    }

                    // The unread count is reset on the object and in the cache. The request
                    // dictionary is reused on each pass but only ever holds the NoticeCount key.
                    s.NoticeCount = 0;
                    request[SessionItem.Field_NoticeCount] = s.NoticeCount;
                    SessionCacheManager.UpdateCacheModel<SessionItem>(request, "CustomID=" + s.CustomID + " and State=1");
                    allsessions.Add(s);

                    // The session matching the current selection is remembered so that its notice
                    // flag can be cleared after the list is rebuilt.
                    if (s.CustomID == Convert.ToString(AppGlobal.CurrentSelected))
                    {
                        cursel = s;
                    }
                }

                // The list is cleared and refilled on the UI thread; if no session qualified, it
                // ends up empty.
                this.InvokeIfNeeded(() =>
                {
                    listBoxEx1.Items.Clear();
                    foreach (var session in allsessions)
                    {
                        listBoxEx1.Items.Add(new SessionItemUI(session));
                    }

                    if (cursel != null)
                    {
                        // The notice flag is cleared to "0" only for the selected session, not for
                        // the others just listed.
                        SessionCacheManager.UpdateHasNoticeFlag(cursel.CustomID, "0");
                    }
                });
            }
            catch(Exception ex)
            {
                CommonFunction.WriteLog("加载会话异常:LoadSession" + ex.ToString());
            }
        }

        /// <summary>
        /// Processes the session notice.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnRecvEventProcSessionNotice(MessageItem msg)
        {
            try
            {
                if (msg == null)
                {
                    return;
                }

                // Every cached State=1 message for the notice's customer is removed; the session
                // row itself is left alone.
                MessageCacheManager.RemoveCacheModel<MessageItem>(SessionItem.Field_CustomID + "=" + CheckData.GetMessageItemCustom(msg) + " and State=1");
            }
            catch (Exception ex)
            {
                CommonFunction.WriteLog("接收事件异常:OnRecvEventProcSessionNotice" + ex.ToString());
            }
        }

        /// <summary>
        /// Processes the transfer notice.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnRecvEventProcTransferNotice(MessageItem msg)
        {
            try
            {
                // The message content is not used; the notice only triggers a recount of transfers
                // on the UI thread.
                this.InvokeIfNeeded(() =>
                {
                    UpdateTransferCount();
                });
            }
            catch (Exception ex)
            {
                CommonFunction.WriteLog("接收事件异常:OnRecvEventProcTransferNotice" + ex.ToString());
            }
        }

        /// <summary>
        /// Processes the check network state event.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnRecvEventProcCheckNetworkStateEvent()
        {
            try
            {
                // When Item1 is false, nothing happens. Otherwise Item2 is passed on as a string
                // to the network check.
                var result = SynchCommonData.CheckLMState();
                if (!result.Item1)
                {
                    return;
                }

                // This guard keeps Invoke away from a form whose handle does not exist yet or that
                // has been disposed.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }

                this.InvokeIfNeeded(() =>
                {
                    ToAsyncNetworkCheck(Convert.ToString(result.Item2));
                });
            }
            catch (Exception ex)
            {
                CommonFunction.WriteLog("接收事件异常:OnRecvEventProcCheckNetworkStateEvent" + ex.ToString());
            }
        }

        /// <summary>
        /// Processes the long notice.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnRecvEventProcLongNotice(MessageItem msg)
        {
            try
            {
                if (msg == null)
                {
                    return;
                }

                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }

                // The form is shown, then the web window and the form are raised, in that order.
                this.InvokeIfNeeded(() =>
                {
                    this.Show();
                    this.webWindow.BringToFront();
                    this.BringToFront();
                });
            }
            catch (Exception ex)
            {
                CommonFunction.WriteLog("接收事件异常:OnRecvEventProcLongNotice" + ex.ToString());
            }
        }

        /// <summary>
        /// Processes the receipt notice.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnRecvEventProcReceiptNotice(MessageItem msg)
        {
            try
            {
                if (msg == null)
                {
                    return;
                }

                // Convert.ToInt32 throws on a non-numeric custom value, which the catch logs.
                // Receipts for other operators are ignored.
                if (Convert.ToInt32(CheckData.GetMessageItemCustom(msg)) != Config.OperatorID)
                {
                    return;
                }

                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }

                this.InvokeIfNeeded(() =>
                {
                    // FormMessage is null when no chat form is open, and the receipt is then
                    // dropped.
                    if (OperatingSession.FormMessage != null)
                    {
                        OperatingSession.FormMessage.ReadMessageSign(msg);
                    }
                });
            }
            catch (Exception ex)
            {
                CommonFunction.WriteLog("接收事件异常:OnRecvEventProcReceiptNotice" + ex.ToString());
            }
        }

        /// <summary>
        /// Processes the check data notice.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnRecvEventProcCheckDataNotice(MessageItem msg)
        {
            try
            {
                // This lookup gets the customer ID through SessionCacheManager.GetCustomID rather
                // than CheckData.GetMessageItemCustom. It filters on CustomID alone.
                var session = SessionCacheManager.GetCacheModel<SessionItem>(SessionItem.Field_CustomID + "=" + SessionCacheManager.GetCustomID(msg), "");
                if (session == null)
                {
                    return;
                }

                // The raw message text becomes the last content, both on the cached object and
                // through the cache update.
                session.LastContent = msg.message;
                var dic_sess = new Dictionary<string, object>();
                dic_sess.Add(SessionItem.Field_LastContent, msg.message);
                SessionCacheManager.UpdateCacheModel<SessionItem>(dic_sess, "CustomID=" + session.CustomID + " and State=1");

                this.InvokeIfNeeded(() =>
                {
                    pictureBox6.Visible = true;

                    var custom = (CustomItem)SynchCommonData.checkCachSessnData(session);
                    // A new chat form is created only when none is open or the open one belongs to
                    // a different customer ID. This avoids rebuilding the form for the customer
                    // already being viewed.
                    if (OperatingSession.FormMessage == null
                        || OperatingSession.FormMessage.customItem.ID.ToString() != custom.ID.ToString())
                    {
                        OnCreateCustomChatForm(custom);
                        // The window flashes only when a chat form was opened for this customer.
                        FlashWindow.FlashWindowToTop(this);//闪烁
                    }
                });
            }
            catch (Exception ex)
            {
                CommonFunction.WriteLog("接收事件异常:OnRecvEventProcCheckDataNotice" + ex.ToString());
            }
        }
    }
}
