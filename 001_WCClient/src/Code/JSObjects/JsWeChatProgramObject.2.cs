/*
 * These handlers serve calls from page script through the Chromium V8 bridge, and each one reads
 * its first argument as a JSON object. Most of them store the parsed object and this instance in a
 * new per-call state object, then pass one of that object's methods to BeginInvokeAction instead
 * of calling it directly. Parse failures are logged with a looked-up prefix. Most handlers then
 * run a script in settingForm's browser, built from GetClientInfo placed between two looked-up
 * texts. The last handler instead queues a save dialog and an HTTP download onto settingForm.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
  public partial class JsWeChatProgramObject : Chromium.WebBrowser.JSObject
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ParseArgsThenInvokeCallback(object a, CfrV8HandlerExecuteEventArgs b)
    {
      try
      {
        // A null or empty argument array ends the call silently, with no log and no page script.
        if (b.Arguments != null && b.Arguments.Length != 0)
        {
          // A new state object is made for each call, so two calls never share parsed data. The
          // queued method reads this instance and the JSON from it.
          CallbackStateA callbackState = new CallbackStateA();
          callbackState.fbk = this;
          // Only the first argument is used, via ToString, and any extra arguments are ignored.
          // Text that is not a JSON object throws into the catch. The JSON literal null yields
          // null and returns quietly.
          callbackState.data = JsonConvert.DeserializeObject<JObject>(((object[]) b.Arguments)[0].ToString());
          if (callbackState.data == null)
            return;
          // Only a non-null parsed object reaches this queuing step.
          BeginInvokeAction(new Action(callbackState.fbl), null, null);
        }
      }
      catch (Exception ex)
      {
        // The log line is a looked-up prefix followed by the full exception text, including its
        // stack trace.
        LogMessage(ConcatStrings(LookupText(187778), ex.ToString()));
        // The script sent back to settingForm's browser is GetClientInfo wrapped between two
        // looked-up texts. Several handlers below send this same script.
        ExecuteScript(GetChromiumBrowser(settingForm), ConcatThreeStrings(LookupText(40680), GetClientInfo(), LookupText(7358)));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ParseArgsThenScheduleCallback(object a, CfrV8HandlerExecuteEventArgs b)
    {
      try
      {
        if (b.Arguments != null && b.Arguments.Length != 0)
        {
          CallbackStateB callbackState = new CallbackStateB();
          callbackState.fbo = this;
          // This handler follows the same shape as the one above, but its failure path posts
          // NotifyPageNotice instead of running script.
          callbackState.data = JsonConvert.DeserializeObject<JObject>(((object[]) b.Arguments)[0].ToString());
          if (callbackState.data == null)
            return;
          BeginInvokeAction(new Action(callbackState.fbp), null, null);
        }
      }
      catch (Exception ex)
      {
        // Each handler logs with its own looked-up prefix, so the log shows which bridge call
        // failed.
        LogMessage(ConcatStrings(LookupText(187850), ex.ToString()));
        // This failure notice is posted to settingForm's thread instead of running script directly
        // from the callback.
        BeginInvokeDelegate(settingForm, new Action(this.NotifyPageNotice));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ParseArgsThenDispatchAction(object a, CfrV8HandlerExecuteEventArgs b)
    {
      try
      {
        if (b.Arguments != null && b.Arguments.Length != 0)
        {
          CallbackStateC callbackState = new CallbackStateC();
          callbackState.fbs = this;
          callbackState.data = JsonConvert.DeserializeObject<JObject>(((object[]) b.Arguments)[0].ToString());
          if (callbackState.data == null)
            return;
          BeginInvokeAction(new Action(callbackState.fbt), null, null);
        }
      }
      catch (Exception ex)
      {
        LogMessage(ConcatStrings(LookupText(187930), ex.ToString()));
        ExecuteScript(GetChromiumBrowser(settingForm), ConcatThreeStrings(LookupText(40680), GetClientInfo(), LookupText(7358)));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ParseArgsThenRunDeferred(object a, CfrV8HandlerExecuteEventArgs b)
    {
      try
      {
        if (b.Arguments != null && b.Arguments.Length != 0)
        {
          CallbackStateD callbackState = new CallbackStateD();
          callbackState.fbw = this;
          callbackState.data = JsonConvert.DeserializeObject<JObject>(((object[]) b.Arguments)[0].ToString());
          if (callbackState.data == null)
            return;
          BeginInvokeAction(new Action(callbackState.fbx), null, null);
        }
      }
      catch (Exception ex)
      {
        // This reuses the same log prefix as ParseArgsThenInvokeCallback, so log lines from these
        // two handlers look alike.
        LogMessage(ConcatStrings(LookupText(187778), ex.ToString()));
        ExecuteScript(GetChromiumBrowser(settingForm), ConcatThreeStrings(LookupText(40680), GetClientInfo(), LookupText(7358)));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ParseArgsThenQueueCallback(object a, CfrV8HandlerExecuteEventArgs b)
    {
      try
      {
        if (b.Arguments != null && b.Arguments.Length != 0)
        {
          CallbackStateE callbackState = new CallbackStateE();
          callbackState.fca = this;
          callbackState.data = JsonConvert.DeserializeObject<JObject>(((object[]) b.Arguments)[0].ToString());
          if (callbackState.data == null)
            return;
          BeginInvokeAction(new Action(callbackState.fcb), null, null);
        }
      }
      catch (Exception ex)
      {
        LogMessage(ConcatStrings(LookupText(188002), ex.ToString()));
        ExecuteScript(GetChromiumBrowser(settingForm), ConcatThreeStrings(LookupText(40680), GetClientInfo(), LookupText(7358)));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ParseArgsThenPostCallback(object a, CfrV8HandlerExecuteEventArgs b)
    {
      try
      {
        if (b.Arguments != null && b.Arguments.Length != 0)
        {
          CallbackStateF callbackState = new CallbackStateF();
          callbackState.fce = this;
          callbackState.data = JsonConvert.DeserializeObject<JObject>(((object[]) b.Arguments)[0].ToString());
          if (callbackState.data == null)
            return;
          BeginInvokeAction(new Action(callbackState.fcf), null, null);
        }
      }
      catch (Exception ex)
      {
        LogMessage(ConcatStrings(LookupText(188080), ex.ToString()));
        ExecuteScript(GetChromiumBrowser(settingForm), ConcatThreeStrings(LookupText(40680), GetClientInfo(), LookupText(7358)));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ParseArgsThenNotifyCallback(object a, CfrV8HandlerExecuteEventArgs b)
    {
      try
      {
        if (b.Arguments != null && b.Arguments.Length != 0)
        {
          CallbackStateG callbackState = new CallbackStateG();
          callbackState.fci = this;
          callbackState.data = JsonConvert.DeserializeObject<JObject>(((object[]) b.Arguments)[0].ToString());
          if (callbackState.data == null)
            return;
          BeginInvokeAction(new Action(callbackState.fcj), null, null);
        }
      }
      catch (Exception ex)
      {
        LogMessage(ConcatStrings(LookupText(188148), ex.ToString()));
        ExecuteScript(GetChromiumBrowser(settingForm), ConcatThreeStrings(LookupText(40680), GetClientInfo(), LookupText(7358)));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ParseArgsThenResolveCallback(object a, CfrV8HandlerExecuteEventArgs b)
    {
      try
      {
        if (b.Arguments != null && b.Arguments.Length != 0)
        {
          CallbackStateH callbackState = new CallbackStateH();
          callbackState.fcm = this;
          // The parse and null check match the other handlers, and the failure path posts
          // NotifyPageUpdate.
          callbackState.data = JsonConvert.DeserializeObject<JObject>(((object[]) b.Arguments)[0].ToString());
          if (callbackState.data == null)
            return;
          BeginInvokeAction(new Action(callbackState.fcn), null, null);
        }
      }
      catch (Exception ex)
      {
        LogMessage(ConcatStrings(LookupText(188222), ex.ToString()));
        // This failure notice is also posted to settingForm's thread rather than run inline.
        BeginInvokeDelegate(settingForm, new Action(this.NotifyPageUpdate));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ParseArgsThenInvokeIfValueSet(object a, CfrV8HandlerExecuteEventArgs b)
    {
      try
      {
        if (b.Arguments != null && b.Arguments.Length != 0)
        {
          CallbackStateI callbackState = new CallbackStateI();
          callbackState.fcq = this;
          callbackState.data = JsonConvert.DeserializeObject<JObject>(((object[]) b.Arguments)[0].ToString());
          if (callbackState.data == null)
            return;
          // Work is queued only when the value under a looked-up key, passed through CheckString,
          // is not the empty string.
          if (AreStringsEqual(CheckString(GetJsonValue(callbackState.data, LookupText(8346))), ""))
            return;
          BeginInvokeAction(new Action(callbackState.fcr), null, null);
        }
      }
      catch (Exception ex)
      {
        // This handler only logs on failure and sends nothing back to the page.
        LogMessage(ConcatStrings(LookupText(188290), ex.ToString()));
      }
    }

    /// <summary>
    /// Downloads a linked file to a path the user picks in a save dialog. The dialog and the whole
    /// transfer are queued onto the interface thread and block that thread until they finish.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SaveRemoteFileViaDialog(object a, CfrV8HandlerExecuteEventArgs b)
    {
      try
      {
        if (b.Arguments != null && b.Arguments.Length != 0)
        {
          // The JSON is parsed on the calling thread, and the lambda below captures jobject for
          // later use.
          JObject jobject = JsonConvert.DeserializeObject<JObject>(((object[]) b.Arguments)[0].ToString());
          if (jobject == null)
            return;
          // The outer handler returns once this is queued, so errors inside the lambda never reach
          // the outer catch.
          BeginInvokeDelegate(settingForm, new Action(() =>
          {
            try
            {
          SaveFileDialog saveFileDialog = new SaveFileDialog();
          // The dialog uses a looked-up filter, title and default file name, with filter index 0.
          SetDialogFilter(saveFileDialog, LookupText(119474));
          SetDialogFilterIndex(saveFileDialog, 0);
          SetRestoreDirectory(saveFileDialog, true);
          SetDialogTitle(saveFileDialog, LookupText(119528));
          SetDialogFileName(saveFileDialog, LookupText(119548));
          // Cancelling the dialog ends the work with no download, no file and no notice.
          if (ShowDialogResult(saveFileDialog) != DialogResult.OK)
            return;
          string filename = (string) GetDialogFileName(saveFileDialog);
          // The URL is the value under a looked-up key, and a missing or malformed value throws
          // into the inner catch.
          HttpWebRequest httpWebRequest = (HttpWebRequest) CreateWebRequest(CheckString(GetJsonValue(jobject, LookupText(50440))));
          Stream stream = (Stream) GetResponseBody(GetWebResponse(httpWebRequest));
          // The body is copied in 512-byte chunks. For example, a 1300-byte body is read as 512,
          // 512, 276 and then 0, which ends the loop.
          byte[] buffer = new byte[512];
          // The first chunk is read before the target file is opened, so a failed request never
          // creates or truncates the chosen file.
          int count = ReadStreamChunk(stream, buffer, 0, buffer.Length);
          FileStream fileStream = (FileStream) OpenFileForWrite(filename);
          while (count > 0)
          {
            WriteStreamBytes(fileStream, buffer, 0, count);
            count = ReadStreamChunk(stream, buffer, 0, buffer.Length);
          }
          // Both streams are closed here only after the copy loop finishes.
          CloseStream(fileStream);
          CloseStream(stream);
          // The message is posted to settingForm only while its handle exists and it is not
          // disposed. BeginInvoke on a control without a live handle would throw.
          if (!IsControlHandleCreated(settingForm) || IsControlDisposed(settingForm))
            return;
          // This notice is posted only after every chunk has been written, as a separate message
          // on settingForm.
          BeginInvokeDelegate(settingForm, new Action(this.NotifyPageFailure));
            }
            catch (Exception ex)
            {
              // Any failure in the dialog, request or copy lands here, and it is logged with the
              // same prefix as the outer catch.
              LogMessage(ConcatStrings(LookupText(188364), ex.ToString()));
            }
          }));
        }
      }
      catch (Exception ex)
      {
        // This outer catch sees only parsing or queuing errors, because the download runs later on
        // settingForm's thread.
        LogMessage(ConcatStrings(LookupText(188364), ex.ToString()));
      }
    }
  }
}
