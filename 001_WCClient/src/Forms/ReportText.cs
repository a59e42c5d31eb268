namespace WCClient.Forms
{
    /// <summary>
    /// Texts of the report window (frmReport): the export file filter, the Excel header cells and
    /// the script arguments it pastes into the page. Written from its callers.
    /// </summary>
    internal static class ReportText
    {
        public const string ExcelFilter = "Excel(*.xls)|*.xls";
        public const string PageProgressFormat = "'{0}/{1}'";
        public const string DateRangeTooLong = "'90'";
        public const string HeaderColumn1 = "att1";
        public const string HeaderColumn2 = "att2";
        public const string HeaderState = "State";
        public const string HeaderResult = "result";
    }
}
