/*
 * Both methods send a GET request to the server's checkaccountauth method on a new background
 * thread, with the form's sessionids as the Cookie header, and parse the reply as a JSON object. A
 * reply of exactly "-1" counts as failure. Otherwise the success flag is set when
 * CheckData.Check_Bool returns false for the reply's "success" field. The captured locals jData
 * and success are written on the worker thread. They are read afterwards in a callback that
 * BeginInvoke queues to the UI thread.
 */
using System;
using System.Net;
using System.Threading;
using System.Web;
using System.Net.Sockets;
using System.Management;
using System.Windows.Forms;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.LocalPlugins;
using Net.HtmlUI;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        void CheckAccountAuth()
        {
            JObject jData = null;
            bool success = false;
            // The blocking HTTP call runs on its own thread, so this method returns at once and
            // the outcome arrives later through BeginInvoke.
            new Thread(new ThreadStart(() =>
            {
                Dictionary<String, String> dic = new Dictionary<String, String>();
                dic.Add("Cookie", sessionids);
                // The t parameter carries the current tick count, which makes each request URL
                // distinct.
                string code = Config.ServerURL + "/530b7a2871.aspx?method=" + "checkaccountauth" + "&accountid='" + Config.AccountID + "'&t=" + DateTime.Now.Ticks;
                string resultstr = string.Empty;
                resultstr = RequestCommon.HttpGetData(code, "", dic);
                success = false;
                jData = null;
                // A "-1" reply is taken as failure without attempting to parse it.
                if (string.Compare("-1", resultstr) == 0)
                {
                    success = false;
                }
                else
                {

                    // The as cast yields null for a JSON array or scalar, which leaves success
                    // false.
                    jData = JsonConvert.DeserializeObject(resultstr) as JObject;
                    if (jData != null)
                    {
                        // The flag is inverted: success becomes true only when Check_Bool on the
                        // "success" field is false.
                        bool available = !CheckData.Check_Bool(jData["success"]);
                        if (available)
                        {
                            success = true;
                        }
                    }
                }

                // BeginInvoke needs a live window handle, so the callback is skipped if the form
                // has no handle yet or is already disposed.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        if (!success)
                        {
                            
                        }
                        else
                        {
                            // If the reply has no "1" member, or that member is not an object,
                            // data is null and the next check filters it out.
                            JObject data = jData["1"] as JObject;
                            if (data != null && data.Count > 0)
                            {
                            }
                        }
                    }

                    ));
                }

            })).Start();
        }

        void CheckNewVesion()
        {
            JObject jData = null;
            bool success = false;
            new Thread(new ThreadStart(() =>
            {
                Dictionary<String, String> dic = new Dictionary<String, String>();
                dic.Add("Cookie", sessionids);
                // This sends the same request as CheckAccountAuth, with the same method, account
                // id and tick parameter.
                string code = Config.ServerURL + "/530b7a2871.aspx?method=" + "checkaccountauth" + "&accountid='" + Config.AccountID + "'&t=" + DateTime.Now.Ticks;
                string resultstr = string.Empty;
                resultstr = RequestCommon.HttpGetData(code, "", dic);
                success = false;
                jData = null;
                if (string.Compare("-1", resultstr) == 0)
                {
                    success = false;
                }
                else
                {
                    jData = JsonConvert.DeserializeObject(resultstr) as JObject;
                    if (jData != null)
                    {
                        // The same inverted rule applies as in CheckAccountAuth.
                        bool isnew = !CheckData.Check_Bool(jData["success"]);
                        if (isnew)
                        {
                            success = true;
                        }
                    }
                }

                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        if (!success)
                        {
                        }
                    }

                    ));
                }

            })).Start();
        }
    }
}
