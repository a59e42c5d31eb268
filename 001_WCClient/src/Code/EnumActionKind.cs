namespace WCClient.Code
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum EnumActionKind
    {
        /// <summary>
        /// Zero is the default value of this enum, so an uninitialized field reads as none rather
        /// than as a real feature.
        /// </summary>
        none,

        /// <summary>
        /// 神州主控: 企业信息
        /// </summary>
        szzx_qyxx = 100,

        /// <summary>
        /// 神州主控: 个人信息
        /// </summary>
        szzx_grxx = 101,

        /// <summary>
        /// Values in 100-199 are szzx features; the hundreds digit appears to follow the module
        /// code, as 400s are hdpt and 500s wajk.
        /// </summary>
        szzx_kfyfz = 102,

        szzx_jssz = 103,

        /// <summary>
        /// 神州主控: 安全设置
        /// </summary>
        szzx_aqsz = 104,

        szzx_qdjr = 105,

        szzx_kjhf = 106,

        /// <summary>
        /// 神州主控: 自动回复
        /// </summary>
        szzx_zdhf = 107,

        szzx_dhzdfp = 108,

        szzx_dhzdyq = 109,

        /// <summary>
        /// 神州主控: 标签管理
        /// </summary>
        szzx_bq = 110,

        /// <summary>
        /// 神州主控: 客户管理
        /// </summary>
        szzx_khgl = 111,

        /// <summary>
        /// 神州主控: 机器人
        /// </summary>
        szzx_jqr = 112,

        szzx_zsk = 113,

        szzx_gdsz = 114,

        szzx_feysz = 115,

        szzx_dhgz = 116,

        szzx_lysz = 117,

        szzx_pgsz = 118,

        szzx_xqbd = 119,

        szzx_gzsj = 120,

        szzx_kfpj = 121,

        szzx_mgcgl = 122,

        szzx_dhfl = 123,

        szzx_zzcd = 124,

        /// <summary>
        /// 活动平台: 微信海报
        /// </summary>
        hdpt_wxhb = 400,

        /// <summary>
        /// Appended after hdpt_wxhb; new entries keep explicit, unused numbers since stored values
        /// must not shift.
        /// </summary>
        hdpt_bd = 401,

        wajk_wxhb = 500
    }
}
