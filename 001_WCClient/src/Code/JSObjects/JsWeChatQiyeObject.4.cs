/*
 * Handlers that page script calls through the embedded Chromium browser let the user pick,
 * download, share and upload files, and report back by running script in the page. SelectVoice and
 * UploadFile open a file dialog and check file size against Config limits before doing anything
 * else. DownloadFile saves an HTTP response to a chosen path, while ShareMaterial shows a share
 * dialog. Work that must touch the form after a dialog is sent to the UI thread through
 * mainForm.Invoke, and uploads run on a pool thread. Each Show…Tip method runs a script built from
 * one Config tip text, and every handler logs its exceptions instead of rethrowing.
 */
using Chromium;
using Chromium.WebBrowser;
using System;
using System.Linq;
using System.Text;
using Chromium.Remote;
using System.Windows.Forms;
using Newtonsoft.Json;
using WCClient.Forms;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq;
using ThoughtWorks.QRCode.Codec;
using Chromium.Remote.Event;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatQiyeObject : JSObject
    {
        /// <summary>
        /// Takes no input from the script arguments; it picks a file, applies the voice size limit
        /// and passes the chosen file to the main frame.
        /// </summary>
        private void SelectVoice(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = Config.File_Filter;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                string fileName = dialog.FileName;
                FileInfo info = new FileInfo(fileName);
                // FileInfo.Length is in bytes and only a strictly larger file is rejected, so a
                // file exactly at Config.Voice_Size_Max is accepted.
                if (info.Length > Config.Voice_Size_Max)
                {
                    this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Voice_Size + "");
                    return;
                }
                // Base64 output uses only letters, digits, '+', '/' and '=', so the path can go
                // into script text without escaping; for example the one-character path "a"
                // becomes "YQ==".
                string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName));
                // The script receives the raw full path, its Base64 form and SafeFileName, which
                // is the name without its directory.
                this.mainForm.Browser.Browser.GetFrame("").ExecuteJavascript(string.Concat(new string[] { "", fileName, "", encoded, "", dialog.SafeFileName, "" }));
            }
            catch (Exception ex)
            {
                // A failure here is only logged, so the page gets no reply.
                Log.Write("" + ex.ToString());
            }
        }

        /// <summary>
        /// Expects the first script argument to be a JSON object, one member of which holds the
        /// download URL.
        /// </summary>
        private void DownloadFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // Text "null" yields a null JObject and an early return, while a JSON array or
                    // a value that is not an object throws and ends up in the catch below.
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Filter = Config.File_Filter;
                    dialog.FilterIndex = 0;
                    dialog.RestoreDirectory = true;
                    dialog.InitialDirectory = Config.Download_Dir;
                    dialog.Title = "";
                    // Cancelling the save dialog stops the handler before any network request is
                    // made.
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    string fileName = dialog.FileName;
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(data[""].ToString());
                    Stream stream = request.GetResponse().GetResponseStream();
                    // The response is copied in 512-byte chunks until Read returns 0; only count
                    // bytes are written because the last read may be partial, so 1300 bytes are
                    // written as 512, 512 and 276.
                    byte[] buffer = new byte[512];
                    int count = stream.Read(buffer, 0, buffer.Length);
                    FileStream file = File.Create(fileName);
                    while (count > 0)
                    {
                        file.Write(buffer, 0, count);
                        count = stream.Read(buffer, 0, buffer.Length);
                    }
                    file.Close();
                    stream.Close();
                    // DownloadFinished runs on the UI thread, and only when this handler is
                    // running off the UI thread and the form still exists.
                    if (this.mainForm.InvokeRequired && !this.mainForm.IsDisposed)
                    {
                        this.mainForm.Invoke(new Action(this.DownloadFinished));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("" + ex.ToString());
            }
        }

        /// <summary>
        /// Fills frmQYShareMaterial with a keyword, a message type and an agent id taken from the
        /// JSON argument; a missing or non-numeric member makes the int cast throw, and that error
        /// is logged.
        /// </summary>
        private void ShareMaterial(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ShareMaterialContext context = new ShareMaterialContext();
                    context.owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                    {
                        return;
                    }
                    context.frmmp = new frmQYShareMaterial();
                    context.frmmp.Keyword = context.data[""].ToString();
                    context.frmmp.MsgType = (int)context.data[""];
                    context.frmmp.AgentId = (int)context.data[""];
                    // Any result other than OK ends the handler, so Apply never runs.
                    if (context.frmmp.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    if (this.mainForm.InvokeRequired && !this.mainForm.IsDisposed)
                    {
                        // Apply gets the context holding this object, the parsed data and the
                        // closed dialog, and runs on the UI thread.
                        this.mainForm.Invoke(new Action(context.Apply));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("" + ex.ToString());
            }
        }

        private void UploadFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    UploadFileContext context = new UploadFileContext();
                    context.owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                    {
                        return;
                    }
                    // A missing member makes the indexer return null, and the ToString call then
                    // throws into the catch; only a present, non-empty value lets the dialog open.
                    if (string.IsNullOrEmpty(context.data[""].ToString()))
                    {
                        return;
                    }
                    context.ofd = new OpenFileDialog();
                    context.ofd.Filter = Config.Upload_Filter;
                    if (context.ofd.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    context.type = context.data[""].ToString();
                    context.filename = context.ofd.FileName;
                    FileInfo info = new FileInfo(context.filename);
                    // The type value selects the size limit: one value uses the KF limit and its
                    // tip, and every other value uses the App limit.
                    if (context.type == "")
                    {
                        if (info.Length > Config.KF_Size_Max)
                        {
                            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_KF_Size + "");
                            return;
                        }
                    }
                    else if (info.Length > Config.App_Size_Max)
                    {
                        this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_App_Size + "");
                        return;
                    }
                    // Upload is queued to a thread-pool thread through the delegate's BeginInvoke,
                    // so the handler returns to the browser without waiting for the transfer.
                    new Action(context.Upload).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // Parsing, dialog and file-size errors are logged here, and the page receives no
                // tip.
                Log.Write("" + ex.ToString());
            }
        }

        /// <summary>
        /// Each numbered ShowFailTip variant builds the same script from Config.Tip_Fail, so they
        /// differ only in name.
        /// </summary>
        private void ShowFailTip()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        private void ShowFailTip2()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        /// <summary>
        /// Runs the success text as a page script; it uses the same ExecuteJavascript path as the
        /// failure tips.
        /// </summary>
        private void ShowSuccessTip()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Success + "");
        }

        private void ShowFailTip3()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        private void ShowFailTip4()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        /// <summary>
        /// ShowDoneTip and its numbered variants all use Config.Tip_Done.
        /// </summary>
        private void ShowDoneTip()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Done + "");
        }

        private void ShowFailTip5()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        private void ShowFailTip6()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        private void ShowDoneTip2()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Done + "");
        }

        private void ShowFailTip7()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        private void ShowFailTip8()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        /// <summary>
        /// Uses Config.Tip_Saved, which no other tip method here uses.
        /// </summary>
        private void ShowSavedTip()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Saved + "");
        }

        private void ShowFailTip9()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        private void ShowFailTip10()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        private void ShowDoneTip3()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Done + "");
        }

        private void ShowFailTip11()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        private void ShowFailTip12()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Fail + "");
        }

        /// <summary>
        /// Uses Config.Tip_Error, which is separate from the Tip_Fail text used by the ShowFailTip
        /// methods.
        /// </summary>
        private void ShowErrorTip()
        {
            this.mainForm.Browser.ExecuteJavascript("" + Config.Tip_Error + "");
        }
    }
}
