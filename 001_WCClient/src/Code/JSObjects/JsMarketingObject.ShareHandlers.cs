/*
 * Handles share-related callbacks from the embedded Chromium page and pushes data back into that
 * page. Each handler parses its first argument as a JSON object into a new per-request state
 * object. It shows any needed WinForms dialog synchronously, then hands the work to that state
 * object, either as a fire-and-forget delegate call or queued on the marketing form's UI thread.
 * Exceptions, including JSON parse errors, are logged and not passed back to the page. The Load
 * and Show helpers build a JavaScript call from pageData results and run it in the marketing
 * form's browser.
 */
using System;
using System.IO;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using WCClient.Forms;
using System.Windows.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsMarketingObject : JSObject
    {
        /// <summary>
        /// Calls with no arguments are ignored, and so is a JSON null argument, which deserializes
        /// to a null JObject. Otherwise paging work is started asynchronously and the handler
        /// returns at once.
        /// </summary>
        private void OnFbAccountMsg(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    MarketingRequestState state = new MarketingRequestState();
                    state.Owner = this;
                    // An argument that is not a JSON object makes the deserializer throw, which
                    // ends in the catch below.
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }

                    // Delegate BeginInvoke runs LoadPagedData on a thread pool thread, so the
                    // browser callback is not blocked.
                    new Action(state.LoadPagedData).BeginInvoke(null, null);
                }
            }
            catch (Exception ex){ LogHelper.Log("JS_PL_FbAccountMsg_Error:" + ex.ToString()); }
        }

        /// <summary>
        /// Opens the share material dialog modally, set up from the page's appid, media_type and
        /// replytype fields. Only an OK result leads to sending.
        /// </summary>
        private void OnAddShareMaterial(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ShareMaterialState state = new ShareMaterialState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }

                    state.frmmp = new frmMPShareMaterial();

                    state.frmmp.AppID = CheckData.Check_String(state.data["appid"]);
                    state.frmmp.Media_type = CheckData.Check_Int(state.data["media_type"]);
                    state.frmmp.Replytype = CheckData.Check_Int(state.data["replytype"]);

                    if (state.frmmp.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    // Control.BeginInvoke needs a created, undisposed window handle, so the send
                    // is dropped when the form is not in that state.
                    if (!marketingForm.IsHandleCreated || marketingForm.IsDisposed)
                    {
                        return;
                    }

                    // SendShareContent is queued on the marketing form's UI thread; this handler
                    // does not wait for it.
                    marketingForm.BeginInvoke(new Action(state.SendShareContent));
                }
            }
            catch (Exception ex) { LogHelper.Log("JS_AddShareMaterial_SM_Error:" + ex.ToString()); }
        }

        /// <summary>
        /// Needs a non-empty appid before any dialog is shown. Files are checked against a size
        /// limit only when appkey ends with ".html".
        /// </summary>
        private void OnUploadShareFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    FileUploadState state = new FileUploadState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }

                    // Returning here means no file dialog is shown and nothing is uploaded.
                    if (string.IsNullOrEmpty(CheckData.Check_String(state.data["appid"])))
                    {
                        return;
                    }

                    state.FileDialog = new OpenFileDialog();
                    state.FileDialog.Filter = (string)GetFileDialogFilter();

                    if (state.FileDialog.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    state.filename = state.FileDialog.FileName;
                    // FileInfo.Length is in bytes and throws if the file is gone, which is logged
                    // by the catch.
                    FileInfo fi = new FileInfo(state.filename);
                    if (CheckData.Check_String(state.data["appkey"]).EndsWith(".html"))
                    {
                        // The check is strictly greater, so a file exactly KF_Size_Max bytes long
                        // is still uploaded.
                        if (fi.Length > Config.KF_Size_Max)
                        {
                            // The rejection message is built from localized text and run as script
                            // in the page, and the upload is not started.
                            marketingForm.Chromium.ExecuteJavascript((string)GetLocalizedText(123920) + GduTUuyXOhE0nWhLKiFv() + (string)GetLocalizedText(7358));
                            return;
                        }
                    }

                    new Action(state.RunUpload).BeginInvoke(null, null);
                }
            }
            catch (Exception ex) { LogHelper.Log("JS_AddShareMaterial_SM_Error:" + ex.ToString()); }
        }

        /// <summary>
        /// Unlike file upload, there is no appid check here, and the size limit applies to every
        /// chosen picture.
        /// </summary>
        private void OnUploadSharePicture(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    PictureUploadState state = new PictureUploadState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }

                    state.ofd = new OpenFileDialog();
                    state.ofd.Filter = (string)GetFileDialogFilter();

                    if (state.ofd.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    state.filename = state.ofd.FileName;

                    FileInfo fi = new FileInfo(state.filename);
                    // The limit is in bytes and strictly greater. For example, with Pic_Size_Max
                    // at 1000, a 1000-byte picture passes and a 1001-byte one is rejected.
                    if (fi.Length > Config.Pic_Size_Max)
                    {
                        marketingForm.Chromium.ExecuteJavascript((string)GetLocalizedText(123920) + eAh1ECyXSwPT446ecQI6() + (string)GetLocalizedText(7358));
                        return;
                    }

                    new Action(state.Upload).BeginInvoke(null, null);
                }
            }
            catch (Exception ex) { LogHelper.Log("JS_AddShareMaterial_SM_Error:" + ex.ToString()); }
        }

        /// <summary>
        /// Runs two scripts in order, so usedShare receives the share news before taskEvernden is
        /// called.
        /// </summary>
        private void LoadUsedShare()
        { 
            marketingForm.Chromium.ExecuteJavascript("usedShare(" + this.pageData.GetShareNews() + ");");
            marketingForm.Chromium.ExecuteJavascript("taskEvernden();");
        }
        private void LoadAccountProxy()
        { 
            // Concatenating with an empty string turns DownloadURL into a string, so null becomes
            // "".
            marketingForm.Chromium.ExecuteJavascript("account_proxy_over(" + this.pageData.GetAccountProxy(""+ Config.DownloadURL) + ");");
        }
        private void ShowUserProperty()
        {
            marketingForm.Chromium.ExecuteJavascript("PageJump('user-property-page'," + this.pageData.GetAccountOne("" + Config.DownloadURL) + ");");
        }
        private void LoadLicenseSettings()
        {
            marketingForm.Chromium.ExecuteJavascript("settingLicense(" + this.pageData.GetSetParam("" + Config.DownloadURL) + ");");
        }
        private void LoadTagGroups()
        {
            marketingForm.Chromium.ExecuteJavascript("tagGroup(" + this.pageData.getOtherGroup("") + ");");
        }
        private void LoadScheduleTasks()
        {
            marketingForm.Chromium.ExecuteJavascript("schedule_task_load(" + this.pageData.GetScheduleTask() + ");");
        }
        private void ResetMachineCode()
        {
            // The machine code is wrapped in single quotes so the page receives it as a string
            // literal.
            marketingForm.Chromium.ExecuteJavascript("machine_code_reset('" + GlobalClass.Get_Machine_Code() + "');");
        }
        private void LoadAccountSettings()
        {
            marketingForm.Chromium.ExecuteJavascript("account_setting('" + this.pageData.getAccountInfor_Setting_js() + "');");
        }

        /// <summary>
        /// Returns object, so callers cast the result to string.
        /// </summary>
        internal static object GetLocalizedText(int id)
        {
            return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        internal static object GetFileDialogFilter()
        {
            return DialogProvider.AccountService.KsDwFPGer6();
        }
    }
}
