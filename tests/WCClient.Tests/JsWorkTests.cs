using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // Work orders as frmWorkOrder registers JsWorkOrderDialogueObject, leave messages as frmLeaveMessage
    // registers JsLeaveMessageObject, driven through the page stand-in against the server stand-in.
    // Leave-message function names come from the hidden string table, so they are the placeholders ("#125076").
    [Collection("Config")]
    public class JsWorkTests
    {
        static readonly string ServerUrl = TestServer.Url + "/";

        // Runs the lines on the form (after the setup) and pumps the UI until a script containing waitFor reaches the page.
        static string Run(Formium form, Action setup, string waitFor, params string[] lines)
        {
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                var h = form.Handle;
                setup?.Invoke();
                foreach (var line in lines) PagePart.Call(form, form.GetType().Name + " " + line);
                var end = DateTime.Now.AddSeconds(10);
                while (DateTime.Now < end && !sw.ToString().Contains(waitFor)) { Application.DoEvents(); Thread.Sleep(20); }
            }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        // An order the server keeps and the local database holds, as frmAddWorkOrder leaves it.
        static WorkOrderItem KeptOrder(string content, bool onServer)
        {
            var item = new WorkOrderItem { id = 900000 + new Random().Next(99999), content = content, createtime = DateTime.Now };
            if (onServer)
            {
                string r = RequestCommon.HttpGetData(Config.ServerURL + "/WCService.ashx?ActionName=AddWorkOrder", "POST",
                    new Dictionary<string, string> { ["content"] = content, ["typeid"] = "2" });
                item = JsonConvert.DeserializeObject<WorkOrderItem>(JObject.Parse(r)["data"].ToString());
            }
            new WCClient.Code.Data.WorkOrderData().AddWorkOrderItem(item);
            return item;
        }

        // An order listed in the window opens in its dialogue: the detail comes from the server, the page gets it
        [Fact]
        public void WorkOrder_OpenedInTheDialogue_GetsItsDetailFromTheServer()
        {
            Config.ServerURL = ServerUrl;
            Config.AccountID = 800000 + new Random().Next(99999);
            var item = KeptOrder("屏幕不亮", true);
            using (var frm = new frmWorkOrder())
            {
                Run(frm, () => frm.LoadOne(item.id), "loadWorkOrder(");
                var js = Run(frm, null, "dialog.setdata(", "JsWorkOrderDialogueObject.HandleItemRequest [\"" + item.id + "\"]");
                Assert.Contains("JaltaZo.workorder.dialog.setdata(", js);
                Assert.Contains("屏幕不亮", System.Text.RegularExpressions.Regex.Unescape(js));
                Assert.NotNull(frm.GetWorkOrderSourceFromCache(item.id));
            }
        }

        // An order the server does not know: the page gets the error call, nothing is cached
        [Fact]
        public void WorkOrder_UnknownToTheServer_GetsTheErrorCall()
        {
            Config.ServerURL = ServerUrl;
            Config.AccountID = 800000 + new Random().Next(99999);
            var item = KeptOrder("本地工单", false);
            using (var frm = new frmWorkOrder())
            {
                Run(frm, () => frm.LoadOne(item.id), "loadWorkOrder(");
                var js = Run(frm, null, "flowchart.error(", "JsWorkOrderDialogueObject.HandleItemRequest [\"" + item.id + "\"]");
                Assert.Contains("JaltaZo.flowchart.error(", js);
                Assert.DoesNotContain("dialog.setdata(", js);
                Assert.Null(frm.GetWorkOrderSourceFromCache(item.id));
            }
        }

        // A message a visitor left is listed for the days searched
        [Fact]
        public void LeaveMessage_LeftByAVisitor_IsListed()
        {
            Config.ServerURL = ServerUrl;
            string text = "请回电 " + Guid.NewGuid().ToString("N");
            RequestCommon.HttpGetData(ServerUrl + "visitor/leavemessage", "", new Dictionary<string, string> { ["visitorid"] = "lm1", ["visitorname"] = "Li", ["message"] = text });
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            using (var frm = new frmLeaveMessage())
            {
                var js = Run(frm, null, "loadLeaveMessageComplete(", "JsLeaveMessageObject.#125076 [{\"pagesize\":50,\"state\":0,\"begintime\":\"" + today + "\",\"endtime\":\"" + today + "\"}]");
                Assert.Contains("loadLeaveMessageComplete(", js);
                Assert.Contains(text, System.Text.RegularExpressions.Regex.Unescape(js));
            }
        }

        // An operator name with an apostrophe reaches the leave-message page intact as the config's JSON text
        [Fact]
        public void LeaveMessage_OperatorNameWithAnApostrophe_ReachesThePage()
        {
            string old = Config.OperatorName;
            Config.OperatorName = "O'Brien";
            try
            {
                using (var frm = new frmLeaveMessage())
                {
                    var js = Run(frm, () => frm.Show(), "GetScriptValue(");
                    string line = js.Substring(js.IndexOf("layoutFrame.GetScriptValue(") + "layoutFrame.GetScriptValue(".Length).Split('\n')[0].TrimEnd('\r');
                    string text = JsonConvert.DeserializeObject<string>(line.Substring(0, line.Length - 1));
                    Assert.Equal("O'Brien", (string)JObject.Parse(text)["op"]);
                }
            }
            finally { Config.OperatorName = old; }
        }

        // A voice message whose audio the server cannot give: the save fails and the page is told so
        [Fact]
        public void LeaveMessage_VoiceThatCannotBeDownloaded_ThePageIsToldTheSaveFailed()
        {
            Config.ServerURL = ServerUrl;
            string name = "lmvoice" + Guid.NewGuid().ToString("N");
            using (var frm = new frmLeaveMessage())
            {
                var js = Run(frm, null, "js> #437310", "JsLeaveMessageObject.#31192 [{\"#95594\":\"" + name + "\",\"#24230\":\"" + ServerUrl + "files/" + name + ".amr\"}]");
                Assert.Contains("js> #437310", js);
                Assert.DoesNotContain("onReceiveCreateLeaveMessageEntity(", js);
            }
        }

        // A search over more than 90 days is refused with the tip; nothing is loaded
        [Fact]
        public void LeaveMessage_SearchOverNinetyDays_ShowsTheTipOnly()
        {
            Config.ServerURL = ServerUrl;
            using (var frm = new frmLeaveMessage())
            {
                var js = Run(frm, null, "showTips(", "JsLeaveMessageObject.#125076 [{\"pagesize\":20,\"state\":0,\"begintime\":\"2024-01-01\",\"endtime\":\"2024-04-01\"}]");
                Assert.Contains("showTips(", js);
                Assert.DoesNotContain("loadLeaveMessageComplete(", js);
            }
        }
    }
}
