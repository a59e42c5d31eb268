namespace WCClient.Code
{
    /// <summary>
    /// 设置参数的语言；none 表示不分语言
    /// </summary>
    public enum EnumLng
    {
        none
    }
}
