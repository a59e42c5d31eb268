/*
 * Handles calls from page script in the embedded Chromium browser for mini-program actions and for
 * date-range exports. Each handler reads its first argument as a JSON string and parses it to a
 * JObject. Most action handlers then require a non-empty value under the key from LookupText(8346)
 * before queuing work through BeginInvokeAction, while the close handler queues its work without
 * that check. The two date-range handlers build a suggested file name from a "from;to" pair or a
 * day offset, show a save dialog, and pass the chosen path with the parent form's browser to a
 * WChtmlbox dialog.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using WCClient.Code;
using WCClient.Code.Enum;
using WCClient.Code.Models;
using WCClient.Code.WeChat;
using WCClient.UserControls;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;
using WCClient.Code.Enum.Customer;
using WCClient.Code.Helpers;


namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 小程序JSObject
    /// </summary>
    public partial class JsWeChatProgramObject : JSObject
    {
        /// <summary>
        /// Refresh handler: if the identifying field is present, it queues ShowProgram with the
        /// whole parsed object, so the same display path as the open handler runs, minus the Pd
        /// call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleProgramRefresh(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                 // Missing or empty argument lists end the call silently; only the first argument
                 // is read, and any extra ones are ignored.
                 if (e.Arguments != null&&e.Arguments.Length > 0)
                {
                     // The argument is expected to be JSON text; a parse failure throws and lands
                     // in the catch below rather than reaching the page.
                     JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                     if (data == null)
                     {
                         return;
                     }
                     
                    bool f;
                    
                    // The field is read through GetJsonValue and CheckString before the cast, so
                    // the comparison below sees whatever those helpers return for a missing key.
                    string obj = (string)CheckString(GetJsonValue(data, LookupText(8346)));
                    f = AreStringsEqual(obj, "");

                    if (!f)
                    {
                        // The closure captures data, so the queued ShowProgram sees the same
                        // parsed object after this handler has returned.
                        BeginInvokeAction(new Action(delegate
                        {
                            ShowProgram(data);
                        }), null, null);
                    }
                }

            }
            catch (Exception exp)
            {
                // The exception is logged with a prefix text and then swallowed, so the script
                // caller never sees a failure.
                LogMessage(LookupText(187712) + exp.ToString());

            }   
        }

        /// <summary>
        /// Pause handler: same argument checks as refresh, and it forwards the parsed object to
        /// PauseProgram.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleProgramPause(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {

                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    bool f;

                    string obj = (string)CheckString(GetJsonValue(data, LookupText(8346)));
                    f = AreStringsEqual(obj, "");

                    if (!f)
                    {
                        BeginInvokeAction(new Action(delegate
                        {
                            PauseProgram(data);
                        }), null, null);
                    }
                }
            }
            catch (Exception exp)
            {
                // Pause, start and open all log under the same prefix key, 187562, so their log
                // lines look alike apart from the stack trace.
                LogMessage(LookupText(187562) + exp.ToString());

            }
        }

        /// <summary>
        /// Start handler: same guard as pause, and it queues StartProgram with the parsed object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleProgramStart(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {

                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    bool f;

                    string obj = (string)CheckString(GetJsonValue(data, LookupText(8346)));
                    f = AreStringsEqual(obj, "");

                    if (!f)
                    {
                        BeginInvokeAction(new Action(delegate
                        {
                            StartProgram(data);
                        }), null, null);


                    }
                }

            }
            catch (Exception exp)
            {
                LogMessage(LookupText(187562) + exp.ToString());

            }
        }

        /// <summary>
        /// Open handler: after the guard, it queues two steps in a fixed order, first fatherform.Pd
        /// with 4 and an empty string, then ShowProgram with the data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleProgramOpen(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {

                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    bool f;

                    string obj = (string)CheckString(GetJsonValue(data, LookupText(8346)));
                    f = AreStringsEqual(obj, "");

                    if (!f)
                    {
                        BeginInvokeAction(new Action(delegate
                        {
                        // Pd runs before ShowProgram inside the same queued delegate, so both run
                        // together, one after the other.
                        fatherform.Pd(4, "");

                        ShowProgram(data);
                        }), null, null);

                    }
                }
            }
            catch (Exception exp)
            {
                LogMessage(LookupText(187562) + exp.ToString());

            }
        }

        /// <summary>
        /// Date-range save handler. It has no null check on e.Arguments and no try block, so parse
        /// errors here are not caught by this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSaveDateRange(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
            if (data == null)
            {
                return;
            }

            // times takes one of two shapes: a pair "A;B" that is used as text, or a single number
            // of days counted from today.
            string times = (string)CheckString(GetJsonValue(data, LookupText(172670)));
            string fromDay = string.Empty, toDay = string.Empty;

            if (!string.IsNullOrEmpty(times))
            {
                // Any ';' makes Split return at least two parts, so the length check always passes
                // here. "A;B;C" keeps A and B and drops C, and "A;" leaves toDay empty.
                if (times.IndexOf(';') > -1)
                {
                    string[] strlist = times.Split(';');

                    if (strlist.Length > 1)
                    {
                        fromDay = strlist[0];
                        toDay = strlist[1];
                    }
                }
                else
                {
                    // Offset case: "-7" makes fromDay seven days before now and toDay now, both
                    // formatted with the pattern from LookupText(144352). A positive number would
                    // put fromDay after toDay.
                    DateTime t = DateTime.Now;   //获取系统当前日期  
                    t = t.AddDays(ParseInt(times));
                    fromDay = t.ToString((string)LookupText(144352));
                    // Now is read a second time for toDay instead of reusing the first reading.
                    t = DateTime.Now;
                    toDay = t.ToString((string)LookupText(144352));
                }
            }

            // The dialog is shown right here on the calling thread, before anything is queued;
            // only the follow-up call goes through BeginInvokeAction.
            SaveFileDialog sfd = new SaveFileDialog();
            SetDialogFilter(sfd, GetHostInstance());
            // Suggested name: a prefix text, fromDay, a separator text, toDay, then a closing
            // text. An empty times string leaves both dates empty in the name.
            sfd.FileName = string.Concat(new string[] { (string)LookupText(187528), fromDay, (string)LookupText(7546), toDay, (string)LookupText(35810) });

            // Cancelling or closing the dialog ends the handler with nothing queued.
            if (sfd.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // The chosen path is copied to a local so that the queued delegate captures the string
            // rather than the dialog.
            string filename = sfd.FileName;

            BeginInvokeAction(new Action(delegate
            {
                WChtmlbox.OpenExtractorDialog(filename, this.fatherform.Browser);
            }), null, null);
        }

        /// <summary>
        /// Same flow as the save handler, with a different name prefix (key 187544), and the path
        /// goes to OpenLabelDialog instead of OpenExtractorDialog.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleExportDateRange(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
            if (data == null)
            {
                return;
            }

            string times = (string)CheckString(GetJsonValue(data, LookupText(172670)));
            string fromDay = string.Empty, toDay = string.Empty;

            if (!string.IsNullOrEmpty(times))
            {
                if (times.IndexOf(';') > -1)
                {
                    string[] strlist = times.Split(';');

                    if (strlist.Length > 1)
                    {
                        fromDay = strlist[0];
                        toDay = strlist[1];
                    }
                }
                else
                {
                    // Same offset rule as above: the number of days is added to now for fromDay,
                    // and toDay is now.
                    DateTime t = DateTime.Now;   //获取系统当前日期  
                    t = t.AddDays(ParseInt(times));
                    fromDay = t.ToString((string)LookupText(144352));
                    t = DateTime.Now;
                    toDay = t.ToString((string)LookupText(144352));
                }
            }

            SaveFileDialog sfd = new SaveFileDialog();
            SetDialogFilter(sfd, GetHostInstance());
            sfd.FileName = string.Concat(new string[] { (string)LookupText(187544), fromDay, (string)LookupText(7546), toDay, (string)LookupText(35810) });

            if (sfd.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            string filename = sfd.FileName;

            BeginInvokeAction(new Action(delegate
            {
                WChtmlbox.OpenLabelDialog(filename, this.fatherform.Browser);
            }), null, null);
        }

        /// <summary>
        /// Load handler: unlike the others, it tests the field with string.IsNullOrEmpty and does
        /// not pass data on; it only queues fatherform.Kd with 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleProgramLoad(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    bool f;
                    string obj = (string)CheckString(GetJsonValue(data, LookupText(8346)));
                    f = string.IsNullOrEmpty(obj);

                    if (!f)
                    {
                        BeginInvokeAction(new Action(delegate
                        {
                            fatherform.Kd(4);
                        }), null, null);
                    }
                    
                }
            }
            catch (Exception exp)
            {
                LogMessage(LookupText(187374) + exp.ToString());

            }
        }

        /// <summary>
        /// Close handler: it skips the identifying-field check, so any parsed object, even one
        /// without that field, is queued to CloseProgram.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleProgramClose(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    BeginInvokeAction(new Action(delegate
                    {
                        CloseProgram(data);
                    }), null, null);
                }
            }
            catch (Exception exp)
            {
                LogMessage(LookupText(187448) + exp.ToString());

            }
        }

        /// <summary>
        /// Stop handler: same guard as pause and start, and it queues StopProgram with the parsed
        /// object; failures are logged under key 187642.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleProgramStop(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    bool f;
                    string obj = (string)CheckString(GetJsonValue(data, LookupText(8346)));
                    f = AreStringsEqual(obj, "");

                    if (!f)
                    {
                        BeginInvokeAction(new Action(delegate
                        {
                            StopProgram(data);
                        }), null, null);
                    }

                }
            }
            catch (Exception exp)
            {
                LogMessage(LookupText(187642) + exp.ToString());

            }
        }
    }
}
