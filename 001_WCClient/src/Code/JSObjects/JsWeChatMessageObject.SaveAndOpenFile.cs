/*
 * Carries data from callers into callbacks that run on the settings form's UI thread, then reports
 * results to the embedded Chromium page through scripts. RequestContext turns a request outcome
 * into a script call. SaveFileState downloads a URL to the path chosen in a save dialog.
 * OpenFileState reads a spreadsheet and sorts its phone column by a pattern, and
 * PhoneMessageContext escapes the matching entries and passes them into a frame script. Work
 * reaches the form through BeginInvoke, and most paths first check that the form has a handle and
 * is not disposed.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMessageObject : JSObject
    {
        /// <summary>
        /// Holds one request's outcome: the success flag and the returned JSON, plus Helper, which
        /// leads back to the owning object and its form.
        /// </summary>
        private sealed class RequestContext
        {
            public bool success;
            public JObject jData;
            public ClientRequestState Helper;

            /// <summary>
            /// On success, runs one script on the page and one in a named frame, then returns.
            /// Otherwise it passes a message into a script, using a different message when the JSON
            /// field has one specific value.
            /// </summary>
            internal void RunScript()
            {
                if (success)
                {
                    Helper.Owner.settingForm.Chromium.ExecuteJavascript(LookupString(135962) + AppSession.AppDataProvider.boYvVvoWSy() + LookupString(7358));
                    Helper.Owner.settingForm.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(LookupString(422690));
                    return;
                }
                string message = AppSession.AppDataProvider.VGavuZlADC();
                // Null jData keeps the default message rather than throwing.
                if (jData != null && CheckData.Check_String(jData[LookupString(25832)]) == LookupString(422664))
                    message = AppSession.AppDataProvider.Nwrvvt7UY0();
                Helper.Owner.settingForm.Chromium.ExecuteJavascript(LookupString(40680) + message + LookupString(7358));
            }

            /// <summary>
            /// Resolves a numeric id to text through the shared string table. Each nested class
            /// keeps its own copy of this helper.
            /// </summary>
            internal static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// The caller fills SaveDialog, url and Owner before calling ProcessDownload.
        /// </summary>
        private sealed class SaveFileState
        {
            public SaveFileDialog SaveDialog;
            public string url;
            public JsWeChatMessageObject Owner;

            internal void ProcessDownload()
            {
                // BeginInvoke needs a live window handle, so a form with no handle or a disposed
                // form makes this a silent no-op.
                if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
                    return;
                Owner.settingForm.BeginInvoke(new Action(DownloadSelectedFile));
            }

            /// <summary>
            /// Runs on the UI thread. The confirmation scripts run only after Download returns.
            /// </summary>
            internal void DownloadSelectedFile()
            {
                string s = SaveDialog.FileName;
                DownLoadFile.Download(url, s);
                Owner.settingForm.Chromium.ExecuteJavascript(LookupString(135962) + AppContextProvider.RuntimeHelper.XvyJQBgdgD() + LookupString(7358));
                Owner.settingForm.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(LookupString(422752));
            }

            internal static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// The caller sets filename and Owner before ImportPhoneFile runs. Results reach the form
        /// only through BeginInvoke.
        /// </summary>
        private sealed class OpenFileState
        {
            public string filename;
            public JsWeChatMessageObject Owner;

            internal void ImportPhoneFile()
            {
                try
                {
                    PhoneMessageContext context = new PhoneMessageContext();
                    context.Parent = this;
                    DataTable drt = null;
                    // A null or empty table is reported through ReportDeviceInfo and ends the
                    // import.
                    drt = NPOIHelper.ReadToDataTable(filename, LookupString(385716));
                    if (drt == null || drt.Rows.Count == 0)
                    {
                        Owner.settingForm.BeginInvoke(new Action(Owner.ReportDeviceInfo));
                        return;
                    }
                    // A table without the phone column is reported through ReportStatus and ends
                    // the import.
                    if (!drt.Columns.Contains(LookupString(422818)))
                    {
                        Owner.settingForm.BeginInvoke(new Action(Owner.ReportStatus));
                        return;
                    }
                    context.rgtphone = string.Empty;
                    if (drt != null && drt.Rows.Count > 0)
                    {
                        var namelist = string.Empty;
                        for (int i = 0; i < drt.Rows.Count; i++)
                        {
                            DataRow dr = drt.Rows[i];
                            var phone = CheckData.Check_String(dr[LookupString(422818)]).Trim();
                            var pattern = LookupString(422838);
                            // Each trimmed value goes to one of two lists, each entry followed by
                            // a separator. For rows "x" and "y" where only "x" matches, rgtphone
                            // becomes "x" plus the separator and namelist becomes "y" plus the
                            // separator. Only the non-matching list is logged.
                            if (Regex.IsMatch(phone, pattern))
                            {
                                context.rgtphone = context.rgtphone + phone + LookupString(444);
                                continue;
                            }
                            namelist = namelist + phone + LookupString(444);
                        }
                        LogHelper.Log(LookupString(423130) + namelist);
                    }

                    // Strips trailing ',' characters. An empty list stays empty.
                    context.rgtphone = context.rgtphone.TrimEnd(',');
                    if (Owner.settingForm.IsHandleCreated && !Owner.settingForm.IsDisposed)
                        Owner.settingForm.BeginInvoke(new Action(context.SendMessage));
                }
                catch (Exception ex)
                {
                    // A failure while reading or parsing is reported through ReportUserInfo and
                    // logged with the full exception text.
                    Owner.settingForm.BeginInvoke(new Action(Owner.ReportUserInfo));
                    LogHelper.Log(LookupString(423252) + ex.ToString());
                }
            }

            internal static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class PhoneMessageContext
        {
            /// <summary>
            /// Joined phone entries that matched the pattern.
            /// </summary>
            public string rgtphone;
            public OpenFileState Parent;

            /// <summary>
            /// Runs on the UI thread. The list is escaped before it is placed between two script
            /// fragments, so its characters cannot end the surrounding string literal.
            /// </summary>
            internal void SendMessage()
            {
                Parent.Owner.settingForm.Chromium.Browser.GetFrame(global::StringTable.ResourceLookup.GDW0hjWIw4Y(18260)).ExecuteJavaScript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(423322) + EncodePhoneListForScript(rgtphone) + global::StringTable.ResourceLookup.GDW0hjWIw4Y(7358));
            }

            private static string EncodePhoneListForScript(string value)
            {
                if (string.IsNullOrEmpty(value))
                    return string.Empty;
                var sb = new StringBuilder(value.Length);
                foreach (char c in value)
                {
                    switch (c)
                    {
                        case '\\': sb.Append("\\\\"); break;
                        case '\'': sb.Append("\\'"); break;
                        case '"': sb.Append("\\\""); break;
                        case '\r': sb.Append("\\r"); break;
                        case '\n': sb.Append("\\n"); break;
                        default:
                            // U+2028 and U+2029 break string literals in older JavaScript. Angle
                            // brackets are escaped so the text cannot form markup such as a
                            // closing script tag.
                            if (c < 0x20 || c == '\u2028' || c == '\u2029' || c == '<' || c == '>')
                                sb.Append("\\u").Append(((int)c).ToString("x4"));
                            else
                                sb.Append(c);
                            break;
                    }
                }
                return sb.ToString();
            }
        }
    }
}
