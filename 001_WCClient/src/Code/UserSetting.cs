namespace WCClient.Code
{
    /// <summary>
    /// 个人设置（本地 SETTING 表的 NAME/VALUE，按名称对应字段）
    /// </summary>
    public class UserSetting
    {
        public int NewMsgTip = 0;
        public int NewMsgRemind = 0;
        public int NewMsgSound = 0;
        public int NewMsgPop = 0;
        public int WeChatSyncChatlist = 0;
        public int NewWaitTip = 0;
        public int NewWaitRemind = 0;
        public int NewVisitorTip = 0;
        public int NewVisitorRemind = 0;
        public int NewChatTip = 0;
        public int NewChatRemind = 0;
        public int SendShortCut = 0;
        public int WeChatShieldGroupMsg = 0;
        public int WeChatShieldBrandMsg = 0;
        public int UnreadMsgTip = 0;
        public int NewWaitSound = 0;
        public int NewWaitPop = 0;
        public int NewVisitorSound = 0;
        public int NewVisitorPop = 0;
        public int NewChatSound = 0;
        public int NewChatPop = 0;
        public int TurnoffWaiting = 0;
        public int TranslateOMsg = 0;
        public int TranslateVMsg = 0;
        public int WeChatAutoAcceptFriend = 0;
        public int WeChatNetCompatible = 0;
        public int WaitingRemindTimeout = 0;
        public int WaitingRemindEnabled = 0;
        public int MainTopMost = 0;
        public int FastReplyQuoteWay = 0;
        public int FastReplyInitState = 0;
        public int AutoRun = 0;
        public int AutoLogin = 0;
        public int FastReplyDbClickSend = 0;
        public int AutoUpdate = 0;
        public int AnnotateMode = 0;
        public int RoboAssisted = 0;
        public int WaitClientResponseTipPromptTimes = 0;
        public int WaitClientResponseTipDays = 0;
        public int WaitClientRespondTipPrompt = 0;
        public int LeakMsgUi = 0;
        public int LeakMsgSound = 0;
        public int ClickMode = 0;
        public int AutoSwitch = 0;
        public bool CloseDotExit = false;
        public string FriendlyObjects = string.Empty;
        public string TranslateOLng = string.Empty;
        public string TranslateVLng = string.Empty;
        public string DefaultTranslateLng = string.Empty;
        public string HistoryColumns = string.Empty;
        public string ScreenShortCut = string.Empty;
        public string ShowMainShortCut = string.Empty;
        public string NewChatSoundFile = string.Empty;
        public string NewMsgSoundFile = string.Empty;
        public string NewVisitorSoundFile = string.Empty;
        public string NewWaitSoundFile = string.Empty;
    }
}
