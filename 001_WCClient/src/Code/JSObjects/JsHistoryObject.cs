/*
 * Exposes host-side functions to JavaScript running in the history form's Chromium page. The
 * constructor registers each function name and wires its Execute event to a handler. Handlers read
 * the first argument as a JSON object or a URL-encoded string and check the fields they need. They
 * then either call a helper directly or fill a small context object, set its owner to this
 * instance, and start its Apply asynchronously through delegate BeginInvoke. Errors raised inside
 * a handler's try block are logged with a resource-string prefix instead of being passed back to
 * the page.
 */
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
    /// Four page-side names are literal strings and the rest come from the resource table. Page
    /// names need not match handler names; for example, ReloadHistory runs ForwardTextToHost.
    /// </summary>
    internal JsHistoryObject(WCClient.Forms.frmHistory frm)
    {
      this.historyForm = frm;
      this.AddFunction((string)GetResourceString(13656)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleShowDevTools);
      this.AddFunction((string)GetResourceString(117776)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleLoadData);
      this.AddFunction((string)GetResourceString(143474)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleNavigate);
      this.AddFunction((string)GetResourceString(117944)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleSaveReport);
      this.AddFunction((string)GetResourceString(143500)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleExportWorks);
      this.AddFunction((string)GetResourceString(143536)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandlePlaceholder);
      this.AddFunction((string)GetResourceString(117826)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleSessionSelect);
      this.AddFunction((string)GetResourceString(117850)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleHistoryQuery);
      this.AddFunction((string)GetResourceString(143558)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleOpenBrowser);
      this.AddFunction((string)GetResourceString(117802)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandlePageChange);
      this.AddFunction((string)GetResourceString(50236)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleTextValidated);
      this.AddFunction((string)GetResourceString(50262)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleMessageLogged);
      this.AddFunction((string)GetResourceString(143576)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleKeyValueReceived);
      this.AddFunction("GetMessageRecord").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleAccountRequest);
      this.AddFunction((string)GetResourceString(31192)).Execute += new CfrV8HandlerExecuteEventHandler(this.HandleDataReceived);
      this.AddFunction("LoadHistoryDetail").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleSessionContent);
      this.AddFunction("ReloadHistory").Execute += new CfrV8HandlerExecuteEventHandler(this.ForwardTextToHost);
      this.AddFunction("getFilterHistory").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleEvaluationData);
    }

    /// <summary>
    /// Needs a JSON object carrying a visitor id, a numeric session id, a numeric evaluation id and
    /// a URL-encoded remark before anything is queued.
    /// </summary>
    private void HandleEvaluationData(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        if (e.Arguments != null && e.Arguments.Length > 0)
        {
          JsHistoryObject.EvaluationContext ac = new JsHistoryObject.EvaluationContext();
          ac.owner = this;
          // A JSON text of null deserializes to null and returns silently. Any other non-object
          // JSON throws and is logged.
          if ((object) (ac.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString())) == null)
          {
            return;
          }
          // A missing string field becomes null. A missing or non-numeric field makes the long or
          // int cast throw, so the call is logged and Apply never runs.
          ac.visitorid = (string) ac.data[(string)GetResourceString(7552)];
          ac.sessionid = (long) ac.data[(string)GetResourceString(7618)];
          ac.evaluateid = (int) ac.data[(string)GetResourceString(14548)];
          ac.evaluateremark = (string) UrlDecodeString((string) ac.data[(string)GetResourceString(14602)]);
          // Apply runs asynchronously and nothing waits for it, so exceptions thrown inside Apply
          // do not reach the catch below.
          new Action(ac.Apply).BeginInvoke(null, null);
        }
      }
      catch (Exception ex)
      {
        LogError((string)GetResourceString(143650) + ex.ToString());
      }
    }

    /// <summary>
    /// The argument is URL-decoded first, then passed through ConvertHtmlToText, and that result
    /// goes to CopyToClipboard.
    /// </summary>
    private void ForwardTextToHost(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        if (e.Arguments != null && e.Arguments.Length > 0)
        {
          string s = (string) UrlDecodeString(e.Arguments[0].ToString());
          CopyToClipboard(ConvertHtmlToText(s));
        }
      }
      catch (Exception ex)
      {
        LogError((string)GetResourceString(143712) + ex.ToString());
      }
    }

    /// <summary>
    /// Work is queued only for a nonzero session id with non-empty content. For example, a session
    /// id of 0, or an empty content string, returns without calling Apply.
    /// </summary>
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
          context.sessionid = (long) r[(string)GetResourceString(7618)];
          if (context.sessionid == 0L)
            return;
          context.content = (string) r[(string)GetResourceString(24230)];
          if (string.IsNullOrEmpty(context.content))
            return;
          new Action(context.Apply).BeginInvoke(null, null);
        }
      }
      catch (Exception ex)
      {
        LogError((string)GetResourceString(143772) + ex.ToString());
      }
    }

    /// <summary>
    /// Unlike the other context handlers, the whole parsed object goes to the context without any
    /// field checks.
    /// </summary>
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
        LogError((string)GetResourceString(143828) + ex.ToString());
      }
    }

    /// <summary>
    /// The argument checks and JSON parsing sit outside the try block, so a malformed argument
    /// escapes this handler instead of being logged.
    /// </summary>
    private void HandleAccountRequest(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      if (e.Arguments == null || e.Arguments.Length <= 0)
        return;
      JObject p = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
      if (p == null)
        return;
      string s1 = (string) p[(string)GetResourceString(50440)];
      string s2 = (string) p[(string)GetResourceString(158)];
      if (string.IsNullOrEmpty(s1))
        return;
      try
      {
        // If s1 matches either resource value, ignoring case, it is opened unchanged. Any other
        // value is embedded into a URL built from the download base, s2 and the account, SID and
        // operator values from Config.
        if (!s1.Equals((string)GetResourceString(24854), StringComparison.OrdinalIgnoreCase) && !s1.Equals((string)GetResourceString(9738), StringComparison.OrdinalIgnoreCase))
        {
          // string.Concat treats a null s2 as empty, so a missing second field still yields a URL.
          s1 = string.Concat(new object[]
          {
            GetDownloadUrl(),
            (string)GetResourceString(24874),
            s1,
            (string)GetResourceString(24928),
            s2,
            (string)GetResourceString(24940),
            Config.AccountID,
            (string)GetResourceString(24966),
            Config.SID,
            (string)GetResourceString(16674),
            Config.OperatorID
          });
        }
        OpenInBrowser(s1);
      }
      catch (Exception ex)
      {
        LogError((string)GetResourceString(143884) + ex.ToString());
      }
    }

    /// <summary>
    /// There is no argument-count check. Null or empty arguments throw inside the try block and are
    /// logged.
    /// </summary>
    private void HandleKeyValueReceived(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        JObject jo = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
        if (jo == null)
          return;
        // Both keys must be present. Their tokens are converted with ToString, so a nested object
        // arrives as JSON text.
        if (jo[(string)GetResourceString(31812)] == null || jo[(string)GetResourceString(31834)] == null)
          return;
        UpdateSetting(jo[(string)GetResourceString(31812)].ToString(), jo[(string)GetResourceString(31834)].ToString());
      }
      catch (Exception ex)
      {
        LogError((string)GetResourceString(143938) + ex.ToString());
      }
    }

    private void HandleMessageLogged(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        if (e.Arguments != null && e.Arguments.Length > 0)
        {
          string message = (string) UrlDecodeString(e.Arguments[0].ToString());
          // The decoded text goes together with the GetPictureViewer result to ShowPictureViewer.
          ShowPictureViewer(GetPictureViewer(), message);
        }
      }
      catch (Exception ex)
      {
        LogError((string)GetResourceString(143998) + ex.ToString());
      }
    }

    private void HandleTextValidated(object sender, CfrV8HandlerExecuteEventArgs e)
    {
      try
      {
        if (e.Arguments != null && e.Arguments.Length > 0)
        {
          string text = (string) UrlDecodeString(e.Arguments[0].ToString());
          // Only text that IsWebAddress accepts is opened. The untrimmed decoded text is what gets
          // passed on.
          if (!string.IsNullOrEmpty(text) && IsWebAddress(text))
            OpenInBrowser(text);
        }
      }
      catch (Exception ex)
      {
        LogError((string)GetResourceString(144058) + ex.ToString());
      }
    }

    /// <summary>
    /// The text is trimmed and must parse as an absolute URI with an http or https scheme. Relative
    /// paths and other schemes such as ftp return false.
    /// </summary>
    private static bool IsWebAddress(string text)
    {
      Uri uri;
      if (!Uri.TryCreate(text.Trim(), UriKind.Absolute, out uri))
        return false;
      return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
    }
  }
}
