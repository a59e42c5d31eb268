/*
 * Exports a paged remote listing to a spreadsheet file. Execute asks the remote endpoint for one
 * page at a time, with a fresh access token for each request. It fills in operator nicknames,
 * media text and derived columns on each row, and copies the rows into one output table. When
 * paging ends, it saves that table to filename, sets the text of one page element and, if the save
 * worked, runs a script in the settings form's browser. Owner.isPending is set at the start; the
 * paging loop, the save and the final script all stop once it is false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;


namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : JSObject
    {
        private sealed partial class ExcelExportTask
        {
            internal void Execute()
            {
                // Setting this flag keeps the loop below running; if it turns false while pages
                // are being read, the loop ends and nothing is saved.
                Owner.isPending = true;

                var value1 = Convert.ToString(data[GetString(8346)]);

                // pageIndex counts from 1; it is turned into a zero-based row offset below, so
                // pageIndex 3 with pageSize 20 starts at row 40.
                var pageIndex = Convert.ToInt32(data[GetString(426030)]);

                var pageSize = Convert.ToInt32(data[GetString(122944)]);

                var value2 = Convert.ToString(data[GetString(24728)]);
                var value3 = Convert.ToString(data[GetString(427436)]);
                var value4 = Convert.ToString(data[GetString(440752)]);
                var value5 = Convert.ToString(data[GetString(95352)]);
                var value6 = Convert.ToString(data[GetString(950)]);
                var value7 = Convert.ToString(data[GetString(61068)]);
                var value8 = Convert.ToString(data[GetString(61106)]);
                var value9 = Convert.ToString(data[GetString(60918)]);
                var value10 = Convert.ToString(data[GetString(440770)]);
                var value11 = Convert.ToString(data[GetString(427410)]);
                var value12 = Convert.ToString(data[GetString(26562)]);
                var value13 = Convert.ToString(data[GetString(192856)]);
                var value14 = Convert.ToString(data[GetString(41170)]);

                var p = new JObject();

                // Row offset of the first page request; it is recomputed after each page.
                p[GetString(415760)] = (pageIndex - 1) * pageSize;
                p[GetString(2002)] = pageSize;
                p[GetString(8346)] = value1;
                p[GetString(24728)] = value2;
                p[GetString(427436)] = value3;
                p[GetString(440752)] = value4;
                // value5 was read under one key of data but is sent under the key that also names
                // the first output column.
                p[GetString(109780)] = value5;
                p[GetString(950)] = value6;
                p[GetString(61068)] = value7;
                p[GetString(61106)] = value8;
                p[GetString(60918)] = value9;
                p[GetString(440770)] = value10;
                p[GetString(427410)] = value11;
                p[GetString(26562)] = value12;
                p[GetString(192856)] = value13;
                p[GetString(41170)] = value14;

                var operators = OperatorCacheManager.GetOperators();

                // Output table with ten string columns; ImportRow later copies only the page
                // columns whose names match these.
                var dt = new DataTable();
                dt.Columns.Add(new DataColumn(GetString(109780), typeof(string)));
                dt.Columns.Add(new DataColumn(GetString(61118), typeof(string)));
                dt.Columns.Add(new DataColumn(GetString(440802), typeof(string)));
                dt.Columns.Add(new DataColumn(GetString(440830), typeof(string)));
                dt.Columns.Add(new DataColumn(GetString(192904), typeof(string)));
                dt.Columns.Add(new DataColumn(GetString(26586), typeof(string)));
                dt.Columns.Add(new DataColumn(GetString(440872), typeof(string)));
                dt.Columns.Add(new DataColumn(GetString(440908), typeof(string)));
                dt.Columns.Add(new DataColumn(GetString(427410), typeof(string)));
                dt.Columns.Add(new DataColumn(GetString(440940), typeof(string)));

                // Eight entries, indexed by a numeric column of each row; a value outside 0 to 7
                // throws IndexOutOfRangeException.
                var typeNames = new[]
                {
                    GetString(440968), GetString(440982), GetString(440996), GetString(441008),
                    GetString(441022), GetString(441042), GetString(441062), GetString(193368)
                };

                bool hasMore;

                do
                {
                    // Reset on each pass, so a rejected response, an empty payload or the page
                    // limit ends the loop after this pass.
                    hasMore = false;

                    // The token is fetched again for every page; a null token ends the whole
                    // export with no save and no page update.
                    var mptoken = SettingCacheManager.GetMPAccessToken(true);

                    if (mptoken == null)
                        return;

                    p[GetString(10740)] = Convert.ToString(mptoken.access_token);

                    var json_str = Owner.settingForm.WeChat_Token_HttpRequest(GetString(69154), p, "");

                    // A response equal to this fixed string skips the page, and since hasMore
                    // stays false the loop ends and the rows collected so far are saved.
                    if (string.Compare(GetString(25788), json_str) != 0)
                    {
                        var result = JsonConvert.DeserializeObject(json_str) as JObject;

                        // The form is checked only after a response arrives; if it is no longer
                        // usable, the export returns before any save.
                        if (!IsFormReady(Owner.settingForm) || IsFormDisposed(Owner.settingForm))
                            return;

                        if (result == null)
                            return;

                        // A false status flag ends the export without saving; one particular code
                        // also calls HandleInvalidSession first.
                        if (!Convert.ToBoolean(result[GetString(25814)]))
                        {
                            if (result[GetString(25832)].ToString() == GetString(25842))
                                HandleInvalidSession();

                            return;
                        }

                        // The data field holds JSON text, so it is parsed a second time to get the
                        // page payload.
                        var payload = JsonConvert.DeserializeObject(Convert.ToString(result[GetString(25868)])) as JObject;

                        if (payload != null)
                        {
                            var pageTable = JsonConvert.DeserializeObject<DataTable>(Convert.ToString(payload[GetString(10728)]));

                            if (pageTable != null && pageTable.Rows.Count > 0)
                            {
                                // These columns are added before the loop writes to them; their
                                // values start as DBNull, which string.Concat treats as empty
                                // text.
                                pageTable.Columns.Add(GetString(440940));
                                pageTable.Columns.Add(GetString(26586));
                                pageTable.Columns.Add(GetString(440872));
                                pageTable.Columns.Add(GetString(440830));
                                pageTable.Columns.Add(GetString(61118));
                                pageTable.Columns.Add(GetString(440802));

                                for (var i = 0; i < pageTable.Rows.Count; i++)
                                {
                                    var row = pageTable.Rows[i];

                                    // Each operator is checked against both id columns, so when
                                    // several operators share a sequence number the last one in
                                    // the list sets the nickname.
                                    foreach (var op in operators)
                                    {
                                        if (Convert.ToInt64(row[GetString(26562)]) == op.OperatorSeq)
                                            row[GetString(26586)] = op.WCNickName;

                                        if (Convert.ToInt64(row[GetString(192856)]) == op.OperatorSeq)
                                            row[GetString(440872)] = op.WCNickName;
                                    }

                                    if (Owner.mediaUrls != null)
                                    {
                                        var ids = Convert.ToString(row[GetString(439172)]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                        foreach (var item in Owner.mediaUrls)
                                        {
                                            for (var n = 0; n < ids.Length; n++)
                                            {
                                                // Every non-empty id in the row's comma-separated list
                                                // is parsed with Convert.ToInt32, so a non-numeric
                                                // entry throws FormatException. A match
                                                // appends the item's value plus a separator to the
                                                // row.
                                                if (Convert.ToInt32(ids[n]) == Convert.ToInt32(item[GetString(30548)]))
                                                    row[GetString(61118)] = string.Concat(row[GetString(61118)], item[GetString(158)], GetString(444));
                                            }
                                        }

                                        // Each match appended a value and a separator, so the text
                                        // is cut at its last comma: "x,y," becomes "x,y".
                                        var urls = Convert.ToString(row[GetString(61118)]);

                                        if (urls != null && urls != "")
                                            row[GetString(61118)] = urls.Substring(0, urls.LastIndexOf(','));
                                    }

                                    if (Owner.mediaItems != null)
                                    {
                                        // Item ids in this column are split on '|', unlike the
                                        // comma-separated media ids above.
                                        var ids = Convert.ToString(row[GetString(70162)]).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                                        foreach (var item in Owner.mediaItems)
                                        {
                                            for (var n = 0; n < ids.Length; n++)
                                            {
                                                if (Convert.ToInt32(ids[n]) == Convert.ToInt32(item[GetString(12752)]))
                                                    row[GetString(440802)] = string.Concat(row[GetString(440802)], item[GetString(158)], GetString(444));
                                            }
                                        }

                                        var items = Convert.ToString(row[GetString(440802)]);

                                        if (items != null && items != "")
                                            row[GetString(440802)] = items.Substring(0, items.LastIndexOf(','));
                                    }

                                    // The output column holds the two source columns joined with
                                    // no separator.
                                    row[GetString(440940)] = string.Concat(Convert.ToString(row[GetString(61068)]), Convert.ToString(row[GetString(61106)]));
                                    row[GetString(440830)] = typeNames[Convert.ToInt32(row[GetString(440770)])];

                                    dt.ImportRow(row);
                                }
                            }

                            // Example: total 45 and pageSize 20 give Math.Ceiling(2.25) = 3 pages.
                            var total = Convert.ToInt32(payload[GetString(415838)]);

                            var pagecount = (int)Math.Ceiling((double)total / (double)pageSize);

                            pageIndex++;

                            p[GetString(415760)] = (pageIndex - 1) * pageSize;

                            // The loop goes on only while the next page exists and pageIndex is
                            // below 11; from pageIndex 1, at most ten pages are read.
                            if (pageIndex <= pagecount && pageIndex < 11)
                                hasMore = true;
                        }
                    }

                    // The one-second pause comes after every pass, the last one included.
                    Thread.Sleep(1000);
                }
                while (hasMore && Owner.isPending);

                var saved = false;

                // Pairs each of the ten output column names with a second string, which is passed
                // with the table to PageSaveToXls.
                var rep = new Dictionary<string, string>();
                rep.Add(GetString(109780), GetString(441076));
                rep.Add(GetString(61118), GetString(441088));
                rep.Add(GetString(440802), GetString(441100));
                rep.Add(GetString(440830), GetString(441112));
                rep.Add(GetString(192904), GetString(441120));
                rep.Add(GetString(26586), GetString(441132));
                rep.Add(GetString(440872), GetString(441144));
                rep.Add(GetString(440908), GetString(441160));
                rep.Add(GetString(427410), GetString(441172));
                rep.Add(GetString(440940), GetString(441188));

                // saved stays false when no rows were collected or the flag was cleared.
                if (dt != null && dt.Rows.Count > 0 && Owner.isPending)
                    saved = NPOIHelper.PageSaveToXls(filename, dt, rep);

                // This runs whenever the loop ends normally, whether or not anything was saved.
                SetElementText(GetElement(GetDocument(GetBrowser(Owner.settingForm)), GetString(18260)), GetString(441196));

                // Both operands are bool, so & gives the same result as &&; the script runs only
                // after a save while the flag is still set.
                if (!(Owner.isPending & saved))
                    return;

                // The script text is built from three parts, with the value of GetScriptArgument
                // in the middle.
                ExecuteScript(GetBrowser(Owner.settingForm), string.Concat(GetString(135962), GetScriptArgument(), GetString(7358)));
            }
        }
    }
}
