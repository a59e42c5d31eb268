using System;
using System.Net;
using WCClient.Code.Models;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // No copy of JsMainDialogueObject has a constructor or declares the host field; these are the
    // members the built copies (JsMainDialogueObject.cs, .ScriptHelpers.cs, .MessageTranslate.cs) call and no file holds.
    public partial class JsMainDialogueObject
    {
        private frmMain mainForm;

        internal JsMainDialogueObject(frmMain frm)
        {
            this.mainForm = frm;
            // No copy names the page functions; the message menu command is offered under its handler's name.
            SubscribeFunctionExecuted(AddJsFunction(this, "Execute"), new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(Execute));
        }

        private void SaveImageFromUrl(string url, string savepath)
        {
            DownloadFile(url, savepath);
        }

        private void SaveFileAs(string url, string savepath)
        {
            DownloadFile(url, savepath);
        }

        // moved with its lines from JsMainDialogueObject.2.cs, the only copy that holds it
        /// <summary>
        /// "from" is passed straight through and is null when this is called from
        /// HandleWorkOrderRequest (.2).
        /// </summary>
        void SubmitWorkOrder(string me, int type, string from = null)
        {
            ((WCClient.Forms.frmAddWorkOrder)GetAddWorkOrderInstance()).CreateWorkOrder(me, type, from);
        }

        private static object GetPrimaryScriptArg() { return string.Empty; }
        private static object GetSecondaryScriptArg() { return string.Empty; }
        private static object GetTertiaryScriptArg() { return string.Empty; }

        private sealed class MessageContext
        {
            public JsMainDialogueObject Owner;
            public MessageItem Message2;
            public bool ismore;

            internal void drt()
            {
                Owner.OnSetMessageToHtml(Message2);
            }
        }
    }
}
