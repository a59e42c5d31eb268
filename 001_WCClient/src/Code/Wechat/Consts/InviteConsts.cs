namespace WCClient.Code.Wechat.Consts
{
    /// <summary>
    /// Script fragments and frame names the invite settings object uses (JsInviteObject). The
    /// code hides them: each answers a placeholder made from its name.
    /// </summary>
    public enum EStr
    {
        GET_SETTING,
        SET_SETTING,
        GET_SETTING_RESULT,
        SET_SETTING_RESULT,
        SETTING_FRAME,
        SHOW_ERROR,
        REQUEST_FAIL,
        SCRIPT_END,
        JSON_END
    }

    public static class ExecML
    {
        public static string GetStr(EStr id)
        {
            return "#" + id;
        }
    }

    public static class ERRORS
    {
        public const string OPER_FAIL = "#OPER_FAIL";
    }

    /// <summary>
    /// Names of the invite and red-packet settings kept on the server.
    /// </summary>
    public static class WxConsts
    {
        public const string KEY_HONGBAO_OPEN = "KEY_HONGBAO_OPEN";
        public const string KEY_HONGBAO_DELAYED = "KEY_HONGBAO_DELAYED";
        public const string KEY_HONGBAO_AS_BEST = "KEY_HONGBAO_AS_BEST";
        public const string KEY_INVITE_ACTIVE = "KEY_INVITE_ACTIVE";
        public const string KEY_INVITE_JOINROOM = "KEY_INVITE_JOINROOM";
        public const string KEY_INVITE_FROMFRIEND = "KEY_INVITE_FROMFRIEND";
        public const string KEY_INVITE_WORD_ACTIVE = "KEY_INVITE_WORD_ACTIVE";
        public const string KEY_INVITE_WORD = "KEY_INVITE_WORD";
        public const string KEY_INVITE_WORD_LENGTH = "KEY_INVITE_WORD_LENGTH";
        public const string KEY_INVITE_GET_DELAY = "KEY_INVITE_GET_DELAY";
        public const string KEY_INVITE_QUIT_ACTIVE = "KEY_INVITE_QUIT_ACTIVE";
    }
}
