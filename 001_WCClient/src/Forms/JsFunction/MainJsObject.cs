/*
 * Two private handlers page auto-reply rules and push each page to the "main" frame of the
 * embedded Chromium browser by calling showAutoItem with a JSON object. GetAutoReplyDate pages the
 * in-memory autoReplyList itself. GetAutoReplyList asks the server for a page through the settings
 * form's token HTTP request, then adds the cached operators and the current operator ID. Both run
 * their final script through BeginInvoke, and only while the form's handle exists and the form is
 * not disposed. Exceptions are logged and not rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.IO.Compression;
using System.Management;
using System.Net.NetworkInformation;
using WCClient.Code.Common;
using WCClient.Code;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms.JsFunction
{
    internal partial class MainJsObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// 获取自动回复联调
        /// </summary>
        private void GetAutoReplyDate(JObject data)
        {
            try
            {
                int currPage = CheckData.Check_Int(data["currPage"]);
                int pageSize = CheckData.Check_Int(data["pageSize"]);
                // A null or empty list sends nothing to the page, so the page is not called at
                // all.
                if (autoReplyList != null && autoReplyList.Count > 0)
                {
                    int listCount = autoReplyList.Count;
                    JObject replyobj = new JObject();
                    // For example, 23 rules with pageSize 10 give Ceiling(2.3) = 3 pages, and
                    // currPage 3 skips 20 rules and takes the last 3.
                    int allPage = (int)Math.Ceiling(listCount * 1.00 / pageSize);
                    IEnumerable<ReplyRuleItem> itemList = autoReplyList.Skip((currPage - 1) * pageSize).Take(pageSize);
                    replyobj.Add("itemList", JToken.FromObject(itemList));
                    replyobj.Add("currPage", currPage);
                    replyobj.Add("pageSize", pageSize);
                    replyobj.Add("allPage", allPage);
                    replyobj.Add("allCount", listCount);
                    if (mainform.IsHandleCreated && !mainform.IsDisposed)
                    {
                        // The lambda captures replyobj and runs later on the form's UI thread,
                        // which owns the browser control.
                        mainform.BeginInvoke(new Action(() =>
                        {
                            mainform.Chromium.Browser.GetFrame("main").ExecuteJavaScript("showAutoItem(" + replyobj + ");");
                        }));
                    }
                }
            }
            catch (Exception ex) { LogHelper.Log("--display_keywords_list--" + ex.ToString()); }
        }

        /// <summary>
        /// 自动回复调用
        /// </summary>
        private void GetAutoReplyList(JObject data)
        {
            try
            {
                bool success;
                JObject jData;
                string resultString = "";

                // This call runs on the calling thread, before the request, without going through
                // BeginInvoke.
                mainform.Chromium.Browser.GetFrame("main").ExecuteJavaScript("showLoading();");

                int currPage = CheckData.Check_Int(data["currPage"]);       // 数据请求起始位置
                int pageSize = CheckData.Check_Int(data["pageSize"]);       // 每一页请求条数

                //1、根据输入关键词查询
                resultString = ((frmSetting)mainform).WeChat_Token_WbHttpRequest("get_autoReplyList", data, "");
                success = false;
                jData = null;
                // An empty response leaves success false, so the error callback runs instead of
                // showAutoItem.
                if (string.Compare("", resultString) != 0)
                {
                    jData = JsonConvert.DeserializeObject(resultString) as JObject;
                    // The call counts as successful only when the response's "error" field checks
                    // as false.
                    if (!CheckData.Check_Bool(jData["error"]))
                    {
                        success = true;
                    }
                }

                if (mainform.IsHandleCreated && !mainform.IsDisposed)
                {
                    mainform.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            //2、封装数据请求
                            JObject jObject = new JObject();
                            // The server's key is lowercase "itemlist", but the page receives it
                            // as "itemList".
                            jObject.Add("itemList", jData["itemlist"] == null ? null : JToken.FromObject(jData["itemlist"]));
                            List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                            jObject.Add("operatorList", operators == null ? null : JToken.FromObject(operators));
                            jObject.Add("operatorId", Config.OperatorID);
                            jObject.Add("currPage", currPage);
                            jObject.Add("pageSize", pageSize);
                            // For example, a total of 45 with pageSize 10 gives 5 pages.
                            jObject.Add("allPage", (int)Math.Ceiling(CheckData.Check_Int(jData["total"]) * 1.00 / pageSize));
                            jObject.Add("allCount", CheckData.Check_Int(jData["total"]));

                            // Dates are formatted by Consts.DateTimeConverter rather than the
                            // serializer's default.
                            mainform.Chromium.Browser.GetFrame("main").ExecuteJavaScript("showAutoItem(" + JsonConvert.SerializeObject(jObject, Formatting.None, Consts.DateTimeConverter) + ");");
                        }
                        else
                        {
                            // On failure, the page's autoreplyfunerror gets an array holding one
                            // object with code -100 and an empty id. This call goes through
                            // Chromium.ExecuteJavascript, not the "main" frame.
                            mainform.Chromium.ExecuteJavascript("autoreplyfunerror(" + "[{\"code\":\"-100\",\"mes\":\"获取聊天室列表失败，请重试\",\"id\":\"\"}]" + ");");
                        }
                    }));
                }
            }
            catch (Exception ex) { LogHelper.Log("--GetAutoReplyList--" + ex.ToString()); }
        }
    }
}
