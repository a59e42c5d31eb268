/*
 * Exports chat history to a spreadsheet file and reports back to the history form. Run fetches
 * rows through HistoryData and adds three derived columns to the returned DataTable. It fills
 * those columns row by row from fromType, relationType with its extra text, and a cached chatroom
 * entry. It then writes the table through NPOIHelper using a column-to-header map, and queues
 * result.dng on the form's thread. Any exception is logged and swallowed, and the form then gets
 * no callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Chromium;
using Chromium.WebBrowser;
using System.Windows.Forms;
using WCClient.Code.Models;
using WCClient.Code.Common;
using WCClient.Code.Data;

namespace WCClient.Code.JSObjects
{
    public partial class JsHistoryObject : JSObject
    {
        private sealed partial class ExportTask
        {
            /// <summary>
            /// Runs the whole export in one pass. The catch below covers the query, the row mapping
            /// and the file write, so a failure anywhere only produces a log line.
            /// </summary>
            internal void Run()
            {
                try
                {
                    // success stays false until it takes the return value of PageSaveToXls, so the
                    // result the form receives reports whether the file write succeeded.
                    ExportResult result = new ExportResult();
                    result.Task = this;
                    result.success = false;
                    result.data = null;

                    // begin, end, sql and order are this task's fields. The returned table is
                    // changed in place below and then exported.
                    result.data = new HistoryData().GetHistoryData(begin, end, sql, order, 60000, 0);

                    // Keys are data column names and values are their export headers.
                    // Dictionary.Add throws on a repeated key, so two ids that resolve to the same
                    // text would end the export in the catch. Pairs that use the same id on both
                    // sides keep the column name as the header.
                    Dictionary<string, string> rows = new Dictionary<string, string>();
                    rows.Add(LookupText(7618), LookupText(434528));
                    rows.Add(LookupText(7552), LookupText(434540));
                    rows.Add(LookupText(147464), LookupText(192590));
                    rows.Add(LookupText(434552), LookupText(192366));
                    rows.Add(LookupText(192710), LookupText(434580));
                    rows.Add(LookupText(434592), LookupText(434614));
                    rows.Add(LookupText(192904), LookupText(434626));
                    rows.Add(LookupText(192940), LookupText(434642));
                    rows.Add(LookupText(434658), LookupText(434696));
                    rows.Add(LookupText(15594), LookupText(15594));
                    rows.Add(LookupText(192614), LookupText(434712));
                    rows.Add(LookupText(193004), LookupText(193026));
                    rows.Add(LookupText(434724), LookupText(434744));
                    rows.Add(LookupText(15278), LookupText(434756));
                    rows.Add(LookupText(192674), LookupText(434766));
                    rows.Add(LookupText(15334), LookupText(434780));
                    rows.Add(LookupText(15398), LookupText(434792));
                    rows.Add(LookupText(15218), LookupText(434802));
                    rows.Add(LookupText(434814), LookupText(434844));
                    rows.Add(LookupText(409704), LookupText(434860));
                    rows.Add(LookupText(409640), LookupText(434876));
                    // This key is a literal because it must match the column added below and the
                    // cell written in the loop.
                    rows.Add("frdfetret56", LookupText(434918));
                    rows.Add(LookupText(14602), LookupText(434930));
                    rows.Add(LookupText(434942), LookupText(434958));
                    rows.Add(LookupText(434972), LookupText(434988));
                    rows.Add(LookupText(435002), LookupText(435034));
                    rows.Add(LookupText(435046), LookupText(435076));
                    rows.Add(LookupText(435092), LookupText(435118));
                    rows.Add(LookupText(435134), LookupText(435152));
                    rows.Add(LookupText(14926), LookupText(435164));
                    rows.Add(LookupText(435176), LookupText(435200));
                    rows.Add(LookupText(15016), LookupText(435220));
                    rows.Add(LookupText(435236), LookupText(435254));
                    rows.Add(LookupText(280578), LookupText(435270));
                    rows.Add(LookupText(435286), LookupText(435328));
                    rows.Add(LookupText(8346), LookupText(8346));
                    rows.Add(LookupText(69512), LookupText(69512));

                    // The three added columns match three keys in rows, which gives them headers
                    // in the file. Columns.Add throws if the table already has a column with that
                    // name.
                    result.data.Columns.Add(LookupText(435002));
                    result.data.Columns.Add(LookupText(434552));
                    result.data.Columns.Add("frdfetret56");

                    // With zero rows the loop is skipped, and the table is still written with its
                    // three added columns left empty.
                    if (result.data != null && result.data.Rows.Count > 0)
                    {
                        for (var i = 0; i < result.data.Rows.Count; i++)
                        {
                            DataRow row = result.data.Rows[i];
                            int fromType = CheckData.Check_Int(row["fromType"]);
                            int relationType = CheckData.Check_Int(row[LookupText(14878)]);
                            string extra = CheckData.Check_String(row[LookupText(41694)]);

                            // path keeps this looked-up default when fromType is outside 1 to 4.
                            // Those four cases replace it with fixed labels.
                            string path = LookupText(435344);
                            string path2 = string.Empty;
                            switch (fromType)
                            {
                                case 1:
                                    path = "已删好友";
                                    break;
                                case 2:
                                    path = "通讯录";
                                    break;
                                case 3:
                                    path = "群聊";
                                    break;
                                case 4:
                                    path = "陌生人";
                                    break;
                            }
                            row[LookupText(435002)] = path;

                            // Each relationType gets a label. Values outside 0 to 9 fall to
                            // default, which uses the same text as case 5.
                            switch (relationType)
                            {
                                case 0:
                                    path2 = LookupText(435460);
                                    break;
                                case 1:
                                    path2 = LookupText(435448);
                                    break;
                                case 2:
                                    path2 = LookupText(435436);
                                    break;
                                case 3:
                                    path2 = LookupText(8994);
                                    break;
                                case 4:
                                    path2 = LookupText(9004);
                                    break;
                                case 5:
                                    path2 = LookupText(435402);
                                    break;
                                case 6:
                                    path2 = LookupText(117668);
                                    break;
                                case 7:
                                    path2 = LookupText(418566);
                                    break;
                                case 8:
                                    path2 = LookupText(435422);
                                    break;
                                case 9:
                                    path2 = LookupText(435410);
                                    break;
                                default:
                                    path2 = LookupText(435402);
                                    break;
                            }
                            // Types 0 to 2 never carry the extra text. For example, relationType 4
                            // with extra "x" gives the case-4 label, then the separator text, then
                            // "x".
                            if (relationType > 2 && !string.IsNullOrEmpty(extra))
                            {
                                path2 = path2 + LookupText(168648) + extra;
                            }
                            row[LookupText(434552)] = path2;

                            // Only positive chatroomFrom ids are looked up. Zero, negative ids and
                            // cache misses leave the cell empty.
                            int chatroomFrom = CheckData.Check_Int(row["chatroomFrom"]);
                            if (chatroomFrom > 0)
                            {
                                // For chatroomFrom 12 the key is the looked-up prefix followed by
                                // "4dictionaryType_code12".
                                var chatroom = SettingCacheManager.GetCacheModel<DictionaryItem>(string.Concat(new object[] { LookupText(7942), 4, "dictionaryType_code", chatroomFrom }), "");

                                row["frdfetret56"] = (chatroom != null) ? chatroom.name : "";
                            }
                            else
                            {
                                row["frdfetret56"] = "";
                            }
                        }
                    }

                    // filename is a task field. rows decides which header each written column
                    // gets.
                    result.success = WCClient.Code.Common.NPOIHelper.PageSaveToXls(filename, result.data, rows);

                    // The form may have closed while the export ran, and BeginInvoke needs a live
                    // window handle. In that case the callback is skipped, but the file is already
                    // written.
                    if (!Owner.historyForm.IsHandleCreated || Owner.historyForm.IsDisposed)
                    {
                        return;
                    }
                    // BeginInvoke queues result.dng on the form's UI thread and returns without
                    // waiting, so Run can finish before the form handles the result.
                    Owner.historyForm.BeginInvoke(new Action(result.dng));
                }
                catch (Exception ex)
                {
                    // The full exception text goes into the log, because the form is never told
                    // about the failure.
                    LogHelper.Log("页面 save_history 失败！ex" + ex.ToString());
                }
            }

            /// <summary>
            /// Every numeric id used in this class is resolved here into a column name, header or
            /// label through StringTable.ResourceLookup.
            /// </summary>
            private static string LookupText(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class ExportResult
        {
            /// <summary>
            /// Holds the return value of PageSaveToXls. It is false if the write reported failure.
            /// </summary>
            public bool success;
            /// <summary>
            /// Holds the fetched table, including the three columns filled by Run.
            /// </summary>
            public DataTable data;
            /// <summary>
            /// Points back to the ExportTask that built this result, so result.dng can reach the
            /// task's state.
            /// </summary>
            public ExportTask Task;
        }
    }
}
