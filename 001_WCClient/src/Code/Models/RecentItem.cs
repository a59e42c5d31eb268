using System;

namespace WCClient.Code.Models {
    /// <summary>
    /// One entry of the agent's recent-conversation list. Nothing here checks or links the fields,
    /// so values such as lastmsgtime and lastvisittime are whatever the caller assigned.
    /// </summary>
    public partial class RecentItem {
        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime updatetime { get; set; }

        //客人的id 如果是微信时候是用户的微信号
        public string visitorid { get; set; }

        //客人来源
        public int accessway { get; set; }
        /// <summary>
        /// 客人名
        /// </summary>
        public string visitorname { get; set; }

        /// <summary>
        /// 访客数量
        /// </summary>
        public int vcount { get; set; }
        /// <summary>
        /// 当前客服的主动的次数
        /// </summary>
        public int ocount { get; set; }

        /// <summary>
        /// 其他变量
        /// </summary>
        public string other { get; set; }

        /// <summary>
        /// 客服ID
        /// </summary>
        public int operatorid { get; set; }

        /// <summary>
        /// 组ID
        /// </summary>
        public int groupid { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string avatar { get; set; }
        /// <summary>
        ///昵称
        /// </summary>
        public string nickname { get; set; }
        /// <summary>
        /// 微信ID
        /// </summary>
        public string appid { get; set; }

        /// <summary>
        /// 微信类型
        /// </summary>
        public int apptype { get; set; }

        /// <summary>
        /// 微信类型
        /// </summary>
        public int appkind { get; set; }

        public string appname { get; set; }
        public string openid { get; set; }


        public int sex { get; set; }
        public string country { get; set; }
        public string province { get; set; }
        public string city { get; set; }

        /// <summary>
        /// 最后的信息时间
        /// </summary>
        public DateTime lastmsgtime { get; set; }
        /// <summary>
        /// 最后的信息
        /// </summary>
        public string lastmsgcontent { get; set; }


        /// <summary>
        /// 最后的信息类型 2(图片),3(语音),10000(文字),10002(撤回)
        /// </summary>
        public int lastmsgcontenttype { get; set; }


        /// <summary>
        /// 来访相关数据
        /// </summary>
        public string appdata { get; set; }

        public string appavatar { get; set; }

        /// <summary>
        /// 客服访客总的会话次数，下线算一次对话
        /// </summary>
        public int visittimes { get; set; }
        /// <summary>
        /// 最后会话时间
        /// </summary>
        public DateTime lastvisittime { get; set; }
        /// <summary>
        /// 首次会话时间（即客服访客第一次上线时间）
        /// </summary>
        public DateTime firstvisittime { get; set; }

        /// <summary>
        /// updatetime starts at local time when the object is built, not UTC, and any later
        /// assignment, such as by a deserializer, replaces it. The other DateTime fields stay
        /// DateTime.MinValue until set.
        /// </summary>
        public RecentItem (){
            updatetime = DateTime.Now;
        }
    }
}
