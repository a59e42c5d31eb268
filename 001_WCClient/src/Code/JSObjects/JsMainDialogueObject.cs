/*
 * Handles commands sent from the embedded browser page about one chat message, such as copying its
 * text, viewing a picture, saving a file, opening a link, resending, undoing, submitting a work
 * order or raising a notification. Execute reads a JSON object from the first script argument,
 * looks up the session and message in the caches, and then runs the one branch whose resolved
 * command string matches. Every branch ends the call after it runs, and any exception is logged
 * rather than passed back to the page. NotifyMessageItem queues its work through BeginInvokeAction
 * instead of running it inline.
 */
namespace WCClient.Code.JSObjects
{
    using Chromium.WebBrowser;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Management;
    using System.Windows.Forms;
    using WCClient;
    using WCClient.Code;
    using WCClient.Code.Models;
    using WCClient.Forms;

    public partial class JsMainDialogueObject : JSObject
    {
        private void Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Only the first script argument is used, and its ToString form must be a JSON
                // object; a missing or empty argument list ends the call quietly.
                if (GetEventArguments(e) == null || ((Array)GetEventArguments(e)).Length == 0)
                    return;
                JObject currentJob = JsonConvert.DeserializeObject<JObject>(((object[])GetEventArguments(e))[0].ToString());
                if (currentJob == null)
                    return;
                string command = (string)ValidateString(GetJsonValue(currentJob, ResolveString(149434)));
                string chatSessionString = (string)ValidateString(GetJsonValue(currentJob, ResolveString(7552)));
                string messageId = (string)ValidateString(GetJsonValue(currentJob, ResolveString(24134)));
                // The raw integer is kept as well as the enum because SubmitWorkOrder receives the
                // number itself.
                int num = ValidateInt(GetJsonValue(currentJob, ResolveString(12740)));
                EnumSelectedKind kind = (EnumSelectedKind)num;
                if (kind == EnumSelectedKind.wchat)
                    return;

                bool isMore = false;
                // The cache key is a resolved prefix, the session string and a resolved suffix
                // joined together; without a cached session nothing else runs.
                SessionItem chatSession = SessionCacheManager.GetCacheModel<SessionItem>((string)ConcatThreeStrings(ResolveString(7592), chatSessionString, ResolveString(382)), "");
                if (chatSession == null)
                    return;
                MessageItem latestMessage = MessageCacheManager.GetCacheModel<MessageItem>((string)ConcatThreeStrings(ResolveString(23342), messageId, ResolveString(382)), "");
                if (latestMessage == null)
                {
                    // A message missing from the main cache is looked up again with a different
                    // key prefix, and isMore records that it came from this second lookup so
                    // NotifyMessageItem can be told.
                    latestMessage = MessageCacheManager.GetMoreMessageItem((string)ConcatThreeStrings(ResolveString(149446), messageId, ResolveString(382)), "");
                    isMore = latestMessage != null;
                }
                if (latestMessage == null)
                    return;

                int accessway = GetSessionAccessway(chatSession);
                int contentType = GetMessageContentType(latestMessage);

                if (CompareStrings(command, ResolveString(149464)) == 0)
                {
                    // The content is URL-decoded first and then reduced from HTML to plain text
                    // before it reaches the clipboard.
                    SetClipboardData(HtmlToPlainText(UrlDecodeString(GetMessageContent(latestMessage))));
                    return;
                }

                if (CompareStrings(command, ResolveString(149492)) == 0)
                {
                    string pictureUrl = (string)UrlDecodeString(GetMessageContent(latestMessage));
                    // For access ways 0, 1 and 2, content that starts with neither resolved prefix
                    // is treated as relative. For example, a decoded value of "img/a.png" becomes
                    // the upload URL followed by "img/a.png".
                    if ((accessway == 0 || accessway == 1 || accessway == 2)
                        && !StringStartsWith(GetMessageContent(latestMessage), ResolveString(149520))
                        && !StringStartsWith(pictureUrl, ResolveString(33534)))
                        pictureUrl = (string)ConcatStrings(GetUploadUrl(), pictureUrl);
                    ShowPictureInViewer(GetPictureViewerInstance(), pictureUrl);
                    return;
                }

