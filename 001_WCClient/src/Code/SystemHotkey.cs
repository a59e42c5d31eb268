namespace WCClient.Code
{
    /// <summary>
    /// 系统热键 (written from its caller: frmMain declares a field of this type and nothing more).
    /// </summary>
    public class SystemHotkey
    {
    }
}
