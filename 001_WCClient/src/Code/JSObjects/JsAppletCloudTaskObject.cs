/*
 * Connects JavaScript calls from an embedded Chromium page to a cloud-task form. The constructor
 * keeps the form and registers a set of named functions, each tied to a handler. Most handlers
 * parse their first argument as a JSON object, stop on null, and then pass it to a form method on
 * a thread-pool thread through Action.BeginInvoke, so the browser callback returns without
 * waiting. The share and file-pick handlers instead show a modal dialog and push the result back
 * into the page as a script call. Failures are logged, and several handlers also show an exception
 * tip in the page.
 */
using System;
using System.Linq;
using System.Text;
using WCClient.Code;
using Chromium.Remote.Event;
using Chromium.Remote;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using WCClient.Forms;
using Chromium;
using System.IO;
using System.Web;
namespace WCClient.Code.JSObjects
{
    public partial class JsAppletCloudTaskObject : JSObject
    {
        /// <summary>
        /// Stores frm in cloudTaskForm, which every handler shares. Each AddFunction call exposes a
        /// name to page script, and its Execute event sends each call from the page to the handler
        /// attached here.
        /// </summary>
        internal JsAppletCloudTaskObject(frmCloudTask frm)
        {
            cloudTaskForm = frm;
            AddFunction(GetString(111572)).Execute += new CfrV8HandlerExecuteEventHandler(HandleCloudTaskUpdate);
            AddFunction(GetString(111594)).Execute += new CfrV8HandlerExecuteEventHandler(HandleCloudTaskQuery);
            AddFunction(GetString(111616)).Execute += new CfrV8HandlerExecuteEventHandler(HandleLoadResult);
            AddFunction(GetString(111638)).Execute += new CfrV8HandlerExecuteEventHandler(HandleCloudTaskPayload);
            AddFunction(GetString(111660)).Execute += new CfrV8HandlerExecuteEventHandler(HandleCloseResult);
            AddFunction(GetString(111680)).Execute += new CfrV8HandlerExecuteEventHandler(HandleRefreshResult);
            AddFunction(GetString(111700)).Execute += new CfrV8HandlerExecuteEventHandler(HandleSaveResult);
            AddFunction(GetString(111724)).Execute += new CfrV8HandlerExecuteEventHandler(HandleUploadResult);
            AddFunction(GetString(111756)).Execute += new CfrV8HandlerExecuteEventHandler(HandleCloudTaskResponse);
            AddFunction(GetString(111784)).Execute += new CfrV8HandlerExecuteEventHandler(HandleCloudTaskCommand);
            AddFunction(GetString(111814)).Execute += new CfrV8HandlerExecuteEventHandler(HandleDownloadResult);
            AddFunction(GetString(8230)).Execute += new CfrV8HandlerExecuteEventHandler(HandlePickFile);
            AddFunction(GetString(8248)).Execute += new CfrV8HandlerExecuteEventHandler(HandleShareMaterial);
        }
        /// <summary>
        /// Does nothing when no argument is passed. DeserializeObject returns null for the JSON
        /// text null, which the check below catches. Text that does not parse as a JSON object
        /// throws and goes to the catch.
        /// </summary>
        private void HandleLoadResult(object m, CfrV8HandlerExecuteEventArgs v)
        {
            try
            {
                object[] arguments = v.Arguments;
                if (arguments != null && arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    // BeginInvoke with a null callback and null state runs editTask on a pool
                    // thread. EndInvoke is never called, so an exception thrown inside editTask
                    // never reaches this catch block.
                    new Action(() =>
                    {
                        cloudTaskForm.editTask(data);
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception e)
            {
                // The message shown in the page is made of three parts joined in order: a script
                // prefix, the localized exception tip, and a closing suffix. The same pattern is
                // used in the other handlers that report to the page.
                LogHelper.WriteLog(GetString(111842) + e.ToString());
                cloudTaskForm.tabMethInvokeCloudTask.ExecuteJavascript(GetString(111920) + ResourceTexts.GetExceptionTip() + GetString(7358));
            }
        }
        /// <summary>
        /// Uses the same parse, null-check and background-call flow as HandleLoadResult, and also
        /// passes the parsed object to editTask.
        /// </summary>
        private void HandleSaveResult(object s, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                object[] arguments = e.Arguments;
                if (arguments != null && arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    new Action(() =>
                    {
                        cloudTaskForm.editTask(data);
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(GetString(111976) + ex.ToString());
                cloudTaskForm.tabMethInvokeCloudTask.ExecuteJavascript(GetString(111920) + ResourceTexts.GetExceptionTip() + GetString(7358));
            }
        }
        /// <summary>
        /// Same flow as the other handlers, but the parsed object goes to createTask.
        /// </summary>
        private void HandleUploadResult(object s, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                object[] arguments = e.Arguments;
                if (arguments != null && arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    new Action(() =>
                    {
                        cloudTaskForm.createTask(data);
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(GetString(112062) + ex.ToString());
                cloudTaskForm.tabMethInvokeCloudTask.ExecuteJavascript(GetString(111920) + ResourceTexts.GetExceptionTip() + GetString(7358));

            }
        }

        /// <summary>
        /// Same flow, but the parsed object is passed to deleteTask.
        /// </summary>
        private void HandleDownloadResult(object s, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                object[] arguments = e.Arguments;
                if (arguments != null && arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    new Action(() =>
                    {
                        cloudTaskForm.deleteTask(data);
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(GetString(112142) + ex.ToString());
                cloudTaskForm.tabMethInvokeCloudTask.ExecuteJavascript(GetString(111920) + ResourceTexts.GetExceptionTip() + GetString(7358));

            }
        }


        /// <summary>
        /// Mode is cast to int and GroupID and Files to string from the parsed object. If Mode is
        /// missing or not numeric, the int cast throws and the catch below only logs it.
        /// </summary>
        private void HandleShareMaterial(object m, CfrV8HandlerExecuteEventArgs v)
        {
            try
            {
                object[] arguments = v.Arguments;
                if (arguments != null && arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    var shareForm = new frmWeAppShareMaterial();
                    shareForm.Mode = (int)data[GetString(8346)];
                    shareForm.GroupID = (string)data[GetString(8360)];
                    shareForm.Files = (string)data[GetString(8384)];
                    // ShowDialog blocks this handler until the share dialog closes. Any result
                    // other than OK leaves the page unchanged.
                    if (shareForm.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    // The cloud-task form may be closed while the dialog is open. Calling
                    // BeginInvoke on a form with no handle would throw, so the update is skipped
                    // in that case.
                    if (!cloudTaskForm.IsHandleCreated || cloudTaskForm.IsDisposed)
                    {
                        return;
                    }
                    // Moves the script call onto the form's UI thread and targets the tab's
                    // currently selected frame, not a frame looked up by name.
                    cloudTaskForm.BeginInvoke(new Action(() =>
                    {
                        var uiJs = cloudTaskForm.tabMethInvokeCloudTask.SelectedFrame;
                        // The JSON is escaped with JavaScriptStringEncode before it is placed
                        // inside single quotes, so quotes and line breaks keep the call valid.
                        uiJs.ExecuteJavaScriptAsync(string.Format("addFiles('{0}');", HttpUtility.JavaScriptStringEncode(shareForm.GetJsFilesJSON)));
                    }));
                }
            }
            catch (Exception ex)
            {
                // Unlike the task handlers, this catch only writes the log and shows no tip in the
                // page.
                LogHelper.WriteLog(GetString(112220) + ex.ToString());
            }
        }

        private void HandlePickFile(object m, CfrV8HandlerExecuteEventArgs v)
        {
            try
            {
                // The first argument is read without a length check. It must still parse to a JSON
                // object, or the handler stops here.
                var data = JsonConvert.DeserializeObject<JObject>(v.Arguments[0].ToString());
                if (data == null)
                {
                    return;
                }
                var ofd = new OpenFileDialog();
                ofd.Filter = ResourceTexts.GetPictureFileFilter();
                if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                var filePath = ofd.FileName;


                FileInfo fi = new FileInfo(filePath);
                // FileInfo.Length is in bytes and is compared with Config.Pic_Size_Max. A file
                // exactly at the limit is accepted. For example, with a limit of 2,097,152, a file
                // of 2,097,153 bytes shows the too-large tip and stops.
                if (fi.Length > Config.Pic_Size_Max)
                {
                    cloudTaskForm.tabMethInvokeCloudTask.ExecuteJavascript(GetString(111920) + ResourceTexts.GetPictureTooLargeTip() + GetString(7358));
                    return;
                }
                var name = Path.GetFileName(filePath);
                // Encodes the path as Base64 of its UTF-8 bytes. For example, C:\a.png becomes
                // QzpcYS5wbmc=. Base64 output uses only letters, digits, +, / and =, so it can go
                // into the script without JavaScriptStringEncode.
                var encodedPath = Convert.ToBase64String(Encoding.UTF8.GetBytes(filePath));
                // Builds one script call from a prefix, the escaped file name, a separator, the
                // Base64 path, a separator, the escaped full path and a closing suffix. It runs in
                // the frame fetched by name rather than in the selected frame.
                cloudTaskForm.tabMethInvokeCloudTask.Browser.GetFrame(GetString(3300)).ExecuteJavaScriptAsync(string.Concat(new string[] { GetString(112298), HttpUtility.JavaScriptStringEncode(name), GetString(8610), encodedPath, GetString(8610), HttpUtility.JavaScriptStringEncode(ofd.FileName), GetString(7358) }));
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(GetString(112368) + e.ToString());
            }
        }
        /// <summary>
        /// Same parse-and-dispatch flow, but the parsed object goes to
        /// CreateMaterialFloderAndGetFloderList. Errors are only logged.
        /// </summary>
        private void HandleRefreshResult(object m, CfrV8HandlerExecuteEventArgs v)
        {
            try
            {
                object[] arguments = v.Arguments;
                if (arguments != null && arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    new Action(() =>
                    {
                        cloudTaskForm.CreateMaterialFloderAndGetFloderList(data);
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(GetString(112440) + ex.ToString());
            }
        }

        /// <summary>
        /// Same flow, but the parsed object is passed to GetGroupList on a pool thread. Errors are
        /// only logged.
        /// </summary>
        private void HandleCloseResult(object m, CfrV8HandlerExecuteEventArgs v)
        {
            try
            {
                object[] arguments = v.Arguments;
                if (arguments != null && arguments.Length > 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    new Action(() =>
                    {
                        cloudTaskForm.GetGroupList(data);
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(GetString(112510) + ex.ToString());
            }
        }
    }
}
