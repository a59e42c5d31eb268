/*
 * Three methods send a request to the server's Api endpoint and parse its JSON reply. Each one
 * runs on the form's UI thread through Invoke. Each builds a string dictionary of parameters and
 * passes it to RequestCommon.HttpGetData with an action name and a URL built from Config.ServerURL
 * and Config.AccountID. The first two then queue a BeginInvoke that sets bDoUpdateWorker to true,
 * and they log any exception. The third sends a list of session ids and, on its success path,
 * reads a nested object from the reply in a queued delegate.
 */
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        void xxbq(long targetoperatorid, long targetaccountid, string remark, string targeturl, string visitorid)
        {
            // Invoke runs the whole block on the thread that owns the form's handle and blocks the
            // caller until it finishes, so the HTTP request also runs on that thread.
            this.Invoke(new Action(() =>
            {
                try
                {
                    Dictionary<string, string> dichtpms = new Dictionary<string, string>();
                    dichtpms.Add("visitorid", visitorid);
                    dichtpms.Add("act", targetoperatorid.ToString());
                    dichtpms.Add("m", remark);
                    dichtpms.Add("d", targeturl);
                    dichtpms.Add("u", targetaccountid.ToString());
                    // The current DateTime.Ticks value is appended, so consecutive calls produce
                    // different query strings.
                    string apiStr = Config.ServerURL + "Api/?AccountID=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
                    string reval = RequestCommon.HttpGetData(apiStr, "XXBQ", dichtpms);

                    bool success = false;
                    JObject jData = null;
                    // The reply is parsed only when it differs from this fixed marker string. If
                    // the reply is not valid JSON, or is not a JSON object, the parse or the
                    // Success lookup throws, and the catch below logs the exception.
                    if (String.Compare("<unreadable response>", reval) != 0)
                    {
                        jData = JsonConvert.DeserializeObject(reval) as JObject;
                        if (!CheckData.Check_Bool(jData["Success"]))
                        {
                            success = true;
                        }
                    }

                    // BeginInvoke throws on a control without a handle, so the flag is queued only
                    // while the form is still alive. It is set after the current Invoke delegate
                    // returns.
                    if (this.IsHandleCreated && !this.IsDisposed)
                    {
                        this.BeginInvoke(new Action(delegate
                        {
                            bDoUpdateWorker = true;
                        }));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("<unreadable>" + ex.ToString());
                }
            }));
        }

        /// <summary>
        /// This works like xxbq but identifies the conversation by session.sessionid instead of
        /// sending a target account and URL. A null session throws inside the try, and the
        /// exception is logged.
        /// </summary>
        void xxbqSession(long targetoperatorid, string remark, string visitorid, SessionItem session)
        {
            this.Invoke(new Action(() =>
            {
                try
                {
                    Dictionary<string, string> dichtpms = new Dictionary<string, string>();
                    dichtpms.Add("sessionid", session.sessionid.ToString());
                    dichtpms.Add("visitorid", visitorid);
                    dichtpms.Add("act", targetoperatorid.ToString());
                    dichtpms.Add("m", remark);
                    string apiStr = Config.ServerURL + "Api/?AccountID=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
                    string reval = RequestCommon.HttpGetData(apiStr, "<unreadable action>", dichtpms);

                    bool success = false;
                    JObject jData = null;
                    if (String.Compare("<unreadable response>", reval) != 0)
                    {
                        jData = JsonConvert.DeserializeObject(reval) as JObject;
                        if (!CheckData.Check_Bool(jData["Success"]))
                        {
                            success = true;
                        }
                    }

                    if (this.IsHandleCreated && !this.IsDisposed)
                    {
                        this.BeginInvoke(new Action(delegate
                        {
                            bDoUpdateWorker = true;
                        }));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("<unreadable>" + ex.ToString());
                }
            }));
        }

        /// <summary>
        /// Unlike the other two methods, this one has no try block. A parse failure here propagates
        /// out of Invoke to the caller.
        /// </summary>
        void xxbqCG(JObject jData, String sessionids)
        {
            this.Invoke(new Action(() =>
            {
                bool success = false;
                Dictionary<string, string> dichtpms = new Dictionary<string, string>();
                // The sessionids string is sent unchanged as one parameter value.
                dichtpms.Add("sessionids", sessionids);
                string apiStr = Config.ServerURL + "Api/?AccountID=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
                string reval = RequestCommon.HttpGetData(apiStr, "LSPXX", dichtpms);

                success = false;
                jData = null;
                if (String.Compare("<unreadable response>", reval) != 0)
                {
                    jData = JsonConvert.DeserializeObject(reval) as JObject;
                    if (!CheckData.Check_Bool(jData["Success"]))
                    {
                        success = true;
                    }
                }

                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    // The queued delegate captures success and jData from the enclosing closure,
                    // so it sees their values after the parse above.
                    this.BeginInvoke(new Action(delegate
                    {
                        if (success)
                        {
                            JObject data = jData["<unreadable key>"] as JObject;
                            if (data.Count > 0)
                            {
                            }
                        }
                    }));
                }
            }));
        }
    }
}