                if (CompareStrings(command, ResolveString(149532)) == 0)
                {
                    // Each supported content type sets its own filter and default file name, and
                    // any other type returns before the dialog is shown.
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    SetDialogFileName(saveFileDialog, string.Empty);
                    string fileUrl = string.Empty;
                    JObject jobject = null;
                    if (contentType == 1)
                    {
                        SetDialogFilter(saveFileDialog, GetAppContextObject());
                        fileUrl = (string)UrlDecodeString(GetMessageContent(latestMessage));
                        if ((accessway == 0 || accessway == 1 || accessway == 2)
                            && !StringStartsWith(GetMessageContent(latestMessage), ResolveString(149520))
                            && !StringStartsWith(fileUrl, ResolveString(33534)))
                            fileUrl = (string)ConcatStrings(GetUploadUrl(), fileUrl);
                        if (!StringStartsWith(fileUrl, ResolveString(33534)))
                            SetDialogFileName(saveFileDialog, GetFileNameOnly(fileUrl));
                    }
                    else if (contentType == 2)
                    {
                        SetDialogFilter(saveFileDialog, GetHostContext());
                        // Type 2 needs its other data to split on commas into at least two parts,
                        // and the first part becomes the suggested file name.
                        if (IsEmptyString(GetMessageOtherData(latestMessage)))
                            return;
                        string[] fileInfo = (string[])SplitString(GetMessageOtherData(latestMessage), new char[] { ',' });
                        if (fileInfo.Length < 2)
                            return;
                        SetDialogFileName(saveFileDialog, fileInfo[0]);
                        fileUrl = (string)UrlDecodeString(GetMessageContent(latestMessage));
                    }
                    else if (contentType == 4)
                    {
                        SetDialogFilter(saveFileDialog, GetSettingsProvider());
                        fileUrl = (string)UrlDecodeString(GetMessageContent(latestMessage));
                        SetDialogFileName(saveFileDialog, GetFileNameOnly(fileUrl));
                    }
                    else if (contentType == 5)
                    {
                        SetDialogFilter(saveFileDialog, GetDataStore());
                        // Type 5 content is itself JSON. If the resolved key is missing, fileUrl
                        // stays empty and the dialog gets an empty name.
                        jobject = JsonConvert.DeserializeObject<JObject>((string)UrlDecodeString(GetMessageContent(latestMessage)));
                        if (jobject != null && GetJsonValue(jobject, ResolveString(149562)) != null)
                            fileUrl = GetJsonValue(jobject, ResolveString(149562)).ToString();
                        SetDialogFileName(saveFileDialog, GetFileNameOnly(fileUrl));
                    }
                    else
                        return;

                    SetDialogTitle(saveFileDialog, GetCacheService());
                    // Nothing is written unless the user confirms the dialog with OK.
                    if (ShowCommonDialog(saveFileDialog) != DialogResult.OK)
                        return;
                    // A chosen name equal to the empty string stops the save.
                    if (!StringNotEquals(GetDialogFileName(saveFileDialog), ""))
                        return;
                    // The save helper is chosen by content type: type 1 is saved as an image, type
                    // 2 as a file copy, and types 4 and 5 are downloaded.
                    if (contentType == 1)
                        SaveImageFromUrl(fileUrl, (string)GetDialogFileName(saveFileDialog));
                    else if (contentType == 2)
                        SaveFileAs(fileUrl, (string)GetDialogFileName(saveFileDialog));
                    else if (contentType == 4 || contentType == 5)
                        DownloadFile(fileUrl, (string)GetDialogFileName(saveFileDialog));
                    return;
                }

                if (CompareStrings(command, ResolveString(149576)) == 0)
                {
                    // Empty content stops the branch before any JSON parsing is tried.
                    if (IsEmptyString(GetMessageContent(latestMessage)))
                        return;
                    if (contentType == 3)
                    {
                        JObject linkObject = DeserializeJson(UrlDecodeString(GetMessageContent(latestMessage))) as JObject;
                        if (linkObject == null || GetJsonValue(linkObject, ResolveString(50440)) == null)
                            return;
                        string linkUrl = (string)UrlDecodeString(GetJsonValue(linkObject, ResolveString(50440)).ToString());
                        // A link is opened only if it passes IsHttpLinkUrl, so other schemes and
                        // relative values are dropped without notice.
                        if (!IsEmptyString(linkUrl) && IsHttpLinkUrl(linkUrl))
                            OpenInBrowser(linkUrl);
                    }
                    else if (contentType == 7)
                    {
                        JObject jsonAppMessageObject = DeserializeJson(UrlDecodeString(GetMessageContent(latestMessage))) as JObject;
                        // Both resolved keys must be present, or no page is opened.
                        if (jsonAppMessageObject == null
                            || GetJsonValue(jsonAppMessageObject, ResolveString(149606)) == null
                            || GetJsonValue(jsonAppMessageObject, ResolveString(149630)) == null)
                            return;
                        // The page URL joins four parts: a resolved prefix, a JSON value, a
                        // resolved separator and a JSON value.
                        string pageUrl = (string)ConcatFourStrings(ResolveString(149654), GetJsonValue(jsonAppMessageObject, ResolveString(149606)).ToString(), ResolveString(444), GetJsonValue(jsonAppMessageObject, ResolveString(149606)).ToString());
                        OpenInBrowser(pageUrl);
                    }
                    return;
                }

                if (CompareStrings(command, ResolveString(149748)) == 0)
                {
                    // Resend and undo receive the session's own id from the cached item, while the
                    // message id comes straight from the page's argument.
                    ResendMessage(mainForm, GetSessionId(chatSession), messageId);
                    return;
                }

                if (CompareStrings(command, ResolveString(149774)) == 0)
                {
                    UndoMessage(mainForm, GetSessionId(chatSession), messageId);
                    return;
                }

                if (CompareStrings(command, ResolveString(149796)) == 0)
                {
                    // A work order is submitted only for content type 0, and it receives the raw
                    // session string, the numeric kind and the undecoded message content.
                    if (contentType == 0)
                        SubmitWorkOrder(chatSessionString, num, (string)GetMessageContent(latestMessage));
                    return;
                }

                if (CompareStrings(command, ResolveString(149840)) == 0)
                    NotifyMessageItem(latestMessage, isMore);
            }
            catch (Exception ex)
            {
                // Errors are logged with a resolved prefix and swallowed, so the page gets no
                // failure signal.
                LogMessage(ConcatStrings(ResolveString(149872), ex.ToString()));
            }
        }

        /// <summary>
        /// Captures the owner, message and isMore flag in a context object so the queued delegate
        /// can read them after this method returns.
        /// </summary>
        private void NotifyMessageItem(MessageItem item, bool isMore = false)
        {
            JsMainDialogueObject.MessageContext context = new JsMainDialogueObject.MessageContext();
            context.Owner = this;
            context.Message2 = item;
            context.ismore = isMore;
            try
            {
                // Only content type 0 is acted on, and a null item returns quietly.
                if (context.Message2 == null || GetMessageContentType(context.Message2) != 0)
                    return;
                // The context's drt method is queued through BeginInvokeAction, so it runs later
                // and not inside this call.
                BeginInvokeAction(new Action(context.drt), null, null);
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(ResolveString(149940), ex.ToString()));
            }
        }

        private static bool IsHttpLinkUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
