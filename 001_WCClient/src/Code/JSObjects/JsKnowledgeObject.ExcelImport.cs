/*
 * Reads a workbook's "提问" and "答案" sheets into DataTables, checks that both have rows and carry
 * the required columns, and turns the rows into a JSON payload that is posted to the server. When
 * a check fails, one of three Owner script methods is queued on the settings form's thread and the
 * import stops. The server reply sets a ScriptRunner's success flag, and RunScript is then queued
 * with BeginInvoke. Any exception is logged, not rethrown.
 */
using System;
using System.Web;
using WCClient.Code.Common;
using System.Windows.Forms;
using WCClient.Properties;
using Chromium.Event;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;

namespace WCClient.Code.JSObjects
{
    public partial class JsKnowledgeObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// Pairs a workbook path with the owning JsKnowledgeObject, whose settingsForm receives
        /// every result.
        /// </summary>
        private sealed class OpenFileRequest
        {
            public string filename;
            public JsKnowledgeObject Owner;

            /// <summary>
            /// Reads both sheets and waits for the HTTP reply. UI work is handed to the form with
            /// BeginInvoke instead of being done here.
            /// </summary>
            internal void ImportKnowledgeData()
            {
                try
                {
                    ScriptRunner runner = new ScriptRunner();
                    // The runner keeps a link back to this request as State.
                    runner.State = this;
                    DataTable dt = null;
                    DataTable dd = null;
                    dt = NPOIHelper.ReadToDataTable(filename, "提问");
                    dd = NPOIHelper.ReadToDataTable(filename, "答案");
                    // A missing or empty sheet stops the import before any column is checked.
                    if (dd == null || dd.Rows.Count <= 0 || dt == null || dt.Rows.Count <= 0)
                    {
                        Owner.settingsForm.BeginInvoke(new Action(Owner.ExecuteMainFrameScriptOne));
                        return;
                    }
                    // The answer sheet needs both "问题" and "回复", or the second script is queued.
                    if (!dd.Columns.Contains("问题") || !dd.Columns.Contains("回复"))
                    {
                        Owner.settingsForm.BeginInvoke(new Action(Owner.ExecuteMainFrameScriptTwo));
                        return;
                    }
                    // The question sheet needs four named columns plus the one named by resource
                    // 24204, which is also read as a number below.
                    if (!dt.Columns.Contains("问题") || !dt.Columns.Contains("关键词") || !dt.Columns.Contains("回复类型")
                        || !dt.Columns.Contains("语义|模糊") || !dt.Columns.Contains(GetResourceString(24204)))
                    {
                        Owner.settingsForm.BeginInvoke(new Action(Owner.ExecuteMainFrameScriptThree));
                        return;
                    }
                    JObject msgJson = new JObject();
                    JArray sysListJson = new JArray();
                    if (dd != null && dd.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dd.Rows)
                        {
                            // Answer rows whose "回复" is empty after Check_String are dropped. For
                            // example, 5 rows with 2 blank replies give 3 entries.
                            if (string.IsNullOrEmpty(CheckData.Check_String(dr["回复"])))
                            {
                                continue;
                            }
                            JObject sysJson = new JObject();
                            // "问题" is added as an integer and the reply is URL-encoded, the same
                            // handling that AddNumber and AddText use.
                            sysJson.Add("问题", CheckData.Check_Int(dr["问题"]));
                            sysJson.Add("回复", HttpUtility.UrlEncode(CheckData.Check_String(dr["回复"])));
                            sysListJson.Add(sysJson);
                        }
                    }
                    msgJson.Add("msgnamelist", sysListJson);
                    JArray defListJson = new JArray();
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Only question rows with a non-empty "回复类型" are sent.
                            if (!string.IsNullOrEmpty(CheckData.Check_String(dr["回复类型"])))
                            {
                                JObject defJson = new JObject();
                                // JSON keys are the sheet's column headers. Columns not checked
                                // above must still exist, or the row indexer throws an
                                // ArgumentException into the catch.
                                AddNumber(defJson, dr, "问题");
                                AddNumber(defJson, dr, "关键词");
                                AddText(defJson, dr, "回复类型");
                                AddText(defJson, dr, "语义|模糊");
                                AddText(defJson, dr, GetResourceString(333808));
                                AddText(defJson, dr, GetResourceString(333830));
                                AddText(defJson, dr, GetResourceString(333852));
                                AddText(defJson, dr, GetResourceString(333874));
                                AddText(defJson, dr, GetResourceString(333896));
                                AddText(defJson, dr, GetResourceString(333918));
                                AddText(defJson, dr, GetResourceString(333940));
                                AddText(defJson, dr, GetResourceString(333962));
                                AddText(defJson, dr, GetResourceString(333984));
                                AddNumber(defJson, dr, GetResourceString(14968));
                                AddNumber(defJson, dr, GetResourceString(24204));
                                AddText(defJson, dr, GetResourceString(334022));
                                AddText(defJson, dr, GetResourceString(334048));
                                AddText(defJson, dr, GetResourceString(334072));
                                defListJson.Add(defJson);
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    msgJson.Add("entrydetaillit", defListJson);
                    Dictionary<string, string> post = new Dictionary<string, string>();
                    // The whole payload is serialized compactly into one form field, next to
                    // operationType "2".
                    post.Add("qstData", msgJson.ToString(Newtonsoft.Json.Formatting.None));
                    post.Add("operationType", "2");

                    // The URL is built from the server base, a resource path, the account id, and
                    // "&t=" with the current ticks, so each request's URL differs.
                    string url = string.Concat(Config.ServerURL, GetResourceString(68232), Config.AccountID, "&t=", DateTime.Now.Ticks);
                    //提交信息到服务端
                    string result = RequestCommon.HttpGetData(url, "POST", post);

                    // success becomes true only if the reply differs from resource 25788 and the
                    // value under key 25814 reads false through Check_Bool.
                    runner.success = false;
                    JObject resultJson = null;
                    if (string.Compare(GetResourceString(25788), result) != 0)
                    {
                        // If the reply deserializes to anything other than a JObject, resultJson
                        // is null and the indexing below throws into the catch.
                        resultJson = JsonConvert.DeserializeObject(result) as JObject;
                        if (!CheckData.Check_Bool(resultJson[GetResourceString(25814)]))
                        {
                            runner.success = true;
                        }
                    }
                    // BeginInvoke needs a created, undisposed handle. If the form is gone, the
                    // result is dropped silently.
                    if (!Owner.settingsForm.IsHandleCreated || Owner.settingsForm.IsDisposed)
                    {
                        return;
                    }
                    // RunScript runs later on the form's thread and reads the success flag set
                    // above.
                    Owner.settingsForm.BeginInvoke(new Action(runner.RunScript));
                }
                catch (Exception ex)
                {
                    // Failures in reading, validating, posting or parsing all end here, and no
                    // runner script is queued.
                    LogHelper.Log("OpenUpload exception: " + ex.ToString());
                }
            }

            /// <summary>
            /// Stores the cell through Check_Int under the column's own name.
            /// </summary>
            private static void AddNumber(JObject json, DataRow row, string column)
            {
                json.Add(column, CheckData.Check_Int(row[column]));
            }

            /// <summary>
            /// Applies Check_String and then UrlEncode, so text reaches the JSON encoded.
            /// </summary>
            private static void AddText(JObject json, DataRow row, string column)
            {
                json.Add(column, HttpUtility.UrlEncode(CheckData.Check_String(row[column])));
            }

            /// <summary>
            /// Forwards the id to ResourceLookup.GDW0hjWIw4Y. Column names, the URL path and the
            /// reply keys all come from here.
            /// </summary>
            private static string GetResourceString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class ScriptRunner
        {
            /// <summary>
            /// Set by ImportKnowledgeData before RunScript is queued.
            /// </summary>
            public bool success;
            public OpenFileRequest State;
        }
    }
}
