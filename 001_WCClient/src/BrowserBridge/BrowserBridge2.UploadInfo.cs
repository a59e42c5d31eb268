/*
 * Supplies object-typed cast helpers for the file-selection context, plus a holder that shows a
 * chosen file in the page. UploadInfo reaches the browser through Helpers, which must be set
 * before either script method runs. Both methods build the same popUploadImgShow call on the
 * "MainFrame" frame.
 */
using System;
using System.Web;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
namespace BrowserBridge {
    internal partial class BrowserBridge2 : Chromium.WebBrowser.JSObject
    {
        private sealed partial class FileSelectContext
        {
            internal static object BeginInvokeControl(object control, object method)
            {
                // Queues the delegate on the control's UI thread; wrong argument types throw
                // InvalidCastException.
                return ((Control)control).BeginInvoke((Delegate)method);
            }


            internal static bool ToBool(object value)
            {
                return Convert.ToBoolean(value);
            }


            internal static bool StringEquals(object left, object right)
            {
                // Compares string contents after casting; two nulls are equal.
                return (string)left == (string)right;

            }
        }

        private sealed class UploadInfo
        {
            public string @file;
            public string name;
            public BrowserBridge2.FileSelectContext Helpers;

            internal void ExecuteScriptPrimary() {
                // Encoding escapes quotes and backslashes so file and name stay inside their
                // single-quoted literals.
                Helpers.Bridge.browserHost.Chromium.Browser.GetFrame("MainFrame").ExecuteJavaScript("popUploadImgShow('IMGSrc' ,'" + HttpUtility.JavaScriptStringEncode(file) + "' , '" +
                    HttpUtility.JavaScriptStringEncode(name) + "',null);");
            }

            internal void ExecuteScriptSecondary() {
                Helpers.Bridge.browserHost.Chromium.Browser.GetFrame("MainFrame").ExecuteJavaScript("popUploadImgShow('IMGSrc' ,'" + HttpUtility.JavaScriptStringEncode(file) + "' , '" +
                    HttpUtility.JavaScriptStringEncode(name) + "',null);");
            }
        }
    }
}
