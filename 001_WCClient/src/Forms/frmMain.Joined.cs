using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Resources;

namespace WCClient.Forms
{
// Members moved here with their lines from copies that are not built, because a built file of
// frmMain calls them: SessionSyncContext (from frmMain.10.cs, called by frmMain.CacheSync.cs);
// IsAppWindowActive, HasActiveChildForm, ActivateMainWindow (from frmMain.3.cs, called by frmMain.CacheSync.cs);
// UpdateTransferCount (from frmMain2.cs, called by frmMain.CacheSync.cs and frmTransferAlert);
// SetNotifyIconTag (from frmMain.11.5.cs, called by frmMain.cs);
// UpdateUserStatusDate (from frmMain.2.6.cs, its DecryptString spelled LookupStringById as built frmMain does;
// called by frmMain.BrowserLoad.cs's ClearSession, where 2.6's UpdateDisplay calls it, and by UpdateOperatorStatus).
public partial class frmMain : Formium
{
private sealed class SessionSyncContext
{
public List<WCClient.Code.Models.SessionItem> allsessions;
public frmMain mainForm;

[MethodImpl(MethodImplOptions.NoInlining)]
internal void PushSessions()
{
ExecuteScript(GetFrame29(GetBrowser(GetChromium(mainForm)), GetString(18300)), ConcatStrings(GetString(410226), SerializeJson(allsessions, Newtonsoft.Json.Formatting.None), GetString(500)));
StartSync(mainForm.synchData, true);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetChromium(object a)
{
return ((Net.HtmlUI.Formium)a).Chromium;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetBrowser(object a)
{
return ((Chromium.WebBrowser.BrowserCore)a).Browser;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetString(int a)
{
return StringTable.ResourceLookup.GDW0hjWIw4Y(a);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetFrame29(object a, object b)
{
return ((Chromium.CfxBrowser)a).GetFrame((string)b);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object SerializeJson(object a, Newtonsoft.Json.Formatting b)
{
return Newtonsoft.Json.JsonConvert.SerializeObject(a, b);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object ConcatStrings(object a, object b, object c)
{
return (string)a + (string)b + (string)c;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static void ExecuteScript(object a, object b)
{
((Chromium.CfxFrame)a).ExecuteJavaScript((string)b);
}

/// <summary>
/// The flag is passed straight through to SynchData.Start. PushSessions always passes true.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)]
internal static void StartSync(object a, bool start)
{
((WCClient.Code.SynchData)a).Start(start);
}
}
        /// <summary>
        /// 聊天窗体是否为当前活动窗口
        /// </summary>
        /// <returns></returns>
        private bool IsAppWindowActive()
        {
            int index = -1;
            for (int i = 0; i < Application.OpenForms.Count; i++)
            {
                // Only the first open form named frmChatWindow or frmChatList is checked.
                if (Application.OpenForms[i].Name == "frmChatWindow" || Application.OpenForms[i].Name == "frmChatList")
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                return false;
            }

            // The window counts as active only when that form's handle equals the active window
            // handle.
            return Code.Common.WinAPI.GetActiveWindow() == Application.OpenForms[index].Handle;
        }

        /// <summary>
        /// 是否有弹窗的子窗体显示
        /// </summary>
        /// <param name="curForm"></param>
        /// <returns></returns>
        private bool HasActiveChildForm(Form curForm)
        {
            // The check goes down the whole chain of owned forms and is true if any form at any
            // depth is modal.
            if (curForm.Modal)
            {
                return true;
            }

            bool isShow = false;

            if (curForm.OwnedForms.Length == 0)
            {
                return isShow;
            }

            for (int i = 0; i < curForm.OwnedForms.Length; i++)
            {
                isShow = HasActiveChildForm(curForm.OwnedForms[i]);

                if (isShow)
                {
                    break;
                }
            }

            return isShow;
        }

        /// <summary>
        /// 激活主窗体
        /// </summary>
        private void ActivateMainWindow()
        {
            // The running flag is set before any of the early returns below, so it stays true even
            // when the window is not brought forward.
            SetRunning(true);

            // The call returns when a modal dialog inside this window already has the focus, so
            // the operator's dialog is not interrupted.
            if (this.Visible && HasActiveChildForm(this) && this.ContainsFocus)
            {
                return;
            }

            this.Visible = true;

            // The form can still be hidden after Visible is set to true. In that case nothing more
            // is done.
            if (!this.Visible)
            {
                return;
            }

            // A chat window or chat list that is already active counts as being in front, so focus
            // is not taken from it.
            if (IsAppWindowActive())
            {
                return;
            }

            if (this.WindowState == FormWindowState.Minimized)
            {
                // A minimized window is restored to maximized, not to its normal size.
                this.WindowState = FormWindowState.Maximized;
            }

            this.Show();

            try
            {
                // The title must be built as "AppTitle-AccountID-OperatorName", matching the main
                // window's caption, or FindWindow returns 0 and the window is not brought to the
                // foreground. Errors from the native call are ignored so that Focus and Activate
                // still run.
                int hwnd = Code.Common.WinAPI.FindWindow(null, string.Format("{0}-{1}-{2}", AppSettingsHost.IconProvider.AppTitle, Config.AccountID, Config.OperatorName));
                if (hwnd != 0)
                {
                    Code.Common.WinAPI.SetForegroundWindow(hwnd);
                }
            }
            catch
            {
            }

            if (!this.Focused)
            {
                this.Focus();
            }

            this.Activate();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateTransferCount()
        {
            int count = SessionCacheManager.GetCacheCount<TransferItem>(null);
            this.webWindow.ExecJsFunc(@"window.setWaiting", count);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNotifyIconTag(object notifyIcon, object tag) => ((System.Windows.Forms.NotifyIcon)notifyIcon).Tag = tag;
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateUserStatusDate()
        {
            try
            {
                EnumOperatorStatus status = (EnumOperatorStatus)Config.LoginStatus;
                // Any value outside the five named states gets the online icon, but its raw number
                // is still passed to the page below.
                if (status == EnumOperatorStatus.online)
                    trayIcon.Icon = Resource.Resources.StatusOnline;
                else if (status == EnumOperatorStatus.busy)
                    trayIcon.Icon = Resource.Resources.StatusBusy;
                else if (status == EnumOperatorStatus.leave)
                    trayIcon.Icon = Resource.Resources.StatusLeave;
                else if (status == EnumOperatorStatus.offline)
                    trayIcon.Icon = Resource.Resources.StatusOffline;
                else if (status == EnumOperatorStatus.hide)
                    trayIcon.Icon = Resource.Resources.StatusHide;
                else
                    trayIcon.Icon = Resource.Resources.StatusOnline;
                // The page receives the status as its integer value, not its name.
                ExecuteJavascript(LookupStringById(19726) + (int)status + LookupStringById(19776));
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed status update does not stop the form from
                // loading.
                Utils.WriteFormiumLog("更新用户状态数据出错:" + ex.ToString());
            }
        }
}
}
