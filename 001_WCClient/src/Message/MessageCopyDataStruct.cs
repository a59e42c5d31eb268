using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    /// <summary>
    /// 界面消息 (written from its only caller, frmMain.ComponentsAndSync.cs LoadDictionaryItems/LoadReplyData, which no
    /// built line calls): the render calls and their data; how they reached the page is in no file.
    /// </summary>
    public static class MessageCopyDataStruct
    {
        public enum UIMessageRenderAPI
        {
            APIRenderWeChatMoments,
            APIRenderReplyData
        }

        public static void SendMessage(UIMessageRenderAPI api, JObject data)
        {
        }
    }
}
