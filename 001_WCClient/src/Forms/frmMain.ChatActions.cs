/*
 * These chat actions on the main form each pack the form, as owner, and the caller's ids into a
 * small state or context object, then start that object's work method on a background thread
 * through delegate BeginInvoke, so the calling thread returns at once. Most visitor actions first
 * load the cached SessionItem whose key is the session cache prefix, the visitor id and the cache
 * file extension. A missing session either raises a "NoSession" event in the "ext" browser frame
 * or just ends the call. Sending also needs a nonzero session id, a file picked in a dialog and
 * sizes within the Config limits. CancelCountDown instead runs its work synchronously on the
 * form's thread through Invoke.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WCClient.Code;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Media;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System.IO;
using Net.HtmlUI;

namespace WCClient.Forms
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 发送图片
        /// </summary>
        /// <param name="visitorid"></param>
        public void SendImage(string visitorid)
        {
            // The state object is filled completely before Send is started, so the background Send
            // sees the owner, visitor, session and file info together.
            var state = new ImageSendState();
            state.Owner = this;
            state.visitorid = visitorid;
            // For visitor "abc" the key is SessionItemCacheKey + "abc" + CacheFileExt; the same
            // key pattern is used by the other visitor actions below.
            state.session = SessionCacheManager.GetCacheModel<SessionItem>(CacheConfig.SessionItemCacheKey + state.visitorid + CacheConfig.CacheFileExt, string.Empty);
            bool isnosession = state.session == null;
            if (isnosession)
            {
                // The visitor id is placed inside a JavaScript string literal so the page's
                // Hook.Event handler in the "ext" frame can react to the missing session.
                Chromium.Browser.GetFrame("ext").ExecuteJavascript("Hook.Event(\"NoSession\",\"" + state.visitorid + "\");");
                return;
            }
            // A cached session whose id is 0 ends the call with no alert and no script event.
            if (state.session.sessionid == 0)
            {
                return;
            }
            var dialog = new OpenFileDialog();
            dialog.Filter = Config.ImageFilter;
            // Cancelling or closing the dialog ends the call without sending.
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            state.filename = dialog.FileName;
            state.fi = new FileInfo(state.filename);
            // The test is strictly greater, so a file exactly at Send_Pic_Size_Max is still sent.
            bool isover = state.fi.Length > Config.Send_Pic_Size_Max;
            if (isover)
            {
                NewAlert("图片文件不能大于10M，请压缩后再发送。");
                return;
            }
            // Both the callback and the state are null, so nothing waits on or observes the send,
            // and exceptions thrown inside Send do not reach this method.
            new Action(state.Send).BeginInvoke(null, null);
        }

        /// <summary>
        /// 发送文件
        /// </summary>
        /// <param name="visitorid"></param>
        public void SendFile(string visitorid)
        {
            var state = new FileSendState();
            state.Owner = this;
            state.visitorid = visitorid;
            state.session = SessionCacheManager.GetCacheModel<SessionItem>(CacheConfig.SessionItemCacheKey + state.visitorid + CacheConfig.CacheFileExt, string.Empty);
            bool isnosession = state.session == null;
            if (isnosession)
            {
                Chromium.Browser.GetFrame("ext").ExecuteJavascript("Hook.Event(\"NoSession\",\"" + state.visitorid + "\");");
                return;
            }
            if (state.session.sessionid == 0)
            {
                return;
            }
            var dialog = new OpenFileDialog();
            dialog.Filter = Config.FileFilter;
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            state.filename = dialog.FileName;
            // The extension is lowercased before matching, so "PHOTO.JPG" yields ".jpg" and is
            // treated as an image.
            state.isimage = Config.ImageExtensions.Contains(Path.GetExtension(state.filename).ToLower());
            state.fi = new FileInfo(state.filename);
            // Only images are held to the picture limit here; other files skip this check.
            bool isover = state.isimage && state.fi.Length > Config.Send_Pic_Size_Max;
            if (isover)
            {
                NewAlert("图片文件不能大于10M，请压缩后再发送。");
                return;
            }
            // The checks run in order: image limit, video limit, then the general limit. The first
            // one that fails decides the message shown.
            bool isvideo = Config.VideoExtensions.Contains(Path.GetExtension(state.filename).ToLower());
            bool isover2 = isvideo && state.fi.Length > Config.MP4_Size_Max;
            if (isover2)
            {
                NewAlert("视频文件过大，请压缩后再发送。");
                return;
            }
            // This limit applies to every file, so an image or video that passed its own check
            // must still be no larger than Doc_Size_Max.
            bool isover3 = state.fi.Length > Config.Doc_Size_Max;
            if (isover3)
            {
                NewAlert("文件不能大于30M，请选择小一些的文件或压缩后再发送。");
                return;
            }
            new Action(state.Send).BeginInvoke(null, null);
        }

        /// <summary>
        /// 邀请评价
        /// </summary>
        /// <param name="visitorid"></param>
        public void InviteScore(string visitorid)
        {
            var state = new InviteScoreState();
            state.Owner = this;
            state.visitorid = visitorid;
            // The try covers only the session lookup and starting the work; failures inside Invoke
            // run on the background thread and are not caught here.
            try
            {
                var context = new InviteScoreContext();
                context.State = state;
                context.session = SessionCacheManager.GetCacheModel<SessionItem>(CacheConfig.SessionItemCacheKey + context.State.visitorid + CacheConfig.CacheFileExt, string.Empty);
                // Unlike sending, this path does not reject a session whose id is 0.
                if (context.session == null)
                {
                    Chromium.Browser.GetFrame("ext").ExecuteJavascript("Hook.Event(\"NoSession\",\"" + context.State.visitorid + "\");");
                    return;
                }
                new Action(context.Invite).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                NewAlert("邀请评价失败：\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 开启司内聊天
        /// </summary>
        /// <param name="receiver"></param>
        public void StartInnerChat(long receiver)
        {
            var state = new InnerChatState();
            state.Owner = this;
            state.receiver = receiver;
            try
            {
                // The catch only sees failures in starting the delegate, not errors thrown later
                // inside Start.
                new Action(state.Start).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                NewAlert("开启司内聊天失败：\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 打开企业微信
        /// </summary>
        /// <param name="data"></param>
        public void StartWeChat(JObject data)
        {
            var state = new WeChatState();
            state.Owner = this;
            // The JObject is handed to Start unchanged; no field of it is read here.
            state.data = data;
            try
            {
                new Action(state.Start).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                NewAlert("开启企业微信失败：\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 重新发送消息
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="clientmsgid"></param>
        public void ResendMsg(long sessionid, string clientmsgid)
        {
            var state = new ResendMsgState();
            state.Owner = this;
            state.sessionid = sessionid;
            state.clientmsgid = clientmsgid;
            try
            {
                // Resend is keyed only by session id and client message id, with no session cache
                // lookup before it starts.
                new Action(state.Resend).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                NewAlert("消息重新发送失败：\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 撤销消息
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="clientmsgid"></param>
        public void UndoMsg(long sessionid, string clientmsgid)
        {
            // The undo work is run by UndoMessageWorker.FetchAndReport, which receives the session
            // id and client message id set below.
            var state = new UndoMessageWorker();
            state.OwnerForm = this;
            state.sessionid = sessionid;
            state.clientmsgid = clientmsgid;
            try
            {
                // No cached session is checked before the undo work starts.
                new Action(state.FetchAndReport).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                NewAlert("消息撤销失败：\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 会话评价
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="evaluateid"></param>
        /// <param name="evaluate"></param>
        /// <param name="remark"></param>
        public void EvaluateChat(long sessionid, int evaluateid, string evaluate, string remark)
        {
            // The evaluation id, text and remark are passed through as given, with no checks at
            // this point.
            var parameters = new EvaluateParams();
            parameters.OwnerForm = this;
            parameters.sessionid = sessionid;
            parameters.evaluateid = evaluateid;
            parameters.evaluate = evaluate;
            parameters.remark = remark;
            try
            {
                var saver = new EvaluationSaver();
                saver.Parameters = parameters;
                // This looks the session up by its session id rather than by the visitor. When
                // nothing matches, the evaluation is skipped silently.
                saver.session = SessionCacheManager.GetCacheModel<SessionItem>("sessionid = " + saver.Parameters.sessionid, string.Empty);
                if (saver.session != null)
                {
                    new Action(saver.SyncEvaluationData).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                NewAlert("会话评价失败：\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 访客加入黑名单
        /// </summary>
        /// <param name="visitorid"></param>
        public void AddVisitorBlack(string visitorid)
        {
            // The runner holds the owner and visitor, and the context wraps it together with the
            // cached session for CheckBlockStatus.
            var runner = new ScriptRunner();
            runner.Owner = this;
            runner.visitorid = visitorid;
            try
            {
                var context = new BlockCheckContext();
                context.Runner = runner;
                context.session = SessionCacheManager.GetCacheModel<SessionItem>(CacheConfig.SessionItemCacheKey + context.Runner.visitorid + CacheConfig.CacheFileExt, string.Empty);
                if (context.session == null)
                {
                    // A missing session ends the call silently, with no NoSession event to the
                    // page.
                    return;
                }
                new Action(context.CheckBlockStatus).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                NewAlert("访客加入黑名单失败：\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 访客取消问卷倒计时
        /// </summary>
        /// <param name="visitorid"></param>
        public void CancelCountDown(string visitorid)
        {
            var context = new FrameScriptContext();
            context.Owner = this;
            context.visitorid = visitorid;
            try
            {
                // Invoke runs SendVisitorScript on the form's thread and blocks until it finishes,
                // so exceptions it throws come back through Invoke into the catch below.
                this.Invoke(new Action(context.SendVisitorScript));
            }
            catch (Exception ex)
            {
                NewAlert("访客取消问卷倒计时失败：\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 访客移出黑名单
        /// </summary>
        /// <param name="visitorid"></param>
        public void RemoveVisitorBlack(string visitorid)
        {
            var context = new VisitorSyncContext();
            context.Owner = this;
            context.visitorid = visitorid;
            try
            {
                // The worker reaches the owner and visitor id through its Parent context and
                // carries the cached session itself for SyncSessionState.
                var worker = new SessionSyncWorker();
                worker.Parent = context;
                worker.session = SessionCacheManager.GetCacheModel<SessionItem>(CacheConfig.SessionItemCacheKey + worker.Parent.visitorid + CacheConfig.CacheFileExt, string.Empty);
                if (worker.session == null)
                {
                    // As with adding to the blacklist, a missing session ends the call with no
                    // alert and no page event.
                    return;
                }
                new Action(worker.SyncSessionState).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                NewAlert("访客移出黑名单失败：\r\n" + ex.ToString());
            }
        }

    }
}
