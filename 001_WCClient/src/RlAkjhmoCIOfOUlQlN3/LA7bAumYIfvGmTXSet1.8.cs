/*
 * Reports save and upload outcomes from a desktop settings form back into its embedded Chromium
 * page. NotifySaveResult runs a notification script in the main frame and, on success, also writes
 * the returned data into the COS_KEY field of the frame named "iframe". FileUpload posts the key,
 * signature and file title along with the chosen file through the form's request helper, then
 * parses the JSON reply. It hands each outcome to the UI thread with BeginInvoke. _mainform is
 * cast to both WinFormium and frmSetting, so it must be both.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;

using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RlAkjhmoCIOfOUlQlN3
{
    partial class LA7bAumYIfvGmTXSet1 : JSObject
    {
        private void NotifySaveResult(object data, bool success, string error)
        {
            if (success)
            {
                ((Net.HtmlUI.WinFormium)_mainform).Chromium.ExecuteJavascript("SetNotifySuccess('" + MessageText.SaveSuccess() + "');");
                ((Net.HtmlUI.WinFormium)_mainform).Chromium.Browser.GetFrame("iframe").ExecuteJavaScript("$(\"[name='COS_KEY']\").val(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ")");
                return;
            }
            // Only the exact error "duplicate" gets its own message; every other failure falls
            // through to the generic one.
            if (error == "duplicate")
            {
                ((Net.HtmlUI.WinFormium)_mainform).Chromium.ExecuteJavascript("SetNotifyError('" + MessageText.SaveDuplicate() + "');");
                return;
            }
            ((Net.HtmlUI.WinFormium)_mainform).Chromium.ExecuteJavascript("SetNotifyError('" + MessageText.SaveFailed() + "');");
        }
        public void FileUpload(JObject data, OpenFileDialog ofd, string filename, string type)
        {
            string key = WCClient.Code.Common.CheckData.Check_String(data["key"]);
            string signature = WCClient.Code.Common.CheckData.Check_String(data["signature"]);
            string fileTitle = string.Empty;

            // Only the last extension is dropped: "photo.v2.png" gives "photo.v2". A name with no
            // dot leaves the title empty.
            if ((ofd.SafeFileName.LastIndexOf('.') > -1))
            {
                fileTitle = ofd.SafeFileName.Substring(0, ofd.SafeFileName.LastIndexOf('.'));
            }

            JObject postData = new JObject();
            postData.Add("key", key);
            postData.Add("signature", signature);
            postData.Add("filename", fileTitle);

            string response = ((WCClient.Forms.frmSetting)_mainform).WeChat_Token_WbHttpRequest("/set?comp=mime&type=image", postData, filename);
            // A reply of exactly "file" ends the upload with no notification.
            if (string.Compare("file", response) == 0)
            {
                return;
            }

            JObject result = JsonConvert.DeserializeObject(response) as JObject;

            // This check comes before the BeginInvoke calls below, which need a live window
            // handle.
            if (!_mainform.IsHandleCreated || _mainform.IsDisposed)
            {
                return;
            }

            if (result == null)
            {
                _mainform.BeginInvoke(new Action(NotifyUploadFailed));
                return;
            }

            // A missing "exists" token converts to false.
            if (Convert.ToBoolean(result["exists"]))
            {
                _mainform.BeginInvoke(new Action(NotifyFileExists));
                return;
            }

            var vo = new
            {
                file = WCClient.Code.Common.CheckData.Check_String(result["file"]),
                name = WCClient.Code.Common.CheckData.Check_String(result["name"]),
            };

            // Serializing turns each string into a quoted, escaped script literal, and a null
            // becomes "".
            string fileLiteral = JsonConvert.SerializeObject(vo.file ?? string.Empty);
            string nameLiteral = JsonConvert.SerializeObject(vo.name ?? string.Empty);

            // Both branches run the same script, and any other type leaves the page unnotified.
            if (type == "file")
            {
                _mainform.BeginInvoke(new Action(() =>
                {
                    ((Net.HtmlUI.WinFormium)_mainform).Chromium.Browser.GetFrame("iframe").ExecuteJavaScript("SetNotifyUploadFileId(" + fileLiteral + "," + nameLiteral + ");");
                }));
            }
            else if (type == "annex")
            {
                _mainform.BeginInvoke(new Action(() =>
                {
                    ((Net.HtmlUI.WinFormium)_mainform).Chromium.Browser.GetFrame("iframe").ExecuteJavaScript("SetNotifyUploadFileId(" + fileLiteral + "," + nameLiteral + ");");
                }));
            }
        }
    }
}
