namespace WCClient.Code
{
    /// <summary>
    /// Explicit numbers; 8 is unused, so a stored 8 parses to an undefined value.
    /// </summary>
    public enum EnumActionModule
    {
        /// <summary>
        /// 神州主控
        /// </summary>
        szzx = 1,

        gdgl = 2,

        /// <summary>
        /// 统计报表
        /// </summary>
        tjbb = 3,

        lsdh = 4,

        /// <summary>
        /// 反馈留言
        /// </summary>
        fkly = 5,

        /// <summary>
        /// 引人微
        /// </summary>
        yrw = 6,

        /// <summary>
        /// 活动平台
        /// </summary>
        hdpt = 7,

        /// <summary>
        /// 客户管理
        /// </summary>
        khgl = 9,

        /// <summary>
        /// Appended after khgl; keep existing numbers stable when adding modules.
        /// </summary>
        wajk = 10
    }
}
