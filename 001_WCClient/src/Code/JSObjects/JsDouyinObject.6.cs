/*
 * Reports an outcome to the embedded browser: a failure runs a fixed script on the whole browser,
 * while a success runs the JSON-serialized object in the "MainContent" frame.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    public partial class JsDouyinObject : JSObject
    {
        private void ReportResult(bool success, JObject jobj)
        {
            if (!success)
            {
                // The return keeps a failure from also reaching the frame script, so jobj is only
                // read on success.
                q7dZ65lCxun.Chromium.ExecuteJavascript("" + HhfSsONxjPd21najXT.VWbebHTvp54m42ZHA5.OenPcO5onK() + "");
                return;
            }
            q7dZ65lCxun.Chromium.Browser.GetFrame("MainContent").ExecuteJavaScript("" + JsonConvert.SerializeObject(jobj) + "");
        }
    }
}
