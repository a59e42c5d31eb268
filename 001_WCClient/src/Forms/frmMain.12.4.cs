/*
 * Sends an outgoing chat message to the server's translate endpoint and reports the outcome back
 * to the form. TranslateTextMsg may first machine-translate text content, then sends the message
 * fields as a request and parses the JSON reply. It hands a TranslateResultContext carrying the
 * success flag to the form's UI thread through BeginInvoke. For two specific rejection states it
 * also passes the state to cdm and reloads the session so the chat view can refresh.
 * UpdateTranslateState stores the message status in the cache and, only on failure, notifies the
 * message view.
 */
namespace WCClient.Forms
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Web;
    using WCClient.Code;
    using WCClient.Code.Common;
    using WCClient.Code.Models;

    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// Casts the object returned for a numeric id to a string; every field key and literal
        /// below is fetched this way.
        /// </summary>
        private static string ResolveString(int id)
        {
            return (string) K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(id);
        }

        private sealed partial class TranslateTextContext
        {
            internal void TranslateTextMsg()
            {
                try
                {
                    // The result keeps a reference back to this context so UpdateTranslateState
                    // can reach msg and cdm later on the UI thread.
                    TranslateResultContext result = new TranslateResultContext();
                    result.cdp = this;
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    string content = msg.content;
                    // Machine translation runs only for content type 0, with the user setting
                    // equal to 1, supported content and the CanTranslate permission; otherwise the
                    // original content is sent.
                    if (msg.contenttype == 0 && Config.UserSetting.TranslateOMsg == 1 && CheckData.SupportTranslate(content)
                        && PermissionHelper.CheckAccountPermission(Config.AccountPermission, EnumAccountPermission.CanTranslate))
                    {
                        string key = CheckData.HtmlToText(content);
                        string translated = Translate.TextTranslate(key, ResolveString(0x5BDE6), Config.UserSetting.TranslateOLng);
                        // An empty translation leaves content unchanged, so the original text is
                        // sent.
                        if (!string.IsNullOrEmpty(translated))
                        {
                            content = translated;
                        }
                    }
                    dictionary.Add(ResolveString(0x6200), msg.clientmsgid);
                    // The content is URL-encoded before being placed in the request parameters.
                    dictionary.Add(ResolveString(0x1F58), HttpUtility.UrlEncode(content));
                    dictionary.Add(ResolveString(0x622C), msg.contenttype.ToString());
                    dictionary.Add(ResolveString(0x209A), msg.sessionid.ToString());
                    dictionary.Add(ResolveString(0x2058), session.visitorid);
                    dictionary.Add(ResolveString(0x388E), session.accessway.ToString());
                    dictionary.Add(ResolveString(0x5D762), Config.UserSetting.AnnotateMode.ToString());
                    // The current tick count gives each request URL a different query string.
                    string baseTranslateUri = Config.ServerURL + "/OMember/Translate?v=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
                    string response = RequestCommon.HttpGetData(baseTranslateUri, ResolveString(0x263D4), dictionary);
                    // Starts as failure, so an empty or rejected reply is reported as a failed
                    // translation.
                    result.success = false;
                    string state = string.Empty;
                    if (!string.IsNullOrEmpty(response) && string.Compare(ResolveString(0x690C), response) != 0)
                    {
                        JObject json = JsonConvert.DeserializeObject(response) as JObject;
                        // The reply counts as accepted when this flag field is false.
                        bool accepted = !CheckData.Check_Bool(json[ResolveString(0x6926)]);
                        if (accepted)
                        {
                            result.success = true;
                        }
                        else
                        {
                            state = (string) CheckData.Check_String(json[ResolveString(0x6938)]);
                            // Only these two states trigger the session refresh; other rejection
                            // states just report failure.
                            if (string.Compare(ResolveString(0x5D776), state) == 0 || string.Compare(ResolveString(0x5D79A), state) == 0)
                            {
                                cdm.l8GrM05Dha(session.sessionid, state);
                                cdm.BeginInvoke(new Action(this.RefreshSession));
                            }
                        }
                    }
                    // BeginInvoke needs a live window handle, so the result is posted only while
                    // the form exists and is not disposed.
                    if (cdm.IsHandleCreated && !cdm.IsDisposed)
                    {
                        cdm.BeginInvoke(new Action(result.UpdateTranslateState));
                    }
                }
                catch (Exception exception)
                {
                    // No result is posted after an exception, so the cached message status is not
                    // updated.
                    LogHelper.Log("TranslateTextMsg ex=" + exception.ToString());
                }
            }

            internal void RefreshSession()
            {
                // Single quotes in the id are doubled so the value stays inside the quoted filter
                // literal.
                session = SessionCacheManager.GetCacheModel<SessionItem>("sessionid = '" + (Convert.ToString(session.sessionid) ?? string.Empty).Replace("'", "''") + "'", "");
                cdm.Chromium.Browser.GetFrame("MsgView").ExecuteJavaScript("ChatListManager.UpdateChatTranslate(" + JsonConvert.SerializeObject(session, Formatting.None) + ");");
            }
        }

        private sealed partial class TranslateResultContext
        {
            internal void UpdateTranslateState()
            {
                // Status 4 marks success and 3 marks failure, keyed by the message id.
                MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object> { { ResolveString(0x5E04), success ? 4 : 3 } }, ResolveString(0x4E40) + cdp.msg.msgid + "");
                if (success)
                {
                    return;
                }
                JObject json = new JObject();
                json.Add(ResolveString(0x6200), cdp.msg.clientmsgid);
                json.Add(ResolveString(0x5E04), 3);
                // The resolved prefix is joined to the JSON and a closing ");", forming one script
                // call in the named frame.
                cdp.cdm.Chromium.Browser.GetFrame(ResolveString(0x4A22)).ExecuteJavaScript(ResolveString(0x5D580) + JsonConvert.SerializeObject(json, Formatting.None) + ");");
            }
        }

        private sealed class PendingContext
        {
        }
    }
}
