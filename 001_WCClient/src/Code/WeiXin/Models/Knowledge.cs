/*
 * Plain property bag for a question-and-answer record with keywords, ordering, edit tracking and
 * three extra answers; it has no logic or validation.
 */
using System;

namespace WCClient.Code.WeiXin.Models
{
    public class Knowledge
    {
        public long id { get; set; }

        public string question { get; set; }

        public string answer { get; set; }

        public long typeid { get; set; }

        public string keywords { get; set; }

        public int seq { get; set; }

        public DateTime createtime { get; set; }

        public long lasteditticks { get; set; }

        public int delflag { get; set; }

        public int lasteditor { get; set; }

        public DateTime lastedittime { get; set; }

        /// <summary>
        /// span1 to span3 pair with answer1 to answer3 by number only; nothing here sets their
        /// meaning or range.
        /// </summary>
        public int span1 { get; set; }

        public string answer1 { get; set; }

        public int span2 { get; set; }

        public string answer2 { get; set; }

        public int span3 { get; set; }

        public string answer3 { get; set; }
    }
}
