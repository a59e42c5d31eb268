/*
 * Gives a nested export helper typed wrappers around casts, UI-thread invocation, string joining
 * and logging, and defines a state object that holds an export's outcome and the table it
 * produced. ExportState then builds JavaScript from resource strings and runs it in the history
 * form's browser, choosing the script from the success flag and the row count.
 */
using Chromium.Remote;
using Chromium.WebBrowser;
using Net.HtmlUI;
using System;
using System.Linq;
using WCClient.Code.Common;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Data;

namespace WCClient.Code.JSObjects
{
    public partial class JsHistoryObject : JSObject
    {
        private sealed partial class HistoryExporter2
        {
            internal static bool IsControlDisposed(object control)
            {
                return ((Control)control).IsDisposed;
            }

            /// <summary>
            /// Queues the delegate onto the control's UI thread without waiting and returns the
            /// IAsyncResult as object.
            /// </summary>
            internal static object BeginInvokeOn(object control, object method)
            {
                return ((Control)control).BeginInvoke((Delegate)method);
            }

            /// <summary>
            /// string.Concat treats a null argument as empty.
            /// </summary>
            internal static object ConcatStrings(object first, object second)
            {
                return string.Concat((string)first, (string)second);
            }

            internal static void LogMessage(object message)
            {
                LogHelper.Log((string)message);
            }
        }

        private sealed class ExportState
        {
            public bool success;
            public DataTable data;
            public HistoryExporter2 helpers;

            internal void RunHistoryScript()
            {
                ChromiumWebBrowser browser = helpers.Owner.historyForm.Chromium;

                // A failed export runs only this script, and the return skips the others.
                if (!success)
                {
                    browser.ExecuteJavascript(LoadResourceString(15704) + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + LoadResourceString(7358));
                    return;
                }

                browser.ExecuteJavascript(LoadResourceString(435500));

                // A null table and a table with zero rows both take this branch.
                if (data == null || data.Rows.Count == 0)
                {
                    browser.ExecuteJavascript(LoadResourceString(434076) + AppContextProvider.RuntimeHelper.dtPGHPoNdW() + LoadResourceString(7358));
                }
                else
                {
                    browser.ExecuteJavascript(LoadResourceString(434076) + AppContextProvider.RuntimeHelper.dQwJjg0pmQ() + LoadResourceString(7358));
                }
            }

            internal static string LoadResourceString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }
    }
}
