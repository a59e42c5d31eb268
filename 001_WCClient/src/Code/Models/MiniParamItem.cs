/*
 * Plain data holders with public read-write properties and no logic of their own: a parameter
 * entry, a set of viewable items with a position, and a set of count and tick totals.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
/// <summary>
/// 模板参数项目
/// </summary>
namespace WCClient.Code.Models
{
    public class MiniParamItem
    {
        public long id { get; set; }
        public string paramname { get; set; }
        public string paramvalue { get; set; }
        public string paramother { get; set; }
        public string op { get; set; }      //运算符号
        public int seq { get; set; }

        public MiniParamItem()
        {
            // The op property starts empty rather than null, and seq starts at 0, so a new item
            // has defined values for both.
            this.op = string.Empty;
            this.seq = 0;
        }
    }


    /// <summary>
    /// 查看数据
    /// </summary>
    public class ViewerItem
    {
        public string kind { get; set; }
        public string src { get; set; }
        public string image { get; set; }
    }

    /// <summary>
    /// 视图数据
    /// </summary>
    public class ViewerData
    {
        /// <summary>
        /// No constructor sets this, so it stays null until assigned.
        /// </summary>
        public List<ViewerItem> items { get; set; }
        public int index { get; set; }
    }

    public class ReplyCountItem
    {
        public long maxticks { get; set; }
        public long count { get; set; }
        public long maxtypeticks { get; set; }
        public long typecount { get; set; }
    }
}
