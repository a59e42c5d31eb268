using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Written from its callers (frmSetting.LoadModule's WeChat module creates it with the settings window;
    // JsWeChatMediaObject.MediaHandlers.cs uses the rest): no copy holds the constructor, the host field or these helpers.
    // Functions are named after their methods, as JsWorkTimeObject does.
    public partial class JsWeChatMediaObject
    {
        private frmSetting settingForm;

        internal JsWeChatMediaObject(frmSetting frm)
        {
            settingForm = frm;
            AddFunction(nameof(HandleMediaPayload)).Execute += HandleMediaPayload;
            AddFunction(nameof(HandleMediaRequest)).Execute += HandleMediaRequest;
            AddFunction(nameof(HandleMediaUpload)).Execute += HandleMediaUpload;
            AddFunction(nameof(HandleMediaSend)).Execute += HandleMediaSend;
            AddFunction(nameof(SelectMediaFile)).Execute += SelectMediaFile;
            AddFunction(nameof(HandleMediaSave)).Execute += HandleMediaSave;
            AddFunction(nameof(HandleMediaPreview2)).Execute += HandleMediaPreview2;
            AddFunction(nameof(HandleMediaCancel)).Execute += HandleMediaCancel;
            AddFunction(nameof(HandleMediaDownload4)).Execute += HandleMediaDownload4;
            AddFunction(nameof(HandleMediaShare4)).Execute += HandleMediaShare4;
        }

        private static void Log(string s)
        {
            LogHelper.Log(s);
        }

        private static class Program
        {
            /// <summary>Runs the action on the first open window's thread.</summary>
            internal static void invokeUI(Action action)
            {
                Form f = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                if (f != null && f.InvokeRequired) f.BeginInvoke(action); else action();
            }
        }

        private static class SafeValue
        {
            internal static string SafeString(JToken value, string defaultValue = "")
            {
                return value == null || value.Type == JTokenType.Null ? defaultValue : value.ToString();
            }
        }

        private static class MessageBoxEx
        {
            internal static DialogResult Show(string text) => MessageBox.Show(text);
            internal static DialogResult Show(IWin32Window owner, string text) => MessageBox.Show(owner, text);
        }
    }
}
