using System;
using System.Linq;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;

namespace WCClient.Code.JSObjects
{
  public partial class JsHistoryObject : JSObject
  {
    /// <summary>
    /// Each name exposed to the page is bound to one handler here, and a page call with an
    /// unregistered name reaches no handler. Every handler except the account request catches its
    /// own exceptions and writes them to the log, so script errors never reach the browser host.
    /// </summary>
    internal JsHistoryObject(WCClient.Forms.frmHistory frm)
    {
      this.historyForm = frm;
      this.AddFunction(GetString(13656)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleMessageRecord);
      this.AddFunction(GetString(117776)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleEvaluationSave);
      this.AddFunction(GetString(143474)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleHistoryAction);
      this.AddFunction(GetString(117944)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleHistoryQuery);
      this.AddFunction(GetString(143500)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleHistoryFilter);
      this.AddFunction(GetString(143536)).Execute += new CfrV8HandlerExecuteEventHandler(this.CopyToClipboard);
      this.AddFunction(GetString(117826)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleAddressText);
      this.AddFunction(GetString(117850)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleHistoryOpen);
      this.AddFunction(GetString(143558)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleHistoryLoad);
      this.AddFunction(GetString(117802)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleHistoryExport);
      this.AddFunction(GetString(50236)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleTextValidated);
      this.AddFunction(GetString(50262)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleMessageLogged);
      this.AddFunction(GetString(143576)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleKeyValueReceived);
      this.AddFunction("GetMessageRecord").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleAccountRequest);
      this.AddFunction(GetString(31192)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleDataReceived);
      this.AddFunction("LoadHistoryDetail").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleSessionContent);
      this.AddFunction("ReloadHistory").Execute += new CfrV8HandlerExecuteEventHandler(this.ForwardTextToHost);
      this.AddFunction("getFilterHistory").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleEvaluationData);
    }

    private void HandleEvaluationData(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        if (e.Arguments != null && e.Arguments.Length > 0)
        {
          JsHistoryObject.EvaluationContext ac = new JsHistoryObject.EvaluationContext();
          ac.owner = this;
          // If the argument deserializes to null, nothing is read and no background work starts.
          if ((object) (ac.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString())) == null)
          {
            return;
          }
          // An absent session or rating id makes the long or int cast throw, so the request is
          // logged and dropped. Reading every field before BeginInvoke means bad input never
          // reaches the background work.
          ac.visitorid = (string) ac.data[GetString(7552)];
          ac.sessionid = (long) ac.data[GetString(7618)];
          ac.evaluateid = (int) ac.data[GetString(14548)];
          ac.evaluateremark = (string) ConvertText((string) ac.data[GetString(14602)]);
          // Apply runs on a thread-pool thread through the delegate's BeginInvoke, so the page
          // call returns at once. Failures inside Apply are not caught by this handler.
          new Action(ac.Apply).BeginInvoke(null, null);
        }
      }
      catch (Exception ex)
      {
        WriteLog(GetString(143650) + ex.ToString());
      }
    }

    private void ForwardTextToHost(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        if (e.Arguments != null && e.Arguments.Length > 0)
        {
          string s = (string) ConvertText(e.Arguments[0].ToString());
          SendToHost(WrapText(s));
        }
      }
      catch (Exception ex)
      {
        WriteLog(GetString(143712) + ex.ToString());
      }
    }

    private void HandleSessionContent(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        if (e.Arguments != null && e.Arguments.Length > 0)
        {
          JsHistoryObject.SessionContentContext context = new JsHistoryObject.SessionContentContext();
          context.owner = this;
          JObject r = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
          if (r == null)
            return;
          context.sessionid = (long) r[GetString(7618)];
          // A zero session id or empty content ends the request quietly, and no background work is
          // queued.
          if (context.sessionid == 0L)
            return;
          context.content = (string) r[GetString(24230)];
          if (string.IsNullOrEmpty(context.content))
            return;
          // The context object holds copies of the parsed fields, so the background work does not
          // depend on the event arguments after this handler returns.
          new Action(context.Apply).BeginInvoke(null, null);
        }
      }
      catch (Exception ex)
      {
        WriteLog(GetString(143772) + ex.ToString());
      }
    }

    private void HandleDataReceived(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        if (e.Arguments != null && e.Arguments.Length > 0)
        {
          JsHistoryObject.DataContext context = new JsHistoryObject.DataContext();
          context.owner = this;
          context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
          if (context.data == null)
            return;
          new Action(context.Apply).BeginInvoke(null, null);
        }
      }
      catch (Exception ex)
      {
        WriteLog(GetString(143828) + ex.ToString());
      }
    }

    private void HandleAccountRequest(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      // These checks sit outside the try block, so a malformed JSON argument or a non-string field
      // throws to the caller instead of being logged.
      if (e.Arguments == null || e.Arguments.Length <= 0)
        return;
      JObject p = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
      if (p == null)
        return;
      string s1 = (string) p[GetString(50440)];
      string s2 = (string) p[GetString(158)];
      if (string.IsNullOrEmpty(s1))
        return;
      try
      {
        // Two configured values are opened as they are; any other value is built into a full
        // address from the URL prefix, the page value, the second field and the account, session
        // and operator IDs.
        if (!s1.Equals(GetString(24854), StringComparison.OrdinalIgnoreCase) && !s1.Equals(GetString(9738), StringComparison.OrdinalIgnoreCase))
        {
          s1 = string.Concat(new object[]
          {
            GetUrlPrefix(),
            GetString(24874),
            s1,
            GetString(24928),
            s2,
            GetString(24940),
            (object) Config.AccountID,
            GetString(24966),
            (object) Config.SID,
            GetString(16674),
            (object) Config.OperatorID
          });
        }
        OpenAddress(s1);
      }
      catch (Exception ex)
      {
        WriteLog(GetString(143884) + ex.ToString());
      }
    }

    private void HandleKeyValueReceived(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        // There is no argument-count check here; an empty argument list throws inside the try and
        // is only logged.
        JObject jo = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
        if (jo == null)
          return;
        // Both keys must be present before anything is saved, so a partial pair is ignored.
        if (jo[GetString(31812)] == null || jo[GetString(31834)] == null)
          return;
        SaveKeyValue(jo[GetString(31812)].ToString(), jo[GetString(31834)].ToString());
      }
      catch (Exception ex)
      {
        WriteLog(GetString(143938) + ex.ToString());
      }
    }

    private void HandleMessageLogged(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        if (e.Arguments != null && e.Arguments.Length > 0)
        {
          string message = (string) ConvertText(e.Arguments[0].ToString());
          LogMessage(GetLogCategory(), message);
        }
      }
      catch (Exception ex)
      {
        WriteLog(GetString(143998) + ex.ToString());
      }
    }

    private void HandleTextValidated(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        if (e.Arguments != null && e.Arguments.Length > 0)
        {
          string text = (string) ConvertText(e.Arguments[0].ToString());
          // Text that is empty after conversion, or that is not an http or https address, is
          // dropped without logging.
          if (!string.IsNullOrEmpty(text) && IsWebAddress(text))
            OpenAddress(text);
        }
      }
      catch (Exception ex)
      {
        WriteLog(GetString(144058) + ex.ToString());
      }
    }

    private static bool IsWebAddress(string text)
    {
      Uri uri;
      if (!Uri.TryCreate(text.Trim(), UriKind.Absolute, out uri))
        return false;
      return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
    }
  }
}
