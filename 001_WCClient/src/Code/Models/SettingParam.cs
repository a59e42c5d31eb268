namespace WCClient.Code.Models
{
    /// <summary>
    /// 设置参数（名称、值、语言）
    /// </summary>
    public class SettingParam
    {
        public SettingParam()
        {
        }

        public SettingParam(string paramname, string lng)
        {
            this.paramname = paramname;
            this.lng = lng;
        }

        public string paramname { get; set; }
        public string paramvalue { get; set; }
        public string lng { get; set; }
        public string catalog { get; set; }
        public long operatorid { get; set; }
        public string token { get; set; }
    }
}
