/*
 * Runs HTTP requests for the Douyin panel and turns their JSON replies into JavaScript calls in
 * the embedded Chromium browser. Each request method calls mainForm.DoYinHttpRequest, reads
 * status_code through CheckData.Check_Bool to decide success, and keeps the reply's message on
 * failure. It then moves the browser update onto the form's UI thread with BeginInvoke. Exceptions
 * are logged and never rethrown.
 */
using System;
using System.Collections.Generic;
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Model;

namespace WCClient.Code.JSObjects
{
    public partial class JsDouyinObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// 显示主页数据结果
        /// </summary>
        /// <param name="success">是否成功</param>
        /// <param name="jData">返回数据</param>
        private void ShowUserTabResult(bool success, JObject jData)
        {
            if (success)
            {
                // The data token is concatenated between the brackets, so its JSON text becomes
                // the script argument; if data is absent the null token concatenates as empty
                // text.
                this.mainForm.Chromium.Browser.GetFrame(Constants.FrameName.DouYin).ExecuteJavaScript(Constants.DouYinJSFun.callbackGetUserTab + Constants.DoYinJsParam.LeftBracket + jData[Constants.DouYinTabInfo.data.ToString()] + Constants.DoYinJsParam.RightBracket);
                return;
            }
            // The failure path targets the top-level browser rather than the named frame, and
            // wraps the error in literal quotes so the script receives a string.
            this.mainForm.Chromium.ExecuteJavascript(Constants.DouYinJSFun.setVTab + Constants.DoYinJsParam.LeftBracket + "\"" + Constants.ErrorMessage.DataIsNull + "\"" + Constants.DoYinJsParam.RightBracket);
        }

        /// <summary>
        /// 获取主页阿拉伯数据
        /// </summary>
        /// <param name="dic">请求参数</param>
        private void RequestAlbumList(Dictionary<string, string> dic)
        {
            // Declared outside the lambda so the closure passed to BeginInvoke sees the final
            // values when it runs later on the UI thread.
            bool success = false;
            try
            {
                string requestRes = this.mainForm.DoYinHttpRequest(Constants.DouYinUrl.albumList, dic, "");
                string error = string.Empty;
                // An empty reply skips parsing, leaving success false and error empty, so the UI
                // shows the notWork fallback.
                if (requestRes != string.Empty)
                {
                    JObject obj = JsonConvert.DeserializeObject<JObject>(requestRes);
                    if (obj != null && CheckData.Check_Bool(obj[Constants.DouYinRetCode.status_code.ToString()]))
                    {
                        success = true;
                    }
                    else if (obj != null)
                    {
                        // If message is missing, the indexer yields null and ToString throws; the
                        // catch logs it and no UI update happens.
                        error = obj[Constants.DouYinTabInfo.message.ToString()].ToString();
                    }
                }

                // BeginInvoke needs a live window handle, so the update is skipped when the form
                // is not yet created or already disposed.
                if (this.mainForm.IsHandleCreated && !this.mainForm.IsDisposed)
                {
                    this.mainForm.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            mainForm.Chromium.ExecuteJavascript(Constants.DouYinJSFun.callbackGetUserCategoryHtml + Constants.DoYinJsParam.LeftBracket + "\"" + Constants.DoYinJsParam.Success + "\"" + Constants.DoYinJsParam.RightBracket);
                            // Runs only after the success callback has been sent to the top-level
                            // browser, and reloads the named frame.
                            mainForm.Chromium.Browser.GetFrame(Constants.FrameName.DouYin).ExecuteJavaScript(Constants.DouYinJSFun.StartReload);
                            return;
                        }
                        // JsonConvert.ToString quotes and escapes the message into a valid script
                        // string literal.
                        mainForm.Chromium.ExecuteJavascript(Constants.DouYinJSFun.setVTab + Constants.DoYinJsParam.LeftBracket + JsonConvert.ToString(string.IsNullOrEmpty(error) ? Constants.DouYinTabContent.notWork : error) + Constants.DoYinJsParam.RightBracket);
                    }));
                }
            }
            catch (Exception ex)
            {
                // Failures in the request, parsing or BeginInvoke end here with no message shown
                // in the browser.
                LogHelper.Log(Constants.ErrorMessage.ErrorBeginning + ex.ToString());
            }
        }

        /// <summary>
        /// 获取红心数据
        /// </summary>
        /// <param name="dic">请求参数</param>
        private void RequestFavoriteList(Dictionary<string, string> dic)
        {
            bool success = false;
            try
            {
                string requestRes = this.mainForm.DoYinHttpRequest(Constants.DouYinUrl.favoriteList, dic, "");
                string error = string.Empty;
                if (requestRes != string.Empty)
                {
                    JObject obj = JsonConvert.DeserializeObject<JObject>(requestRes);

                    if (obj != null && CheckData.Check_Bool(obj[Constants.DouYinRetCode.status_code.ToString()]))
                    {
                        success = true;
                    }
                    else if (obj != null)
                    {
                        error = obj[Constants.DouYinTabInfo.message.ToString()].ToString();
                    }
                }

                if (this.mainForm.IsHandleCreated && !this.mainForm.IsDisposed)
                {
                    // Same flow as RequestAlbumList, but the captured success and error go to
                    // ShowFavoriteListResult.
                    this.mainForm.BeginInvoke(new Action(() => ShowFavoriteListResult(success, error)));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(Constants.ErrorMessage.ErrorBeginning + ex.ToString());
            }
        }
    }
}
