/*
 * Uploads a file chosen in an OpenFileDialog to a web API and reports the result back to the
 * embedded browser page. UploadState reads task fields from its JObject and sends them with the
 * file through the owning form's HTTP helper. It then hands every page-side outcome to the form's
 * thread with BeginInvoke. When the data's fileType is "upload" and the call succeeds,
 * FrameCallback runs a script in the "/WebApi" frame with the returned file and name.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsMPCloudTaskObject : JSObject
    {
        /// <summary>
        /// All four fields must be set before Upload runs, because it reads data, FileDialog and
        /// filename and reaches the form through Owner.
        /// </summary>
        private sealed class UploadState
        {
            public JObject data;
            public OpenFileDialog FileDialog;
            public string filename;
            public JsMPCloudTaskObject Owner;

            internal void Upload()
            {
                string url = CheckData.Check_String(data["url"]);
                string taskType = CheckData.Check_String(data["taskType"]);
                string fileType = CheckData.Check_String(data["fileType"]);
                string fileFieldName = CheckData.Check_String(data["fileFieldName"]);
                string taskCreator = CheckData.Check_String(data["taskCreator"]);
                string referId = CheckData.Check_String(data["referId"]);
                string taskName = CheckData.Check_String(data["taskName"]);
                string fileTitle = string.Empty;
                // The title is the name up to the last dot, so "report.v2.pdf" gives "report.v2".
                // A name with no dot leaves fileTitle empty.
                bool hasExtension = FileDialog.SafeFileName.LastIndexOf('.') > -1;
                if (hasExtension)
                {
                    fileTitle = FileDialog.SafeFileName.Substring(0, FileDialog.SafeFileName.LastIndexOf('.'));
                }
                JObject param = new JObject();
                param.Add("url", url);
                param.Add("taskType", taskType);
                param.Add("taskCreator", taskCreator);
                // The request's fileType entry carries fileFieldName. The data's own fileType only
                // decides at the end whether the page callback runs.
                param.Add("fileType", fileFieldName);
                param.Add("fileName", FileDialog.SafeFileName);
                param.Add("fileTitle", fileTitle);
                param.Add("referId", referId);
                param.Add("taskName", taskName);
                param.Add("operatorId", Config.OperatorID);
                // A null response ends Upload without notifying the page.
                string apiRes = Owner.form.WeChatHttpRequest("POST", param, filename);
                if (apiRes == null)
                {
                    return;
                }
                JObject apiJson = JsonConvert.DeserializeObject(apiRes) as JObject;
                // BeginInvoke needs a created handle, so nothing is posted to a form that is
                // disposed or has no handle.
                if (!Owner.form.IsHandleCreated || Owner.form.IsDisposed)
                {
                    return;
                }
                if (apiJson == null)
                {
                    Owner.form.BeginInvoke(new Action(Owner.SendPageTau));
                    return;
                }
                // A missing "success" key converts to false and takes the failure path.
                bool success = Convert.ToBoolean(apiJson["success"]);
                if (!success)
                {
                    Owner.form.BeginInvoke(new Action(Owner.SendPageUpsilon));
                    return;
                }
                if (fileType == "upload")
                {
                    FrameCallback callback = new FrameCallback();
                    callback.Context = this;
                    callback.file = CheckData.Check_String(apiJson["file"]);
                    callback.name = CheckData.Check_String(apiJson["name"]);
                    Owner.form.BeginInvoke(new Action(callback.ExecuteScript));
                }
            }
        }

        private sealed class FrameCallback
        {
            public string file;
            public string name;
            public UploadState Context;

            internal void ExecuteScript()
            {
                // JsonConvert.ToString turns each value into a quoted, escaped string literal, so
                // null becomes an empty string and quotes in names stay inside the literal.
                Context.Owner.form.Chromium.Browser.GetFrame("/WebApi").ExecuteJavaScript(string.Concat(new string[]
                {
                    "$.MPCloudTaskUpload.OnUploadFileCallBack(",
                    JsonConvert.ToString(file ?? string.Empty),
                    ",",
                    JsonConvert.ToString(name ?? string.Empty),
                    ", \"0\", \"上传完毕\");"
                }));
            }
        }
    }
}
