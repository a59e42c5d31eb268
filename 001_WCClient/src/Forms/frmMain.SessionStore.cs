/*
 * Sends a chat session's session id and visitor id to the server's FriendChat endpoint, turns the
 * JSON reply into a flag, then queues a callback on the form's UI thread. SessionStore holds the
 * session and the owning form, and both must be set before FetchSessionData runs. RequestResult
 * carries the flag to that callback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Net.HtmlUI;
using Formium = Net.HtmlUI.Formium;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.Common;
using ThoughtWorks.QRCode.Codec;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using System.Web;
using Microsoft.Win32;
using WCClient.Resources;
using System.Data.SQLite;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Net.NetworkInformation;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.Util;
using System.Management;
using WCClient.Controls;
using NPOI.SS.Util;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private sealed class SessionStore
        {
            /// <summary>
            /// Its sessionid and visitorid are read without a null check.
            /// </summary>
            public SessionItem session;
            public frmMain form;

            internal void FetchSessionData()
            {
                var state = new RequestResult();
                var data = new Dictionary<string, string>();
                data.Add("sessionid", session.sessionid.ToString());
                data.Add("visitorid", session.visitorid);
                // The current tick count is appended so each request URL differs from the previous
                // one.
                var url = WCClient.Code.Config.ServerURL + "/index.php?act=FriendChat&op=imagesend_ajax&&key=" + WCClient.Code.Config.AccountID + "&time=" + DateTime.Now.Ticks;
                string result = WCClient.Code.RequestCommon.HttpGetData(url, "", data);
                // Starts false, so an empty reply leaves the result unsuccessful.
                state.success = false;
                JObject json = null;
                // Only a non-empty reply is parsed; an empty string skips deserialization
                // entirely.
                if (string.Compare("", result) != 0)
                {
                    json = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(json["success"]))
                    {
                        state.success = true;
                    }
                }

                // BeginInvoke throws when the form has no handle, so the callback is queued only
                // while the form is alive; otherwise the result is dropped.
                if (form.IsHandleCreated && !form.IsDisposed)
                {
                    // BeginInvoke returns at once, so this method does not wait for CheckSuccess
                    // to run.
                    form.BeginInvoke(new Action(state.CheckSuccess));
                }
            }
        }

        private sealed class RequestResult
        {
            /// <summary>
            /// Written before the callback is queued, so the UI-thread callback sees its final
            /// value.
            /// </summary>
            public bool success;

            internal void CheckSuccess()
            {
            }
        }
    }
}
