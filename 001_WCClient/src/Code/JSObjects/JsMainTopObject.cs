/*
 * Exposes a set of named functions to page JavaScript in a ChromiumFX browser, each forwarding to
 * the main form so script can open parts of the application. The constructor registers every
 * function name with AddFunction and subscribes a handler to its Execute event. When script calls
 * one of these names, the matching handler calls one method on the stored form and ignores the
 * call's arguments.
 */
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using System.Windows.Forms;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public class JsMainTopObject : JSObject
    {
        /// <summary>
        /// The form every handler forwards to. It is assigned once in the constructor and used by
        /// all handlers.
        /// </summary>
        frmMain frm;
        /// <summary>
        /// Each string passed to AddFunction is the exact name page script calls, so renaming one
        /// breaks existing script calls. Note that "showInteractive" is routed to
        /// ShowInfoFunction_Execute.
        /// </summary>
        internal JsMainTopObject(frmMain frm)
        {
            this.frm = frm;

            AddFunction("showHistory").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowHistoryFunction_Execute);
            AddFunction("showWorkOrder").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowWorkOrderFunction_Execute);
            AddFunction("showReport").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowReportFunction_Execute);
            AddFunction("showInteractive").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowInfoFunction_Execute);

            AddFunction("showCRM").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowCRMFunction_Execute);


            AddFunction("showSetting").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowSettingFunction_Execute);
            AddFunction("showLeaveMessage").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowLeaveMessageFunction_Execute);

            AddFunction("showHelp").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowHelpFunction_Execute);

            AddFunction("showDev").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowDevFunction_Execute);
            AddFunction("showCloudTask").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowCloudTaskFunction_Execute);

           

        }

        /// <summary>
        /// None of the handlers read arguments from e or set a return value, so script gets no
        /// result from any of these calls.
        /// </summary>
        private void ShowDevFunction_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            frm.ShowDevTools();
        }


        private void ShowCloudTaskFunction_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            frm.ShowCloudTask();
        }


        private void ShowHistoryFunction_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            frm.ShowHistory();
        }

        private void ShowWorkOrderFunction_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Any arguments from script are ignored; this always passes 0 to ShowWorkOrder.
            frm.ShowWorkOrder(0);
        }

        private void ShowReportFunction_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            frm.ShowReport();
        }

        private void ShowInfoFunction_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            frm.ShowInteractive();
        }

        private void ShowCRMFunction_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            frm.ShowCRM();
        }


        private void ShowSettingFunction_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            frm.ShowSetting();
        }

        private void ShowLeaveMessageFunction_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            frm.ShowLeaveMessage();
        }
        /// <summary>
        /// 显示帮助
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowHelpFunction_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // No handler catches exceptions, so an exception thrown by ShowHelp escapes this
            // handler unhandled.
            frm.ShowHelp();
        }
    }
}
