/*
 * Fetches knowledge data from the server, exports it to an Excel file and reports the outcome to
 * the settings page's embedded browser. The request's JSON reply is turned into a KnowledgeContent
 * object, and its question list and type list are copied into two DataTables. Both tables go into
 * one DataSet, which NPOIHelper writes to the chosen file. The success flag and the parsed data
 * are captured by a callback queued on the settings form's UI thread, where they choose which
 * script strings run in the browser.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Chromium;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using System.Windows.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsKnowledgeObject : JSObject
    {

        /// <summary>
        /// The filename is passed unchanged to the export helper as the target path. Exceptions are
        /// logged and swallowed, so the caller learns of the outcome only through the scripts run
        /// in the page.
        /// </summary>
        public void createExcel(string filename)
        {
            try
            {
                // The query carries action=gettype, while the URL carries the account id and the
                // current tick count, so each call builds a different URL.
                Dictionary<string, string> querys = new Dictionary<string, string>();
                querys.Add("action", "gettype");
                string url = Config.ServerURL + "interface/Knowledge.ashx?a=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
                string response = RequestCommon.HttpGetData(url, "Gbk", querys);

                // These are declared outside the parsing branch because the UI callback below
                // reads them after the parsing has finished.
                bool success = false;
                Newtonsoft.Json.Linq.JObject json = null;
                Code.Models.KnowledgeContent data = null;
                // An empty response skips parsing and leaves success false, so the failure script
                // runs.
                if (string.Compare(response, "") != 0)
                {
                    json = Newtonsoft.Json.JsonConvert.DeserializeObject(response) as Newtonsoft.Json.Linq.JObject;
                    // Once this check passes, success is true even when the data field is missing;
                    // only the export result below can set it back to false.
                    if (!CheckData.Check_Bool(json["ret"]))
                    {
                        success = true;
                        if (json["data"] != null)
                        {
                            data = Newtonsoft.Json.JsonConvert.DeserializeObject<Code.Models.KnowledgeContent>(json["data"].ToString());
                            if (data != null)
                            {
                                // The first table gets one column per KnowledgeQuestion field, and
                                // the column order listed here fixes the column order of the
                                // sheet's data.
                                DataTable dt1 = new DataTable("sheet1");
                                dt1.Columns.AddRange(new DataColumn[] {
                                    new DataColumn("id"),
                                    new DataColumn("typeid"),
                                    new DataColumn("question"),
                                    new DataColumn("answer"),
                                    new DataColumn("question1"),
                                    new DataColumn("question2"),
                                    new DataColumn("question3"),
                                    new DataColumn("question4"),
                                    new DataColumn("question5"),
                                    new DataColumn("question6"),
                                    new DataColumn("question7"),
                                    new DataColumn("question8"),
                                    new DataColumn("question9"),
                                    new DataColumn("span"),
                                    new DataColumn("contenttype"),
                                    new DataColumn("contentlink"),
                                    new DataColumn("coverimage"),
                                    new DataColumn("summary"),
                                });
                                int iRow = 0;
                                // A null question list leaves the first table with its columns but
                                // no rows; the export still goes ahead.
                                if (data.KnowledgeQuestionList != null)
                                {
                                    foreach (var item in data.KnowledgeQuestionList)
                                    {
                                        DataRow dr = dt1.NewRow();
                                        dr["id"] = item.id;
                                        dr["typeid"] = item.typeid;
                                        dr["question"] = item.question;
                                        dr["answer"] = item.answer;
                                        dr["question1"] = item.question1;
                                        dr["question2"] = item.question2;
                                        dr["question3"] = item.question3;
                                        dr["question4"] = item.question4;
                                        dr["question5"] = item.question5;
                                        dr["question6"] = item.question6;
                                        dr["question7"] = item.question7;
                                        dr["question8"] = item.question8;
                                        dr["question9"] = item.question9;
                                        dr["span"] = item.span;
                                        dr["contenttype"] = item.contenttype;
                                        dr["contentlink"] = item.contentlink;
                                        dr["coverimage"] = item.coverimage;
                                        dr["summary"] = item.summary;

                                        dt1.Rows.Add(dr);

                                        iRow++;
                                    }
                                }

                                iRow = 0;
                                // The second table holds the type list as id and name pairs.
                                DataTable dt2 = new DataTable("sheet2");
                                dt2.Columns.AddRange(new DataColumn[] {
                                    new DataColumn("id"),
                                    new DataColumn("name"),
                                });
                                if (data.KnowledgeTypeList != null)
                                {
                                    foreach (var item in data.KnowledgeTypeList)
                                    {
                                        DataRow dr = dt2.NewRow();
                                        dr["id"] = item.id;
                                        dr["name"] = item.name;
                                        dt2.Rows.Add(dr);

                                        iRow++;
                                    }
                                }

                                // The question table is added before the type table, which fixes
                                // their order inside the DataSet.
                                DataSet ds = new DataSet();
                                ds.Tables.Add(dt1);
                                ds.Tables.Add(dt2);

                                // The helper's boolean result replaces the earlier true, so a
                                // failed write is reported as a failure.
                                bool rs = NPOIHelper.DataSetToExcel(ds, filename);
                                success = rs;
                            }
                        }
                    }
                }

                // BeginInvoke needs a window handle. If the form has no handle yet or is already
                // disposed, the method returns without running any script.
                if (!settingsForm.IsHandleCreated || settingsForm.IsDisposed)
                {
                    return;
                }
                // The lambda is queued on the form's UI thread and not awaited, so it reads the
                // captured success and data values later.
                settingsForm.BeginInvoke(new Action(() =>
                {
                    if (success)
                    {
                        // On success, a script is first run in the frame looked up by id. A second
                        // script is then built from a prefix, a handler string and a suffix; the
                        // handler is the session tag when data is null and the default handler
                        // otherwise.
                        settingsForm.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(LookupString(435944));
                        if (data == null)
                        {
                            ExecuteScript(settingsForm.Chromium, LookupString(135962) + GetSessionTag() + LookupString(7358));
                        }
                        else
                        {
                            ExecuteScript(settingsForm.Chromium, LookupString(135962) + GetDefaultHandler() + LookupString(7358));
                        }
                    }
                    else
                    {
                        // The failure script uses the same suffix as the success script, but a
                        // different prefix and the alternate handler.
                        ExecuteScript(settingsForm.Chromium, LookupString(40680) + GetAlternateHandler() + LookupString(7358));
                    }
                }));
            }
            catch (Exception e)
            {
                // This also catches the case where the response is not a JSON object, because json
                // is then null and indexing it throws. In that case no script runs.
                LogHelper.Log("Knowledge.cs requestKnowledgeData" + e.ToString());
            }
        }

        /// <summary>
        /// Resolves a numeric id to its text through StringTable.ResourceLookup.
        /// </summary>
        private static string LookupString(int id)
        {
            return global::StringTable.ResourceLookup.GetString(id);
        }

        /// <summary>
        /// Delegates to AppContextProvider.RuntimeHelper, and is used only when the parsed data is
        /// null.
        /// </summary>
        private static string GetSessionTag()
        {
            return AppContextProvider.RuntimeHelper.GetSessionTag();
        }
    }
}
