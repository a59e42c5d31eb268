/*
 * Methods of the main Chromium-hosted form that drive the embedded page and talk to the server.
 * ShowPersonalCard opens a card page in the browser for the currently selected visitor.
 * ExitWithServerMessage reads a server reply, either logs it or shows a modal message box, and
 * then exits the application. UpdateLoginStatus sends a status code to the server, saves it on
 * success, and notifies the UI thread.
 */
using Chromium;
using Chromium.WebBrowser;
using ChromiumObservable;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetDimension.NanUI.HostForm;
using NetDimension.Volt.Enums.LayoutEngine;
using NetDimension.WinForm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.DB;
using WCClient.Code.Models;
using WCClient.Code.Models.UI;
using WCClient.Code.WxApi;
using WCClient.UserControls;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private void ShowPersonalCard(SessionItem session)
        {
            if (!string.IsNullOrEmpty(AppGlobal.CurrentSelected))
            {
                // Only a session whose visitorid equals the current selection opens the card; any
                // other session is ignored.
                if (string.Compare(AppGlobal.CurrentSelected, session.visitorid) == 0)
                {
                    string page = "personnal_card.html?action=info&" + JsonConvert.SerializeObject(session, Formatting.None);
                    // JsonConvert.ToString with a single-quote delimiter escapes the page text
                    // into a JavaScript string literal, so quotes in the appended session JSON do
                    // not break the script.
                    this.Chromium.Browser.GetFrame("").ExecuteJavaScript("GotoNativePage(" + JsonConvert.ToString(page, '\'') + ");");
                }
            }
        }

        private void ExitWithServerMessage(string ret)
        {
            bool handled = false;
            if (string.Compare("", ret) != 0)
            {
                JObject result = JsonConvert.DeserializeObject(ret) as JObject;
                if (CheckData.Check_Bool(result[""]))
                {
                    LogHelper.Log("" + CheckData.Check_String(result[""]));
                }
                else
                {
                    // Setting handled suppresses the message box below.
                    handled = true;
                }
            }

            if (!handled)
            {
                // Unless handled, the modal box blocks until closed, and the exit below still
                // follows in every case.
                new frmMessageBox("", "", 200, 560).ShowDialog(this);
            }
            Application.Exit();
        }

        private void UpdateLoginStatus(int status)
        {
            try
            {
                bool success;
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("", status.ToString());
                // The tick count at the end makes each request URL differ.
                string url = string.Concat(new object[] { Config.ServerURL, "", Config.AccountID, "", DateTime.Now.Ticks });
                string response = RequestCommon.HttpGetData(url, "", parameters);
                success = false;
                if (string.Compare("", response) != 0)
                {
                    JObject result = JsonConvert.DeserializeObject(response) as JObject;
                    // A false flag in the reply is treated as success here.
                    if (!CheckData.Check_Bool(result[""]))
                    {
                        Config.LoginStatus = status;
                        success = true;
                        Dictionary<string, object> settings = new Dictionary<string, object>();
                        settings.Add("", Config.LoginStatus);
                        // Persists the new status so the stored settings match Config.LoginStatus.
                        Config.SettingManage.UpdateSettings(settings);
                    }
                    else
                    {
                        LogHelper.Log("" + CheckData.Check_String(result[""]));
                    }
                }

                // BeginInvoke needs a live window handle, so nothing is posted once the form is
                // disposed or before its handle exists.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(delegate
                    {
                        if (success)
                        {
                            OnLoginStatusUpdated();
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, leaving the stored status as it was if the
                // failure happens before the update.
                LogHelper.Log("" + ex.ToString());
            }
        }
	}
}
