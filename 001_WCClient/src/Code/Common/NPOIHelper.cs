/*
 * Converts between Excel workbooks and ADO.NET tables using NPOI. The two ReadToDataTable
 * overloads open an existing .xls or .xlsx file and turn one sheet into a DataTable: row 0 becomes
 * the column names and each later row becomes a data row. The three writers do the reverse, each
 * creating or overwriting the target file. PageSaveToXls writes a mapped subset of columns and
 * splits the data across several sheets. DataSetToExcel writes one sheet per table as text.
 * DataTableToExcel writes a single sheet, either as text or as typed, styled cells. Every method
 * catches its own exceptions, logs them through LogHelper, and reports failure through its return
 * value, never by throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Common
{
    /// <summary>
    /// Holds only static methods with no shared state; each call opens, fills and closes its own
    /// file stream, so calls can be made in any order.
    /// </summary>
    public class NPOIHelper
    {
        /// <summary>
        /// 读取Excel数据到datatable
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable ReadToDataTable(string file, string sheetname)
        {
            // Stays null, and is returned as null, when the file is missing, the sheet has no
            // header row, or the header yields no names, so callers must check for null before
            // use.
            DataTable dt = null;
            try
            {
                if (!File.Exists(file)) return dt;
                IWorkbook wk = null;
                ISheet sh = null;
                // Opening with read access only lets the workbook be read without taking write
                // access to the file.
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    // WorkbookFactory inspects the stream contents to choose between the HSSF
                    // (.xls) and XSSF (.xlsx) formats, so the file extension does not matter here.
                    wk = WorkbookFactory.Create(fs);
                    // A sheet name that does not exist gives a null sheet. The GetRow call below
                    // then throws, the catch logs it, and the method returns null because dt has
                    // not been created yet.
                    sh = wk.GetSheet(sheetname);
                    IRow headerrow;
                    headerrow = sh.GetRow(0);
                    if (headerrow == null) return dt;
                    bool existingheader = false;
                    // Maps each header text to the sheet column index it came from. Only header
                    // cells that actually exist are visited, so gaps between header columns are
                    // allowed.
                    Dictionary<string, int> sheethardnames = new Dictionary<string, int>();
                    foreach (ICell cell in headerrow.Cells)
                    {
                        // A repeated header keeps only its first column. For example, headers
                        // "Id", "Name", "Id" in columns A to C give {Id:0, Name:1}, and column C
                        // is never read.
                        existingheader = !sheethardnames.ContainsKey(cell.StringCellValue);
                        if (!existingheader) continue;
                        sheethardnames.Add(cell.StringCellValue, cell.ColumnIndex);
                    }
                    // A header row with no cells gives no columns, and the method returns null
                    // rather than an empty table.
                    if (sheethardnames.Count == 0) return dt;
                    dt = new DataTable();
                    foreach (var t in sheethardnames)
                    {
                        // Columns are added by name only, so each one has the default string type.
                        // Column j of the table matches the j-th entry of the dictionary.
                        dt.Columns.Add(t.Key);
                    }
                    ICell ciix = null;
                    object value = null;
                    // LastRowNum is a zero-based index, so the bound is inclusive. Starting at 1
                    // skips the header row.
                    for (int i = 1; i <= sh.LastRowNum; i++)
                    {
                        headerrow = sh.GetRow(i);
                        // An empty sheet row has no row object; it holds no data, so it is skipped.
                        if (headerrow == null) continue;
                        var nr = dt.NewRow();
                        for (int j = 0; j < sheethardnames.Count; j++)
                        {
                            // ElementAt(j) over Values follows the same order as the Keys used to
                            // build the columns, because the dictionary is not changed between the
                            // two passes. This keeps each cell in its matching column.
                            ciix = headerrow.GetCell(sheethardnames.Values.ElementAt(j));
                            if (ciix == null)
                            {
                                // A cell missing from an existing row becomes DBNull, the same as
                                // a blank cell.
                                value = DBNull.Value;
                            }
                            else
                            {
                                // For a formula cell the cached result type is used, so the last
                                // computed value is stored rather than the formula text.
                                switch (ciix.CellType == CellType.Formula ? ciix.CachedFormulaResultType : ciix.CellType)
                                {
                                    case  CellType.Blank:
                                        value = DBNull.Value;
                                        break;
                                    case CellType.Boolean:
                                        value = ciix.BooleanCellValue;
                                        break;
                                    case  CellType.String:
                                        value = ciix.StringCellValue;
                                        break;
                                    case  CellType.Numeric:
                                        // Excel stores dates as numbers, and only the cell's
                                        // number format tells them apart. Date-formatted cells are
                                        // read as DateTime; all other numbers are read as double.
                                        if (DateUtil.IsCellDateFormatted(ciix))
                                        {
                                            value = ciix.DateCellValue;
                                        }
                                        else
                                        {
                                            value = ciix.NumericCellValue;
                                        }
                                        break;
                                    default:
                                        // Any other result type is read through StringCellValue.
                                        value = ciix.StringCellValue;
                                        break;
                                }
                            }

                            // The value is set by position j, which matches the column order built
                            // from the dictionary.
                            nr[j] = value;
                        }
                        dt.Rows.Add(nr);
                    }
                    fs.Close();
                }
            }
            catch (Exception melb)
            {
                // If an exception happens after dt is created, the rows added so far are still
                // returned, so a non-null result can be partial.
                LogHelper.Log("通过Excel读取数据失败! 错误信息：" + melb.ToString());
            }
            return dt;
        }
        /// <summary>
        /// Works the same way as the name-based overload, except that the sheet is chosen by its
        /// zero-based position in the workbook.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable ReadToDataTable(string file, int sheetindex)
        {
            DataTable dt = null;
            try
            {
                if (!File.Exists(file)) return dt;
                IWorkbook workbook = null;
                ISheet sheet = null;
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    workbook = WorkbookFactory.Create(stream);
                    sheet = workbook.GetSheetAt(sheetindex);
                    IRow headerrow;
                    headerrow = sheet.GetRow(0);
                    if (headerrow == null) return dt;
                    bool existingheader = false;
                    Dictionary<string, int> sheethardnames = new Dictionary<string, int>();
                    foreach (ICell cell in headerrow.Cells)
                    {
                        existingheader = !sheethardnames.ContainsKey(cell.StringCellValue);
                        if (!existingheader) continue;
                        sheethardnames.Add(cell.StringCellValue, cell.ColumnIndex);
                    }
                    if (sheethardnames.Count == 0) return dt;
                    dt = new DataTable();
                    foreach (var t in sheethardnames)
                    {
                        dt.Columns.Add(t.Key);
                    }
                    ICell ciix = null;
                    object value = null;
                    for (int i = 1; i <= sheet.LastRowNum; i++)
                    {
                        headerrow = sheet.GetRow(i);
                        // Rows with no content have no row object, so they add nothing to the
                        // table.
                        if (headerrow == null) continue;
                        var nr = dt.NewRow();
                        for (int j = 0; j < sheethardnames.Count; j++)
                        {
                            ciix = headerrow.GetCell(sheethardnames.Values.ElementAt(j));
                            if (ciix == null)
                            {
                                value = DBNull.Value;
                            }
                            else
                            {
                                switch (ciix.CellType == NPOI.SS.UserModel.CellType.Formula ? ciix.CachedFormulaResultType : ciix.CellType)
                                {
                                    case NPOI.SS.UserModel.CellType.Blank:
                                        value = DBNull.Value;
                                        break;
                                    case NPOI.SS.UserModel.CellType.Boolean:
                                        value = ciix.BooleanCellValue;
                                        break;
                                    case NPOI.SS.UserModel.CellType.String:
                                        value = ciix.StringCellValue;
                                        break;
                                    case NPOI.SS.UserModel.CellType.Numeric:
                                        if (DateUtil.IsCellDateFormatted(ciix))
                                        {
                                            value = ciix.DateCellValue;
                                        }
                                        else
                                        {
                                            value = ciix.NumericCellValue;
                                        }
                                        break;
                                    default:
                                        value = ciix.StringCellValue;
                                        break;
                                }
                            }

                            nr[j] = value;
                        }
                        dt.Rows.Add(nr);
                    }
                    stream.Close();
                }
            }
            catch (Exception melb)
            {
                LogHelper.Log("通过Excel读取数据失败! 错误信息：" + melb.ToString());
            }
            return dt;

        }
        /// <summary>
        /// 将datatable的数据按照映射生成Excel报表
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool PageSaveToXls(string path, DataTable dt, Dictionary<string, string> titlemaps)
        {
            try
            {
                // A null or empty table returns true before any file is created, so an existing
                // file at path is left untouched.
                if (dt == null || dt.Rows.Count == 0) return true;
                IWorkbook wk = null;
                ISheet sh = null;
                // FileMode.Create truncates or creates the file before the workbook is built. If a
                // later step fails, the file may be left empty.
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    string extension = Path.GetExtension(path);
                    // The extension picks the output format. Any other extension leaves wk null,
                    // so the first CreateSheet throws and the catch returns false.
                    switch (extension.ToLower())
                    {
                        case ".xls":
                            wk = new HSSFWorkbook();
                            break;
                        case ".xlsx":
                            wk = new XSSFWorkbook();
                            break;
                        default:
                            break;
                    }
                    //每页写总数
                    int rownum = 0;
                    //行号
                    int success = 0;
                    //页号
                    int shnum = 1;
                    //实际写入列索引
                    int rwC = 0;

                    // The column keys are looked up in each row and must match column names in dt.
                    List<string> lk = null;
                    IRow row = null;
                    foreach (DataRow dr in dt.Rows)
                    {
                        // A zero count marks the start of a new sheet. A header row is then
                        // written at row 0 from the mapping values.
                        if (rownum == 0)
                        {
                            sh = wk.CreateSheet("sheet" + shnum);
                            rwC = 0;
                            row = sh.CreateRow(0);//标题栏
                            // Header texts are taken in the dictionary's enumeration order, which
                            // is the same order used for the keys below, so each header sits over
                            // its data.
                            foreach (string ha in titlemaps.Values.ToList())
                            {
                                ICell cell = row.CreateCell(rwC, CellType.String);
                                cell.SetCellValue(ha);
                                rwC++;
                            }
                        }
                        success++;
                        lk = titlemaps.Keys.ToList();

                        // success is the sheet row index. It is set to 1 for the first data row of
                        // each sheet, just below the header.
                        row = sh.CreateRow(success);
                        for (int i = 0; i < lk.Count; i++)
                        {
                            ICell cell = row.CreateCell(i, CellType.String);
                            // Indexing by key throws if dt has no column with that name; the catch
                            // turns this into false. DBNull values are written as empty strings
                            // because of ToString.
                            cell.SetCellValue(dr[lk[i]].ToString());
                        }
                        rownum++;
                        // The reset happens after the row that makes the count 60001. Each sheet
                        // therefore holds 60001 data rows plus the header, staying under the .xls
                        // limit of 65536 rows. With 60002 rows, sheet1 gets 60001 and sheet2 gets
                        // one row at index 1.
                        if (rownum > 60000)
                        {
                            rownum = 0;
                            success = 0;
                            shnum++;
                        }
                    }
                    // The whole workbook is built in memory and written only once, at the end.
                    wk.Write(fs);
                    fs.Close();
                }
                return true;
            }
            catch (Exception melb)
            {
                LogHelper.Log("报表生成Excel失败! 错误信息：" + melb.ToString());
                return false;
            }
        }
        /// <summary>
        /// 将dataset的数据生成Excel对象
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DataSetToExcel(DataSet ds, string file)
        {
            try
            {
                // A null DataSet or one with no tables returns true without creating the file.
                if (ds == null || ds.Tables.Count == 0) return true;
                IWorkbook wk = null;
                ISheet sh = null;
                int shnum = 1;
                using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.ReadWrite))
                {
                    string extension = Path.GetExtension(file);
                    switch (extension.ToLower())
                    {
                        case ".xls":
                            wk = new HSSFWorkbook();
                            break;
                        case ".xlsx":
                            wk = new XSSFWorkbook();
                            break;
                        default:
                            break;
                    }
                    foreach (DataTable dt in ds.Tables)
                    {
                        // Only unnamed tables use the counter. For example, tables named "", "A",
                        // "" become sheet1, A, sheet2.
                        if (string.IsNullOrEmpty(dt.TableName))
                        {
                            sh = wk.CreateSheet("sheet" + shnum);
                            shnum++;
                        }
                        else
                        {
                            sh = wk.CreateSheet(dt.TableName);
                        }
                        // Each sheet starts at row 0. When the table has columns, that row holds
                        // the header and data starts at row 1.
                        int rowindex = 0;

                        if (dt.Columns.Count > 0)
                        {
                            //标题栏
                            int columnindex = 0;
                            IRow headerrow = sh.CreateRow(rowindex);
                            ICell cell;
                            foreach (DataColumn da in dt.Columns)
                            {
                                cell = headerrow.CreateCell(columnindex, CellType.String);
                                cell.SetCellValue(da.ColumnName);
                                columnindex++;
                            }
                            rowindex++;
                        }
                        ICell c = null;
                        object value = null;
                        foreach (DataRow dr in dt.Rows)
                        {
                            //行
                            IRow row = sh.CreateRow(rowindex);
                            int colindex = 0;
                            //列
                            foreach (DataColumn dc in dt.Columns)
                            {
                                c = null;
                                // Values are read by position, so the cell order follows the
                                // column order of the table.
                                value = dr[colindex];
                                c = row.CreateCell(colindex, CellType.String);
                                if (value == null)
                                {
                                    c.SetCellValue(string.Empty);
                                }
                                else
                                {
                                    // Every value is written as a string cell. The text comes from
                                    // CheckData.Check_String.
                                    c.SetCellValue(CheckData.Check_String(value));
                                }
                                colindex++;
                            }
                            rowindex++;
                        }
                    }
                    wk.Write(fs);
                    fs.Close();
                }
                return true;
            }
            catch (Exception melb)
            {
                LogHelper.Log("DataSetExcel生成Excel失败! 错误信息：" + melb.ToString());
                return false;
            }
        }
        /// <summary>
        /// 将datatable的数据转换给生成excel对象
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
       public static bool DataTableToExcel(DataTable dt, string file,bool ignoreformat=false)
        {
            try
            {
                if (dt == null || dt.Rows.Count == 0) return true;
                IWorkbook wk = null;
                ISheet sh = null;
                using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.ReadWrite))
                {
                    string extension = Path.GetExtension(file);
                    switch (extension.ToLower())
                    {
                        case ".xls":
                            wk = new HSSFWorkbook();
                            break;
                        case ".xlsx":
                            wk = new XSSFWorkbook();
                            break;
                        default:
                            break;
                    }
                    // A table without a name is written to a sheet named "会话".
                    sh = wk.CreateSheet(string.IsNullOrEmpty(dt.TableName) ? "会话" : dt.TableName);
                    int rowindex = 0;
                    if (dt.Columns.Count > 0)
                    {
                        //标题栏
                        int columnindex = 0;
                        IRow headerrow = sh.CreateRow(rowindex);
                        ICell cell;
                        foreach (DataColumn da in dt.Columns)
                        {
                            cell = headerrow.CreateCell(columnindex, CellType.String);
                            cell.SetCellValue(da.ColumnName);
                            columnindex++;
                        }
                        rowindex++;
                    }
                    ICell c = null;
                    object value = null;
                    //单元格样式
                    ICellStyle headcell = null;
                    ICellStyle longcell = null;
                    ICellStyle commondate = null;
                    ICellStyle fulldate = null;
                    ICellStyle common = null;
                    // The styles are created once and shared by all cells. This keeps the number
                    // of styles in the workbook the same however many rows there are.
                    if (!ignoreformat)
                    {
                        headcell = wk.CreateCellStyle();
                        headcell.DataFormat = wk.CreateDataFormat().GetFormat("@");

                        longcell = wk.CreateCellStyle();
                        longcell.DataFormat = wk.CreateDataFormat().GetFormat("@");

                        //通用日期格式
                        commondate = wk.CreateCellStyle();
                        commondate.DataFormat = wk.CreateDataFormat().GetFormat("yyyy-MM-dd");

                        //通用日期格式
                        fulldate = wk.CreateCellStyle();
                        fulldate.DataFormat = wk.CreateDataFormat().GetFormat("yyyy-MM-dd hh:mm:ss");

                        common = wk.CreateCellStyle();
                        common.DataFormat = wk.CreateDataFormat().GetFormat("G");
                    }
                    foreach (DataRow dr in dt.Rows)
                    {

                        //行
                        IRow row = sh.CreateRow(rowindex);
                        int colindex = 0;

                        //列
                        foreach (DataColumn dc in dt.Columns)
                        {
                            c = null;
                            value = dr[colindex];
                            // With ignoreformat set, every value becomes a string cell and none of
                            // the styles above are created or used.
                            if (value == null)
                            {
                                c = row.CreateCell(colindex, CellType.String);
                                c.SetCellValue(string.Empty);
                            }
                            else if (ignoreformat)
                            {
                                c = row.CreateCell(colindex, CellType.String);
                                c.SetCellValue(CheckData.Check_String(value));
                            }
                            else
                            {
                                // The cell kind is chosen from the column's declared type, not
                                // from the runtime type of each value. DBNull values and unlisted
                                // types create no cell at all, which leaves the spreadsheet cell
                                // empty.
                                switch (dc.DataType.ToString())
                                {
                                    case "System.String":
                                        if (value != System.DBNull.Value)
                                        {
                                            c = row.CreateCell(colindex, CellType.String);
                                            c.SetCellValue(Convert.ToString(value));
                                        }
                                        break;
                                    case "System.DateTime":
                                        if (value != System.DBNull.Value)
                                        {
                                            // The DateTime is stored as an Excel date number. The
                                            // style set below decides how it is shown.
                                            c = row.CreateCell(colindex, CellType.Numeric);
                                            c.SetCellValue(Convert.ToDateTime(value));
                                            DateTime dtt = Convert.ToDateTime(value);
                                            // The style depends only on the hour. A value at 14:30
                                            // gets the "G" style, while one at 00:45 or at
                                            // midnight gets the full date-and-time style.
                                            if (dtt.Hour > 0)
                                            {
                                                c.CellStyle = common;
                                            }
                                            else
                                            {
                                                c.CellStyle = fulldate;
                                            }
                                        }
                                        break;
                                    case "System.Boolean":
                                        if (value != System.DBNull.Value)
                                        {
                                            c = row.CreateCell(colindex, CellType.Boolean);
                                            // A boolean is written as a formula whose text comes
                                            // from the resource table, using one entry for true
                                            // and another for false.
                                            if (Convert.ToBoolean(value))
                                                c.SetCellFormula(ResourceHost.ResourceTable.GDW0hjWIw4Y(386036));
                                            else
                                                c.SetCellFormula(ResourceHost.ResourceTable.GDW0hjWIw4Y(386052));
                                            c.CellStyle = commondate;
                                        }
                                        break;
                                    case "System.Int32":
                                        if (value != System.DBNull.Value)
                                        {
                                            c = row.CreateCell(colindex, CellType.Numeric);
                                            c.SetCellValue(Convert.ToInt32(value));
                                            // Integers are stored as numeric cells but use the "@"
                                            // (text) format style.
                                            c.CellStyle = longcell;
                                        }
                                        break;
                                    case "System.Int64":
                                        if (value != System.DBNull.Value)
                                        {
                                            c = row.CreateCell(colindex, CellType.Numeric);
                                            c.SetCellValue(Convert.ToInt64(value));
                                            c.CellStyle = longcell;
                                        }
                                        break;
                                    case "System.Decimal":
                                    case "System.Double":
                                        if (value != System.DBNull.Value)
                                        {
                                            c = row.CreateCell(colindex, CellType.Numeric);
                                            // Decimal and Double are both converted to double,
                                            // because NPOI numeric cells hold doubles.
                                            c.SetCellValue(Convert.ToDouble(value));
                                            c.CellStyle = headcell;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            colindex++;
                        }
                        rowindex++;
                    }
                    // The finished workbook is written to the stream only after every row has been
                    // filled.
                    wk.Write(fs);
                    fs.Close();
                }
                return true;
            }
            catch (Exception melb)
            {
                LogHelper.Log("DataTableExcel生成Excel失败! 错误信息：" + melb.ToString());
                return false;
            }
        }
    }
}
