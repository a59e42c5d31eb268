/*
 * Asks the server about one fast reply by id and pushes the outcome into the settings form's
 * embedded Chromium browser. ReplyIdContext.FetchAndDispatch makes a blocking GET, records success
 * or an error in a ReplyResponder, then queues it onto the form's thread.
 * ReplyResponder.ApplyResult and ReplyCallbackScope.SendReply both update the page and call
 * SynchCommonData.SynchReply on success, otherwise run a message script.
 */
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
 public partial class JsFastReplyObject : JSObject
 {
  private sealed partial class FastReplyContext
  {
   /// <summary>
   /// Casts its argument to string, so any non-string object throws InvalidCastException.
   /// </summary>
   internal static void WriteLog(object message) =>
    LogHelper.Log((string)message);
  }

  private sealed class ReplyCallbackScope
  {
   public bool success;
   public FastReplyContext Logger;

   internal void SendReply()
   {
    if (success)
    {
     Logger.Owner.settingForm.Chromium.Browser.GetFrame("content")
      .ExecuteJavaScript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(433406) +
      JsonConvert.SerializeObject(Logger.data, Formatting.None) + ");");

     Logger.Owner.settingForm.
     Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(135962) +
     AppContextProvider.RuntimeHelper.WE68tYN8QQ() +
     global::StringTable.ResourceLookup.GDW0hjWIw4Y(7358));

     // Reached only on the success path, after both scripts are issued.
     SynchCommonData.SynchReply();
    }
    else
    {
     string message = AppContextProvider.RuntimeHelper.vXSGGJoHLZ();

     Logger.Owner.settingForm.
     Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(40680) +
     message + global::StringTable.ResourceLookup.GDW0hjWIw4Y(7358));
    }
   }
  }

  private sealed class ReplyIdContext
  {
   public int ReplyId;
   public JObject data;
   public JsFastReplyObject Owner;

   internal void FetchAndDispatch()
   {
    try
    {
     // The back-reference lets ApplyResult reach Owner and data later on the UI thread.
     ReplyResponder responder = new ReplyResponder();
     responder.Parent = this;

     Dictionary<string, string> headers =
      new Dictionary<string, string>();
     // The account_id header carries the reply id; the account itself goes in the r query
     // parameter.
     headers.Add("account_id", ReplyId.ToString());
     // Appending DateTime.Now.Ticks makes each request URL distinct.
     string url = Config.ServerURL + "/fastreply/get?r=" +
     Config.AccountID + "&t=" +
     DateTime.Now.Ticks;

     string result = RequestCommon.HttpGetData(url,
      "GET", headers);

     responder.success = false;
     responder.error = string.Empty;

     // An exact "ok" body skips parsing, leaving success false and error empty; a body that is not
     // a JSON object makes data null, so the indexer throws into the catch.
     if (string.Compare("ok", result) != 0)
     {
      JObject data = JsonConvert.DeserializeObject(result) as JObject;

      bool b = CheckData.Check_Bool(data["state"]);

      // Success is set only when state is false, and the reply item is then removed by id.
      if (!b)
      {
       responder.success = true;
       Owner.RemoveReplyItem(ReplyId);
      }
      else
      {
       responder.error = CheckData.Check_String(data["message"]);
      }
     }

     // BeginInvoke needs a live handle, so the UI update is dropped when the form has none or is
     // disposed.
     if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
     {
      return;
     }

     Owner.settingForm.BeginInvoke(new Action(responder.ApplyResult));
    }
    catch (Exception ex)
    {
     LogHelper.Log(String.Concat("JsFastReplyObject",
      ex.ToString()));
    }
   }
  }

  private sealed class ReplyResponder
  {
   public bool success;
   public string error;
   public ReplyIdContext Parent;

   internal void ApplyResult()
   {
    if (success)
    {
     Parent.Owner.settingForm.Chromium.Browser.GetFrame("content")
      .ExecuteJavaScript("currentFastReply = $.extend(currentFastReply, " +
      JsonConvert.SerializeObject(Parent.data, Formatting.None) + ");");

     Parent.Owner.settingForm.
     Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(135962) +
     AppContextProvider.RuntimeHelper.DfeJKmVs6p() +
     global::StringTable.ResourceLookup.GDW0hjWIw4Y(7358));

     SynchCommonData.SynchReply();
    }
    else
    {
     string message = AppContextProvider.RuntimeHelper.vXSGGJoHLZ();

     // Only an error equal to this one looked-up string swaps in a different message; empty errors
     // keep the default.
     if (string.Compare(error, global::StringTable.ResourceLookup.GDW0hjWIw4Y(432332)) == 0)
     {
      message = AppContextProvider.RuntimeHelper.eKwJ63YWXG();
     }

     Parent.Owner.settingForm.
     Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(40680) +
     message + global::StringTable.ResourceLookup.GDW0hjWIw4Y(7358));
    }
   }
  }

  private sealed partial class ReplyDataContext
  {
   public JObject data;
   public JsFastReplyObject Owner;
  }
 }
}
