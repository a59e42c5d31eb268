using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium.Remote.Event;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Members the built JsWorkOrderLeftObject files (.cs, .OrderHandlers, .WorkOrderExport) call and no copy declares (written from their callers).
    public partial class JsWorkOrderLeftObject
    {
        // The host window; .cs names it parentForm, .OrderHandlers WinFormium, .WorkOrderExport hostForm (pointed at parentForm).
        private frmWorkOrder parentForm;

        private Net.HtmlUI.WinFormium WinFormium => parentForm;

        // The filter the export builds (.WorkOrderExport).
        private string m_WhereSQL = string.Empty;

        internal static string LookupString(int id) => global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);

        internal static object AddJsFunction(object a, object b) => ((Chromium.WebBrowser.JSObject)a).AddFunction((string)b);

        internal static void BindFunctionExecute(object a, object b) => ((Chromium.WebBrowser.JSFunction)a).Execute += (CfrV8HandlerExecuteEventHandler)b;

        internal static object BeginInvokeAction(object a, object b, object c) => ((Action)a).BeginInvoke((AsyncCallback)b, c);

        internal static void LogError(object a) => LogHelper.Log((string)a);

        internal static string ConcatStrings(object a, object b) => (string)a + (string)b;

        internal static int GetJsonCount(object a) => ((JObject)a).Count;

        internal static void SetDialogFilter(object a, object b) => ((FileDialog)a).Filter = (string)b;

        internal static void SetDialogFileName(object a, object b) => ((FileDialog)a).FileName = (string)b;

        internal static object GetDialogFileName(object a) => ((FileDialog)a).FileName;

        internal static DialogResult ShowFileDialog(object a) => ((CommonDialog)a).ShowDialog();

        // Texts the code hides (the export dialog's filter and the default file name's prefix).
        internal static object GetSharedContext() => "#GetSharedContext";

        internal static object GetRuntimeInstance() => "#GetRuntimeInstance";

        // Bound by the constructor; no file holds a body under these names.
        private void SelectAndUploadFile(object sender, CfrV8HandlerExecuteEventArgs e) => LogHelper.Log("JsWorkOrderLeftObject.SelectAndUploadFile: no body in the code");

        private void HandleOrderIdCallback(object sender, CfrV8HandlerExecuteEventArgs e) => LogHelper.Log("JsWorkOrderLeftObject.HandleOrderIdCallback: no body in the code");

        private sealed partial class ExportState
        {
            public JObject data;
            public string filename;
            public JsWorkOrderLeftObject Owner;
        }
    }

    internal static class JsWorkOrderLeftScripts
    {
        // The three-argument form .OrderHandlers calls (frame, script url, code); the code goes to the main frame.
        internal static bool ExecuteJavascript(this Chromium.WebBrowser.BrowserCore browser, object frame, object scriptUrl, string code) => browser.ExecuteJavascript(code);
    }
}
