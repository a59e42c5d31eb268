/*
 * Fetches one page of WeChat messages from the server and hands the result to the hosted browser
 * page. GetWeChatMessages copies the paging and filter fields from the page's request into a form
 * dictionary and posts them through the host form's HTTP helper. The reply is parsed, and then
 * either the page's wechatMessage.init receives the list with paging figures, or a script carrying
 * an error message runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
  public partial class JsWeChatMessageObject : Chromium.WebBrowser.JSObject
  {
    public void GetWeChatMessages(JObject data)
    {
      // The request runs on a thread pool thread, and only the answer is posted back to the
      // form's UI thread with BeginInvoke.
      Action invokeMethod = delegate
      {
        try
        {
          int pageSize = CheckData.Check_Int(data["pageSize"]);
          int currPage = CheckData.Check_Int(data["currPage"]);
          string queryValue = (string)CheckData.Check_String(data["queryValue"]);
          string serverTime = (string)CheckData.Check_String(data["serverTime"]);
          string serverVcs = (string)CheckData.Check_String(data["serverVcs"]);
          string startTime = (string)CheckData.Check_String(data["startTime"]);

          Dictionary<string, string> dic = new Dictionary<string, string>();
          dic["currPage"] = currPage.ToString();
          dic["pageSize"] = pageSize.ToString();
          dic["queryValue"] = queryValue;
          dic["serverTime"] = serverTime;
          dic["serverVcs"] = serverVcs;
          dic["startTime"] = startTime;
          string json = this.hostForm.ClientSmsHttpRequest("/wxmodule/SmsResolve", "/wxsmsresolve/getData", dic, "");

          bool success = false;
          JObject jData = null;
          // Only a reply that differs from this fixed resource string is parsed; otherwise jData
          // stays null and the error branch runs.
          if (string.Compare((string)StringTable.ResourceLookup.GDW0hjWIw4Y(25788), json) != 0)
          {
            jData = JsonConvert.DeserializeObject(json) as JObject;
            // success is set only when the reply's allDataLoaded reads as false.
            if (!CheckData.Check_Bool(jData["allDataLoaded"]))
            {
              success = true;
            }
          }
          // Checked again because the form may have closed while the request was running.
          if (this.hostForm.IsHandleCreated && !this.hostForm.IsDisposed)
          {
            this.hostForm.BeginInvoke(new Action(delegate
            {
              if (success)
              {
                JObject result = new JObject();
                // filterData becomes null when the reply has no list2 entry.
                result.Add("filterData", jData["list2"] == null ? null : JToken.FromObject(jData["list2"]));
                result.Add("currPage", currPage);
                result.Add("pageSize", pageSize);
                // Round up so a partial last page counts, e.g. total 45 with pageSize 10 gives
                // 4.5, which becomes 5 pages.
                result.Add("totalPage", (int)Math.Ceiling((double)CheckData.Check_Double(jData["total"]) / pageSize));
                result.Add((string)StringTable.ResourceLookup.GDW0hjWIw4Y(13048), CheckData.Check_Int(jData["total"]));

                var mainFrame = this.hostForm.Chromium.Browser.GetFrame("MainFrame");
                mainFrame.ExecuteJavaScript("wechatMessage.init(" + JsonConvert.SerializeObject(result, Formatting.None, Consts.DateTimeConverter) + ");");
              }
              else
              {
                // code stays null when nothing was parsed, so none of the comparisons below match
                // and the default message is kept.
                string code = jData == null ? null : (string)CheckData.Check_String(jData[(string)StringTable.ResourceLookup.GDW0hjWIw4Y(25832)]);
                string message = (string)AppSession.AppDataProvider.MEfvWk1I7m();
                // The checks are independent, so when several could match, the last matching one
                // sets the message.
                if (string.Compare(code, (string)StringTable.ResourceLookup.GDW0hjWIw4Y(423502)) == 0)
                {
                  message = (string)AppSession.AppDataProvider.Q4yveHa1G6();
                }
                if (string.Compare(code, (string)StringTable.ResourceLookup.GDW0hjWIw4Y(137098)) == 0)
                {
                  message = (string)AppSession.AppDataProvider.PimvErJbMx();
                }
                if (string.Compare(code, (string)StringTable.ResourceLookup.GDW0hjWIw4Y(22664)) == 0)
                {
                  message = (string)AppSession.AppDataProvider.Oy2vowKvkk();
                }
                // The message is placed between two fixed script fragments and run in the browser.
                this.hostForm.Chromium.ExecuteJavascript((string)StringTable.ResourceLookup.GDW0hjWIw4Y(40680) + message + (string)StringTable.ResourceLookup.GDW0hjWIw4Y(7358));
              }
            }));
          }
        }
        catch (Exception e)
        {
          // A failure before the post to the UI thread is only logged, and the page gets no reply.
          LogHelper.Log("JsWeChatMessageObject.GetWeChatMessages:" + e.ToString());
        }
      };
      if (this.hostForm.IsHandleCreated && !this.hostForm.IsDisposed)
      {
        System.Threading.ThreadPool.QueueUserWorkItem(delegate { invokeMethod(); });
      }
    }
  }
}
