namespace WCClient.Code
{
    /// <summary>
    /// 字典项种类（SYS_DICTIONARY.kind）；unknown 表示不按种类筛选
    /// </summary>
    public enum EnumDictionaryKind
    {
        unknown = 0,
        groupTag = 1
    }
}
