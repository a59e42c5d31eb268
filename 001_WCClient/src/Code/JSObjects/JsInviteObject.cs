/*
 * Connects a settings page in the embedded Chromium browser to the host form. Two functions
 * registered on the injected JS object start background work that reads or writes a fixed group of
 * settings through the form. That work then marshals back to the UI thread to push the result, or
 * a message, into the page. Reads cache the returned list in the settings field, which the name
 * lookup searches; writes send the page's JSON object as received. Reads and writes never wait for
 * each other, so the cache holds whatever the latest accepted read returned.
 */
using System;
using System.Collections.Generic;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.Wechat.Consts;
using WCClient.Forms;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    public partial class JsInviteObject : JSObject
    {
        /// <summary>
        /// Replaced by each read whose response passes the code check, possibly with null if the
        /// data field does not deserialize.
        /// </summary>
        List<SettingParam> settings;

        /// <summary>
        /// Culture-sensitive, case-sensitive match on paramname; returns null when the cache is
        /// null or nothing matches, and the first match when names repeat.
        /// </summary>
        SettingParam GetSetting(string name)
        {
            return this.settings?.Find((a) => string.Compare(a.paramname, name) == 0);
        }

        internal JsInviteObject(frmSetting frm)
        {
            //设置要注入js的对象
            this.frm = frm;
            // Starts empty so lookups return null before any read completes.
            this.settings = null;
            //设置js对象的方法
            this.AddFunction(ExecML.GetStr(EStr.GET_SETTING)).Execute += GetSetting;
            this.AddFunction(ExecML.GetStr(EStr.SET_SETTING)).Execute += SetSetting;
        }

        private void GetSetting(Object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Runs the read on a thread-pool delegate so the V8 callback returns at once; the page
            // gets its answer later through an injected script, not a return value.
            new Action(Invoke_GetSetting).BeginInvoke(null, null);
        }

        private void SetSetting(Object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Expects the first argument to hold JSON object text; malformed text or a missing
                // argument throws and is only logged, and a null parse ends the call without any
                // reply to the page.
                var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null)
                    return;

                new Action(() => Task_SetSetting(data)).BeginInvoke(null, null);
            }
            catch(Exception ex)
            {
                LogHelper.Log(ERRORS.OPER_FAIL + ex.ToString());
            }
        }

        private void Invoke_GetSetting()
        {
            var data = new JObject();
            var success = false;
            try
            {
                // Names the eleven keys to fetch, each with lng set to none; the 1 passed to
                // GetSettings is forwarded unchanged.
                List<SettingParam> list = new List<SettingParam>();
                list.Add(new SettingParam() { paramname = WxConsts.KEY_HONGBAO_OPEN, lng = EnumLng.none.ToString() });
                list.Add(new SettingParam() { paramname = WxConsts.KEY_HONGBAO_DELAYED, lng = EnumLng.none.ToString() });
                list.Add(new SettingParam() { paramname = WxConsts.KEY_HONGBAO_AS_BEST, lng = EnumLng.none.ToString() });
                list.Add(new SettingParam() { paramname = WxConsts.KEY_INVITE_ACTIVE, lng = EnumLng.none.ToString() });
                list.Add(new SettingParam() { paramname = WxConsts.KEY_INVITE_JOINROOM, lng = EnumLng.none.ToString() });
                list.Add(new SettingParam() { paramname = WxConsts.KEY_INVITE_FROMFRIEND, lng = EnumLng.none.ToString() });
                list.Add(new SettingParam() { paramname = WxConsts.KEY_INVITE_WORD_ACTIVE, lng = EnumLng.none.ToString() });
                list.Add(new SettingParam() { paramname = WxConsts.KEY_INVITE_WORD, lng = EnumLng.none.ToString() });
                list.Add(new SettingParam() { paramname = WxConsts.KEY_INVITE_WORD_LENGTH, lng = EnumLng.none.ToString() });
                list.Add(new SettingParam() { paramname = WxConsts.KEY_INVITE_GET_DELAY, lng = EnumLng.none.ToString() });
                list.Add(new SettingParam() { paramname = WxConsts.KEY_INVITE_QUIT_ACTIVE, lng = EnumLng.none.ToString() });

                var result = this.frm.GetSettings(list, 1);

                success = false;
                // A result equal to the REQUEST_FAIL string counts as failure; otherwise the text
                // is parsed and success needs Check_Bool on its code field to return false.
                if (string.Compare(ExecML.GetStr(EStr.REQUEST_FAIL), result) != 0)
                {
                    var json = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(json["code"]))
                    {
                        this.settings = JsonConvert.DeserializeObject<List<SettingParam>>(json["data"].ToString());
                        if (this.settings != null)
                        {
                            // Each key gets its stored value or an empty string when absent, so a
                            // successful reply always carries all eleven keys, e.g. a missing
                            // KEY_INVITE_WORD arrives as "".
                            var item = this.GetSetting(WxConsts.KEY_HONGBAO_OPEN);
                            data.Add(WxConsts.KEY_HONGBAO_OPEN, item != null ? item.paramvalue : "");

                            item = this.GetSetting(WxConsts.KEY_HONGBAO_DELAYED);
                            data.Add(WxConsts.KEY_HONGBAO_DELAYED, item != null ? item.paramvalue : "");

                            item = this.GetSetting(WxConsts.KEY_HONGBAO_AS_BEST);
                            data.Add(WxConsts.KEY_HONGBAO_AS_BEST, item != null ? item.paramvalue : "");

                            item = this.GetSetting(WxConsts.KEY_INVITE_ACTIVE);
                            data.Add(WxConsts.KEY_INVITE_ACTIVE, item != null ? item.paramvalue : "");

                            item = this.GetSetting(WxConsts.KEY_INVITE_JOINROOM);
                            data.Add(WxConsts.KEY_INVITE_JOINROOM, item != null ? item.paramvalue : "");

                            item = this.GetSetting(WxConsts.KEY_INVITE_FROMFRIEND);
                            data.Add(WxConsts.KEY_INVITE_FROMFRIEND, item != null ? item.paramvalue : "");

                            item = GetSetting(WxConsts.KEY_INVITE_WORD_ACTIVE);
                            data.Add(WxConsts.KEY_INVITE_WORD_ACTIVE, item != null ? item.paramvalue : "");

                            item = GetSetting(WxConsts.KEY_INVITE_WORD);
                            data.Add(WxConsts.KEY_INVITE_WORD, item != null ? item.paramvalue : "");

                            item = GetSetting(WxConsts.KEY_INVITE_WORD_LENGTH);
                            data.Add(WxConsts.KEY_INVITE_WORD_LENGTH, item != null ? item.paramvalue : "");

                            item = GetSetting(WxConsts.KEY_INVITE_GET_DELAY);
                            data.Add(WxConsts.KEY_INVITE_GET_DELAY, item != null ? item.paramvalue : "");

                            item = GetSetting(WxConsts.KEY_INVITE_QUIT_ACTIVE);
                            data.Add(WxConsts.KEY_INVITE_QUIT_ACTIVE, item != null ? item.paramvalue : "");

                            success = true;
                        }
                    }
                }

                // Skipped when the form has no live handle, dropping the outcome; an exception
                // before this point also means the page never hears back.
                if (this.frm.IsHandleCreated && !this.frm.IsDisposed)
                    this.frm.BeginInvoke(new Action(() => Invoke_GetSettingResult(data, success)));
            }
            catch (Exception ex)
            {
                LogHelper.Log(ERRORS.OPER_FAIL + ex.ToString());
            }
        }

        private void Invoke_GetSettingResult(JObject data, bool success)
        {
            if (!success)
            {
                // A failed read shows the load-fail message in the main page rather than in the
                // settings frame.
                this.frm.Chromium.ExecuteJavascript(ExecML.GetStr(EStr.SHOW_ERROR) + AppContextProvider.RuntimeHelper.GetLoadFailMessage() + ExecML.GetStr(EStr.SCRIPT_END));
                return;
            }

            var json = JsonConvert.SerializeObject(data, Formatting.None);
            // The compact JSON is wrapped between the GET_SETTING_RESULT prefix and the JSON_END
            // suffix and run inside the frame named by SETTING_FRAME.
            this.frm.Chromium.Browser.GetFrame(ExecML.GetStr(EStr.SETTING_FRAME)).ExecuteJavaScript(ExecML.GetStr(EStr.GET_SETTING_RESULT) + json + ExecML.GetStr(EStr.JSON_END));
        }

        private void Task_SetSetting(JObject data)
        {
            var success = false;
            try
            {
                List<object> list = new List<object>();
                // The page's object is sent as the single element of the update list, without
                // checking its keys.
                list.Add(data);

                var value = this.frm.UpdateSettings(list, 1);

                success = false;
                // Same success test as the read: not the REQUEST_FAIL string, and Check_Bool false
                // on code.
                if (string.Compare(ExecML.GetStr(EStr.REQUEST_FAIL), value) != 0)
                {
                    var json = JsonConvert.DeserializeObject(value) as JObject;
                    if (!CheckData.Check_Bool(json["code"]))
                        success = true;
                }

                if (this.frm.IsHandleCreated && !this.frm.IsDisposed)
                    this.frm.BeginInvoke(new Action(() => Invoke_SetSettingResult(success)));
            }
            catch (Exception ex)
            {
                LogHelper.Log(ERRORS.OPER_FAIL + ex.ToString());
            }
        }

        private void Invoke_SetSettingResult(bool success)
        {
            // Both outcomes go to the main page, with the message text taken from RuntimeHelper.
            if (success)
                this.frm.Chromium.ExecuteJavascript(ExecML.GetStr(EStr.SET_SETTING_RESULT) + AppContextProvider.RuntimeHelper.GetSaveSuccessMessage() + ExecML.GetStr(EStr.SCRIPT_END));
            else
                this.frm.Chromium.ExecuteJavascript(ExecML.GetStr(EStr.SHOW_ERROR) + AppContextProvider.RuntimeHelper.GetSaveFailMessage() + ExecML.GetStr(EStr.SCRIPT_END));
        }
    }
}
