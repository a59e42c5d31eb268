using System;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// The main window's page object ("backObj"); frmMain registers it for every frame.
    /// No file names its page functions: frmMain's page methods that nothing else calls are offered under
    /// their own names, first letter lower-case, as JsMainTopObject offers ShowHistory as "showHistory".
    /// A visitor's method takes {"visitorid": ...}; a data method takes the JSON object itself.
    /// </summary>
    public class JsMainObject : JSObject
    {
        private frmMain mainForm;

        internal JsMainObject(frmMain frm)
        {
            this.mainForm = frm;
            Add("showPersonalSetting", d => mainForm.ShowPersonalSetting());
            Add("showAbout", d => mainForm.ShowAbout());
            Add("showGuide", d => mainForm.ShowGuide());
            Add("showRecentChat", d => mainForm.ShowRecentChat());
            Add("showContacts", d => mainForm.ShowContacts());
            Add("showNews", d => mainForm.ShowNews());
            Add("showMarketTasks", d => mainForm.ShowMarketTasks());
            Add("initDialogue", d => mainForm.InitDialogue());
            Add("initRightTabContent", d => mainForm.InitRightTabContent());
            Add("confirmLogout", d => mainForm.ConfirmLogout());
            Add("closeChat", d => mainForm.CloseChat((string)d["visitorid"]));
            Add("refuseChat", d => mainForm.RefuseChat((string)d["visitorid"]));
            Add("inviteChat", d => mainForm.InviteChat((string)d["visitorid"]));
            Add("directChat", d => mainForm.DirectChat((string)d["visitorid"]));
            Add("sendImage", d => mainForm.SendImage((string)d["visitorid"]));
            Add("sendFile", d => mainForm.SendFile((string)d["visitorid"]));
            Add("inviteScore", d => mainForm.InviteScore((string)d["visitorid"]));
            Add("addVisitorBlack", d => mainForm.AddVisitorBlack((string)d["visitorid"]));
            Add("removeVisitorBlack", d => mainForm.RemoveVisitorBlack((string)d["visitorid"]));
            Add("cancelCountDown", d => mainForm.CancelCountDown((string)d["visitorid"]));
            Add("evaluateChat", d => mainForm.EvaluateChat((long)d["sessionid"], (int)d["evaluateid"], (string)d["evaluate"], (string)d["remark"]));
            Add("startInnerChat", d => mainForm.StartInnerChat((long)d["receiver"]));
            Add("startWeChat", d => mainForm.StartWeChat(d));
            Add("saveCustomInfo", d => mainForm.SaveCustomInfo(d));
            Add("saveWeChatCustomInfo", d => mainForm.SaveWeChatCustomInfo(d));
        }

        // A call without an argument hands an empty object on; a failure is logged, as the other page objects do.
        private void Add(string name, Action<JObject> run)
        {
            Add(this, name, run);
        }

        internal static void Add(JSObject obj, string name, Action<JObject> run)
        {
            obj.AddFunction(name).Execute += (object sender, CfrV8HandlerExecuteEventArgs e) =>
            {
                try
                {
                    run(e.Arguments != null && e.Arguments.Length > 0 ? JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString()) : new JObject());
                }
                catch (Exception ex)
                {
                    LogHelper.Log(name + ":" + ex.ToString());
                }
            };
        }
    }
}
