/*
 * Handles browser events and pushes data into a page frame. The pre-load handler lets every
 * request continue. The popup handler sends a non-empty target URL to CheckData.OpenBrowser.
 * SendMessage wraps a key and value as JSON and calls a function inside the
 * "rtc-video-player-iframe" frame.
 */
using System.Linq;
using System.Web;
using System.Web.Configuration;
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Chromium.WebBrowser.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Resources;
using System.Drawing.Imaging;
using System.Timers;
using ThoughtWorks.QRCode.Codec;
using System.Windows.Forms;
using System.Security.Cryptography;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code;
using ChromeUI;

namespace WCClient.Forms
{
    partial class frmSetting
    {

        //加载前进行过滤
        private void RequestHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            CfxRequestCallback cfxcallback = e.Callback;
            cfxcallback.Continue(true);
        }

        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            string Url = e.TargetUrl;
            if (string.IsNullOrEmpty(Url) == false)
            {
                CheckData.OpenBrowser(Url);
            }
            // Returning true cancels the popup that was opened externally; an empty target URL
            // returns false and leaves the popup to the browser.
            e.SetReturnValue(string.IsNullOrEmpty(Url) == false);
        }

        /// <summary>
        /// obj1 must not be null because ToString is called on it. For fn "play", key "id" and
        /// value 5, the frame runs fn_play({"sendData":{"key":"id","value":5}}).
        /// </summary>
        private void SendMessage(string fn, object obj1, object obj2)
        {
            JObject Reqdata = new JObject();
            JObject item = new JObject();
            item.Add("key", obj1.ToString());
            item.Add("value", JToken.FromObject(obj2));
            Reqdata.Add("sendData", item);
            this.Chromium.ExecuteJavascript(string.Concat(new object[]
            {
                "document.getElementById('rtc-video-player-iframe').contentWindow.fn_",
                fn,
                "(",
                Reqdata,
                ");"
            }));
        }

    }
}
