/*
 * Fetches a fans list from the HTTP API using filter values read from a JSON object, reshapes the
 * rows into a fixed six-column table, and saves it as an Excel file. hfg builds the request
 * parameters, turning time_range into start_date and end_date, then calls DoYinHttpRequest on
 * hff.q7dZ65lCxun. When the response code allows it, data.list becomes a DataTable, and each row
 * gets derived status, sex and time text before it is copied into the result.
 * NPOIHelper.PageSaveToXls writes the result to filename, the outcome goes into a bsm instance,
 * and its hfi method runs on the control's UI thread. Exceptions are logged and not rethrown.
 */
namespace WCClient.Code.JSObjects
{
    using Chromium.WebBrowser;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using WCClient.Code.Common;

    public partial class JsDouyinObject : JSObject
    {
        private sealed partial class bsl
        {
            internal void hfg()
            {
                // state holds the success flag and a reference back to this, so hfi can read both
                // when it runs later through Invoke.
                bsm state = new bsm();
                state.hfh = this;
                state.success = false;
                try
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    // All five keys must exist in obj, because a missing key makes the indexer
                    // return null and ToString throw, which lands in the catch and skips both the
                    // export and the callback.
                    dict.Add("type", obj["type"].ToString());
                    dict.Add("page", obj["page"].ToString());
                    dict.Add("status", obj["status"].ToString());
                    dict.Add("time_range", obj["time_range"].ToString());
                    dict.Add("nickname", obj["nickname"].ToString());
                    // An empty time_range sends no date filter, and the key stays in the request
                    // as an empty string.
                    if (!string.IsNullOrEmpty(dict["time_range"]))
                    {
                        string range = dict["time_range"];
                        DateTime time = DateTime.Now;
                        // Preset ranges end at 23:59:59 today, so if today is the 15th, "7" gives
                        // a start on the 8th.
                        if (range == "7")
                        {
                            dict["start_date"] = time.AddDays(-7.0).ToString("yyyy-MM-dd");
                            dict["end_date"] = time.ToString("yyyy-MM-dd") + " 23:59:59";
                        }
                        else if (range == "week")
                        {
                            dict["start_date"] = time.AddDays(-7.0).ToString("yyyy-MM-dd");
                            dict["end_date"] = time.ToString("yyyy-MM-dd") + " 23:59:59";
                        }
                        else if (range == "30")
                        {
                            dict["start_date"] = time.AddDays(-30.0).ToString("yyyy-MM-dd");
                            dict["end_date"] = time.ToString("yyyy-MM-dd") + " 23:59:59";
                        }
                        else
                        {
                            // Any other value must have the form "start;end". Without a ';'
                            // parts[1] throws, and the exception is caught below. The end is moved
                            // one day later and has no time part.
                            string[] parts = dict["time_range"].Split(new char[] { ';' });
                            dict["start_date"] = CheckData.Check_DateTime(parts[0].Trim()).ToString("yyyy-MM-dd");
                            dict["end_date"] = CheckData.Check_DateTime(parts[1].Trim()).AddDays(1.0).ToString("yyyy-MM-dd");
                        }
                        // The raw range is dropped so that only the derived dates are sent.
                        dict.Remove("time_range");
                    }
                    string str = hff.q7dZ65lCxun.DoYinHttpRequest("/api/dy/fans_list", dict, "");
                    // An empty response skips parsing and saving but still reaches the UI callback
                    // with success false.
                    if (!string.IsNullOrEmpty(str))
                    {
                        obj = JsonConvert.DeserializeObject<JObject>(str);
                        // The export runs only when Check_Bool treats code as false; otherwise the
                        // raw response is logged.
                        if (!CheckData.Check_Bool(obj["code"]))
                        {
                            DataTable table = new DataTable();
                            // If data or list is missing, table stays empty and a file with only
                            // the headers is still written.
                            if ((obj["data"] != null) && (obj["data"]["list"] != null))
                            {
                                table = JsonConvert.DeserializeObject<DataTable>(CheckData.Check_String(obj["data"]["list"]));
                            }
                            // result fixes the column order, and ImportRow copies values by column
                            // name, so API fields outside these six are dropped.
                            DataTable result = new DataTable();
                            result.Columns.Add(new DataColumn("nickname", typeof(string)));
                            result.Columns.Add(new DataColumn("status", typeof(string)));
                            result.Columns.Add(new DataColumn("sort_time", typeof(DateTime)));
                            result.Columns.Add(new DataColumn("id", typeof(string)));
                            result.Columns.Add(new DataColumn("sex", typeof(string)));
                            result.Columns.Add(new DataColumn("time_range", typeof(string)));
                            if ((table != null) && (table.Rows.Count > 0))
                            {
                                // These names must not already exist in the API data, because
                                // adding a duplicate column name throws.
                                table.Columns.Add("time_range");
                                table.Columns.Add("status");
                                table.Columns.Add("sex");
                                for (int index = 0; index < table.Rows.Count; index++)
                                {
                                    DataRow row = table.Rows[index];
                                    // Status is "是" (yes) when either flag is positive, and "否"
                                    // (no) otherwise.
                                    if ((CheckData.Check_Int(row["is_follow"]) > 0) || (CheckData.Check_Int(row["is_fans"]) > 0))
                                    {
                                        row["status"] = "是";
                                    }
                                    else
                                    {
                                        row["status"] = "否";
                                    }
                                    // Gender 0 maps to "女" (female), and every other value maps to
                                    // "男" (male).
                                    if (CheckData.Check_Int(row["gender"]) == 0)
                                    {
                                        row["sex"] = "女";
                                    }
                                    else
                                    {
                                        row["sex"] = "男";
                                    }
                                    // Check_DateTime returning DateTime.MinValue marks a
                                    // create_time that is missing or unreadable.
                                    if (CheckData.Check_DateTime(row["create_time"]) == DateTime.MinValue)
                                    {
                                        row["time_range"] = null;
                                    }
                                    else
                                    {
                                        row["time_range"] = CheckData.Check_DateTime(row["create_time"]).ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    result.ImportRow(row);
                                }
                            }
                            // Maps each column name to the header text shown in the sheet.
                            Dictionary<string, string> styles = new Dictionary<string, string>();
                            styles.Add("nickname", "昵称");
                            styles.Add("status", "状态");
                            styles.Add("sort_time", "排序时间");
                            styles.Add("id", "ID");
                            styles.Add("sex", "性别");
                            styles.Add("time_range", "时间");
                            state.success = NPOIHelper.PageSaveToXls(filename, result, styles);
                        }
                        else
                        {
                            LogHelper.ToLog("SaveExcel:" + str);
                        }
                    }
                    // Invoke needs a live handle, so when the control is gone the result is
                    // dropped without a callback.
                    if (!hff.q7dZ65lCxun.IsHandleCreated || hff.q7dZ65lCxun.IsDisposed)
                    {
                        return;
                    }
                    hff.q7dZ65lCxun.Invoke(new Action(state.hfi));
                }
                catch (Exception ex)
                {
                    LogHelper.ToLog(":" + ex.ToString());
                }
            }
        }
    }
}
