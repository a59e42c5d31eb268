/*
 * Connects calls from the chat page to background work for file sending, scoring invitations,
 * inner chat, WeChat loading, resending and undoing messages, satisfaction evaluation and the
 * visitor blacklist. Most methods fill a small context object with this form and their arguments,
 * often add the session cached under "session_" plus the visitor id, and then start one worker
 * method through Action.BeginInvoke so the UI thread is not held. The try/catch blocks only cover
 * building the context and starting the worker. Nothing here sees what a worker throws, because
 * EndInvoke is never called.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Data.Common;
using System.Data.SQLite;
using System.Web;

using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;
using System.Management;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {

        /// <summary>
        /// Checks the session, lets the user pick files, checks every file's count and size on the
        /// UI thread, and only then starts the upload in the background.
        /// </summary>
        public void SendFile(string visitorid)
        {
            SendFileContext cs = new SendFileContext();
            cs.form = this;
            cs.filename = null;
            cs.visitorid = visitorid;
            cs.session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + cs.visitorid, "");
            // A missing cache entry makes the chat frame run sessionTimeout for this visitor. The
            // id is JavaScript-encoded so a quote in it cannot break the script.
            if (cs.session == null)
            {
                this.Html.Browser.GetFrame("chat").ExecuteScript("sessionTimeout('" + HttpUtility.JavaScriptStringEncode(cs.visitorid) + "')");
                return;
            }
            // A session with ChatStatus 0 and EndType 0 or 1 returns silently: no dialog opens and
            // no error is shown.
            if (cs.session.ChatStatus == 0 && (cs.session.EndType == 0 || cs.session.EndType == 1))
            {
                return;
            }
            OpenFileDialog file = new OpenFileDialog();
            // Entries come in label|pattern pairs, and the first pair, All Files, is the one
            // selected when the dialog opens.
            file.Filter = "All Files |*.*|Aac File |*.aac|Act File |*.act|Avi File |*.avi|Doc File |*.doc|Icon File |*.icns|Icon File |*.ico|Movie Files |*.mov|MP4 Videos |*.mp4|PDF File |*.pdf|Png File |*.png|PPT File |*.ppt|QT File |*.qt|RM File |*.rm|RMVB File |*.rmvb|SWF File |*.swf|TIFF File |*.tif|TIFF File |*.tiff|TTF File |*.ttf|WAV File |*.wav|WMV File |*.wmv|XLS File |*.xls|XML File |*.xml|Zip File |*.zip";
            file.Multiselect = true;
            // Cancelling the dialog returns before cs.uploads is set, so nothing further runs.
            if (file.ShowDialog() == DialogResult.OK && file.FileNames.Length > 0)
            {
                cs.uploads = file.FileNames;
            }
            else
            {
                return;
            }
            // This count check runs before any size check. Picking 6 files shows the error and
            // uploads none of them.
            if (cs.uploads.Length > 5)
            {
                this.ExecuteScript(String.Format("parent.showError('{0}')", @"一次最多只能发送5个文件"));
                return;
            }
            cs.filename = string.Empty;
            cs.isimage = false;
            cs.fi = null;
            string[] files = cs.uploads;
            // Any file that fails a check ends the whole method, so nothing in the batch is sent.
            // For example, with 3 files where the second is too large, even the first is not
            // uploaded. When the loop finishes, cs.filename, cs.isimage and cs.fi describe the
            // last file.
            for (int i = 0; i < files.Length; i++)
            {
                string filename = files[i];
                cs.filename = filename;
                cs.isimage = IsImage(Path.GetExtension(cs.filename).ToLower());
                cs.fi = new FileInfo(cs.filename);
                // The image limit applies only when the extension counts as an image.
                bool picsize = cs.fi.Length > Config.Send_Pic_Size_Max;
                if (cs.isimage && picsize)
                {
                    this.ExecuteScript(String.Format("parent.showError('{0}')", @"图片不能大于800Mb"));
                    return;
                }
                // This is true only when the extension is a video type and the file is over
                // Config.MP4_Size_Max.
                bool isviedo = IsViedo(Path.GetExtension(cs.filename).ToLower()) && cs.fi.Length > Config.MP4_Size_Max;
                if (isviedo)
                {
                    this.ExecuteScript(String.Format("parent.showError('{0}')", @"视频不能大于20Mb"));
                    return;
                }
                // This limit applies to every file whatever its type, so an image or video that
                // passed its own limit must still be under Config.Doc_Size_Max.
                bool xlsfile = cs.fi.Length > Config.Doc_Size_Max;
                if (xlsfile)
                {
                    this.ExecuteScript(String.Format("parent.showError('{0}')", @"文件大小不能大于50Mb"));
                    return;
                }
            }
            // The upload is fire-and-forget. The caller returns at once and gets no result or
            // error back.
            new Action(cs.Upload).BeginInvoke(null, null);
        }

        /// <summary>
        /// 后台邀请评价
        /// </summary>
        public void InviteScore(string visitorid)
        {
            // Sends an invitation to score only when the visitor's session is still cached.
            BoolFlags flags = new BoolFlags();
            flags.form = this;
            flags.visitorid = visitorid;
            try
            {
                InviteScoreWorker cs = new InviteScoreWorker();
                cs.context = flags;
                cs.session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + cs.context.visitorid, "");
                if (cs.session == null)
                {
                    // As in SendFile, an expired session is shown in the chat frame instead of
                    // starting the worker.
                    this.Html.Browser.GetFrame("chat").ExecuteScript("sessionTimeout('" + HttpUtility.JavaScriptStringEncode(cs.context.visitorid) + "')");
                    return;
                }
                new Action(cs.Invite).BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                MessageBox.Show("InviteScore:" + e.ToString());
            }

        }

        /// <summary>
        /// 打开聊天窗口
        /// </summary>
        public void StartInnerChat(long receiver)
        {
            // Needs no session lookup. Only the receiver id goes to the background request.
            HttpRequestTask cs = new HttpRequestTask();
            cs.form = this;
            cs.receiver = receiver;
            try
            {
                new Action(cs.RunHttpRequest).BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                MessageBox.Show("StartInnerChat:" + e.ToString());
            }
        }

        /// <summary>
        /// 创建微信工具
        /// </summary>
        public void StartWeChat(JObject data)
        {
            // The JSON payload goes unchanged to the background loader.
            UserLoadTask cs = new UserLoadTask();
            cs.form = this;
            cs.data = data;
            try
            {
                new Action(cs.LoadUserContext).BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                MessageBox.Show("StartWeChat:" + e.ToString());
            }
       }
       /*--------------------------基础------------------------*/

           /// <summary>
           /// 重发消息
           /// </summary>
        public void ResendMsg(SessionItem session, string clientmsgid)
        {
            // The caller supplies the session here, where other methods look it up from the cache
            // by visitor id.
            ResendMsgContext cs = new ResendMsgContext();
            cs.form = this;
            cs.session = session;
            cs.clientmsgid = clientmsgid;
            try
            {
                new Action(cs.FetchPageData).BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                MessageBox.Show("ResendMsg:" + e.ToString());
            }
        }
        /// <summary>
        /// 消息撤销
        /// </summary>
        public void UndoMsg(SessionItem session, string clientmsgid)
        {
            // Like ResendMsg, this takes the session and the client message id directly.
            ChatSyncTask cs = new ChatSyncTask();
            cs.form = this;
            cs.session = session;
            cs.clientmsgid = clientmsgid;
            try
            {
                new Action(cs.FetchChatData).BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                MessageBox.Show("UndoMsg:" + e.ToString());
            }
        }
        /*--------------------------基础结束------------------------*/
        /// <summary>
        /// 满意度评价
        /// </summary>
        public void EvaluateChat(string visitorid,int evaluateid,string evaluate,string remark)
        {
            // The visitor id is used only to look up the session and is not stored on the context.
            EvaluateChatContext cs = new EvaluateChatContext();
            cs.form = this;
            cs.evaluateid = evaluateid;
            cs.evaluate = evaluate;
            cs.remark = remark;
            try
            {
                EvaluateChatWorker worker = new EvaluateChatWorker();
                worker.context = cs;
                worker.session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid, "");
                if (worker.session == null)
                {
                    // Unlike SendFile, a missing session returns silently without telling the
                    // page.
                    return;
                }
                new Action(worker.Submit).BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                MessageBox.Show("EvaluateChat:" + e.ToString());
            }
        }

        /// <summary>
        /// 展示满意度评价
        /// </summary>
        public void ShowChatEvaluate(string visitorid)
        {
            try
            {
                // Runs fully on the calling thread with no worker. It only reads the cached
                // session and passes it to the page.
                SessionItem session =SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid, "");
                JObject data;
                if (session == null)
                {
                    return;
                }
                data = new JObject();
                data.Add("visitorid", session.VisitorId);
                data.Add("evaluateid", session.EvaluateId);
                data.Add("evaluate", session.Evaluate);
                // The JSON is serialized and then JavaScript-encoded so it can sit inside the
                // single-quoted argument. The page therefore receives it as a string, not as an
                // object.
                this.ExecuteScript(String.Format("parent.viewSatisfaction('{0}')", HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None))));
            }
            catch (Exception e)
            {
                MessageBox.Show("ShowChatEvaluate" + e.ToString());
            }
        }

        /// <summary>
        /// 添加黑名单
        /// </summary>
        public void AddVisitorBlack(string visitorid)
        {
            AddBlackContext cs = new AddBlackContext();
            cs.form = this;
            cs.visitorid = visitorid;
            try
            {
                AddBlackWorker worker = new AddBlackWorker();
                worker.context = cs;
                // Only a cached session starts the background block-status check. Otherwise the
                // method does nothing.
                worker.session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + worker.context.visitorid, "");
                if (worker.session == null)
                {
                    return;
                }
                new Action(worker.CheckBlockStatus).BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                MessageBox.Show("AddVisitorBlack:" + e.ToString());
            }
        }

        /// <summary>
        /// 取消倒计时
        /// </summary>
        public void CancelCountDown(string visitorid)
        {
            CancelCountDownContext cs = new CancelCountDownContext();
            cs.form = this;
            cs.visitorid = visitorid;
            try
            {
                // Nothing happens if waiting is turned off in the user settings, the form is
                // hidden, or the form is already active. The script is injected only when the
                // window is visible but not in focus.
                if (WCClient.Code.Config.UserSetting.TurnoffWaiting == 1 || !this.Visible || IsFormActive(this))
                    return;
                // Invoke runs the injection on the UI thread and waits for it to finish, so unlike
                // the other methods this call blocks until the script runs.
                this.Invoke(new Action(cs.InjectVisitorScript));
            }
            catch (Exception e)
            {
                MessageBox.Show("CancelCountDown:" + e.ToString());
            }
        }

        /// <summary>
        /// 移除黑名单
        /// </summary>
        public void RemoveVisitorBlack(string visitorid)
        {
            FlagProbes cs = new FlagProbes();
            cs.form = this;
            cs.visitorid = visitorid;
            try
            {
                RemoveBlackWorker worker = new RemoveBlackWorker();
                worker.context = cs;
                // As in AddVisitorBlack, a missing session ends the call without starting the
                // worker or telling the page.
                worker.session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + worker.context.visitorid, "");
                if (worker.session == null)
                {
                    return;
                }
                new Action(worker.LoadSession).BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                MessageBox.Show("RemoveVisitorBlack:" + e.ToString());
            }
        }

    }
}
