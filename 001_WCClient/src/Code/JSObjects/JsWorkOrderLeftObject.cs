/*
 * Exposes work-order handlers to the embedded browser's JavaScript side. Each handler is
 * registered in the constructor under a name fetched through LookupString. The save handler parses
 * the script's first argument as a JSON object and asks the user for a target file. It then passes
 * the data and the chosen path to an ExportState, whose ProcessWorkOrders runs through
 * BeginInvokeAction. Handler exceptions are caught and logged rather than returned to the script.
 */
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using WCClient.Code.Data;
using WCClient.Forms;
namespace WCClient.Code.JSObjects
{
    public partial class JsWorkOrderLeftObject : JSObject
    {
        #region Member
        private WorkOrderData workOrder = null;
        private int maxItems = 20;
        private int itemIndex = 0;
        private string filterText = string.Empty;
        private string searchKeyword = string.Empty;
        private bool isCancelled = false;
        #endregion Member
        internal JsWorkOrderLeftObject(frmWorkOrder frm)
            : base()
        {
            parentForm = frm;
            workOrder = new WorkOrderData();
            // Each registration pairs a script-visible function, named by a LookupString entry,
            // with the handler that runs when the script calls it.
            BindFunctionExecute(AddJsFunction(this, LookupString(191992)), new CfrV8HandlerExecuteEventHandler(this.HandleOrderAction));
            BindFunctionExecute(AddJsFunction(this, LookupString(7272)), new CfrV8HandlerExecuteEventHandler(this.HandleLoadOrder));
            BindFunctionExecute(AddJsFunction(this, LookupString(192030)), new CfrV8HandlerExecuteEventHandler(this.HandleOrderKind));
            BindFunctionExecute(AddJsFunction(this, LookupString(7300)), new CfrV8HandlerExecuteEventHandler(this.SelectAndUploadFile));
            BindFunctionExecute(AddJsFunction(this, LookupString(192072)), new CfrV8HandlerExecuteEventHandler(this.HandleOrderIdCallback));
            BindFunctionExecute(AddJsFunction(this, LookupString(147050)), new CfrV8HandlerExecuteEventHandler(this.HandlePageIndex));
            BindFunctionExecute(AddJsFunction(this, LookupString(117944)), new CfrV8HandlerExecuteEventHandler(this.SaveWorkOrder));
            BindFunctionExecute(AddJsFunction(this, LookupString(192090)), new CfrV8HandlerExecuteEventHandler(this.SetLoaded));
        }

        private void SetLoaded(object sender, CfrV8HandlerExecuteEventArgs eventArgs)
        {
            try
            {
                // The only effect of this call is raising the flag; any arguments sent from script
                // are ignored.
                this.isCancelled = true;
            }
            catch (Exception ex)
            {
                LogError(ConcatStrings(LookupString(192118), ex.ToString()));
            }
        }

        private void SaveWorkOrder(object sender, CfrV8HandlerExecuteEventArgs eventArgs)
        {
            try
            {
                ExportState state = new ExportState();
                state.Owner = this;
                // A call with no arguments, or whose JSON object has no entries, returns silently
                // before any dialog appears.
                if (eventArgs.Arguments == null || eventArgs.Arguments.Length == 0)
                {
                    return;
                }
                state.data = JsonConvert.DeserializeObject<JObject>(eventArgs.Arguments[0].ToString());
                if (state.data == null || GetJsonCount(state.data) == 0)
                {
                    return;
                }
                SaveFileDialog dialog = new SaveFileDialog();
                SetDialogFilter(dialog, GetSharedContext());
                SetDialogFileName(dialog, ConcatStrings(GetRuntimeInstance(), LookupString(35810)));
                // If the user cancels the dialog, the parsed data is dropped and nothing is
                // exported.
                if (ShowFileDialog(dialog) != DialogResult.OK)
                {
                    return;
                }
                state.filename = (string)GetDialogFileName(dialog);
                // ExportState holds the data, the file path and its owner, so ProcessWorkOrders
                // can run later through BeginInvokeAction without reading the event arguments
                // again.
                BeginInvokeAction(new Action(state.ProcessWorkOrders), null, null);
            }
            catch (Exception ex)
            {
                LogError(ConcatStrings(LookupString(192184), ex.ToString()));
            }
        }
    }
}
