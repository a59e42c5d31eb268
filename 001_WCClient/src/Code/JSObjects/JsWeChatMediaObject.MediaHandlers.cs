/*
 * Handles calls made from JavaScript in the embedded Chromium page, one handler per call, each
 * taking a CfrV8HandlerExecuteEventArgs. Every handler reads the first argument as a JSON object,
 * stops if none is given or it parses to null, and then queues work on the UI thread through
 * Program.invokeUI. HandleMediaPayload, HandleMediaUpload and SelectMediaFile stop early when the
 * object's "status" is true. SelectMediaFile opens a file dialog and rejects files above a size
 * limit from Config, choosing the limit by the "type" field. Every handler catches and logs its
 * own exceptions, so none reaches the V8 callback.
 */
using System;
using System.IO;
using System.Web;
using System.Windows.Forms;

using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : Chromium.WebBrowser.JSObject
    {
        void HandleMediaPayload(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // The V8 value is turned into text and parsed by Json.NET; malformed JSON
                    // throws, and the catch below logs it.
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    // Json.NET returns null when the argument text is the JSON literal null, so
                    // this guard prevents a null dereference on the field reads below.
                    if (data == null) return;
                    // Convert.ToBoolean accepts only "True" or "False", ignoring case, and throws
                    // FormatException on any other text, which the catch logs; for example "true"
                    // returns at once, while "false" goes on to show the failure message.
                    if (Convert.ToBoolean(SafeValue.SafeString(data["status"]))) return;

                    // The message box is raised through Program.invokeUI so that it is created
                    // from the UI thread rather than the browser callback's thread.
                    Program.invokeUI(() =>
                    {
                        MessageBoxEx.Show(string.Format("视频文件发送失败！\r\n错误：{0}", SafeValue.SafeString(data[""], "无返回值")));
                    });

                } 

            }
            catch (Exception ex)
            {
                Log("playMedia异常" + ex.ToString());
            }
        }

        void HandleMediaRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) return;

                    Program.invokeUI(() => { });
                }

            }
            catch (Exception ex)
            {
                Log("showMedia异常" + ex.ToString());
            }
        }

        void HandleMediaUpload(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) return;
                    if (Convert.ToBoolean(SafeValue.SafeString(data["status"]))) return;

                    Program.invokeUI(() => { });
                }

            }
            catch (Exception ex)
            {
                Log("playVoice异常" + ex.ToString());
            }
        }

        void HandleMediaSend(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) return;

                    Program.invokeUI(() => { });
                }

            }
            catch (Exception ex)
            {
                Log("showSmileys异常" + ex.ToString());
            }
        }

        /// <summary>
        /// 浏览文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SelectMediaFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) return;
                    if (Convert.ToBoolean(SafeValue.SafeString(data["status"]))) return;
                    // Both the dialog and the size check run inside the lambda passed to
                    // Program.invokeUI, because OpenFileDialog is a WinForms control and needs the
                    // UI thread.
                    Program.invokeUI(() =>
                    {
                        // The inner try keeps dialog and file errors logged from within the lambda
                        // itself, whichever thread invokeUI runs it on.
                        try
                        {
                    OpenFileDialog ofd = new OpenFileDialog();
                    ofd.InitialDirectory = Application.StartupPath;
                    // Returning here leaves only the lambda, so cancelling the dialog ends the
                    // call with nothing sent and no message shown.
                    if (ofd.ShowDialog() != DialogResult.OK) return;

                    // The type is read inside the lambda from the data captured from the outer
                    // handler.
                    string type = SafeValue.SafeString(data["type"]);
                    string filename = ofd.FileName;
                    // FileInfo.Length throws if the chosen file no longer exists, and the inner
                    // catch then logs it.
                    FileInfo fi = new FileInfo(filename);
                    // Only the exact, case-sensitive text "pic" uses the KF limit; any other type,
                    // including a missing one, falls through to the App limit.
                    if (type == "pic")
                    {
                        // The test is strictly greater than, so a file exactly at the limit is
                        // accepted; with a limit of 10 bytes, a 10-byte file passes and an 11-byte
                        // file is rejected.
                        if (fi.Length > Config.KF_Size_Max)
                        {
                            // settingForm.FindForm() supplies the owner window, so the warning is
                            // shown over that form.
                            MessageBoxEx.Show(settingForm.FindForm(),
                                "选择的文件太大无法发送，最大允许的文件大小为" + Config.KF_Size_Max_Text + "");
                            return;
                        }
                    }
                    else
                    {
                        if (fi.Length > Config.App_Size_Max)
                        {
                            MessageBoxEx.Show(settingForm.FindForm(),
                                "选择的文件太大无法发送，最大允许的文件大小为" + Config.App_Size_Max_Text + "");
                            return;
                        }
                    }

                    Program.invokeUI(() => { });
                        }
                        catch (Exception ex)
                        {
                            Log("fileBrowse异常" + ex.ToString());
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers only the parsing and status check done before the lambda
                // is handed to Program.invokeUI.
                Log("fileBrowse异常" + ex.ToString());
            }
        }

        void HandleMediaSave(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    // The same null guard appears in each handler; this one has no status check,
                    // so any non-null object reaches the UI call.
                    if (data == null) return;

                    Program.invokeUI(() => { });
                }

            }
            catch (Exception ex)
            {
                Log("sendMedia异常" + ex.ToString());
            }
        }

        void HandleMediaPreview2(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) return;

                    Program.invokeUI(() => { });
                }

            }
            catch (Exception ex)
            {
                Log("sendVoice异常" + ex.ToString());
            }
        }

        void HandleMediaCancel(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // As in the other handlers, only the first argument is read, and any extra
                    // arguments from JavaScript are ignored.
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) return;

                    Program.invokeUI(() => { });
                }

            }
            catch (Exception ex)
            {
                Log("HandleMediaCancel异常" + ex.ToString());
            }
        }

        void HandleMediaDownload4(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) return;

                    Program.invokeUI(() => { });
                }

            }
            catch (Exception ex)
            {
                Log("HandleMediaDownload4异常" + ex.ToString());
            }
        }

        void HandleMediaShare4(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // A JSON array or a plain value as the first argument cannot become a JObject,
                    // so the parse throws and the catch logs it.
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) return;

                    Program.invokeUI(() => { });
                }

            }
            catch (Exception ex)
            {
                Log("HandleMediaShare4异常" + ex.ToString());
            }
        }

    }
}
