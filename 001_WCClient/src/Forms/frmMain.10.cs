/*
 * Pushes chat-state changes from the main form into its embedded Chromium page by serializing JSON
 * and running a script string in a named frame. UpdateContext.SendUpdates sends pending updates,
 * unread messages and operator changes to one frame. It then sends changed data for the currently
 * selected session to a second frame, and finally shows new-item reminders. PushContext does a
 * single push of a prepared JObject. NoticeRefreshContext and the two small context classes carry
 * the state that these callbacks need as fields. The many one-line static helpers take and return
 * object and cast inside, so a wrong argument type fails at run time with InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CSharp;
using System.Windows.Forms;
using System.Media;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Net.HtmlUI;
using WCClient;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Controls.ListBoxEx;
using WCClient.Properties;

namespace WCClient.Forms
{
public partial class frmMain : Formium
{
private sealed partial class UpdateContext
{
[MethodImpl(MethodImplOptions.NoInlining)]
internal void SendUpdates()
{
try
{
// Read once up front, so both the global push and the session push below use the same selected
// session.
string current = (string)CheckString(WCClient.Code.AppGlobal.CurrentSelected);
var jdata = new Newtonsoft.Json.Linq.JObject();
// Unreads count only when non-empty, while updates and operator changes count whenever they are
// non-null.
if (updates != null || (unreads != null && CountUnreads(unreads) > 0) || updateoperators != null)
{
// All three keys are always added, and an absent collection becomes a JSON null, so the page sees
// a fixed shape.
AddJsonProperty(jdata, GetString(26776), updates != null ? ToJToken(updates) : null);
// The dictionary's values are copied to an array so they serialize as a JSON array rather than a
// keyed object.
AddJsonProperty(jdata, GetString(409952), unreads != null ? ToJToken(System.Linq.Enumerable.ToArray(unreads.Values)) : null);
AddJsonProperty(jdata, GetString(26540), updateoperators != null ? ToJToken(updateoperators) : null);
ExecuteScript(GetFrame27(GetBrowser(GetChromium(CallSites.Owner)), GetString(18300)), ConcatStrings(GetString(409970), SerializeJson(jdata, Newtonsoft.Json.Formatting.None), GetString(500)));
// Checked again because the block above can also be entered with only updates or operator changes
// pending.
if (unreads != null && CountUnreads(unreads) > 0)
CallSites.Owner.UpdateUnreadTip();
if (senswordstips != null && CountSensWordsTips(senswordstips) > 0)
{
// Only the last sensitive-word tip is shown, even when several are queued.
var senswordstip = System.Linq.Enumerable.LastOrDefault(senswordstips);
ShowNoticeOn(GetNoticeForm(), GetMsgId(senswordstip), FormatString(GetSharedInstance(), GetVisitorName2(senswordstip), GetSensWord(senswordstip)));
}
}
if (!IsNullOrEmptyString(current))
{
// The cache key wraps the selected value between two fixed strings, and a miss gives null, which
// skips the session push.
var session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>((string)ConcatStrings(GetString(7592), current, GetString(382)), (string)GetString(6878));
if (session != null && (modifysessions.Contains(current) || modifymsgs.Contains(GetSessionId(session)) || modifytracks.Contains(GetSessionId(session))))
{
var sessiondata = new Newtonsoft.Json.Linq.JObject();
// The session itself is sent only when it is marked modified; otherwise the key carries null.
AddJsonProperty(sessiondata, GetString(27302), modifysessions.Contains(current) ? ToJToken(session) : null);
List<WCClient.Code.Models.MessageItem> msgitems = null;
if (modifymsgs.Contains(GetSessionId(session)))
msgitems = WCClient.Code.MessageCacheManager.GetDisplayMessages((string)ConcatObjects(new object[] { GetString(410006), GetSessionId(session), GetString(62416), GetVisitorId(session), GetString(410032), WCClient.Code.AppGlobal.CurrentSelectedMsgTicks }), ref WCClient.Code.AppGlobal.CurrentSelectedMsgTicks, (string)GetString(410062));
AddJsonProperty(sessiondata, GetString(410084), msgitems == null ? null : ToJToken(msgitems));
List<WCClient.Code.Models.TrackItem> trackitems = null;
if (modifytracks.Contains(GetSessionId(session)))
trackitems = WCClient.Code.TrackCacheManager.GetDisplayTracks((string)ConcatObjects(new object[] { GetString(410006), GetSessionId(session), GetString(62416), GetVisitorId(session), GetString(410032), WCClient.Code.AppGlobal.CurrentSelectedTrackTicks }), ref WCClient.Code.AppGlobal.CurrentSelectedTrackTicks, (string)GetString(410062));
AddJsonProperty(sessiondata, GetString(410104), trackitems == null ? null : ToJToken(trackitems));
ExecuteScript(GetFrame27(GetBrowser(GetChromium(CallSites.Owner)), GetString(18344)), ConcatStrings(GetString(410120), SerializeJson(sessiondata, Newtonsoft.Json.Formatting.None), GetString(500)));
}
}
// Runs after both pushes whether or not anything was sent, but it is skipped if an earlier step
// throws.
CallSites.Owner.ShowNewItemReminders(chatremind, msgremind, visitorremind, waitremind);
}
catch (Exception ex)
{
// Errors are logged and swallowed, so a failed push never reaches the caller.
LogError(ConcatText(GetString(22822), ex.ToString()));
}
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object CheckString(object a)
{
return (string)WCClient.Code.Common.CheckData.Check_String(a);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static int CountUnreads(object a)
{
// The argument must be a Dictionary<string, UnreadMessage>, or the cast throws.
return ((System.Collections.Generic.Dictionary<string, WCClient.Code.Models.UnreadMessage>)a).Count;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetString(int a)
{
return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(a);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object ToJToken(object a)
{
// Uses Json.NET's default serializer settings.
return Newtonsoft.Json.Linq.JToken.FromObject(a);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static void AddJsonProperty(object a, object b, object c)
{
((Newtonsoft.Json.Linq.JObject)a).Add((string)b, (Newtonsoft.Json.Linq.JToken)c);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetChromium(object a)
{
return ((Net.HtmlUI.Formium)a).Chromium;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetBrowser(object a)
{
return ((Chromium.WebBrowser.BrowserCore)a).Browser;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetFrame27(object a, object b)
{
return ((Chromium.CfxBrowser)a).GetFrame((string)b);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object SerializeJson(object a, Newtonsoft.Json.Formatting b)
{
return Newtonsoft.Json.JsonConvert.SerializeObject(a, b);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object ConcatStrings(object a, object b, object c)
{
// C# string concatenation treats null parts as empty.
return (string)((string)a + (string)b + (string)c);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static void ExecuteScript(object a, object b)
{
((Chromium.CfxFrame)a).ExecuteJavaScript((string)b);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static int CountSensWordsTips(object a)
{
// The argument must be a List<SensWordsTipItem>.
return ((System.Collections.Generic.List<WCClient.Code.Models.SensWordsTipItem>)a).Count;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetNoticeForm()
{
return (frmNotice)frmNotice.Instance;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetMsgId(object a)
{
return ((WCClient.Code.Models.SensWordsTipItem)a).msgid;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetSharedInstance()
{
// The localized text is used as a format string, with the visitor name as argument 0 and the
// sensitive word as argument 1.
return (string)Localization.StringResources.LocalizedText57();
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetVisitorName2(object a)
{
return ((WCClient.Code.Models.SensWordsTipItem)a).visitorname;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetSensWord(object a)
{
return ((WCClient.Code.Models.SensWordsTipItem)a).sensword;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object FormatString(object a, object b, object c)
{
// string.Format throws FormatException if the format refers to an index beyond the two arguments.
return (string)string.Format((string)a, b, c);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static void ShowNoticeOn(object a, object b, object c)
{
((frmNotice)a).ShowNotice((string)b, (string)c);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static bool IsNullOrEmptyString(object a)
{
return string.IsNullOrEmpty((string)a);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static long GetSessionId(object a)
{
// The session id is a long, and it is the value looked up in the modified-message and
// modified-track sets.
return ((WCClient.Code.Models.SessionItem)a).sessionid;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetVisitorId(object a)
{
return ((WCClient.Code.Models.SessionItem)a).visitorid;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object ConcatObjects(object a)
{
// string.Concat on an object array turns null elements into empty text and other values into their
// ToString form.
return (string)string.Concat((object[])a);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object ConcatText(object a, object b)
{
return (string)((string)a + (string)b);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static void LogError(object a)
{
WCClient.Code.Common.LogHelper.Log((string)a);
}
}

private sealed class PushContext
{
/// <summary>
/// Both fields must be set before PushJsonData runs, or the casts and serialization fail.
/// </summary>
public Newtonsoft.Json.Linq.JObject jdata;
public frmMain mainForm;

[MethodImpl(MethodImplOptions.NoInlining)]
internal void PushJsonData()
{
// Targets the same frame name id as the session push in SendUpdates, but with a different script
// prefix.
ExecuteScript(GetFrame28(GetBrowser(GetChromium(mainForm)), GetString(18344)), ConcatStrings(GetString(410176), SerializeJson(jdata, Newtonsoft.Json.Formatting.None), GetString(500)));
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetChromium(object a)
{
return ((Net.HtmlUI.Formium)a).Chromium;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetBrowser(object a)
{
return ((Chromium.WebBrowser.BrowserCore)a).Browser;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetString(int a)
{
return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(a);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object GetFrame28(object a, object b)
{
return ((Chromium.CfxBrowser)a).GetFrame((string)b);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object SerializeJson(object a, Newtonsoft.Json.Formatting b)
{
return Newtonsoft.Json.JsonConvert.SerializeObject(a, b);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static object ConcatStrings(object a, object b, object c)
{
return (string)((string)a + (string)b + (string)c);
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static void ExecuteScript(object a, object b)
{
((Chromium.CfxFrame)a).ExecuteJavaScript((string)b);
}
}

private sealed class NoticeRefreshContext
{
/// <summary>
/// Passed unchanged to the unread notice window, along with the total in all.
/// </summary>
public List<WCClient.Controls.ListBoxEx.UnreadListItem> list;
public int all;

[MethodImpl(MethodImplOptions.NoInlining)]
internal void ShowUnreadNotice()
{
((frmUnreadNotice)frmUnreadNotice.Instance).ShowNotice(list, all);
}
}

private sealed class SessionContext
{
/// <summary>
/// Holds a session and its owning form, so a later callback can reach both.
/// </summary>
public WCClient.Code.Models.SessionItem session;
public frmMain mainForm;
}

private sealed partial class BlockContext
{
/// <summary>
/// Pairs a block-status message with the session context it belongs to.
/// </summary>
public WCClient.Code.Models.BlockStatusMsg block;
public frmMain.SessionContext sessionContext;
}
}
}
