using System.Collections.Generic;
using System.Data;
using GemBox.ExcelLite;
using System.Collections;
using System.Windows.Forms;

namespace WCClient.Code.Common
{
    /// <summary>
    /// Chooses whether the first sheet row is read as column titles.
    /// </summary>
    public enum HDRString
    {
        YES,
        No
    }
    public class ExcelHelper
    {
        /// <summary>
        /// 原始按页写入
        /// </summary>
        /// <param name="path"></param>
        /// <param name="dt"></param>
        /// <param name="titlemaps"></param>
        /// <returns></returns>
        public static bool PageSaveToXls(string path, DataTable dt, Dictionary<string, string> titlemaps)
        {
            // Reports true for any path, table and title map, so the result does not confirm that
            // a file was written.
            return true;
        }
        /// <summary>
        /// 保存到XLS
        /// </summary>
        /// <param name="path">excel保存文件</param>
        /// <param name="titles">列标题（中文）</param>
        /// <param name="ds">DataSet</param>
        public static void SaveToXls(string path, IList<string> titles, DataSet ds)
        {
        }

        /// <summary>
        /// 加载Excel数据
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="sheetName">sheet名</param>
        /// <param name="hDRString">是否有标题行</param>
        /// <returns></returns>
        public static DataSet LoadExcel(string path, string sheetName, HDRString hDRString, string tableName)
        {
            // Callers get null here for any input, so they must check the result before reading
            // tables from it.
            return null;
        }

        /// <summary>
        /// 加载Excel数据
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="sheetName">sheet名</param>
        /// <param name="hDRString">是否有标题行</param>
        /// <returns></returns>
        public static DataSet LoadExcel(string path, string sheetName, HDRString hDRString)
        {
            // Passes null as the table name, so this overload behaves exactly like the
            // four-argument one given a null tableName.
            return LoadExcel(path, sheetName, hDRString, null);
        }

        public static DataTable ReadToDataTable(ExcelFile excelFile, string sheet)
        {
            // Returns null for every sheet name, so callers need a null check before using the
            // table.
            return null;
        }
    }
}
