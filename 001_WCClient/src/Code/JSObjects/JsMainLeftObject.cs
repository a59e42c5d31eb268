using System;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// The main window's left frame object ("backLeftObj"). No file names its page functions: these are the frmMain
    /// methods that answer the left frame (frmMain.StatusAndSend runs their replies in the frame backLeftObj is registered on),
    /// offered under their own names, first letter lower-case.
    /// </summary>
    public class JsMainLeftObject : JSObject
    {
        private frmMain mainForm;

        internal JsMainLeftObject(frmMain frm)
        {
            this.mainForm = frm;
            Add("send", d => mainForm.Send(d));
            Add("rePushMsg", d => mainForm.RePushMsg(d));
            Add("acceptChat", d => mainForm.AcceptChat((string)d["visitorid"]));
            Add("transferChat", d => mainForm.TransferChat((string)d["visitorid"], (long)d["targetoperatorid"], (string)d["remark"]));
        }

        private void Add(string name, Action<JObject> run)
        {
            JsMainObject.Add(this, name, run);
        }
    }
}
