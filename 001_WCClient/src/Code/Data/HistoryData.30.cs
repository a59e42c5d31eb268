/*
 * Renders a page of chat sessions as one HTML string: a header row built from titlemaps' labels,
 * then for each DataTable row a summary row and a detail row holding that session's message
 * history. Column lookups go through titlemaps' keys by position, so key order decides which
 * columns supply the session id, the display name and the session name. Messages come from
 * GetMessageBySessionId, with TmpData queried when that returns nothing, and each message is
 * rendered according to its msgtype, partly through buildMsg. Paging figures are written to hidden
 * inputs for page script to read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// 生成表格
        /// </summary>
        public string ExportDatatableToHtml(DataTable dt, Dictionary<string, string> titlemaps, int total, int tatalpage, int page, int pagesize)
        {
            // A StringBuilder gathers the outer markup; each session's message block is built as a
            // separate string and appended whole.
            StringBuilder sb = new StringBuilder();

            sb.Append(@"<div id=""icss"">");
            sb.Append(@"<div class=""tableDiv"" id=""tableDiv"" >");
            sb.Append(@"<table class=""gridtable"" id=""tbl""> ");
            sb.Append(@"<tbody id=""tbltBody""> ");
            sb.Append(@"<thead id=""tblthead"" style=""position: relative;top: expression(this.offsetParent.scrollTop);"">");
            sb.Append(@"<tr style=""background-color: #34738c !important;"">");

            sb.Append(@"<th id=""tblth_1"" code=""sessionid""  style=""width: 150px;"" >");
            sb.Append(@"<span style=""color:#ffffff;float: left;padding: 0.2em 0px 0px;"">会话ID</span>");
            sb.Append(@"</th>");

            sb.Append(@"<th id=""tblth_1"" code=""sessionid""   style=""width: 150px;"" >");
            sb.Append(@"<span style=""color:#ffffff;float: left;padding: 0.2em 0px 0px;"">会话名称</span>");
            // The hidden inputs carry colcount (the number of titlemaps entries), total,
            // totalpage, page and pagesize; they are emitted once, inside the second header cell.
            sb.Append(@"<input type=""hidden"" name=""colcount"" id=""colcount"" value=""" + titlemaps.Count + @""" /><input type=""hidden"" name=""total""  id=""total"" value=""" + total + @""" /><input type=""hidden"" name=""totalpage"" id=""totalpage"" value=""" + tatalpage + @""" /><input type=""hidden"" name=""page"" id=""page"" value=""" + page + @""" /><input type=""hidden"" name=""pagesize"" id=""pagesize"" value=""" + pagesize + @""" />");
            sb.Append(@"</th>");
            // One header cell per titlemaps value, in the dictionary's enumeration order, which is
            // also the order of colArray below, so labels line up with their data cells.
            foreach (string val in titlemaps.Values.ToList())
            {
                sb.Append(@"<th  style=""width: 150px;"" >");
                sb.Append(@"<span style=""color:#ffffff;float: left;padding: 0.2em 0px 0px;"">" + val + "</span>");
                sb.Append(@"</th>");
            }
            sb.Append(@"</tr> ");
            List<string> colArray = new List<string>();

            // Keys must name columns of dt; positions 0, 2 and 4 are read directly, so at least
            // five keys are needed.
            colArray = titlemaps.Keys.ToList();
            foreach (DataRow dr in dt.Rows)
            {

                // Each data row has two more cells than titlemaps has entries: the two fixed
                // columns plus one cell per key.
                sb.Append(@"<tr onmousemove=""this.className='trColor';"" onmouseout=""this.className='trOutColor';"">");
                // The two fixed headers take the session id (first key) and the session name (fifth
                // key, as in the message block below); the loop then writes every key's value.
                sb.Append(@"<td>" + System.Web.HttpUtility.HtmlEncode(dr[colArray[0]].ToString()) + @"</td>			");
                sb.Append(@"<td>" + System.Web.HttpUtility.HtmlEncode(dr[colArray[4]].ToString()) + @"</td>");

                for (int i = 0; i < colArray.Count; i++)
                {
                    sb.Append(@"<td>");
                    sb.Append(System.Web.HttpUtility.HtmlEncode(dr[colArray[i]].ToString()));
                    sb.Append(@"</td>");
                }
                sb.Append(@"</tr> ");



                //（聊天信息）
                //会话id 
                string seesionid = dr[colArray[0]].ToString();

                // The detail row's id is this session id, which lets page script pair it with its
                // summary row.
                var list = GetMessageBySessionId(seesionid);
                // A null or empty result from the first lookup falls through to TmpData's lookup
                // for the same session id.
                if (list == null || list.Count == 0)
                {
                    TmpData data = new TmpData();
                    list = data.GetMessageBySessionId(seesionid);
                }


                if (list.Count == 0)
                {
                    // Sessions with no messages get a single placeholder cell and skip the message
                    // block.
                    sb.Append(@"<tr id=""" + System.Web.HttpUtility.HtmlAttributeEncode(dr[colArray[0]].ToString()) + @"""><td colspan=""" + titlemaps.Count + @""">没有消息记录！</td></tr>");
                    continue;
                }
                else
                {
                    sb.Append(@"<tr id=""" + System.Web.HttpUtility.HtmlAttributeEncode(dr[colArray[0]].ToString()) + @"""><td colspan=""" + titlemaps.Count + @""">");
                    //开始写表
                    string rtn = string.Empty;
                    // The display name comes from the third key's column and is HTML-encoded once
                    // here, then reused as the sender label for every type 1 message.
                    var displayname = System.Web.HttpUtility.HtmlEncode(CheckData.Check_String(dr[colArray[2]]));
                    rtn = "";
                    rtn += @"<div  class=""bbm-box""><div>";
                    rtn += @"<div style=""background-color: #fff6de;display: flex;align-items: center;border-radius: 3px;margin: 10px 10px;padding: 5px 10px;""> 会话名称：";
                    rtn += @" "+ System.Web.HttpUtility.HtmlEncode(dr[colArray[4]].ToString()) + @"</div>  <div";
                    rtn += @" class=""bbm-bubble-text"">";
                    rtn += @"</div>";
                    rtn += @"<table class=""table-auto""><tbody>";
                    foreach (var item in list)
                    {
                        int msgType = item.msgtype;

                        // Type 1 messages are labelled with the row's display name rather than
                        // with a sender field on the message.
                        if (msgType == 1)
                        {
                            rtn += @"<tr><td class=""inst-allow-break"">";
                            rtn += $@"<strong>{displayname}: </strong> {item.createtime}</td></tr>";
                            rtn += buildMsg(item);
                        }
                        else if (msgType == 2 || msgType == 5 || msgType == 31 || msgType == 33 || msgType == 34 || msgType == 41 || msgType == 42)
                        {
                            var name = item.sendername;
                            // Only type 2 keeps the message's own sendername; the other listed
                            // types are labelled as system messages. A logtype above zero adds the
                            // revoked mark after the dashes.
                            if (msgType != 2) { name = "系统消息"; }
                            rtn += @"<tr><td class=""inst-allow-break"">";
                            rtn += $@"<strong> {System.Web.HttpUtility.HtmlEncode(name)}: </strong> {item.createtime}------{(item.logtype > 0 ? "已撤销" : "")}</td></tr>";
                            rtn += buildMsg(item);
                            rtn = rtn ?? "";
                        }
                        else
                        {
                            // Remaining types are URL-decoded first; types 36 to 39 are
                            // reformatted below, and any other type shows the decoded text as it
                            // is.
                            string content = System.Web.HttpUtility.UrlDecode(item.content);
                            try
                            {
                                if (item.msgtype == 36 || item.msgtype == 38)
                                {
                                    // If the payload is malformed or not a JSON object, parsing or
                                    // indexing throws, the empty catch swallows it, and content
                                    // stays as the decoded text.
                                    JObject jsonObj = JsonConvert.DeserializeObject(content) as JObject;
                                    string company = CheckData.Check_String(jsonObj["enterprise_card_corp_name"]);
                                    string displayname_1 = CheckData.Check_String(jsonObj["display_name"]);
                                    // For example, type 36 with enterprise_card_corp_name "A" and
                                    // display_name "B" becomes "[推荐名片，A，个人-B]"; with no company
                                    // name it becomes "[推荐个人名片，B]". Type 38 uses the enterprise
                                    // wording instead.
                                    if (!String.IsNullOrEmpty(company))
                                    {
                                        if (item.msgtype == 36)
                                        {
                                            content = $@"[推荐名片，{company}，个人-{displayname_1}]";
                                        }
                                        else
                                        {
                                            content = $@"[推荐名片，{company}，企业-{displayname_1}]";
                                        }
                                    }
                                    else
                                    {
                                        if (item.msgtype == 36)
                                        {
                                            content = $"[推荐个人名片，{displayname_1}]";
                                        }
                                        else
                                        {
                                            content = $"[推荐企业名片，{displayname_1}]";
                                        }
                                    }
                                }
                                else if (item.msgtype == 37)
                                {
                                    // Type 37 wraps the decoded text as it is, without any JSON
                                    // parsing.
                                    content = $"[发送好友申请，{content}]";
                                }
                                else if (item.msgtype == 39)
                                {
                                    JObject jsonObj = JsonConvert.DeserializeObject(content) as JObject;
                                    string reqmsg = CheckData.Check_String(jsonObj["request_message"]);
                                    string url = CheckData.Check_String(jsonObj["display_name"]);
                                    // Type 39 is rewritten only when request_message is non-empty;
                                    // otherwise the decoded JSON text itself is shown.
                                    if (!string.IsNullOrEmpty(reqmsg))
                                    {
                                        content = $"[发送好友申请，{url}，{reqmsg}]";
                                    }
                                }
                            }
                            catch (Exception) { }

                            // The final content is HTML-encoded here, after any reformatting, so
                            // the card and request text is encoded too.
                            rtn = rtn +
                                @"<tr><td class=""inst-allow-break"">"
                                + "<strong> 其他消息 </strong> " + item.createtime +
                                System.Web.HttpUtility.HtmlEncode(content) +
                                @"</td></tr>";
                        }
                    }

                    // The inner table-auto table and tbody are closed first; the two div closing
                    // tags then match the bbm-box and inner div opened above.
                    rtn += @"</tbody></table>";
                    rtn += @"</div>";
                    rtn += @"</div>";
                    sb.Append(rtn);
                    sb.Append(@"</td></tr>");
                }
            }
            // Closing tags for the outer tbody and table follow the last session's rows, and the
            // built string is returned.
            sb.Append(@"</tbody> ");
            sb.Append(@"</table> ");
            sb.Append(@"</div>");
            string str = sb.ToString();
            return str;
        }
    }
}
