using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace WCClient.Code
{
    public enum EnumSessionStatus
    {
        waiting = 0,
        chatting = 1,
        completed = 2
    }

    public enum InputState
    {
        无状态 = 0,
        输入预设语 = 1
    }

    public static class AppConst
    {
        /// <summary>Sort order of the session lookup: none.</summary>
        public const string type_s = "";
    }

    public static class SysDefine
    {
        /// <summary>Name of the model the customer cache serves.</summary>
        public const string StringCustomItemList = "CustomItem";
    }

    public static class GZipUtil
    {
        /// <summary>Base64 text of GZip-compressed UTF-8 back to the text.</summary>
        public static string DecompressString(string text)
        {
            using (MemoryStream input = new MemoryStream(Convert.FromBase64String(text)))
            using (GZipStream zip = new GZipStream(input, CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>Window texts in the chosen language: no translations ship, so a text stays as it is.</summary>
    public static class Language
    {
        public static string T(string text)
        {
            return text;
        }

        /// <summary>A text by its key: no language files ship, so the key answers.</summary>
        public static string GetStr(string key)
        {
            return key;
        }

        /// <summary>A hidden text by its number: answers the placeholder, as the other lookups do.</summary>
        public static string Get(int id)
        {
            return "#" + id;
        }

        public static string AppTitle { get { return Properties.Resources.AppTitle; } }
    }

    /// <summary>Kinds of the synchronised messages (MessageItem.MsgType).</summary>
    public enum EnumMsgType
    {
        unknown = 0,
        visitormsg = 1,
        operatormsg = 2,
        robotmsg = 3
    }

    /// <summary>Where a session's visitor comes from (SessionItem.clienttype).</summary>
    public enum EnumClientType
    {
        WeChat = 1,
        WeChatProgram = 2
    }

    /// <summary>Texts by resource name: no language files ship, so the name answers.</summary>
    public static class R
    {
        public static string L_CONFIRM_LOGOUT { get { return "L_CONFIRM_LOGOUT"; } }
        public static string L_CONFIRM_LOGOUT_TITLE { get { return "L_CONFIRM_LOGOUT_TITLE"; } }
    }

    /// <summary>Names of the cached lists.</summary>
    public enum DataCacheType
    {
        数据字典 = 0
    }

    /// <summary>Kinds of dictionary entries the pages ask for.</summary>
    public enum DictionaryType
    {
        快捷文本 = 1,
        服务产品 = 2,
        Profession = 3
    }

    /// <summary>Columns of the customers table.</summary>
    public static class CRMCol
    {
        /// <summary>A WeChat visitor's id (its visitorid) sits in the customer's wxid.</summary>
        public const string openid = "wxid";
    }

    /// <summary>Starts a chat with a visitor without waiting for the visitor's request.</summary>
    public static class ChatClient
    {
        public static void DirectChat(Models.SessionItem session)
        {
            SynchCommonData.DirectChat(session.visitorid, session.sessionid);
        }
    }
}
