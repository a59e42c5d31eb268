using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static partial class Routes
    {
        static readonly Dictionary<string, Func<Req, object>> jschan2Routes = new Dictionary<string, Func<Req, object>>
        {
            // JsWeChatAddressBookObject: frmSetting.WeChatKfHttpRequest("POST", "contact/<list|save|del|search|sync>")
            // posts to WeChatHost /wxbb/weibo/skd/POST with act = contact/<call>; other acts go to the generic store.
            ["/wxbb/weibo/skd/post"] = Contacts,
        };

        /// <summary>The address book: save/del keep and remove contacts (kept:contact), list and sync answer the kept
        /// ones, search answers those with a field containing "keyword".</summary>
        static object Contacts(Req q)
        {
            string act = q.P("act") ?? "";
            if (!act.StartsWith("contact/")) return ActStore(q);
            string call = act.Substring("contact/".Length);
            q.Form["act"] = call == "save" ? "save_contact" : call == "del" ? "del_contact" : "get_contact";
            object r = ActStore(q);
            string keyword = (string)Fields(q)["keyword"];
            if (call != "search" || !(r is JObject jo) || !(jo["data"] is JArray rows) || string.IsNullOrEmpty(keyword)) return r;
            var found = rows.OfType<JObject>().Where(o => o.Properties().Any(p => p.Value.Type == JTokenType.String && ((string)p.Value).Contains(keyword))).ToList();
            return new JObject { ["code"] = 0, ["success"] = true, ["count"] = found.Count, ["data"] = new JArray(found) };
        }
    }
}
