/*
 * Methods the browser page calls, which answer back by running script in the cefUrl browser
 * control. One method turns a text field from its argument into a QR code image and pushes it to
 * the page as base64. The other two send one field from their argument through
 * LoggingResponseNewLottery, parse the reply as JSON and check a boolean field in it. They then
 * run a success or failure script. All page updates are queued onto the control's UI thread with
 * BeginInvoke, and any exception is logged instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using Chromium.WebBrowser;
using ThoughtWorks.QRCode.Codec;
using WCClient.Resources;
using System.Drawing;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JS_Cutting_ID;


namespace WCClient.Code.JSObjects
{
    public partial class JsInterTurntableObject : JSObject
    {

        #region Public Method 
        public void PageIsLoad()
        {
        }

        /// <summary>
        /// 显示微信二维码
        /// </summary>
        /// <param name="data">jData:</param>
        public void showTurntableWXQRCode_loading(Newtonsoft.Json.Linq.JObject data)
        {
            try
            {
                string str = CheckData.Check_String(data[Words_English_String.s("18237")]);
                // Byte mode encodes the text as raw bytes, each module is drawn 5 pixels wide, and
                // error correction level M lets a scanner recover roughly 15% damaged modules.
                QRCodeEncoder encoder = new QRCodeEncoder();
                encoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                encoder.QRCodeScale = 5;
                encoder.QRCodeVersion = 0;
                encoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
                Image image = encoder.Encode(str);
                string show_url = CImageLibrary.ToBase64(image);
                ///刷新插件界面的图片
                if (cefUrl.IsHandleCreated && !cefUrl.IsDisposed)
                {
                    // BeginInvoke returns at once and runs the script later on the control's
                    // thread. The handle and disposal checks come first because BeginInvoke cannot
                    // post to a control without a live handle. If those checks fail, the image is
                    // silently not shown.
                    cefUrl.BeginInvoke(new Action(() =>
                    {
                        cefUrl.Chromium.ExecuteJavascript(Words_English_String.s("18241") + show_url + Words_English_String.s("18190"));
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(Words_English_String.s("18400") + ex.ToString());
            }
        }
        /// <summary>
        /// 获取最新转盘活动
        /// </summary>
        /// <param name="data">jData:</param>
        public string getNewTurntableActivity_loading(Newtonsoft.Json.Linq.JObject data)
        {
            string strResult = "";
            try
            {
                // Only the single keyed field is copied out of the incoming JSON and sent on. A
                // missing field still goes through CheckData.Check_String rather than being
                // skipped.
                Dictionary<string, string> strDic = new Dictionary<string, string>();
                strDic.Add(Words_English_String.s("18438"), CheckData.Check_String(data[Words_English_String.s("18438")]));
                strResult = LoggingResponseNewLottery(Words_English_String.s("113062"), strDic, "");
                bool success = false;
                JObject jsonVal = null;
                // A reply equal to either of the two fixed strings counts as failure without
                // parsing. If any other reply does not parse to a JSON object, jsonVal stays null
                // and the indexer throws, so the catch logs it and no script runs.
                if (string.Compare(Words_English_String.s("18211"), strResult) != 0 && string.Compare(Words_English_String.s("112876"), strResult) != 0)
                {
                    jsonVal = JsonConvert.DeserializeObject(strResult) as JObject;
                    if (CheckData.Check_Bool(jsonVal[Words_English_String.s("18233")]))
                    {
                        success = true;
                    }
                }
                if (cefUrl.IsHandleCreated && !cefUrl.IsDisposed)
                {
                    // The lambda captures success after it has been set, so the queued call sees
                    // the final value even though it runs later.
                    cefUrl.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            string js = Words_English_String.s("18376") + JsonReturn.SuccessString() + Words_English_String.s("18137");
                            cefUrl.Chromium.ExecuteJavascript(js);
                            // A second script runs only on success, after the result callback.
                            cefUrl.Chromium.ExecuteJavascript(Words_English_String.s("391070"));
                        }
                        else
                        {
                            string js = Words_English_String.s("18225") + JsonReturn.FailString() + Words_English_String.s("18137");
                            cefUrl.Chromium.ExecuteJavascript(js);
                        }
                    }));
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log(Words_English_String.s("18401") + ex.ToString());
            }
            // The raw reply is returned even on failure. It is still empty if an exception was
            // thrown before the request finished.
            return strResult;
        }
        /// <summary>
        /// 获取最中奖核算并保存系统
        /// </summary>
        /// <param name="data">jData:</param>
        public void saveActivityAccountingSystem_loading(Newtonsoft.Json.Linq.JObject data)
        {
            try
            {
                string strResult = "";
                Dictionary<string, string> strDic = new Dictionary<string, string>();
                strDic.Add(Words_English_String.s("18438"), CheckData.Check_String(data[Words_English_String.s("18438")]));

                // Uses the same request and parse steps as getNewTurntableActivity_loading, with a
                // different request key and no return value.
                strResult = LoggingResponseNewLottery(Words_English_String.s("18236"), strDic, "");
                bool success = false;
                JObject jsonVal = null;
                if (string.Compare(Words_English_String.s("18211"), strResult) != 0 && string.Compare(Words_English_String.s("112876"), strResult) != 0)
                {
                    jsonVal = JsonConvert.DeserializeObject(strResult) as JObject;
                    if (CheckData.Check_Bool(jsonVal[Words_English_String.s("18233")]))
                    {
                        success = true;
                    }
                }
                if (cefUrl.IsHandleCreated && !cefUrl.IsDisposed)
                {
                    cefUrl.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            // Unlike the activity lookup, the page gets the parsed reply object
                            // through CheckData.Check_String instead of a fixed success string.
                            string js = Words_English_String.s("18376") + CheckData.Check_String(jsonVal) + Words_English_String.s("18137");
                            cefUrl.Chromium.ExecuteJavascript(js);
                        }
                        else
                        {
                            // On failure jsonVal may still be null when the reply matched one of
                            // the fixed strings, so the null is what gets passed to Check_String.
                            string js = Words_English_String.s("18225") + CheckData.Check_String(jsonVal) + Words_English_String.s("18137");
                            cefUrl.Chromium.ExecuteJavascript(js);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(Words_English_String.s("18402") + ex.ToString());
            }
        }
        #endregion 
    }

}
