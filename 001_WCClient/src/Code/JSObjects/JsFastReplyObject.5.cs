/*
 * Reads a replay spreadsheet chosen by isource and normalises it into two tables. The first,
 * dtDataImport, holds degree/name/index/age rows; the second, dtWC, holds per-item reply rows. It
 * checks that both tables are non-empty and carry the required columns, serialises them into a
 * compact JSON object with arrays "p" and "o", and posts it with imode and kind to the quickreply
 * endpoint. Each early exit calls a different Owner.ExecuteScript* method through
 * CommonHelper.Invoke on the webView. On a successful server reply the browser frame is reloaded.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using WCClient.Code.DS;
using WCClient.Code.Print;
using System.Linq;

namespace WCClient.Code.JSObjects
{
    public partial class JsFastReplyObject : Chromium.WebBrowser.JSObject
    {
        private sealed partial class ReplayImportTask
        {
            /// <summary>
            /// Runs the whole import: loads sheets, validates them, builds the payload, posts it
            /// and reacts to the reply. Any exception not caught inside is reported through
            /// ExecuteScriptSix and written to the log.
            /// </summary>
            internal void ImportAndSubmit()
            {
                try
                {
                    // These stay null until a source branch fills them, so the shared validation
                    // below also catches sheets that could not be read.
                    DataTable dtWC = null;
                    DataTable dtDataImport = null;
                    DS.DataImportReplay ds = null;
                    if (isource == 0)
                    {
                        // Sources 0 and 1 read the two sheets as they are, so the workbook itself
                        // must already contain the columns checked further down.
                        dtWC = (DataTable)Helper.InputExcel(filename, "微超报表");
                        dtDataImport = (DataTable)Helper.InputExcel(filename, "数据导入");

                    }
                    else if (isource == 1)
                    {
                        dtWC = (DataTable)Helper.InputExcel(filename, "微超报表");
                        dtDataImport = (DataTable)Helper.InputExcel(filename, "数据导入");

                    }
                    else if (isource == 2)
                    {
                        DataTable dtReplay = (DataTable)Helper.InputExcel(filename, "数据回复");

                        // A missing or empty reply sheet stops the import before anything is
                        // posted.
                        if (dtReplay == null || dtReplay.Rows.Count == 0)
                        {
                            CommonHelper.Invoke(this.Owner.webView, new Action(this.Owner.ExecuteScriptOne));
                            return;
                        }
                        ds = new DS.DataImportReplay();
                        int item = 0;
                        string lastSID = string.Empty;
                        int degree = 0;
                        string tip = string.Empty;
                        int age = 0;
                        foreach (DataRow dr in dtReplay.Rows)
                        {
                            DataRow row;
                            // Each row's degree, 退款商品, tip and 数据承载码 values are converted
                            // directly, so a non-numeric degree or item throws and ends in the
                            // outer catch.
                            degree = Convert.ToInt32(dr["degree"]);
                            item = Convert.ToInt32(dr["退款商品"]);
                            tip = Convert.ToString(dr["tip"]);
                            lastSID = Convert.ToString(dr["数据承载码"]);
                            // The age column is optional; when it is absent, age stays 0 for every
                            // row.
                            bool haveAge = dtReplay.Columns.IndexOf("索取龄") > -1;
                            if (haveAge)
                            {
                                age = Convert.ToInt32(dr["索取龄"]);
                            }

                            // Rows with item -1 or a blank code become detail rows instead of
                            // reply rows. For example, item -1, degree 3 and tip "x" give a detail
                            // row with degree 3, name "x" and index 0.
                            if (item == -1 || string.IsNullOrEmpty(lastSID))
                            {
                                row = ds.DataImportDetails.NewRow();
                                row["degree"] = degree;
                                row["name"] = tip;
                                row["index"] = item == -1 ? 0 : item;
                                row["age"] = age;
                                ds.DataImportDetails.Rows.Add(row);
                                continue;
                            }

                            // Codes are stored upper-cased, so lowercase input matches the same
                            // code.
                            lastSID = lastSID.ToUpper();
                            row = ds.DataImportReplays.NewRow();
                            row["item"] = item;
                            row["tip"] = tip;
                            row["sid"] = lastSID;
                            row["age"] = age;
                            row["num"] = string.Empty;
                            ds.DataImportReplays.Rows.Add(row);
                        }

                        // Copying the typed tables into dtWC and dtDataImport lets the shared
                        // validation and serialisation below handle sources 2 and 3 exactly like
                        // the sheet-based sources.
                        dtWC = ds.DataImportReplays.Copy();
                        dtDataImport = ds.DataImportDetails.Copy();
                    }
                    else if (isource == 3)
                    {
                        // If this sheet is missing, dtMagic.Rows throws inside the try below and
                        // is reported through ExecuteScriptTwo.
                        DataTable dtMagic = (DataTable)Helper.InputExcel(filename, "魔术回复");
                        int item = 0;
                        string status = string.Empty;
                        string sid = string.Empty;
                        string tip = string.Empty;
                        try
                        {
                            ds = new DS.DataImportReplay();
                            foreach (DataRow dr in dtMagic.Rows)
                            {
                                DataRow row1;
                                item = Convert.ToInt32(dr["退款商品"]);
                                status = Convert.ToString(dr["状态"]);
                                tip = Convert.ToString(dr["备注"]);
                                sid = Convert.ToString(dr["数据承载码"]);
                                // Only the first row per 退款商品 value adds a detail row, so
                                // duplicates do not add more. Two rows with item 5 give one detail
                                // row, degree 5, named after the first row's 状态.
                                if (ds.DataImportDetails.FindBydegree(item) == null)
                                {
                                    row1 = ds.DataImportDetails.NewRow();
                                    row1["degree"] = item;
                                    row1["name"] = status;
                                    row1["index"] = 0;
                                    row1["age"] = 0;
                                    ds.DataImportDetails.Rows.Add(row1);
                                }
                                sid = sid.ToUpper();
                                row1 = ds.DataImportReplays.NewRow();
                                row1["item"] = item;
                                row1["tip"] = tip;
                                row1["sid"] = sid;
                                row1["age"] = 0;
                                row1["num"] = string.Empty;
                                ds.DataImportReplays.Rows.Add(row1);
                            }
                            // Every magic row still becomes a reply row, with age 0 and an empty
                            // num.
                            dtWC = ds.DataImportReplays.Copy();
                            dtDataImport = ds.DataImportDetails.Copy();
                        }
                        catch
                        {
                            // Any conversion or table error in this branch ends the import here,
                            // so the generic handler at the end is not reached.
                            CommonHelper.Invoke(this.Owner.webView, new Action(this.Owner.ExecuteScriptTwo));
                            return;
                        }

                    }
                    else
                    {
                        // An unknown isource value returns silently, with no script call and no
                        // upload.
                        return;
                    }

                    // Both tables must hold rows; otherwise ExecuteScriptThree is shown and
                    // nothing is sent.
                    if (dtDataImport == null || dtDataImport.Rows.Count == 0 || dtWC == null || dtWC.Rows.Count == 0)
                    {
                        CommonHelper.Invoke(this.Owner.webView, new Action(this.Owner.ExecuteScriptThree));
                        return;
                    }

                    // The serialisation below reads these four columns by name, so a missing
                    // column is reported through ExecuteScriptFour instead of failing mid-loop.
                    if (!dtDataImport.Columns.Contains("degree") || !dtDataImport.Columns.Contains("name") || !dtDataImport.Columns.Contains("index") ||
                        !dtDataImport.Columns.Contains("age"))
                    {
                        CommonHelper.Invoke(this.Owner.webView, new Action(this.Owner.ExecuteScriptFour));
                        return;
                    }

                    // All six reply columns must exist for the same reason; their absence is
                    // reported through ExecuteScriptFive.
                    if (!(dtWC.Columns.Contains("degree") && dtWC.Columns.Contains("item") && dtWC.Columns.Contains("tip") &&
                         dtWC.Columns.Contains("sid") && dtWC.Columns.Contains("num") && dtWC.Columns.Contains("age")))
                    {
                        CommonHelper.Invoke(this.Owner.webView, new Action(this.Owner.ExecuteScriptFive));
                        return;
                    }

                    JObject objPTable = new JObject();
                    JArray PArray = new JArray();
                    if (dtDataImport != null && dtDataImport.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtDataImport.Rows)
                        {
                            JObject p = new JObject();
                            // Numeric fields are converted to int and name is trimmed, so each "p"
                            // entry has a fixed shape.
                            p.Add("degree", Convert.ToInt32(dr["degree"]));
                            p.Add("name", Convert.ToString(dr["name"]).Trim());
                            p.Add("index", Convert.ToInt32(dr["index"]));
                            p.Add("age", Convert.ToInt32(dr["age"]));
                            PArray.Add(p);
                        }
                    }
                    objPTable.Add("p", PArray);

                    JArray OArray = new JArray();
                    if (dtWC != null && dtWC.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtWC.Rows)
                        {
                            JObject o = new JObject();

                            o.Add("degree", Convert.ToInt32(dr["degree"]));
                            o.Add("item", Convert.ToInt32(dr["item"]));
                            // Tip and sid are trimmed, but num is sent exactly as stored.
                            o.Add("tip", Convert.ToString(dr["tip"]).Trim());
                            o.Add("sid", Convert.ToString(dr["sid"]).Trim());
                            o.Add("num", Convert.ToString(dr["num"]));
                            o.Add("age", Convert.ToInt32(dr["age"]));

                            // The four optional columns are added to an entry only when the sheet
                            // has them, so entries from different sources can carry different
                            // keys.
                            if (dtWC.Columns.Contains("退款数量"))
                            {
                                o.Add("退款数量", Convert.ToString(dr["退款数量"]).Trim());
                            }
                            if (dtWC.Columns.Contains("是否退款"))
                            {
                                o.Add("是否退款", Convert.ToString(dr["是否退款"]).Trim());
                            }
                            if (dtWC.Columns.Contains("商品序号"))
                            {
                                o.Add("商品序号", Convert.ToString(dr["商品序号"]).Trim());
                            }
                            if (dtWC.Columns.Contains("索取度"))
                            {
                                o.Add("索取度", Convert.ToString(dr["索取度"]).Trim());
                            }

                            OArray.Add(o);
                        }
                    }
                    objPTable.Add("o", OArray);

                    Dictionary<string, string> di = new Dictionary<string, string>();
                    // The payload is serialised without indentation as one string under "juan",
                    // with mode and kind sent as text.
                    di.Add("juan", objPTable.ToString(Newtonsoft.Json.Formatting.None));
                    di.Add("mode", imode.ToString());
                    di.Add("kind", kind.ToString());
                    // The current tick count is appended so that each request URL differs from the
                    // previous one.
                    string postURL = string.Concat(Config.ServerURL, "SUpload.ashx?action=quickreply&account=", Config.AccountID, "&time=", DateTime.Now.Ticks);
                    string checkData = RequestCommon.HttpGetData(postURL, "data", di);

                    bool success = false;
                    JObject result = null;
                    // A reply that starts with JsonBase.ERR_CODE is treated as failure without
                    // parsing. Any other reply is parsed as JSON, and success means its "code"
                    // field is false.
                    if (checkData.IndexOf(JsonBase.ERR_CODE) != 0)
                    {
                        result = JsonConvert.DeserializeObject(checkData) as JObject;
                        if (!(bool)result[@"code"])
                        {
                            success = true;
                        }
                    }

                    // The reload is only scheduled while the webView exists and is not disposed; a
                    // failed upload leaves the page as it is.
                    if (this.Owner.webView != null && !this.Owner.webView.IsDisposed)
                    {
                        CommonHelper.Invoke(this.Owner.webView, new Action(() => {
                            //成功刷新界面订单
                            if (success)
                            {
                                // Reloading the named frame makes the page show the replies that
                                // were just submitted.
                                this.Owner.webView.GetBrowser().GetFrame(Globals.FrameName).ExecuteJavaScriptAsync("window.location.reload();");
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown through ExecuteScriptSix and logged with the full
                    // exception text for diagnosis.
                    CommonHelper.Invoke(this.Owner.webView, new Action(this.Owner.ExecuteScriptSix));
                    LogHelper.WriteLog("后台批量快捷回复[dtDataImport、dtWC]错误: " + ex.ToString());
                }
            }
        }
    }
}
