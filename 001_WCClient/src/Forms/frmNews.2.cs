/*
 * Hosts a Chromium page in a WinFormium form and handles its browser events. Resource requests are
 * let through and popups are cancelled, with any target URL opened through CheckData.OpenBrowser
 * instead. When a load finishes, the current config values and role permissions are serialized to
 * JSON and pushed into the page by a script call. Dev tools open when a matching window message
 * arrives.
 */
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Common;

namespace WCClient.Forms
{
    public partial class frmNews : WinFormium
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                // Continue(true) lets each request proceed; failures are only logged, so no
                // exception leaves the browser callback.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetString(31586) + ex.ToString());
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void applicationContextMenuHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            bool result;
            try
            {
                // The return value is set before any check, so every popup is cancelled, including
                // those with an empty target URL.
                e.SetReturnValue(true);
                result = string.IsNullOrEmpty(e.TargetUrl);
                if (result)
                {
                    return;
                }
                CheckData.OpenBrowser(e.TargetUrl);
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetString(31678) + ex.ToString());
            }
        }
        /// <summary>
        /// Builds a flat JSON object from Config fields and places its compact serialization
        /// between two fixed script strings before executing it.
        /// </summary>
        private void PushConfigToPage()
        {
            JObject data = new JObject();
            data.Add(GetString(4586), TJELvSJyE9jQiF4Gcl.b6aWxULeppYDgpN62V.AppTitle);
            data.Add(GetString(3850), Config.AccountID);
            data.Add(GetString(3900), Config.OperatorID);
            data.Add(GetString(3872), Config.OperatorName);
            data.Add(GetString(8544), Config.GroupID);
            data.Add(GetString(8562), Config.ServerURL);
            data.Add(GetString(8584), Config.UploadURL);
            data.Add(GetString(8606), Config.FaceURL);
            data.Add(GetString(8624), Config.AvatarURL);
            data.Add(GetString(8646), Config.Avatar);
            data.Add(GetString(9566), Config.MPHost);
            data.Add(GetString(11782), Config.WeChatHost);
            // The role is read from the operator cache by a prefixed RoleID key; when it is
            // missing the permission entry is still added as an empty string, so the page gets the
            // same keys either way.
            RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>(GetString(12604) + Config.RoleID, "");
            data.Add(GetString(12622), role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
            this.ExecuteJavascript(GetString(31758) + JsonConvert.SerializeObject(data, Formatting.None) + GetString(702));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void GlobalObject_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Runs on every load-end event, so each finished load receives the config again.
                PushConfigToPage();
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetString(31788) + ex.ToString());
            }
        }
        private void frmNews_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                aXp012zMoF0pdNfLTn.HPNSVHs2mtbDFrFxPL.pO2I9PvHvG(this);
            }
        }
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            // The base handler runs first; dev tools open only when both Msg and WParam match.
            if (m.Msg == aXp012zMoF0pdNfLTn.HPNSVHs2mtbDFrFxPL.mQFIySpcjU && (int)m.WParam == aXp012zMoF0pdNfLTn.HPNSVHs2mtbDFrFxPL.Qs4IzyyFmC)
            {
                this.Chromium.ShowDevTools(null);
            }
        }
        /// <summary>
        /// Every key, message and script fragment here comes from this numeric lookup, cast to
        /// string.
        /// </summary>
        private static string GetString(int id)
        {
            return (string)OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(id);
        }
    }
}
