/*
 * Runs translation and file download work for the dialogue page on background tasks, so the UI
 * thread is not blocked. Both translation methods call the translate helper off-thread. They
 * return to the main form through BeginInvoke only while its window handle exists and is not
 * disposed, then push a compact JSON object into the browser page as script. OnSetMessageToHtml
 * also stores a successful translation in the message cache, choosing the model type by the
 * message's ismore flag. Exceptions inside each task are caught and logged, so callers get no
 * result or error back.
 */
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Properties;
using Config = WCClient.Code.Config;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 对话窗口注册到JS的绑定类
    /// </summary>
    public partial class JsMainDialogueObject : JSObject
    {
        /// <summary>
        /// 翻译消息并写回页面
        /// </summary>
        public void OnSetMessageToHtml(MessageItem msg)
        {
            // Fire-and-forget: the method returns at once, and the outcome reaches the page only
            // through the script run later.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Content is reduced to plain text before translation. The source language is
                    // left to detection with "auto", and the target comes from the user's setting.
                    string content = Common.CheckData.HtmlToText(msg.content);
                    string tolng = Config.UserSetting.DefaultTranslateLng;
                    string result = Common.Translate.GoogleTranslate(content, "auto", tolng);
                    //窗口句柄已创建且未释放时才回到UI线程
                    if (this.mainForm.IsHandleCreated && !this.mainForm.IsDisposed)
                    {
                        this.mainForm.BeginInvoke((Action)(() =>
                        {
                            JObject json = new JObject();
                            // The id sent to the page depends on ismore: msgid for those messages,
                            // clientmsgid otherwise.
                            json.Add("UNREADABLE_ID_KEY", msg.ismore ? msg.msgid : msg.clientmsgid);

                            if (string.IsNullOrEmpty(result))
                            {
                                // A null or empty result shows a localized text instead, and
                                // nothing is written to the cache.
                                json.Add("msg", Localization.StringResources.LocalizedText54());
                            }
                            else
                            {
                                json.Add("msg", result);
                                if (msg.ismore)
                                {
                                    // The msgid is quoted with any single quote doubled, e.g. a'b
                                    // becomes 'a''b', so it stays one SQL string literal; a null
                                    // msgid becomes an empty string.
                                    MessageCacheManager.UpdateCacheModel<TmpMessageItem>(new Dictionary<string, object>() { { "translatemsg", result } }, "where msgid='" + (msg.msgid ?? "").Replace("'", "''") + "'");
                                }
                                else
                                {
                                    MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "translatemsg", result } }, "where msgid='" + (msg.msgid ?? "").Replace("'", "''") + "'");
                                }
                            }

                            // Compact formatting keeps the JSON on one line inside the script
                            // call.
                            this.mainForm.Chromium.Browser.GetFrame("").ExecuteJavaScript("UNREADABLE_SCRIPT_PREFIX" + json.ToString(Newtonsoft.Json.Formatting.None) + ";");
                        }
                        ));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("发送消息错误" + ex.ToString());
                }
            });
        }

        /// <summary>
        /// 翻译文本并把结果交给页面
        /// </summary>
        public void TranslateText(string txt, string sl, string tl, JObject data)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    string result = Common.Translate.GoogleTranslate(txt, sl, tl);
                    if (this.mainForm.IsHandleCreated && !this.mainForm.IsDisposed)
                    {
                        this.mainForm.BeginInvoke((Action)(() =>
                        {
                            if (!string.IsNullOrEmpty(result))
                            {
                                // data is the caller's object and gets the result added directly;
                                // JObject.Add throws if "msg" already exists, and this runs in the
                                // UI callback outside the try block.
                                data.Add("msg", result);
                                this.mainForm.Chromium.Browser.GetFrame("").ExecuteJavaScript("UNREADABLE_TRANSLATE_SCRIPT_PREFIX" + data.ToString(Newtonsoft.Json.Formatting.None) + ";");
                            }
                            else
                            {
                                // On failure a localized text is wrapped in a different script and
                                // run through the Chromium control rather than the frame.
                                this.mainForm.Chromium.ExecuteJavascript("UNREADABLE_FAIL_SCRIPT_PREFIX" + AppContextProvider.RuntimeHelper.GetLocalizedText() + "UNREADABLE_FAIL_SCRIPT_SUFFIX");
                            }
                        }
                        ));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("翻译消息错误" + ex.ToString());
                }
            });
        }

        public void DownloadFile(string url,string savepath)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Any URL not starting with the default upload host is treated as relative and
                    // prefixed with the upload URL.
                    if (!url.StartsWith(Config.DefaultUploadHttpHost))
                    {
                        url = Config.UploadURL + url;
                    }
                    // The save path comes first, then the URL.
                    DownLoadFile.DownloadFile(savepath, url);
                }
                catch (Exception ex)
                {
                    // Download failures are only logged, never reported to the page.
                    LogHelper.Log("发送消息错误" + ex.ToString());
                }
            });
        }
    }
}
