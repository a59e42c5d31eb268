namespace WCClient.Code.Models
{
    /// <summary>
    /// One agent's entry in the visitor assignment rules, holding data only, with no logic or
    /// checks. Every switch is an int rather than a bool, and nothing here gives its values a
    /// meaning or limits them to 0 and 1. The same holds for the match-mode fields. Allowed and
    /// blocked values for region, page address, keyword and traffic source each carry their own
    /// switch and match mode, so the two sides can be set independently. A string never assigned
    /// stays null and an int stays 0, so an unset list is null rather than empty and readers must
    /// handle both.
    /// </summary>
    public class AllotOperatorItem
    {
        /// <summary>
        /// 操作员id
        /// </summary>
        public long operatorid { get; set; }
        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string operatorname { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string avatar { get; set; }
        /// <summary>
        /// 分组ID
        /// </summary>
        public long groupid { get; set; }
        /// <summary>
        /// 分配顺序
        /// </summary>
        public int sort { get; set; }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string groupname { get; set; }
        /// <summary>
        /// 限制地区
        /// </summary>
        public int areaenabled { get; set; }
        /// <summary>
        /// 地区
        /// </summary>
        public string area { get; set; }
        /// <summary>
        /// 匹配模式
        /// </summary>
        public int areamatchmode { get; set; }
        /// <summary>
        /// 禁止地区
        /// </summary>
        public string forbidarea { get; set; }
        /// <summary>
        /// 限制URL访问
        /// </summary>
        public int urlenabled { get; set; }
        /// <summary>
        /// URL
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// URL匹配模式
        /// </summary>
        public int urlmatchmode { get; set; }
        /// <summary>
        /// URL屏蔽
        /// </summary>
        public string forbidurl { get; set; }
        /// <summary>
        /// 引流方式
        /// </summary>
        public string accessway { get; set; }
        /// <summary>
        /// 限制引流方式
        /// </summary>
        public int accesswayenabled { get; set; }
        /// <summary>
        /// 权重
        /// </summary>
        public int weight { get; set; }
        /// <summary>
        /// 限制权重
        /// </summary>
        public int weightenabled { get; set; }
        /// <summary>
        /// 是否限制关键词
        /// </summary>
        public int keywordenabled { get; set; }
        /// <summary>
        /// 关键词
        /// </summary>
        public string keyword { get; set; }
        /// <summary>
        /// 关键词匹配模式
        /// </summary>
        public int keywordmatchmode { get; set; }
        /// <summary>
        /// 关键词屏蔽
        /// </summary>
        public string forbidkeyword { get; set; }
        /// <summary>
        /// 是否开启线索保护
        /// </summary>
        public int clueprotectenabled { get; set; }
        /// <summary>
        /// 线索保护设置方式
        /// </summary>
        public int clueprotectmode { get; set; }
        /// <summary>
        /// 限制禁用地区
        /// </summary>
        public int forbidareaenabled { get; set; }
        /// <summary>
        /// 禁用地区匹配规则
        /// </summary>
        public int forbidareamatchmode { get; set; }
        /// <summary>
        /// 是否禁用URL
        /// </summary>
        public int forbidurlenabled { get; set; }
        /// <summary>
        /// 禁用URL匹配规则
        /// </summary>
        public int forbidurlmatchmode { get; set; }
        /// <summary>
        /// 是否禁用关键词
        /// </summary>
        public int forbidkeywordenabled { get; set; }
        /// <summary>
        /// 禁用关键词匹配规则
        /// </summary>
        public int forbidkeywordmatchmode { get; set; }
        /// <summary>
        /// 引流方式匹配规则
        /// </summary>
        public int accesswaymatchmode { get; set; }
        /// <summary>
        /// 禁用引流方式
        /// </summary>
        public string forbidaccessway { get; set; }
        /// <summary>
        /// 是否禁用引流方式
        /// </summary>
        public int forbidaccesswayenabled { get; set; }
        /// <summary>
        /// 禁用引流方式规则
        /// </summary>
        public int forbidaccesswaymatchmode { get; set; }
    }
}
