/*
 * Handlers for calls from page JavaScript about messages and message templates. Each one turns the
 * first call argument into a JSON object and passes it to a matching Do* method on a thread-pool
 * thread, so the browser callback returns at once. Argument checks, parsing and dispatch share one
 * pattern in each handler. The export handler differs only in asking the user for a target file
 * before it dispatches. Errors during parsing or dispatch are logged and never reach the page.
 */
#region

using System;
using System.Windows.Forms;

using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;

using WCClient.Code.Common;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Runtime.CompilerServices;

#endregion

namespace WCClient.Code.JSObjects
{
    public partial class JsSMSObject : JSObject
    {
        /// <summary>
        /// Entry point for adding a message. Like every handler here, it is marked NoInlining so
        /// the JIT keeps it as a separate method. Calls with no arguments, or a first argument that
        /// parses to null, end without any work being queued.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddSMS(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The try covers only argument parsing and queuing. An exception thrown later inside
            // the queued Do* method runs on another thread and is not caught here.
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // The argument's string form must be a JSON object. Text such as an array
                    // makes the JObject conversion throw, and the catch below logs it.
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                        return;
                    // Delegate BeginInvoke runs the lambda on a thread-pool thread. The handler
                    // therefore returns before the add has happened.
                    new Action(() => { DoAddSMS(data); }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // The exception text is appended to a fixed label, so the log shows which handler
                // failed.
                LogHelper.Log("JsSMSObject.AddSMS error." + ex);
            }
        }

        /// <summary>
        /// Entry point for deleting a message. It follows the same parse, null-check and dispatch
        /// steps as AddSMS, but hands the object to DoDeleteSMS.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteSMS(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                        return;
                    new Action(() => { DoDeleteSMS(data); }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsSMSObject.DeleteSMS error." + ex);
            }
        }

        /// <summary>
        /// Entry point for fetching the message list. The parsed object goes to DoGetSMSList on a
        /// pool thread, so nothing is returned to the caller from here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetSMSList(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                        return;
                    new Action(() => { DoGetSMSList(data); }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsSMSObject.DeleteSMS error." + ex);
            }
        }

        /// <summary>
        /// Entry point for exporting messages. Unlike the others, it shows a modal save dialog on
        /// the callback's own thread before queuing the export work.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetSMSXLS(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                        return;
                    // The dialog is shown and answered before anything is queued. The background
                    // export therefore starts only with a path the user has chosen.
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.InitialDirectory = Application.StartupPath;
                    // The suggested name is the product name followed by a fixed suffix, and the
                    // folder starts at the application's startup directory.
                    sfd.FileName = Application.ProductName + "短信";
                    // Cancelling or closing the dialog returns without queuing anything, so no
                    // export happens.
                    if (sfd.ShowDialog() != DialogResult.OK)
                        return;
                    // The lambda reads sfd.FileName when it runs. By then the dialog has closed
                    // with OK, so the chosen path is already set.
                    new Action(() => { DoGetSMSXLS(data, sfd.FileName); }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsSMSObject.GetSMSXLS error." + ex);
            }
        }

        /// <summary>
        /// Entry point for updating a message. The parsed object goes to DoUpdateSMS
        /// asynchronously.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSMS(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                        return;
                    new Action(() => { DoUpdateSMS(data); }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsSMSObject.UpdateSMS error." + ex);
            }
        }

        /// <summary>
        /// Entry point for sending a message. The call returns before DoSendSMS runs, so its
        /// outcome is not known here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendSMS(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                        return;
                    new Action(() => { DoSendSMS(data); }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsSMSObject.SendSMS error." + ex);
            }
        }

        /// <summary>
        /// Entry point for fetching the template list. The parsed object goes to
        /// DoGetSMSTemplateList on a pool thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetSMSTemplateList(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                        return;
                    new Action(() => { DoGetSMSTemplateList(data); }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsSMSObject.GetSMSTemplateList error." + ex);
            }
        }

        /// <summary>
        /// Entry point for adding a template. The parsed object is queued to DoAddSMSTemplate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddSMSTemplate(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                        return;
                    new Action(() => { DoAddSMSTemplate(data); }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsSMSObject.AddSMSTemplate error." + ex);
            }
        }

        /// <summary>
        /// Entry point for updating a template. The parsed object is queued to DoUpdateSMSTemplate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSMSTemplate(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                        return;
                    new Action(() => { DoUpdateSMSTemplate(data); }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsSMSObject.UpdateSMSTemplate error." + ex);
            }
        }

        /// <summary>
        /// Entry point for deleting a template. The parsed object is queued to DoDeleteSMSTemplate,
        /// and failures before queuing are logged under this handler's name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteSMSTemplate(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                        return;
                    new Action(() => { DoDeleteSMSTemplate(data); }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsSMSObject.DeleteSMSTemplate error." + ex);
            }
        }
    }
}
