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
    // The bodies of the background closures (the *State classes' Run/Send/Start) are in no file;
    // they keep their fields and do nothing (the README names the jobs this stops).
    public partial class frmMain : Formium
    {
        private bool statusMenuOpen;
        private bool mainShown;
        private bool windowActive;
        private FormWindowState lastWindowState = FormWindowState.Maximized;

        private static string LookupStringById(int id)
        {
            return (string)StringTable.ResourceLookup.GetString(id);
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

        private static void SetNotifyIconTag(object notifyIcon, object tag)
        {
            ((NotifyIcon)notifyIcon).Tag = tag;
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

        private void PauseWorker()
        {
            if (synchData != null)
            {
                synchData.Stop();
            }
        }

        private void InitializeWorkspace()
        {
            synchData = Code.SynchData.Instance;
            new Action(SyncLocalCache).BeginInvoke(null, null);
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

        private void exitSystem()
        {
            this.trayIcon.Visible = false;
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

        // frmMain.6.3.cs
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

        // frmMain.6.6.cs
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

            internal void Run()
            {
            }
        }

        private sealed class AcceptChatState
        {
            public frmMain owner;
            public string visitorid;
            public SessionItem session;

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

            internal void Run()
            {
            }
        }

        private sealed class ServerFetchState
        {
            public frmMain mainForm;
            public string ret;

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

            internal void Download()
            {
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

            internal void Invite()
            {
            }
        }

        private sealed class InnerChatState
        {
            public frmMain Owner;
            public long receiver;

            internal void Start()
            {
            }
        }

        private sealed class WeChatState
        {
            public frmMain Owner;
            public JObject data;

            internal void Start()
            {
            }
        }

        private sealed class ResendMsgState
        {
            public frmMain Owner;
            public long sessionid;
            public string clientmsgid;

            internal void Resend()
            {
            }
        }

        private sealed partial class SessionFetcher2
        {
            public frmMain OwnerForm;
            public long sessionid;
            public string clientmsgid;
        }

        private sealed partial class SyncResult
        {
            internal void bpz()
            {
            }
        }
    }
}
