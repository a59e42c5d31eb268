/*
 * Pushes pending visitor changes from local caches to the embedded Chromium page and raises
 * desktop notices. DoChecking gathers unread counts, operator updates and, for the selected
 * visitor, the session, messages and tracks marked as modified. It serializes them into one
 * compact JSON call to oprt_updateVisitorData, then shows unread and sensitive-word notices and
 * requests tip sounds. The Call_ helpers run JavaScript functions inside named frames of the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chromium;
using Net.HtmlUI;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 同步数据
        private void DoChecking()
        {
            try
            {
                string selected = CheckData.Check_String(AppGlobal.CurrentSelected);

                var data = new SynchPageData();
                // An empty or missing unread map is sent as null rather than an empty list.
                data.unreads = (unreads != null && unreads.Count > 0) ? unreads.Values.ToList() : null;
                data.operators = updateoperators;
                if (!string.IsNullOrEmpty(selected))
                {
                    // The selected value is a visitor id, while the modified-message and
                    // modified-track sets are checked by the session's sessionid.
                    SessionItem s = SessionCacheManager.GetCacheModel<SessionItem>(string.Concat("visitor-", selected, "-session"), "");
                    if (s != null)
                    {
                        if (modifysessions.Contains(selected) || modifymsgs.Contains(s.sessionid) || modifytracks.Contains(s.sessionid))
                        {
                            // The session object is sent only when the session itself changed, so
                            // a message-only or track-only change leaves CurrentSession null.
                            data.CurrentSession = modifysessions.Contains(selected) ? s : null;

                            if (modifymsgs.Contains(s.sessionid))
                            {
                                // The ticks value is part of the cache key and is passed by ref,
                                // so the call can move it forward for the next check.
                                data.Messages = MessageCacheManager.GetDisplayMessages(string.Concat("visitor-", s.visitorid, "-msg", AppGlobal.CurrentSelectedMsgTicks), ref AppGlobal.CurrentSelectedMsgTicks, "-recentmsgs");
                            }

                            if (modifytracks.Contains(s.sessionid))
                            {
                                // Tracks keep their own ticks field, passed by ref in the same way
                                // as the message ticks.
                                data.Tracks = TrackCacheManager.GetDisplayTracks(string.Concat("visitor-", s.visitorid, "-msg", AppGlobal.CurrentSelectedTrackTicks), ref AppGlobal.CurrentSelectedTrackTicks, "-recentmsgs");
                            }
                        }
                    }
                }

                // Skips the page call when the gathered data reports itself empty.
                if (!data.IsEmpty)
                {
                    ExecuteJavascript(string.Concat("oprt_updateVisitorData(", JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None), ")"));
                }

                if (unreads != null && unreads.Count > 0)
                {
                    NotifyUnreads();
                }

                if (senswordstips != null && senswordstips.Count > 0)
                {
                    // Only the last queued sensitive-word tip is shown in this pass.
                    var senswordstip = senswordstips.LastOrDefault();
                    if (senswordstip != null)
                    {
                        frmNotice.Instance.ShowNotice(
                            senswordstip.msgid,
                            string.Format("{0} 访客在会话中发送敏感词【{1}】", senswordstip.visitorname, senswordstip.sensword));
                    }
                }

                //要求客户端播放提示音
                Call_ShowTip(chatremind, msgremind, visitorremind, waitremind);
            }
            catch (Exception ex)
            {
                // Frame names are logged only when a browser exists. The exception is swallowed
                // here, so a failed check does not propagate to the caller.
                if (Chromium != null && Chromium.Browser != null)
                {
                    LogHelper.Log("Frames数组：" + JsonConvert.SerializeObject(((CfxBrowser)Chromium.Browser).GetFrameNames()));
                }
                LogHelper.Log("DoChecking异常：" + ex.ToString());
            }
        }
        #endregion
    }

    #region 微信风格弹窗
    public partial class frmMain
    {
        public void ShowUnReadNotice(List<UnreadMessage> list, int all)
        {
            // Delegates to the shared unread-notice window instance.
            frmUnreadNotice.Instance.ShowNotice(list, all);
        }
    }
    #endregion

    #region 页面调用
    public partial class frmMain
    {
        /// <summary>
        /// The payload is serialized as compact JSON and passed to the chat frame's disconnect
        /// function.
        /// </summary>
        private void Call_Disconnect(object jdata)
        {
            ((CfxBrowser)Chromium.Browser).GetFrame("chatframe").ExecuteJavaScript(string.Concat("disconnect(", JsonConvert.SerializeObject(jdata, Newtonsoft.Json.Formatting.None), ")"));
        }

        private void Call_LoadSessions()
        {
            ((CfxBrowser)Chromium.Browser).GetFrame("sessionframe").ExecuteJavaScript(string.Concat("loadSessions(", JsonConvert.SerializeObject(allsessions, Newtonsoft.Json.Formatting.None), ")"));
            // Synchronisation starts only after the session list has been handed to the session
            // frame.
            synchData.Start(true);
        }

        private void Call_BlockVisitor(SessionItem session, bool block)
        {
            // Returns without touching the page unless the session belongs to the currently
            // selected visitor.
            if (string.IsNullOrEmpty(AppGlobal.CurrentSelected))
            {
                return;
            }
            if (string.Compare(AppGlobal.CurrentSelected, session.visitorid) != 0)
            {
                return;
            }
            ((CfxBrowser)Chromium.Browser).GetFrame("visitorframe").ExecuteJavaScript(string.Concat("setVisitorBlock(", block ? "true" : "false", ")"));
        }
    }
    #endregion
}
