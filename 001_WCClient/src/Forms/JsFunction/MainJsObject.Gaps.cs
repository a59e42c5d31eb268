using System.Collections.Generic;
using Chromium.Remote.Event;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;

namespace WCClient.Forms.JsFunction
{
    // Written from its caller (frmSetting.LoadModule "keyword" creates it with the settings window):
    // no copy holds the host field, the rule list or the constructor. Functions are named after
    // their methods, as JsWorkTimeObject does.
    internal partial class MainJsObject
    {
        private WinFormium mainform;
        private List<ReplyRuleItem> autoReplyList;

        internal MainJsObject(frmSetting frm)
        {
            this.mainform = frm;
            this.AddFunction(nameof(GetAutoReplyList)).Execute += (s, e) => GetAutoReplyList(ReadArg(e));
            this.AddFunction(nameof(GetAutoReplyDate)).Execute += (s, e) => GetAutoReplyDate(ReadArg(e));
        }

        private static JObject ReadArg(CfrV8HandlerExecuteEventArgs e)
        {
            return e.Arguments != null && e.Arguments.Length > 0 ? JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString()) : new JObject();
        }
    }
}
