using System;
using System.IO;
using System.Web;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    // Members of frmMain that the built files call and that no file of the first commit holds,
    // under this name or another: written from their callers, only what a built line needs.
    // The background closures (the *State classes) are in no file. ResendMsgState and ResourceInfo do their work from
    // their plain parameters; the others stay empty, each marked with what stops it: a hidden string
    // (the caller's cache key, URL prefix or path comes from LookupStringById/LookupString), a caller
    // that nothing built reaches, or a server path that no file holds.
    public partial class frmMain : Formium
    {
        private bool statusMenuOpen;
        private bool mainShown;
        private bool windowActive;
        private FormWindowState lastWindowState = FormWindowState.Maximized;

        // frmMain.cs logs start and popup failures through log.Error.
        private static readonly FrameLog log = new FrameLog();

        private sealed class FrameLog
        {
            internal void Error(string text)
            {
                LogHelper.Log(text);
            }
        }

        // frmMain.PushHandlers logs through Logger.Instance.LogToFile(tag, text), frmMain.SessionActions through Log4NetHelper.Debug(text).
        private sealed class Logger
        {
            internal static readonly Logger Instance = new Logger();

            internal void LogToFile(string tag, string text)
            {
                LogHelper.Log(tag + "|" + text);
            }
        }

        private static class Log4NetHelper
        {
            internal static void Debug(string text)
            {
                LogHelper.Log(text);
            }
        }

        // frmMain.SessionActions reads the page's fields by these names (VisitKeys.visitorid.ToString() ...).
        private enum VisitKeys
        {
            visitorid,
            tagact,
            tagid,
            value,
            enumkind,
            column
        }

        private static string LookupStringById(int id)
        {
            return StringTable.ResourceLookup.GetString(id);
        }

        private static object GetChromiumBrowser(object a)
        {
            return ((Formium)a).Chromium;
        }

        private static object GetMainFrame(object a)
        {
            return ((BrowserCore)a).Browser;
        }

        private static object FindFrame(object a, object b)
        {
            return ((CfxBrowser)a).GetFrame((string)b);
        }

        private static void RunScript(object a, object b)
        {
            ((CfxFrame)a).ExecuteJavaScript((string)b);
        }

        private void WriteLog(string text)
        {
            LogHelper.Log(text);
        }

        private void NewAlert(string text)
        {
            MessageBox.Show(this, text);
        }

        private void Info(string title, string text)
        {
            MessageBox.Show(this, text, title);
        }

        private void ShowNotice(string notice)
        {
            frmNotice.Instance.ShowNotice(string.Empty, notice);
        }

        private void SetStatusMenuOpen(bool open)
        {
            statusMenuOpen = open;
        }

        private bool IsAccountOnline()
        {
            return Config.LoginStatus == (int)EnumOperatorStatus.online;
        }

        private string GetOnlineMenuTitle()
        {
            return LookupStringById(26114);
        }

        private string GetOfflineMenuTitle()
        {
            return LookupStringById(26114);
        }

        private void ActivateWindow(Form form)
        {
            form.Activate();
        }

        private object CreateDummySession(long sessionId)
        {
            return SessionCacheManager.GetCacheModel<DummySessionItem>("sessionid = " + sessionId, "");
        }

        private static string DecodeContent(string content)
        {
            return HttpUtility.UrlDecode(content);
        }

        private static string EncodeContent(string content)
        {
            return HttpUtility.UrlEncode(content);
        }

        private string GetMessageSummary(MessageItem msg)
        {
            return StringHelper.HtmlToTxt(msg.MsgBody);
        }

        private void SendToWeb(string script)
        {
            this.ExecuteJavascript(script);
        }

        private void ExecuteScriptIfAttached(string script)
        {
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.ExecuteJavascript(script);
            }
        }

        private void InitializeWorkspace()
        {
            synchData = Code.SynchData.Instance;
            synchData.OnSuccess += OnSynchDataSuccess;
            new Action(SyncLocalCache).BeginInvoke(null, null);
        }

        // SynchData's poll result (raised on the UI thread, which started it in PushSessions): the sessions,
        // messages and tracks go into the caches as SyncLocalCache stores them, then the session list goes
        // to the page the same way (PushSessions, which also queues the next poll).
        private void OnSynchDataSuccess(object sender, SynchDataSuccessEventArgs e)
        {
            try
            {
                DummySynchData data = (DummySynchData)e.data;
                if (data.NoData || !this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                if (data.sessions != null)
                {
                    foreach (DummySessionItem s in data.sessions)
                    {
                        SessionCacheManager.AddCacheModel<DummySessionItem>(s);
                    }
                }
                if (data.msgs != null)
                {
                    foreach (MessageItem msg in data.msgs)
                    {
                        msg.SynchStatus = 1;
                        MessageCacheManager.AddCacheModel<MessageItem>(msg);
                    }
                }
                if (data.tracks != null)
                {
                    foreach (TrackItem t in data.tracks)
                    {
                        TrackCacheManager.AddCacheModel<TrackItem>(t);
                    }
                }
                SessionSyncContext sd = new SessionSyncContext();
                sd.mainForm = this;
                sd.allsessions = SessionCacheManager.GetCacheList<SessionItem>(null, LookupStringById(26972));
                sd.PushSessions();
            }
            catch (Exception ex)
            {
                LogHelper.Log("OnSynchDataSuccess: " + ex.ToString());
            }
        }

        private void InvokeOnControl(Action action)
        {
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.BeginInvoke(action);
            }
        }

        private void InvokeOnMainThread(Action action)
        {
            InvokeOnControl(action);
        }

        private void InvokeAction(Action action)
        {
            InvokeOnControl(action);
        }

        private void Execute(string script)
        {
            this.ExecuteJavascript(script);
        }

        private void SetMainShown(bool shown)
        {
            mainShown = shown;
        }

        private void UpdateOperatorStatus(EnumOperatorStatus status)
        {
            Config.LoginStatus = (int)status;
            UpdateUserStatusDate();
        }

        private void ResetLoginState()
        {
            Config.LoginStatus = (int)EnumOperatorStatus.offline;
        }

        private void CloseDocument()
        {
            SysShutDown = true;
            this.Close();
        }

        // Application.Exit raises FormClosing again, which calls this again: only the first call exits.
        private bool exiting;

        private void exitSystem()
        {
            this.trayIcon.Visible = false;
            if (exiting)
            {
                return;
            }
            exiting = true;
            Application.Exit();
        }

        private void trayIcon_MouseClick(object sender, MouseEventArgs e)
        {
            notifyIcon1_MouseClick(sender, e);
        }

        private void frmMain_Activated(object sender, EventArgs e)
        {
            windowActive = true;
        }

        private void frmMain_Deactivate(object sender, EventArgs e)
        {
            windowActive = false;
        }

        /// <summary>
        /// Called by the screenshot tool (CaptureImageTool.ToolsAndCapture) to hide the main window while it captures.
        /// </summary>
        public void SetOpacity(int opacity)
        {
            this.Opacity = opacity / 100.0;
        }

        private void heartbeatTimer_Tick(object sender, EventArgs e)
        {
        }

        private void hotkeyTimer_Tick(object sender, EventArgs e)
        {
        }

        // frmMain2.cs's UpdateTransferCount (moved into frmMain.Joined.cs) hands the count to the
        // page through this window object.
        private PageWindow webWindow
        {
            get { return new PageWindow { owner = this }; }
        }

        private sealed class PageWindow
        {
            public frmMain owner;

            internal void ExecJsFunc(string function, object arg)
            {
                owner.ExecuteJavascript(function + "(" + Newtonsoft.Json.JsonConvert.SerializeObject(arg) + ")");
            }
        }

        /// <summary>
        /// Called by frmPersonalSetting after the screenshot hotkey changes; registering a system
        /// hotkey is in no file.
        /// </summary>
        public void HotKeyScreenShot_Reg(bool register)
        {
        }

        private void OpenChat()
        {
            ActivateMainWindow();
        }

        private void SetScreenMsg()
        {
        }

        // frmMain.ShowWindows.cs
        private Button m_btn = new Button();

        private bool IsMaxSize()
        {
            return this.WindowState == FormWindowState.Maximized;
        }

        private bool CreateShortCut()
        {
            return false;
        }

        private void SetShortCutState(bool created)
        {
        }

        private void ShowFrmInPanel(Form form)
        {
            form.Show(this);
        }

        private void LoadDialogueList()
        {
        }

        private void LoadRightTabContent()
        {
        }

        private void LoadWorkOrders(string visitorid)
        {
        }

        private void ReloadApepNews()
        {
        }

        // frmMain.PushHandlers.cs
        private void ShowCustomInfo(CustomItem customerItem)
        {
        }

        private void ShowSessions(System.Collections.Generic.List<SessionItem> sessions, SessionItem selected)
        {
        }

        private void ShowNotAssignedItems(object result)
        {
        }

        private void UpdateSessionItem(SessionItem item)
        {
        }

        private void RefreshRobotSessions(MessageItem message)
        {
        }

        private sealed class PushContext2
        {
            public frmMain owner;
            public MessageItem msg;
            public SessionItem session;

            // Blocked by hidden strings: SendMsg/StoreMessage (frmMain.StatusAndSend) find the session and the ticks by
            // LookupStringById keys, and no file holds the push's server path.
            internal void Run()
            {
            }
        }

        private sealed class RepushState
        {
            public frmMain owner;
            public JObject data;
            public string visitorid;
            public string clientmsgid;
            public SessionItem session;

            // Blocked by hidden strings: RePushMsg reads visitorid/clientmsgid and the cache keys through LookupStringById.
            internal void Run()
            {
            }
        }

        private sealed class MaterialMsgState
        {
            public frmMain owner;
            public string content;
            public SessionItem session;
            public int contenttype;
            public string appdata;

            // Blocked: the material push goes the text message's way (PushContext2), whose path is in no file.
            internal void Run()
            {
            }
        }

        private sealed class AcceptChatState
        {
            public frmMain owner;
            public string visitorid;
            public SessionItem session;

            // Blocked by hidden strings: AcceptChat finds the session by a LookupStringById key.
            internal void Run()
            {
            }
        }

        private sealed class TransferChatState
        {
            public frmMain owner;
            public long targetoperatorid;
            public string remark;
            public SessionItem session;

            // Blocked by hidden strings: TransferChat finds the session by a LookupStringById key.
            internal void Run()
            {
            }
        }

        private sealed class ServerFetchState
        {
            public frmMain mainForm;
            public string ret;

            // Unreached: FetchRemoteData (frmMain.CacheSync), the only caller, is called by no file.
            internal void ApplyServerState()
            {
            }
        }

        private sealed class PageState
        {
            public frmMain form;
            public string url;
        }

        private sealed class ResourceInfo
        {
            public PageState page;
            public string uin;
            public string msgid;
            public string extension;

            // Asks the download handler for the media file by its name, in the query frmViewHistory uses for a
            // voice file, and keeps it in MediaPath under the name the resource handler (frmMain.BrowserLoad) looks for.
            internal void Download()
            {
                string mediaName = msgid + LookupStringById(18736) + extension;
                DownLoadFile.DownloadFile(FileHelper.GetPath(Config.MediaPath, mediaName), Config.DownloadURL + "?file=" + HttpUtility.UrlEncode(mediaName)
                    + "&accountID=" + Config.AccountID + "&sid=" + Config.SID + "&opId=" + Config.OperatorID);
            }
        }

        private sealed class LinkState
        {
            public frmMain form;
            public string url;
        }

        private sealed class AccountState
        {
            public LinkState link;
            public string uin;
            public string username;

            // Blocked by hidden strings: the avatar pseudo-URL prefix (frmMain.BrowserLoad); the download path is in no file.
            internal void Download()
            {
            }
        }

        private sealed class UrlState
        {
            public frmMain form;
            public string url;
        }

        private sealed class SessionState
        {
            public UrlState link;
            public string uin;
            public string username;

            // Blocked by hidden strings: the pseudo-URL prefix (frmMain.BrowserLoad); the download path is in no file.
            internal void Download()
            {
            }
        }

        private sealed class ImageSendState
        {
            public frmMain Owner;
            public string visitorid;
            public SessionItem session;
            public string filename;
            public FileInfo fi;

            // SendImage (frmMain.ChatActions) runs its checks and hands over here; the send path is in no file
            // (frmMain.19.7's ImageSendState is another shape, uploading a batch to a hidden path).
            internal void Send()
            {
            }
        }

        private sealed class FileSendState
        {
            public frmMain Owner;
            public string visitorid;
            public SessionItem session;
            public string filename;
            public bool isimage;
            public FileInfo fi;

            // SendFile (frmMain.ChatActions) hands over here after its size limits; as ImageSendState, the send path is in no file.
            internal void Send()
            {
            }
        }

        private sealed class InviteScoreState
        {
            public frmMain Owner;
            public string visitorid;
        }

        private sealed class InviteScoreContext
        {
            public InviteScoreState State;
            public SessionItem session;

            // Unreached: as ImageSendState (InviteScore's session key); the invite path is in no file.
            internal void Invite()
            {
            }
        }

        private sealed class InnerChatState
        {
            public frmMain Owner;
            public long receiver;

            // Blocked: no file holds what opening an inner chat does or calls.
            internal void Start()
            {
            }
        }

        private sealed class WeChatState
        {
            public frmMain Owner;
            public JObject data;

            // Blocked: no file holds what opening WeCom does or calls.
            internal void Start()
            {
            }
        }

        private sealed class ResendMsgState
        {
            public frmMain Owner;
            public long sessionid;
            public string clientmsgid;

            /// <summary>
            /// Finds the cached message and its session and pushes the message again.
            /// </summary>
            internal void Resend()
            {
                MessageItem message = MessageCacheManager.GetCacheModel<MessageItem>("clientmsgid = '" + clientmsgid.Replace("'", "''") + "'", "");
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("sessionid = " + sessionid, "");
                if (message != null && session != null)
                {
                    Owner.DispatchMessage(session, message, true);
                }
            }
        }

        private sealed partial class UndoMessageWorker
        {
            public frmMain OwnerForm;
            public long sessionid;
            public string clientmsgid;
        }

        private sealed partial class SyncResult
        {
            // Blocked by hidden strings: RemoveVisitorBlack's sync (frmMain.BlockCheck) takes its path from LookupString.
            internal void FinishOnUiThread()
            {
            }
        }
    }
}
