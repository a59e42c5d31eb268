namespace WCClient.Code
{
    /// <summary>
    /// Actions start at 1, so a default zero matches no named action.
    /// </summary>
    public enum EnumActionSub
    {
        /// <summary>
        /// 查看 1
        /// </summary>
        view = 1,

        /// <summary>
        /// 添加 2
        /// </summary>
        add = 2,

        /// <summary>
        /// 更新 3
        /// </summary>
        update = 3,

        /// <summary>
        /// 删除 4
        /// </summary>
        delete = 4,

        /// <summary>
        /// 导入 5
        /// </summary>
        import = 5,

        /// <summary>
        /// 导出 6
        /// </summary>
        export = 6
    }
}
