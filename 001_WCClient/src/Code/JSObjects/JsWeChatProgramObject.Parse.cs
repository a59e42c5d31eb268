using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    // ParseWeAppMessage moved here with its lines from JsWeChatProgramObject.4.cs (a left-out copy): the built
    // copy (.AppletHandlers) calls it and no other file holds it. Its host field is named as in .AppletHandlers.
    public partial class JsWeChatProgramObject
    {
        /// <summary>
        /// 解析微信小程序消息
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private JObject ParseWeAppMessage(string message)
        {
            bool handled = false;
            JObject jsonObj = new JObject();
            string messageType = string.Empty;
            if (CompareStrings(LookupText(25788), message) != 0)
            {
                jsonObj = DeserializeJson(message) as JObject;
                if (!CheckBool(GetJsonValue(jsonObj, LookupText(25814))))
                {
                    handled = true;
                }
                else
                {
                    messageType = (string)CheckString(GetJsonValue(jsonObj, LookupText(25832)));
                    string clientInfo = (string)GetClientInfo();
                    string type = GetJsonValue(jsonObj, LookupText(25832)).ToString();
                    object body;
                    if (AreStringsEqual(type, LookupText(22664)))
                        body = FormatText(GetAppConfig(), LookupText(9004));
                    else if (AreStringsEqual(type, LookupText(47788)))
                        body = GetCacheValue();
                    else if (AreStringsEqual(type, LookupText(104166)))
                        body = GetRequestInfo();
                    else if (AreStringsEqual(type, LookupText(112966)))
                        body = FormatText(GetUserInfo(), LookupText(112976));
                    else if (AreStringsEqual(type, LookupText(112984)))
                        body = FormatText(GetUserInfo(), LookupText(112994));
                    else if (AreStringsEqual(type, LookupText(113002)))
                        body = FormatText(GetShareContext(), LookupText(113012));
                    else if (AreStringsEqual(type, LookupText(190214)))
                        body = GetDeviceInfo();
                    else if (AreStringsEqual(type, LookupText(113024)))
                        body = FormatText(GetShareContext(), LookupText(113034));
                    else if (AreStringsEqual(type, LookupText(137414)))
                        body = FormatText(GetShareContext(), LookupText(190224));
                    else if (AreStringsEqual(type, LookupText(113046)))
                        body = GetLoginState();
                    else if (AreStringsEqual(type, LookupText(113056)))
                        body = GetAccessRecord();
                    else if (AreStringsEqual(type, LookupText(113066)))
                    {
                        ResetAccessToken();
                        body = GetPageData();
                    }
                    else
                        body = clientInfo;

                    ExecuteScript(GetChromiumBrowser(settingForm), ConcatThreeStrings(LookupText(40680), body, LookupText(7358)));
                    LogMessage(ConcatStrings(LookupText(134444), messageType));
                }
            }
            AddJsonProperty(jsonObj, LookupText(7436), new JValue(handled));
            return jsonObj;
        }
    }
}
