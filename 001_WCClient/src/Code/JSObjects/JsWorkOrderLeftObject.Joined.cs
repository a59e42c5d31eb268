using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    // Members moved here with their lines from copies that are not built, because a built file of
    // JsWorkOrderLeftObject calls them: ExportWorkOrders (from JsWorkOrderLeftObject.2.cs, where it is named
    // exportexcel and its stop flag xHN0NrDpeiP; called by .WorkOrderExport's export as ExportWorkOrders, the flag is
    // isCancelled of JsWorkOrderLeftObject.cs, which .WorkOrderExport clears and SetLoaded sets).
    public partial class JsWorkOrderLeftObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// Writes three groups of sheets into filepath: work orders ("工单-n"), sources ("素材-n") and
        /// messages ("消息-n"). The file type is chosen by extension. It returns true on success or
        /// when stopped through isCancelled. It returns false with error set when any exception is
        /// thrown, including one raised while reading a row.
        /// </summary>
        private bool ExportWorkOrders(string filepath, List<WorkOrderItem> basedata, List<WorkOrderSourceItem> sourcedata, List<WorkOrderMessageItem> messagedata, ref string error)
        {
            bool relsult = false;
            try
            {
                DataTable workorder = ConvertHelper<WorkOrderItem>.ListToTable(basedata);
                DataTable source = ConvertHelper<WorkOrderSourceItem>.ListToTable(sourcedata);
                DataTable message = ConvertHelper<WorkOrderMessageItem>.ListToTable(messagedata);

                IWorkbook workbook = null;
                ISheet worksheet = null;
                Dictionary<string, string> dicWhere = new Dictionary<string, string>();

                using (var fin = new FileStream(filepath, FileMode.Create, FileAccess.ReadWrite))
                {
                    string point = Path.GetExtension(filepath);
                    // Only ".xls" and ".xlsx" (in any case) get a workbook. Any other extension
                    // leaves workbook null, so the first CreateSheet or Write throws and the
                    // method returns false.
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

                    // RecordCount is the row index within the current sheet, and 0 means a new
                    // sheet is needed. RowCount counts data rows toward the split.
                    int RecordCount = 0;   //超过6万则新增SHEET
                    int RowCount = 0;      //行
                    int exSheetCount = 1;  //sheet
                    int ColCount = 0;      //列
                    int i = 0;
                    List<string> lstKeys = null;
                    IRow row = null;

                    #region 基本信息
                    // The key is the DataTable column name and the value is the header text.
                    // Headers and cells line up because Keys and Values enumerate in the same
                    // order. Adding a duplicate key throws, and a key with no matching column
                    // makes item[...] throw.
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
                        // When isCancelled is set, the method returns true at once and
                        // workbook.Write is never reached. Because FileMode.Create has already
                        // truncated the file, the path is left holding an empty file rather than a
                        // partial workbook.
                        if (isCancelled)
                        {
                            relsult = true;
                            return relsult;
                        }

                        // A new sheet with its header row is started on the first row and again
                        // after each split.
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
                        // Data rows start at index 1 because row 0 holds the header.
                        row = worksheet.CreateRow(RecordCount);
                        for (i = 0; i < lstKeys.Count; i++)
                        {
                            ICell tmpvalue = row.CreateCell(i, CellType.String);
                            // Cells are always written as strings. A DBNull value becomes an empty
                            // string.
                            tmpvalue.SetCellValue(item[lstKeys[i]].ToString());
                        }
                        RowCount++;
                        // The split fires only after the 60001st row, so each full sheet holds a
                        // header plus 60001 data rows. For example, 120002 rows give sheets 1 and
                        // 2 with 60001 rows each, and an empty sheet 3 is never created.
                        if (RowCount > 60000)
                        {
                            RowCount = 0;
                            RecordCount = 0;
                            exSheetCount++;
                        }
                    }
                    #endregion

                    #region SOURCE
                    // The counters are reset so that each group numbers its sheets from 1 and
                    // starts with a fresh sheet.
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
                    // The header texts "1", "2" and "3" are written as they stand. Header texts
                    // may repeat, as "表格id" and "图片" do, but the keys must stay unique.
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

                    // An empty or null source list creates no "素材" sheet at all.
                    if (source != null && source.Rows.Count > 0)
                    {
                        foreach (DataRow item in source.Rows)
                        {
                            if (isCancelled)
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

                    // An empty or null message list creates no "消息" sheet at all.
                    if (message != null && message.Rows.Count > 0)
                    {
                        foreach (DataRow item in message.Rows)
                        {
                            if (isCancelled)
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

                    // The workbook is written only after all three groups are complete, so nothing
                    // reaches the file until the end.
                    workbook.Write(fin);
                    fin.Close();
                    #endregion
                }

                relsult = true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                LogHelper.Log("导出工单列表异常：" + ex.ToString());
            }
            return relsult;
        }
    }
}
