/*
 * Handles calls from a page hosted in a Chromium browser, and writes work-order data to Excel
 * files with NPOI. The two click handlers take their input from V8 call arguments and return early
 * on bad or empty input before passing further work to ThreadInvoke. Any exception in them is
 * logged through LogHelper rather than sent back to the page. exportexcel converts three lists
 * into DataTables and writes each one as its own run of sheets in a single workbook, stopping
 * early whenever the xHN0NrDpeiP field is set. It reports failure only through a false result and
 * the ref error message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using ChromeUI.Page;

using Chromium;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsWorkOrderLeftObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// Reads a numeric id from the first call argument, and a zero or negative id ends the call
        /// with nothing done. Any exception raised along the way is caught and logged below, so the
        /// page gets no error back.
        /// </summary>
        private void btn_cancelOrder_click(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                long id = e.Arguments[0].ToString().ToInt64();
                if (id <= 0)
                {
                    return;
                }

                ThreadInvoke(() =>
                {

                });
            }
            catch (Exception ex)
            {
                LogHelper.Log("btn_cancelOrder_click -> Exception=" + ex.ToString());
            }
        }
        /// <summary>
        /// Writes the work orders, sources and messages to filepath as one workbook. It returns
        /// true on success or on an early stop through xHN0NrDpeiP. On an exception it returns
        /// false and puts the message in error, which is otherwise left unchanged. Every cell is
        /// written as a string, with one column per entry of the field-to-header map built for each
        /// section.
        /// </summary>
        private bool exportexcel(string filepath, List<WorkOrderItem> basedata, List<WorkOrderSourceItem> sourcedata, List<WorkOrderMessageItem> messagedata, ref string error)
        {
            bool relsult = false;
            try
            {
                // ListToTable yields DataTables whose columns are looked up by name below, so
                // every key added to dicWhere for a section must be a column of that section's
                // table.
                DataTable workorder = ConvertHelper<WorkOrderItem>.ListToTable(basedata);
                DataTable source = ConvertHelper<WorkOrderSourceItem>.ListToTable(sourcedata);
                DataTable message = ConvertHelper<WorkOrderMessageItem>.ListToTable(messagedata);

                IWorkbook workbook = null;
                ISheet worksheet = null;
                // Maps a DataTable column name to the header text shown in the sheet; it is
                // cleared and refilled for each of the three sections.
                Dictionary<string, string> dicWhere = new Dictionary<string, string>();

                // FileMode.Create makes a new file, or truncates an existing one, at filepath
                // before any data is written. The using block closes the stream on every exit,
                // including the early returns.
                using (var fin = new FileStream(filepath, FileMode.Create, FileAccess.ReadWrite))
                {
                    string point = Path.GetExtension(filepath);
                    // The extension, compared in lower case, picks the format: .xls gives the
                    // older binary HSSF workbook and .xlsx the XSSF one.
                    switch (point.ToLower())
                    {
                        case ".xls":
                            workbook = new HSSFWorkbook();
                            break;
                        case ".xlsx":
                            workbook = new XSSFWorkbook();
                            break;
                    }

                    #region 写入Excel

                    // RecordCount is the index of the last row written in the current sheet, with
                    // 0 meaning a new sheet must be started. RowCount counts the data rows in that
                    // sheet, and exSheetCount numbers the sheets of the current section.
                    int RecordCount = 0;   //超过6万则新增SHEET
                    int RowCount = 0;      //行
                    int exSheetCount = 1;  //sheet
                    int ColCount = 0;      //列
                    int i = 0;
                    List<string> lstKeys = null;
                    IRow row = null;

                    #region 基本信息
                    dicWhere.Clear();
                    dicWhere.Add("one", "工单ID");
                    dicWhere.Add("status", "状态");
                    dicWhere.Add("Type", "类型");
                    dicWhere.Add("createTime", "创建时间");
                    dicWhere.Add("createBy", "创建人");
                    dicWhere.Add("productdescription", "物料描述");
                    dicWhere.Add("specdescription", "型号描述");
                    dicWhere.Add("productcode", "物料编码");
                    dicWhere.Add("pnlSn", "板号");
                    dicWhere.Add("doorLineConsistency", "门线一致");
                    dicWhere.Add("errorType", "异常类型");
                    dicWhere.Add("errorCode", "异常代码");
                    dicWhere.Add("errorLevel", "优先级");
                    dicWhere.Add("machineCode", "机台编号");
                    dicWhere.Add("stationName", "阻断工站");
                    dicWhere.Add("code", "物料code");
                    dicWhere.Add("section", "工站");
                    foreach (DataRow item in workorder.Rows)
                    {
                        // When xHN0NrDpeiP is set, the export stops here and reports success. The
                        // workbook is never written, so the file stays as FileMode.Create left it,
                        // with no content.
                        if (xHN0NrDpeiP)
                        {
                            relsult = true;
                            return relsult;
                        }

                        // A zero RecordCount starts a new sheet named with the section prefix and
                        // sheet number, and fills row 0 with the header texts. Keys and Values of
                        // one dictionary enumerate in matching order, so header column n sits
                        // above data column n.
                        if (RecordCount == 0)
                        {
                            worksheet = workbook.CreateSheet(string.Concat("工单-", exSheetCount));

                            ColCount = 0;
                            row = worksheet.CreateRow(0);
                            foreach (string val in dicWhere.Values.ToList())
                            {
                                ICell tmpvalue = row.CreateCell(ColCount, CellType.String);
                                tmpvalue.SetCellValue(val);
                                ColCount++;
                            }
                        }

                        RecordCount++;
                        lstKeys = dicWhere.Keys.ToList();
                        // After the increment the row index equals RecordCount, so the first
                        // record of a sheet lands in row 1, under the header.
                        row = worksheet.CreateRow(RecordCount);
                        for (i = 0; i < lstKeys.Count; i++)
                        {
                            ICell tmpvalue = row.CreateCell(i, CellType.String);
                            // A key with no column of that name in the table makes the indexer
                            // throw, which ends the export through the catch below with a false
                            // result.
                            tmpvalue.SetCellValue(item[lstKeys[i]].ToString());
                        }
                        RowCount++;
                        // Worked example: RowCount reaches 60001 on the 60001st record of a sheet,
                        // so that sheet holds rows 0 to 60001, and the next record opens sheet 2
                        // at row 1. This keeps each sheet within the 65536-row limit of the .xls
                        // format.
                        if (RowCount > 60000)
                        {
                            RowCount = 0;
                            RecordCount = 0;
                            exSheetCount++;
                        }
                    }
                    #endregion

                    #region SOURCE
                    // The counters go back to their start values, so the source sheets are
                    // numbered from 1 under their own prefix, as in 素材-1, and each begins with a
                    // header row.
                    exSheetCount = 1;
                    RecordCount = 0;
                    RowCount = 0;
                    ColCount = 0;

                    dicWhere.Clear();
                    dicWhere.Add("one", "工单ID");
                    dicWhere.Add("id", "表格id");
                    dicWhere.Add("code", "物料code");
                    dicWhere.Add("section", "工站");
                    dicWhere.Add("commit", "备注");
                    dicWhere.Add("sourcekey", "图片");
                    dicWhere.Add("extension", "1");
                    dicWhere.Add("backpicpath", "2");
                    dicWhere.Add("flexapath", "3");
                    dicWhere.Add("errorValue", "异常值");
                    dicWhere.Add("realErrorValue", "真实异常值");
                    dicWhere.Add("resultComment", "结果备注");
                    dicWhere.Add("advice", "建议");
                    dicWhere.Add("remark", "备注");
                    dicWhere.Add("isCloseOpen", "进出站");
                    dicWhere.Add("stationResult", "工站结果");
                    dicWhere.Add("endTime", "完成时间");
                    dicWhere.Add("lastOpTime", "上次操作时间");
                    dicWhere.Add("lastOpUser", "上次操作人");
                    dicWhere.Add("Table_Id", "表格id");
                    dicWhere.Add("Table_SourceKey", "图片");
                    dicWhere.Add("Table_BackPicPath", "UBG2");
                    dicWhere.Add("Table_FlexaPath", "资料文件");
                    dicWhere.Add("machineno", "机台编号");
                    dicWhere.Add("lineno", "线体编号");
                    dicWhere.Add("createtime", "创建时间");
                    dicWhere.Add("createby", "创建人");
                    dicWhere.Add("sourcetype", "类型");

                    // A null or empty source table is skipped, and the workbook then has no source
                    // sheet.
                    if (source != null && source.Rows.Count > 0)
                    {
                        foreach (DataRow item in source.Rows)
                        {
                            if (xHN0NrDpeiP)
                            {
                                relsult = true;
                                return relsult;
                            }

                            if (RecordCount == 0)
                            {
                                worksheet = workbook.CreateSheet(string.Concat("素材-", exSheetCount));

                                ColCount = 0;
                                row = worksheet.CreateRow(0);
                                foreach (string val in dicWhere.Values.ToList())
                                {
                                    ICell tmpvalue = row.CreateCell(ColCount, CellType.String);
                                    tmpvalue.SetCellValue(val);
                                    ColCount++;
                                }
                            }

                            RecordCount++;
                            lstKeys = dicWhere.Keys.ToList();
                            row = worksheet.CreateRow(RecordCount);
                            for (i = 0; i < lstKeys.Count; i++)
                            {
                                ICell tmpvalue = row.CreateCell(i, CellType.String);
                                tmpvalue.SetCellValue(item[lstKeys[i]].ToString());
                            }
                            RowCount++;
                            if (RowCount > 60000)
                            {
                                RowCount = 0;
                                RecordCount = 0;
                                exSheetCount++;
                            }
                        }
                    }
                    #endregion

                    #region MESSAGE
                    // Same reset as for the sources, so message sheets restart at number 1 with
                    // their own header.
                    exSheetCount = 1;
                    RecordCount = 0;
                    RowCount = 0;
                    ColCount = 0;

                    dicWhere.Clear();
                    dicWhere.Add("one", "工单ID");
                    dicWhere.Add("messagetitle", "标题");
                    dicWhere.Add("messagebody", "内容");
                    dicWhere.Add("alarmbody", "提示信息");
                    dicWhere.Add("alarmstatus", "故障状态");
                    dicWhere.Add("alarmtime", "提示时间");
                    dicWhere.Add("stationName", "阻断工站");
                    dicWhere.Add("machineCode", "机台编号");
                    dicWhere.Add("ordertime", "下单时间");

                    // A null or empty message table is skipped, leaving the workbook with no
                    // message sheet.
                    if (message != null && message.Rows.Count > 0)
                    {
                        foreach (DataRow item in message.Rows)
                        {
                            if (xHN0NrDpeiP)
                            {
                                relsult = true;
                                return relsult;
                            }

                            if (RecordCount == 0)
                            {
                                worksheet = workbook.CreateSheet(string.Concat("消息-", exSheetCount));

                                ColCount = 0;
                                row = worksheet.CreateRow(0);
                                foreach (string val in dicWhere.Values.ToList())
                                {
                                    ICell tmpvalue = row.CreateCell(ColCount, CellType.String);
                                    tmpvalue.SetCellValue(val);
                                    ColCount++;
                                }
                            }

                            RecordCount++;
                            lstKeys = dicWhere.Keys.ToList();
                            row = worksheet.CreateRow(RecordCount);
                            for (i = 0; i < lstKeys.Count; i++)
                            {
                                ICell tmpvalue = row.CreateCell(i, CellType.String);
                                tmpvalue.SetCellValue(item[lstKeys[i]].ToString());
                            }
                            RowCount++;
                            if (RowCount > 60000)
                            {
                                RowCount = 0;
                                RecordCount = 0;
                                exSheetCount++;
                            }
                        }
                    }
                    #endregion

                    // Serializes the whole workbook into the stream in one step; no sheet data
                    // reaches the file before this point.
                    workbook.Write(fin);
                    fin.Close();
                    #endregion
                }

                // Reached only after the workbook has been written and the stream closed.
                relsult = true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                LogHelper.Log("导出工单列表异常：" + ex.ToString());
            }
            return relsult;
        }
        /// <summary>
        /// Expects a JSON object as the first argument, holding a non-empty successCallBack string.
        /// It then lets the user pick a file and checks that file's size against
        /// Config.Pic_Size_Max before passing further work to ThreadInvoke. A missing field, an
        /// empty callback name, a cancelled dialog or an oversized file each end the call early.
        /// </summary>
        private void btn_exportBaseData_click(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            OpenFileDialog filedialog = null;
            FileInfo fileInfo = null;

            try
            {
                // Malformed JSON, or JSON that is not an object, throws here and is logged by the
                // catch below.
                var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (null == data ||  null == data["successCallBack"])
                {
                    return;
                }

                // A JSON null value yields null here, which the next check treats like an empty
                // name.
                var successCallBack = data["successCallBack"].Value<string>();
                if (string.IsNullOrEmpty(successCallBack))
                {
                    return;
                }

                filedialog = new OpenFileDialog();

                // ShowDialog blocks until the user closes the dialog, and any result other than
                // OK, such as Cancel, ends the call.
                if (DialogResult.OK != filedialog.ShowDialog())
                {
                    return;
                }

                string filename = filedialog.FileName;
                fileInfo = new FileInfo(filename);

                // FileInfo.Length is in bytes, so Pic_Size_Max is compared as a byte count; a file
                // exactly at the maximum passes.
                if (fileInfo.Length > Config.Pic_Size_Max)
                {
                    //文件过大请到工单系统进行查看
                    CustomControl.WindowsConfirm.Show(string.Concat("文件过大，请进入工单系统进行后处理"), UIKitHelper.skin, this.JsPage, () => { });
                    return;
                }

                ThreadInvoke(() =>
                {

                });
            }
            catch (Exception ex)
            {
                LogHelper.Log("btn_exportBaseData_click -> Exception=" + ex.ToString());
            }
        }
    }
}
