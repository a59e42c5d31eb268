using System.Collections.Generic;

namespace WCClient.Code.Models {
    /// <summary>
    /// 快捷回复模型
    /// </summary>
    public class ReplyContent {
        /// <summary>
        /// Categories and replies sit in two flat lists. A category's place comes from its pid and
        /// seq, not from its position in the list.
        /// </summary>
        public List<ReplyTypeItem> ReplyTypeList;

        public List<ReplyItem> ReplyItemList;


        /// <summary>
        /// Both lists are created here, so a new instance starts with empty lists rather than null.
        /// The fields are public and can still be set to null later.
        /// </summary>
        public ReplyContent ()
        {
            this.ReplyTypeList = new List<ReplyTypeItem>();
            this.ReplyItemList = new List<ReplyItem>();
        }
    }


    /// <summary>
    /// 单条文字模型
    /// </summary>
    public class ReplyTypeItem {
        public long id { get; set; }
        /// <summary>
        /// 文字内容
        /// </summary>
        public string name { get; set; }

        public string remark { get; set; }
        /// <summary>
        /// 父类ID
        /// </summary>
        public long pid { get; set; }

        /// <summary>
        /// 当前分类下的顺序
        /// </summary>
        public int seq { get; set; }

        /// <summary>
        /// 设置用户ID,把文字分类和客户关联。
        /// 如果用户不为空的时候，只能客户自己看到
        /// 如果用户为空，则是公共的，大家都可以用
        /// </summary>
        public long ownerid { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public long newid { get; set; }

        /// <summary>
        /// 服务器最后的时间戳
        /// </summary>
        public long ticks { get; set; }

        public int isdel { get; set; }

        public ReplyTypeItem()
        {

        }
    }
}
