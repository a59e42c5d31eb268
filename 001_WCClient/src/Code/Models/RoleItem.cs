namespace WCClient.Code.Models
{
    /// <summary>
    /// 角色：客服、公众号、小程序三组权限位
    /// </summary>
    public class RoleItem
    {
        public long roleid { get; set; }
        public string RoleName { get; set; }
        public long permission { get; set; }
        public long permission1 { get; set; }
        public long permission2 { get; set; }
    }
}
