// Members of JsMPCloudTaskObject that its built pieces (.cs, .RecordHandlers, .PageScripts, .UploadState) call and no copy declares, written from their callers.
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// The host window (the constructor sets frmmp; .RecordHandlers calls it hostForm, .PageScripts formium, .UploadState form), the per-call contexts the
    /// handlers fill and start. A context whose work no copy holds only logs that.
    /// </summary>
    public partial class JsMPCloudTaskObject
    {
        private frmCloudTask frmmp;
        private frmCloudTask hostForm { get { return frmmp; } }
        private frmCloudTask formium { get { return frmmp; } }
        private frmCloudTask form { get { return frmmp; } }

        // .RecordHandlers ShareMaterialWithForm: the material key goes where .PageScripts sets it (SetShareMaterialAppId, as SetTemplateAppId for the template)
        internal static void SetMaterialKey(object form, object value) { SetShareMaterialAppId(form, value); }

        private static void NoBody(string what, JToken data)
        {
            LogHelper.Log("JsMPCloudTaskObject." + what + " data=" + (data == null ? "" : data.ToString(Formatting.None)) + ": no copy holds its body");
        }

        private class DataContext
        {
            public JsMPCloudTaskObject owner;
            public JObject data;
            internal void Run() { NoBody(GetType().Name + ".Run", data); }
        }
        private sealed class TaskDataContext : DataContext { }
        private sealed class DataRequestContext : DataContext { }
        private sealed class ProgressContext : DataContext { }
        private sealed class ValidationContext : DataContext { }
        private sealed class SaveRequestContext : DataContext { }
        private sealed class RefreshContext : DataContext { }
        private sealed class SelectionContext : DataContext { }
        private sealed class ConfirmContext : DataContext { }
        private sealed class LoadTaskContext : DataContext { }
        private sealed class SaveRecordContext : DataContext { }
        private sealed class DeleteRecordContext : DataContext { }
        private sealed class UpdateRecordContext : DataContext { }
        private sealed class SyncRecordContext : DataContext { }
        private sealed class TemplateLoadContext : DataContext { public frmMPTemplate frmmp; }
        private sealed class ShareMaterialContext : DataContext { public frmMPShareMaterial frmmp; }

        // .RecordHandlers ImportMaterialFile: its work stands in .UploadState as UploadState.Upload (the same data, dialog and file under other names)
        private sealed class ImportFileContext
        {
            public JsMPCloudTaskObject owner;
            public JObject data;
            public OpenFileDialog ofd;
            public string filename;
            internal void Run() { new UploadState { Owner = owner, data = data, FileDialog = ofd, filename = filename }.Upload(); }
        }

        // .PageScripts RequestWeChatToken: the reply it hands back to the page
        private sealed class TaskContext
        {
            public JsMPCloudTaskObject owner;
            public JObject jobj;
            internal void ApplyResult() { NoBody("TaskContext.ApplyResult", jobj); }
        }
    }
}
