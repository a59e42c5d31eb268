/*
 * Pushes background sync results into the page and shows the related desktop notices.
 * UpdateSynchPage builds one SynchPageData from the session updates, the unread list and the
 * operator text. For the selected visitor it adds only the session, message and track parts
 * flagged as modified, read from the caches. It sends that as escaped JSON to
 * window.event_SilentDataReceived, then runs the unread, sensitive-word and reminder side effects.
 * ExecAllListControlStart hands the full session list to the ifmSynch frame before starting
 * synchData.
 */
using Chromium.Remote.Event;
using ChromiumFX;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data.Common;
using WCClient.Code.Data.DTO;
using WCClient.Code.Models;
using WCClient.HTML;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// 用于更新左侧会话列表及会话内容
        /// </summary>
        public void UpdateSynchPage(List<SessionItem> updates, List<SensWordsTipItem> senswordstips, Dictionary<string, UnreadMessage> unreads, bool chatremind, bool msgremind, bool visitorremind, bool waitremind, HashSet<string> modifysessions, HashSet<string> modifymsgs, HashSet<string> modifytracks, string updateoperators)
        {
            try
            {
                // An empty result skips every current-session lookup below, so only list-level
                // data is sent.
                string sid = CheckData.Check_String(AppGlobal.CurrentSelected);

                SynchPageData data = new SynchPageData();

                SessionItem si = null;

                //优先下发通过访问痕迹获取的活动访客：访客确认那端优先级比较高.
                data.sessions = updates;

                //其次下发未读显示列表.
                data.unreads = unreads == null || unreads.Count <= 0 ? null : unreads.Values.ToList();
                data.operators = updateoperators;

                //最后下发当前正在浏览的会话的访客详细信息、聊天消息、放问痕迹更新.
                if (!string.IsNullOrEmpty(sid))
                {
                    si = SessionCacheManager.GetCacheModel<SessionItem>(EnmCacheNames.session + sid, "");
                }

                // The modified-session set is matched by the selected id, while the message and
                // track sets are matched by si.sessionid; none of the three sets is null-checked,
                // so a null set throws into the catch block.
                if (si != null && (modifysessions.Contains(sid) || modifymsgs.Contains(si.sessionid) || modifytracks.Contains(si.sessionid)))
                {
                    // The session object is sent only when it changed itself, not merely because
                    // its messages or tracks did.
                    data.CurrentSession = modifysessions.Contains(sid) ? si : null;
                    bool modifymsg = modifymsgs.Contains(si.sessionid);
                    
                    if (modifymsg)
                    {
                        //当前聊天窗口的信息.
                        data.Messages = MessageCacheManager.GetDisplayMessages(EnmCacheNames.message + si.visitorid + "_" + AppGlobal.CurrentSelectedMsgTicks, ref AppGlobal.CurrentSelectedMsgTicks);
                    }

                    if (modifytracks.Contains(si.sessionid))
                    {
                        //当前访客的详细信息及访问痕迹.
                        data.Tracks = TrackCacheManager.GetDisplayTracks(EnmCacheNames.track + si.visitorid + "_" + AppGlobal.CurrentSelectedTrackTicks, ref AppGlobal.CurrentSelectedTrackTicks);
                    }
                }

                // Nothing is sent when no part of the payload was filled in.
                if (!data.IsEmpty)
                {
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.None);      

                    this.ExecuteJavascript("window.event_SilentDataReceived('" + EscapeJsString(json) + "')");
                }

                // The unread tip is refreshed only for a non-empty unread set, and even when the
                // script call above was skipped.
                if (unreads != null && unreads.Count > 0)
                {
                    this.RefreshUnreadTip();
                }

                if (senswordstips != null && senswordstips.Count > 0)
                {
                    // Only the last tip is shown; with three tips, only the third produces a
                    // notice.
                    Code.Models.SensWordsTipItem item = senswordstips.LastOrDefault();
                    if (item != null)
                    {
                        frmNotice.Instance.ShowNotice(item.msgid, string.Format("{0}说：{1}", item.visitorname, item.sensword));
                    }
                }

                // Reminders run on every call, whether or not any data was sent.
                this.ShowRemind(chatremind, msgremind, visitorremind, waitremind);

            }
            catch (Exception ex)
            {

                // Frame names are logged only when a browser exists, to help trace a failed script
                // call.
                if (this.Chromium != null && this.Chromium.Browser != null)
                {
                    LogHelper.Log("Browser.GetFrameNames()\n" + JsonConvert.SerializeObject(this.Chromium.Browser.GetFrameNames()));
                }
                LogHelper.Log("\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 显示未读信息列表.
        /// </summary>
        public void ShowUnreadNotice(List<SessionItem> list, bool all)
        {
            frmUnreadNotice.Instance.ShowNotice(list, all);
        }
        /// <summary>
        /// 显示新建聊天请求
        /// </summary>
        public void ShowNewChatNotice(List<SessionItem> list)
        {
            frmUnreadNotice.Instance.ShowNotice(list, false);
        }

        public void ExecAllListControlStart()
        {
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(allsessions, Formatting.None);

            //执行所有的访客端浏览器框架.

            //开启定时监视访问痕迹.
            var frm = this.Chromium.Browser.GetFrame("ifmSynch");
            frm.ExecuteJavaScript("window.event_SetAllSessions('" + EscapeJsString(json) + "')");

            // Sync starts only after the frame has received the full session list.
            synchData.Start(true);
        }

        /// <summary>
        /// 转义用于单引号脚本字符串中的内容.
        /// </summary>
        private static string EscapeJsString(string value)
        {
            // Backslashes are doubled before quotes are escaped, so a'b\ becomes a\'b\\; in the
            // other order, the backslash added before the quote would be doubled too.
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
