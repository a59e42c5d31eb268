/*
 * Loads three groups of configuration data from the host form, turns each response into a JObject
 * payload, and hands it to a matching call object whose Run method executes on the form's UI
 * thread. Each loader follows the same sequence: build the call and set its owner, fetch or read a
 * JSON response string, check a boolean flag in it, fill data and success, then marshal with
 * Invoke only while the form still has a live handle. LoadChannelSettings and LoadSettings both
 * overwrite the shared settingParams field, so whichever runs last decides its contents. Any
 * exception along the way is logged and the call is never run.
 */
namespace WCClient.Code.JSObjects
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using ChromeUI;

    using Chromium;
    using Chromium.WebBrowser;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Models.DBModel;
using WCClient.Code.Models.DBModel.Domain;
using WCClient.Code.Models.Helper;
using WCClient.Code.Models.Helper.PhoneOnCloud;
using WCClient.Models.DBModel;
using WCClient.Services;
using WCClient.WebForms;

    #endregion

    public partial class JsWebPluginObject : JSObject
    {
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadChannelSettings()
        {
            try
            {
                var call = new ChannelSettingsCall();
                call.owner = this;

                // The same list is both the request passed to GetChannelSettings and the first
                // argument of ParamsToJObject below, so an edit here affects both the request and
                // the payload.
                var list = new List<SettingParam>();
                list.Add(new SettingParam { ParamName = DecodeString(185196), Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185224), Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185252), Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185276), Language = EnumLng.none.ToString() });
                // From this entry on, every parameter sets ParamType to 1; the first four keep the
                // default ParamType.
                list.Add(new SettingParam { ParamName = DecodeString(41496), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185302), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185330), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185360), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185376), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185394), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185414), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185448), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185490), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185530), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185576), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185622), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185678), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185706), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185736), ParamType = 1, Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185752), ParamType = 1, Language = EnumLng.none.ToString() });

                var paramStatus = this.hostForm.GetChannelSettings(list, 3L);

                call.success = false;
                JObject json = null;
                call.data = null;

                // A response equal to the string from DecodeString(25788) skips parsing and leaves
                // success false with null data, yet the call is still run below. A null response
                // is not equal to that string, so it goes on to parsing.
                var hasValue = string.Compare(DecodeString(25788), paramStatus) != 0;
                if (hasValue)
                {
                    // If the text parses to something other than a JSON object, json becomes null
                    // and the indexing below throws into the catch, so Run is not invoked.
                    json = JsonConvert.DeserializeObject(paramStatus) as JObject;

                    // The flag read here means failure when true; a missing value makes the cast
                    // throw.
                    var success = !(bool)json[DecodeString(25814)];
                    if (success)
                    {
                        // Here the list sits one level deeper than in LoadSettings, under a second
                        // key inside the DecodeString(25868) object.
                        this.settingParams = JsonConvert.DeserializeObject<List<SettingParam>>(json[DecodeString(25868)][DecodeString(121404)].ToString());

                        if (this.settingParams != null)
                        {
                            // A null deserialization result, such as a JSON null, leaves success
                            // false and data null.
                            call.data = this.hostForm.ParamsToJObject(list, this.settingParams);
                            // The cached operators are serialized to a JSON string and stored as a
                            // string value, not as a nested object.
                            call.data[DecodeString(26540)] = JsonConvert.SerializeObject(OperatorCacheManager.GetOperators());
                            // A second value is copied unchanged from the same response object
                            // alongside the parameters.
                            call.data[DecodeString(185768)] = json[DecodeString(25868)][DecodeString(185768)];
                            call.success = true;
                        }
                    }
                }

                // Invoke throws on a form without a handle or after disposal, so in those cases
                // the result is dropped without logging.
                if (!this.hostForm.IsHandleCreated || this.hostForm.IsDisposed)
                {
                    return;
                }

                // Invoke blocks this thread until call.Run has finished on the UI thread.
                this.hostForm.Invoke(new Action(call.Run));
            }
            catch (Exception exception)
            {
                WriteLog(DecodeString(185782) + exception.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadOperators()
        {
            try
            {
                var call = new OperatorsCall();
                call.owner = this;

                // Unlike the other loaders, this one makes no request; it reads the response
                // already held in OperatorsData. The cast throws if that value is not a string.
                string cheakStatus = (string)this.hostForm.OperatorsData;

                call.success = false;
                JObject json = null;
                // error starts empty and is filled only when the response flag reports failure. An
                // unparsed or matching-sentinel response therefore yields success false with an
                // empty error.
                call.error = string.Empty;
                call.data = null;

                var hasValue = string.Compare(DecodeString(25788), cheakStatus) != 0;
                if (hasValue)
                {
                    json = JsonConvert.DeserializeObject(cheakStatus) as JObject;

                    var success = !(bool)json[DecodeString(25814)];
                    if (success)
                    {
                        call.success = true;
                        call.data = new JObject();
                        // Both values are copied unchanged from the DecodeString(25868) object; a
                        // missing key yields a null token rather than an exception.
                        call.data[DecodeString(185858)] = json[DecodeString(25868)][DecodeString(185858)];
                        call.data[DecodeString(185872)] = json[DecodeString(25868)][DecodeString(185872)];
                        // As in LoadChannelSettings, the operator cache goes in as a serialized
                        // string.
                        call.data[DecodeString(185886)] = JsonConvert.SerializeObject(OperatorCacheManager.GetOperators());
                    }
                    else
                    {
                        // The message is read from the DecodeString(25832) field; if that field is
                        // missing, error becomes null.
                        call.error = (string)json[DecodeString(25832)];
                    }
                }

                if (!this.hostForm.IsHandleCreated || this.hostForm.IsDisposed)
                {
                    return;
                }

                this.hostForm.Invoke(new Action(call.Run));
            }
            catch (Exception ex)
            {
                WriteLog(DecodeString(185900) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadSettings()
        {
            try
            {
                var call = new SettingsCall2();
                call.owner = this;

                var list = new List<SettingParam>();
                list.Add(new SettingParam { ParamName = DecodeString(185968), Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(185990), Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(186014), Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(186046), Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(186072), Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(186106), Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(186128), Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(186148), Language = EnumLng.none.ToString() });
                list.Add(new SettingParam { ParamName = DecodeString(186180), Language = EnumLng.none.ToString() });

                // GetSettings gets the same 3L argument as GetChannelSettings, and its response is
                // checked against the same string and flag.
                string status = this.hostForm.GetSettings(list, 3L);

                call.success = false;
                JObject json = null;
                call.data = null;

                var hasValue = string.Compare(DecodeString(25788), status) != 0;
                if (hasValue)
                {
                    json = JsonConvert.DeserializeObject(status) as JObject;

                    var success = !(bool)json[DecodeString(25814)];
                    if (success)
                    {
                        // The whole DecodeString(25868) value is read as the list here, whereas
                        // LoadChannelSettings goes one key further down.
                        this.settingParams = JsonConvert.DeserializeObject<List<SettingParam>>(json[DecodeString(25868)].ToString());

                        if (this.settingParams != null)
                        {
                            // Only the parameters go into this payload; unlike the other two
                            // loaders, no operator cache is added.
                            call.data = this.hostForm.ParamsToJObject(list, this.settingParams);
                            call.success = true;
                        }
                    }
                }

                if (!this.hostForm.IsHandleCreated || this.hostForm.IsDisposed)
                {
                    return;
                }

                // As in the other loaders, the call runs even when success is false, so Run must
                // cope with null data.
                this.hostForm.Invoke(new Action(call.Run));
            }
            catch (Exception ex)
            {
                // Failures here are only logged, and no call reaches Run.
                WriteLog(DecodeString(184430) + ex.ToString());
            }
        }
        #endregion
    }
}
