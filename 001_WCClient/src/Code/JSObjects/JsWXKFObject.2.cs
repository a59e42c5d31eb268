/*
 * Handles a JavaScript call to send a location. The first argument is parsed as a JSON object, and
 * if its "data" field is non-empty, a modal SendLocationForm is shown on the UI thread with that
 * object and this bridge object. Any exception is logged rather than passed back to the browser
 * callback.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ChromeUI;
using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using ICSharpCode.SharpZipLib.Zip;
using MetroFramework;
using Microsoft.DirectX.DirectSound;
using WCClient.Code.Analyzer;
using WCClient.Code.Api.BottleDress;
using WCClient.Code.Api.Collection;
using WCClient.Code.Api.CursoryTools;
using WCClient.Code.Api.Eshop;
using WCClient.Code.Api.Game;
using WCClient.Code.Api.Ocean;
using WCClient.Code.Api.Ocean.Order;
using WCClient.Code.Api.Soothe;
using WCClient.Code.Api.Space;
using WCClient.Code.Api.Txz;
using WCClient.Code.Api.WeiTuiTools;
using WCClient.Code.Api.Weixin;
using WCClient.Code.Api.Wind;
using WCClient.Code.Api.ZC;
using WCClient.Code.Common;
using WCClient.Code.SingleWindow;
using WCClient.Entity;
using WCClient.Forms.Api.Api;
using WCClient.Forms.Login;
using IO = System.IO.File;

namespace WCClient.Code.JSObjects
{
    public partial class JsWXKFObject : JSObject
    {
        private void OnSendLocation(object sender, CfrV8HandlerExecuteEventArgs e)
        {

            try
            {
                // Calls with no arguments are ignored.
                if (e.Arguments == null || e.Arguments.Length == 0) return;
                Newtonsoft.Json.Linq.JObject o = null;

                // ToString on the first V8 value gives the JSON text, and malformed text throws
                // into the catch below.
                o = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());

                if (o == null || o["data"].ToString() == "") return;
                // WinForms dialogs are created and shown through the UI thread, so the form is
                // marshalled there from the V8 handler.
                Util.RunOnUiThread(() =>
                {
                    var form = new SendLocationForm(o, this);
                    form.ShowDialog();
                });
            }
            catch (Exception ex)
            {
                SingleLogger.Instance.Error("JsWXKFObject", "Error:" + ex.ToString());
            }
        }
    }
}
