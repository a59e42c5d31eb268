using ChromeUI;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Forms.Dialogs;
using System.Management;
using WCClient.Code;
using System.Web;
using Newtonsoft.Json;
using System.Net.Sockets;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain
    {
        #region 接受会话
        /// <summary>
        /// 接受聊天
        /// </summary>
        /// <param name="visitorid"></param>
        public void AcceptChat(string visitorid)
        {
            // The cache key is the visitor id wrapped in a fixed prefix and suffix. Every method
            // in this file builds it the same way. A cache miss tells the page through a script
            // and stops.
            var session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(Concat(GetString(8320), visitorid, GetString(584)), "");
            if (session == null)
            {
                ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(18934)), Concat(GetString(22056), visitorid, GetString(8204)));
                return;
            }
        }

        /// <summary>
        /// 转接
        /// </summary>
        /// <param name="visitorid"></param>
        /// <param name="targetoperatorid"></param>
        public void TransferChat(string visitorid, long targetoperatorid,string remark)
        {
            var session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(Concat(GetString(8320), visitorid, GetString(584)), "");
            if (session == null)
            {
                ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(18934)), Concat(GetString(22056), visitorid, GetString(8204)));
                return;
            }
            // A target of 0 returns silently, without the page being told.
            if (targetoperatorid == 0)
            {
                return;
            }
        }

        /// <summary>
        /// 转出会话
        /// </summary>
        /// <param name="visitorid"></param>
        /// <param name="targetoperatorid"></param>
        /// <param name="targeturl"></param>
        public void TransferOut(string visitorid, long targetoperatorid, string remark, string targeturl, long targetaccountid)
        {
            var session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(Concat(GetString(8320), visitorid, GetString(584)), "");
            if (session == null)
            {
                ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(18934)), Concat(GetString(22056), visitorid, GetString(8204)));
                return;
            }
        }

        /// <summary>
        /// 接受会话转接
        /// </summary>
        /// <param name="sessionids"></param>
        public void AcceptTransferChat(string sessionids)
        {
            try
            {
                // A null or empty id list returns before any message is shown.
                if (IsNullOrEmpty(sessionids))
                {
                    return;
                }
                RunAsync((Action)(() =>
                {
                    Win32.MessageBox("转接会话已经被其他客服接收。");
                }), null, null);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller never sees a failure from here.
                LogError(Concat(GetString(25282), ex.ToString()));
            }
        }
        /// <summary>
        /// 拒绝会话转接
        /// </summary>
        /// <param name="sessionids"></param>
        public void RejectTransferChat(string sessionids)
        {
            try
            {
                if (IsNullOrEmpty(sessionids))
                {
                    return;
                }
                RunAsync((Action)(() =>
                {
                    Win32.MessageBox("拒绝会话转接失败，转接已取消。");
                }), null, null);
            }
            catch (Exception ex)
            {
                LogError(Concat(GetString(25282), ex.ToString()));
            }
        }

        #endregion

        #region 关闭，拒绝，邀请，直接，咨询，评价
        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="visitorid"></param>
        public void CloseChat(string visitorid)
        {
            try
            {
                var session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(Concat(GetString(8320), visitorid, GetString(584)), "");
                if (session == null)
                {
                    ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(18934)), Concat(GetString(22056), visitorid, GetString(8204)));
                    return;
                }
                // The flag is read from the session fetched above. The later check on line 155
                // reads that same object again, not a fresh copy from the cache.
                bool flag = (GetTinanceState(session) == 1);
                if (flag)
                {
                    // This resets that one field to 0 in the cached entry, under the same key as
                    // the lookup. Only the cache is changed here; the local session object is not
                    // re-read.
                    WCClient.Code.SessionCacheManager.UpdateCacheModel<WCClient.Code.Models.SessionItem>(new Dictionary<string, object>() { { GetString(25340), 0 } },
                        Concat(GetString(8320), visitorid, GetString(584)));
                }

                // For state 3, the first frame is updated at once, and the second frame's update
                // is queued through RunAsync, so it runs after this call.
                bool flag2 = GetChatState(session) == 3;
                if (flag2)
                {
                    ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(18934)), Concat(GetString(25360), GetVisitorId(session), GetString(25412)));
                    RunAsync((Action)(() => ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(21856)), Concat(GetString(25360), visitorid, GetString(25388)))), null, null);
                }
                else
                {
                    // State 4 is handed off entirely to CloseTimeoutSession. No cache reset
                    // follows and no close count is taken.
                    bool flag3 = GetChatState(session) == 4;
                    if (flag3)
                    {
                        CloseTimeoutSession(session);
                    }
                    else
                    {
                        bool flag4 = GetTinanceState(session) == 1;
                        if (flag4)
                        {
                            RunAsync((Action)(() => ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(21856)), Concat(GetString(25360), visitorid, GetString(25512)))), null, null);
                        }
                        // The numeric chat state is embedded in the script, so the page can tell
                        // which state the session was closed from.
                        ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(18934)), Concat(new object[]
                        {
                            GetString(25360),
                            GetVisitorId(session),
                            GetString(25426),
                            GetChatState(session),
                            GetString(702)
                        }));

                        // A count of 0 means no update was recorded for this visitor and the
                        // current operator. In that case the session is read from the cache again
                        // and sent to the page as a whole.
                        int count = UpdateSessionClosed(visitorid, GetOperatorId(AppGlobal.CurrentSelected));
                        bool flag5 = count == 0;
                        if (flag5)
                        {
                            // This is re-read so the JSON below reflects the cache as it is now,
                            // including the reset on line 136. If the entry is gone, Json.NET
                            // writes null into the script.
                            session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(Concat(GetString(8320), visitorid, GetString(584)), "");
                            // Formatting.None keeps the JSON on one line so it can sit inside the
                            // script text.
                            ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(18978)), Concat(GetString(25434), SerializeObject(session, Formatting.None), GetString(702)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(Concat(GetString(25502), ex.ToString()));
            }
        }

        /// <summary>
        /// 拒绝会话
        /// </summary>
        /// <param name="visitorid"></param>
        public void RefuseChat(string visitorid)
        {
            try
            {
                var session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(Concat(GetString(8320), visitorid, GetString(584)), "");
                if (session == null)
                {
                    ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(18934)), Concat(GetString(22056), visitorid, GetString(8204)));
                    return;
                }
                // Only state 2 is refused. The page update runs through RunAsync, and the method
                // returns straight after queuing it.
                bool flag = GetChatState(session) == 2;
                if (flag)
                {
                    RunAsync((Action)(() => ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(21856)), Concat(GetString(25540), visitorid, GetString(20436)))), null, null);
                    return;
                }
            }
            catch (Exception ex)
            {
                LogError(Concat(GetString(25542), ex.ToString()));
            }
        }
        /// <summary>
        /// 邀请对话
        /// </summary>
        /// <param name="visitorid"></param>
        public void InviteChat(string visitorid)
        {
            try
            {
                var session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(Concat(GetString(8320), visitorid, GetString(584)), "");
                if (session == null)
                {
                    ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(18934)), Concat(GetString(22056), visitorid, GetString(8204)));
                    return;
                }
            }
            catch (Exception ex)
            {
                LogError(Concat(GetString(25584), ex.ToString()));
            }
        }

        /// <summary>
        /// 直接对话
        /// </summary>
        /// <param name="visitorid"></param>
        public void DirectChat(string visitorid)
        {
            try
            {
                WCClient.Code.Models.SessionItem session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(Concat(GetString(8320), visitorid, GetString(584)), "");
                bool flag = session == null;
                if (flag)
                {
                    ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(18934)), Concat(GetString(22056), visitorid, GetString(8204)));
                }
            }
            catch (Exception ex)
            {
                LogError(Concat(GetString(25626), ex.ToString()));
            }
        }
        #endregion


        #region 其他
        /// <summary>
        /// The script runs through RunAsync, so the session is captured by the lambda and read when
        /// it runs.
        /// </summary>
        private void CloseTimeoutSession(WCClient.Code.Models.SessionItem session)
        {
            RunAsync((Action)(() => ExecuteJavascript(GetFrame(GetBrowser(GetChromium(this)), GetString(18934)), Concat(GetString(25340), GetVisitorId(session), GetString(25412)))), null, null);
        }

        #endregion
    }
}
