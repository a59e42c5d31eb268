namespace WCClient.Code
{
    public enum ReferSource
    {
        /// <summary>
        /// 百度 3
        /// </summary>
        baidu = 3,

        /// <summary>
        /// 百度推广 4
        /// </summary>
        baidupay = 4,

        /// <summary>
        /// 谷歌 7
        /// </summary>
        google = 7,

        /// <summary>
        /// 360搜索 5
        /// </summary>
        so360 = 5,

        /// <summary>
        /// 搜狗搜索 6
        /// </summary>
        sogou = 6,

        /// <summary>
        /// 搜搜 8
        /// </summary>
        soso = 8,

        /// <summary>
        /// 有道搜索 9
        /// </summary>
        youdao = 9,

        /// <summary>
        /// 必应搜索 10
        /// </summary>
        bing = 10,

        /// <summary>
        /// Members are not in numeric order: google is 7 after baidupay 4, so compare by value, not
        /// declaration position.
        /// </summary>
        woso = 11,

        /// <summary>
        /// 好搜搜索 12
        /// </summary>
        haosou = 12,

        /// <summary>
        /// 宜搜搜索 13
        /// </summary>
        easou = 13,

        /// <summary>
        /// Values start at 3; codes 1 and 2 have no member here.
        /// </summary>
        sm = 14
    }
}
