/*
 * Turns a table of chat sessions into one HTML page and reads a session's messages from the SQLite
 * tb_message table. ExportDatatableToHtml writes a summary line and a header, then one row per
 * session. For each session it looks up messages through HMessageData.GetMessageBySessionId,
 * falling back to TmpData when that gives null or an empty list. It nests the messages under the
 * session row. GetMessageBySessionId opens a new connection per call under the shared read lock
 * qMBZwWSU34c, so concurrent readers can query together.
 */
using System.Collections.Generic;
using System.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System.Data.SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using System.Text;
using System.Data;

namespace WCClient.Code.Data.History
{
    public partial class HSessionData : BaseData
    {
        /// <summary>
        /// 将一个表格转化成Html
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="titlemaps"></param>
        /// <param name="total"></param>
        /// <param name="tatalpage"></param>
        /// <param name="page"></param>
        /// <param name="pagesize"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string ExportDatatableToHtml(DataTable dt, Dictionary<string, string> titlemaps,int total,int tatalpage,int page,int pagesize)
        {
            // The page is built in one StringBuilder and returned as a string; nothing is written
            // to disk here.
            StringBuilder sb = new StringBuilder();
            sb.Append("<head><meta http-equiv=\"content-type\" content=\"text/html; charset=utf-8\" ><title>会话列表</title>");
            sb.Append("<style type='text/css'>");
            sb.Append("table.reference{ width:99 %;font-family: 微软雅黑;font-size: 12px;border-collapse: collapse;border: 1px solid #ccc;}");
            sb.Append("</style></head>");
            sb.Append("<body style='text-align: center;font-size: 12px;font-family: 微软雅黑;white-space: nowrap;'>");
            sb.Append("<div style='width:90%;margin:10px auto 25px;'>");
            sb.Append("<div style='width:90%;margin:25px auto 0 auto;'>");
            sb.Append("<div style='width:550px; margin:0 auto;'>");
            // The paging arguments are only printed, never used to pick rows, so the caller must
            // pass a DataTable already cut to the page. For example, 5 title entries, total 120, 6
            // pages, page 2 and size 20 print as 5 columns, 120 rows, 6 pages, page 2, 20 per
            // page.
            sb.Append("<div id=\"EpPage\" style='float:left; padding:0 2px; line-height:30px; font-size:9pt;  font-size:9pt; font-weight:600; color:#006600; '>一共" + titlemaps.Count + "列,  " + total + "条数据, " + tatalpage + "页,  当前第 " + page + " 页,  每页" + pagesize + "条");
            sb.Append("</div></div>");
            sb.Append("</div>");
            //表头
            sb.Append("<table class='reference' border='1'><thead><tr><th></th>");
            // The header starts with an empty cell for the row-key column, then one cell per
            // titlemaps value in dictionary order. The values are appended without HTML encoding,
            // unlike the cell data below.
            foreach (string k in titlemaps.Values.ToList())
            {
                sb.Append(" <th>");
                sb.Append(k);
                sb.Append("</th>");
            }
            sb.Append("</tr>");
            List<string> rowheads = null;
            // The keys of titlemaps are the DataTable column names, read in the same order as the
            // header text. Positions 0, 2 and 4 are used below as the session id, the nickname and
            // the fieldset caption.
            rowheads = titlemaps.Keys.ToList();
            foreach (DataRow row in dt.Rows)
            {
                // The first mapped column is shown twice: once as the row key here, then again as
                // the first data cell in the loop below.
                string rowkey = HttpUtility.HtmlEncode(row[rowheads[0]].ToString());
                sb.Append("<tr height='60px;'><td>" + rowkey + "</td>");
                for (var col = 0; col < rowheads.Count(); col++)
                {
                    sb.Append("<td>");
                    sb.Append(HttpUtility.HtmlEncode(row[rowheads[col]].ToString()));
                    sb.Append("</td>");
                }
                sb.Append("</tr>");

                string login_wxid = row[rowheads[0]].ToString();
                // The raw, unencoded first-column value is the session id passed to the message
                // lookups.
                List<TmpMessageItem> messagelist = new HMessageData().GetMessageBySessionId(login_wxid);
                if (messagelist == null || messagelist.Count == 0)
                {
                    messagelist = new TmpData().GetMessageBySessionId(login_wxid);
                }
                
                if (messagelist.Count == 0)
                {
                    // The colspan equals titlemaps.Count, so with 5 columns the note cell plus the
                    // key cell span the header's 1 + 5 cells.
                    sb.Append("<tr><td>" + rowkey + "</td><td colspan=" + titlemaps.Count + ">暂无聊天记录</td></tr>");
                }
                else {
                    sb.Append("<tr><td>" + rowkey + "</td><td colspan=" + titlemaps.Count + ">聊天记录</td></tr>");
                    string content = string.Empty;
                    // Every bubble or form message in this session is labeled with the session
                    // row's own nickname from column position 2, not with a per-message sender.
                    string self_nickname = HttpUtility.HtmlEncode(CheckData.Check_String(row[rowheads[2]]));
                    content = "";
                    content += "<tr><td colspan='3'>";
                    content += " <fieldset style=\"border:solid 1px black;\">";
                    content += "     <legend align='left'>"+HttpUtility.HtmlEncode(row[rowheads[4]].ToString())+"</legend>";
                    content += " <table class='reference' border='0' width='99%'>";
                    foreach (TmpMessageItem msg in messagelist)
                    {
                        // The msgtype values decide the layout. Types 1 and 6 get the session
                        // nickname, types 2, 5, 31, 33, 34, 41 and 42 get a sender or system
                        // label, and all other types render as a single text cell.
                        int msgtype = msg.msgtype; int contenttype = msg.contenttype;
                        //气泡消息图片或者文字
                        if (msgtype == 1 || msgtype == 6)
                        {
                            content += "<tr><td width='60px' align='center' valign='top' style='font-weight: bold;word-wrap:break-word;'>" + self_nickname + "</td><td>" + msg.createtime + "</td>";
                            //气泡消息
                            if (msgtype == 1)
                            {
                                // Type 1 markup comes from buildMsg and type 6 from buildFormMsg,
                                // both appended after the time cell.
                                content += buildMsg(msg);//气泡消息
                            }
                            else
                            {
                                content += buildFormMsg(msg);
                            }
                        }
                        else if (msgtype == 2 || msgtype == 5 || msgtype == 31 || msgtype == 33 || msgtype == 34 || msgtype == 41 || msgtype == 42)
                        {
                            string fromnickname = msg.sendername;
                            // Only type 2 keeps the message's sender name; the other notice types
                            // are labeled as a system notice. An extra cell marks messages whose
                            // logtype is above zero.
                            if (msgtype != 2) { fromnickname = "系统通知"; }
                            //这个是通知信息必须改，不然通知信息(撤回，红包)无法展示
                            content += "<tr><td width='60px' align='center' valign='top' style='font-weight: bold;word-wrap:break-word;'>" + HttpUtility.HtmlEncode(fromnickname) + "</td><td>" + msg.createtime + "</td><td>" + (msg.logtype > 0 ? "(通知)" : "") + "</td>";
                            content += buildMsg(msg);
                            content = content ?? "";
                        }
                        else
                        {
                            //非气泡消息
                            string rawcontent = System.Web.HttpUtility.UrlDecode(msg.content);
                            string testcontent = HttpUtility.HtmlEncode(rawcontent);
                            try
                            {
                                if (msg.msgtype == 36 || msg.msgtype == 38)
                                {
                                    // Types 36 and 38 hold a JSON object. The nickname and city
                                    // keys are read and HTML-encoded, and 38 adds a
                                    // platform-number tag to the line.
                                    JObject jo = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(rawcontent);
                                    var obj_nickname = HttpUtility.HtmlEncode(CheckData.Check_String(jo["nickname"]));
                                    var obj_sex = HttpUtility.HtmlEncode(CheckData.Check_String(jo["city"]));
                                    // Without a nickname, only the city value is shown after the
                                    // prefix.
                                    if (!string.IsNullOrEmpty(obj_nickname))
                                    {
                                        if (msg.msgtype == 36)
                                        {
                                            testcontent = "[添加好谈]昵称：" + obj_nickname + "<br/>性别：" + obj_sex + "<br/>";
                                        }
                                        else
                                        {
                                            testcontent = "[添加好谈]昵称：" + obj_nickname + "(平台号)<br/>性别：" + obj_sex + "<br/>";
                                        }
                                    }
                                    else
                                    {
                                        if (msg.msgtype == 36)
                                        {
                                            testcontent = "[添加好谈]：" + obj_sex + "<br/>";
                                        }
                                        else
                                        {
                                            testcontent = "[添加好谈](平台号)：" + obj_sex + "<br/>";
                                        }
                                    }

                                }
                                else if (msg.msgtype == 37)
                                {
                                    // Type 37 wraps the encoded text with a phone-number prefix.
                                    testcontent = "[手机号]：" + testcontent + "<br/>";
                                }
                                else if (msg.msgtype == 39)
                                {
                                    JObject jo = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(rawcontent);
                                    var obj_province = HttpUtility.HtmlEncode(CheckData.Check_String(jo["province"]));
                                    var obj_city = HttpUtility.HtmlEncode(CheckData.Check_String(jo["city"]));
                                    // Type 39 reads province and city from JSON and replaces the
                                    // text only when province is non-empty, giving city, a city
                                    // suffix, a dash, then province.
                                    if (!string.IsNullOrEmpty(obj_province))
                                    {
                                        testcontent = "[地区]：" + obj_city + "市" + "-" + obj_province + "<br/>";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            // The time and the message text share one centered cell with no
                            // separator between them.
                            content += "<td align='center'>" + msg.createtime + testcontent + "</td>";

                        }

                    }
                    content += " </table>";
                    content += " </fieldset>";
                    content += "</td></tr>";
                    // The whole message block is added only when messages exist, followed by an
                    // empty 60px spacer row before the next session.
                    sb.Append(content);
                    sb.Append(" <tr height=\"60px\"><td></td></tr>");
                }
            }
            //表尾
            sb.Append("</tbody></table>");
            sb.Append("<div style=\"clear:both;\"></div>");
            sb.Append("<div style=\"clear:both;\"></div>");
            sb.Append("<div style=\"clear:both;\"></div>");
            sb.Append("</div>");
            sb.Append("</body>");
            string result = sb.ToString();
            return result;
        }

        /// <summary>
        /// (筛选)获取聊天会话的所有聊天记录
        /// </summary>
        /// <param name="sessionid"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TmpMessageItem> GetMessageBySessionId(string sessionid)
        {
            // The list is created before any checks, so every failure path returns an empty list,
            // not null.
            List<TmpMessageItem> result = new List<TmpMessageItem>();

            // With no connection string it logs and returns at once, without taking the lock.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("操作聊天会话记录数据，但是数据库连接串为空！");
                return result;
            }

            try
            {
                // A read lock lets many lookups run at once while keeping out code that takes the
                // same lock for writing.
                qMBZwWSU34c.EnterReadLock();
                string sql = "";

                // Each call opens its own connection, and the using blocks dispose the connection
                // and command even when an exception escapes.
                using (SQLiteConnection sqlConn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqlCommand = new SQLiteCommand())
                    {
                        sqlConn.Open();
                        sqlCommand.Connection = sqlConn;
                        SQLiteHelper helper = new SQLiteHelper(sqlCommand);
                        try
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            dic["sessionid"] = sessionid;
                            // The session id is bound as the parameter @sessionid and matched
                            // against loginwxid, so rows come back oldest first by createtime.
                            sql = @"select * from tb_message where loginwxid=@sessionid order by createtime asc";
                            DataTable table = helper.Select(sql, dic);
                            // The table's columns are mapped onto TmpMessageItem properties by
                            // ConvertHelper.
                            result = ConvertHelper<TmpMessageItem>.DataTableToList(table);
                        }
                        catch (Exception err)
                        {
                            // Query or mapping errors are logged here, and the method carries on
                            // with the empty list.
                            LogHelper.Log("会话数据，select data sql error:" + err.ToString());
                        }
                        sqlConn.Close();
                    }
                }

            }
            catch (Exception err)
            {
                // This catches errors from opening the connection or building the helper, and logs
                // them in the same format.
                LogHelper.Log("会话数据，select data sql error:" + err.ToString());
            }
            finally
            {
                // The finally block releases the read lock on every path that reaches the try,
                // including failures.
                qMBZwWSU34c.ExitReadLock();
            }


            return result;
        }
    }
}
