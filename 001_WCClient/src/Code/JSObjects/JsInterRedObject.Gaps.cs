// Members the JsInterRedObject files call and no copy declares (written from their callers; existing helpers under other names).
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Chromium;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsInterRedObject
    {
        // The host window (as in JsInterHomeObject).
        private frmInteractive interactiveForm;

        // The page's frame the Handle*JsRequest handlers call into: the window's main frame.
        private CfxFrame RemoteFrame => interactiveForm.Chromium.MainFrame;

        // Values PushClientConfig hands the page, from the settings that hold them.
        private string GetClientVersion() => Config.Version;

        private string GetMachineCode() => AppContextProvider.RuntimeHelper.GetMachineId();

        private string GetLoginToken() => Config.Token;

        private string GetClientMode() => AppSettingsHost.IconProvider.GetStartMode();

        // The payloads of the Push* helpers: no copy holds them, so each is a JavaScript null.
        private string GetStatusJson() => "null";

        private string GetCameraStateJson() => "null";

        private string GetDeviceInfoJson() => "null";

        private string GetUserInfoJson() => "null";

        // No copy holds the body of the deferred callback (jsredpage_RunDeferredCallback).
        private void DeferredCallback() => LogHelper.Log("JsInterRedObject.DeferredCallback: no body in the code");

        private static class Log2File
        {
            internal static void ToFile(string text) => LogHelper.Log(text);
        }

        private static class DesEncrypt
        {
            internal static string Decrypt(string text) => Encryption.DESDecrypt(text);
        }

        private sealed class ShareMaterialState
        {
            public JsInterRedObject owner;
            public JObject data;
            public frmMPShareMaterial frmmp;

            // No copy holds what follows the chosen share material.
            internal void Run() => LogHelper.Log("JsInterRedObject.ShareMaterialState: no body in the code");
        }

        private sealed class OpenFileState
        {
            public JsInterRedObject owner;
            public JObject data;
            public string filename;

            // No copy holds what is done with the chosen poster image.
            internal void Run() => LogHelper.Log("JsInterRedObject.OpenFileState: no body in the code");
        }

        private sealed class PayloadState
        {
            public JsInterRedObject owner;
            public JObject data;

            // No copy holds the body of the payload action.
            internal void Run() => LogHelper.Log("JsInterRedObject.PayloadState: no body in the code");
        }

        private sealed class DispatchState
        {
            public JsInterRedObject owner;
            public JObject data;

            // No copy holds the body of the dispatch action.
            internal void Run() => LogHelper.Log("JsInterRedObject.DispatchState: no body in the code");
        }

        private sealed partial class CallbackState
        {
            public JsInterRedObject owner;
            public JObject data;

            // JsInterRedObject.CallbackContexts.cs names the owner Owner, JsInterRedObject.cs sets it as owner.
            public JsInterRedObject Owner => owner;
        }
    }

    // Conversions the JsInterRedObject files call on models and strings.
    internal static class JsInterRedObjectExtensions
    {
        internal static string From(this RoleItem role) => JsonConvert.SerializeObject(role);

        internal static string CheckString(this string text) => CheckData.Check_String(text);

        internal static JToken To(this List<SimpleOperatorItem> list) => JToken.FromObject(list);

        internal static JToken To(this IPAccountItem account) => JToken.FromObject(account);

        internal static Image ImageFromBase64(this string base64) => CImageLibrary.FromBase64(base64);
    }
}
