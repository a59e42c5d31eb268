namespace WCClient.Code.DS {
    #pragma warning disable 1591
    
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSSessionCache")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DSSessionCache : global::System.Data.DataSet {
        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class ChatSessionDataTable : global::System.Data.TypedTableBase<ChatSessionRow> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            private void InitClass() {
                this.columnUserId = new global::System.Data.DataColumn("UserId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserId);
                this.columnSessionId = new global::System.Data.DataColumn("SessionId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSessionId);
                this.columnServerType = new global::System.Data.DataColumn("ServerType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnServerType);
                this.columnServerProvider = new global::System.Data.DataColumn("ServerProvider", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnServerProvider);
                this.columnSessionNickName = new global::System.Data.DataColumn("SessionNickName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSessionNickName);
                this.columnOppositeUserName = new global::System.Data.DataColumn("OppositeUserName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOppositeUserName);
                this.columnOppositeUserNickName = new global::System.Data.DataColumn("OppositeUserNickName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOppositeUserNickName);
                this.columnSessionHeadImgUrl = new global::System.Data.DataColumn("SessionHeadImgUrl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSessionHeadImgUrl);
                this.columnCreateType = new global::System.Data.DataColumn("CreateType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCreateType);
                this.columnServerVer = new global::System.Data.DataColumn("ServerVer", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnServerVer);
                this.columnServerAddrLst = new global::System.Data.DataColumn("ServerAddrLst", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnServerAddrLst);
                this.columnServerUserName = new global::System.Data.DataColumn("ServerUserName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnServerUserName);
                this.columnServerAccount = new global::System.Data.DataColumn("ServerAccount", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnServerAccount);
                this.columnServerPwd = new global::System.Data.DataColumn("ServerPwd", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnServerPwd);
                this.columnProxyIp = new global::System.Data.DataColumn("ProxyIp", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnProxyIp);
                this.columnRetryMax = new global::System.Data.DataColumn("RetryMax", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRetryMax);
                this.columnLastReadIndex = new global::System.Data.DataColumn("LastReadIndex", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastReadIndex);
                this.columnReadCount = new global::System.Data.DataColumn("ReadCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReadCount);
                this.columnSendCount = new global::System.Data.DataColumn("SendCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSendCount);
                this.columnLastReadTime = new global::System.Data.DataColumn("LastReadTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastReadTime);
                this.columnLastSendTime = new global::System.Data.DataColumn("LastSendTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastSendTime);
                this.columnLastReadMsgContent = new global::System.Data.DataColumn("LastReadMsgContent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastReadMsgContent);
                this.columnLastSendMsgContent = new global::System.Data.DataColumn("LastSendMsgContent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastSendMsgContent);
                this.columnLastReadMsgTime = new global::System.Data.DataColumn("LastReadMsgTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastReadMsgTime);
                this.columnLastSendMsgTime = new global::System.Data.DataColumn("LastSendMsgTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastSendMsgTime);
                this.columnInviteUrl = new global::System.Data.DataColumn("InviteUrl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInviteUrl);
                this.columnKeyWordsUrl = new global::System.Data.DataColumn("KeyWordsUrl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnKeyWordsUrl);
                this.columnWxSessionId = new global::System.Data.DataColumn("WxSessionId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWxSessionId);
                this.columnTopTime = new global::System.Data.DataColumn("TopTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTopTime);
                this.columnHasNewUnreadMsg = new global::System.Data.DataColumn("HasNewUnreadMsg", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHasNewUnreadMsg);
                this.columnSendChatSessionTopTime = new global::System.Data.DataColumn("SendChatSessionTopTime", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSendChatSessionTopTime);
                this.columnLastFriendHnit_mid = new global::System.Data.DataColumn("LastFriendHnit_mid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastFriendHnit_mid);
                this.columnLastFriendLva_mid = new global::System.Data.DataColumn("LastFriendLva_mid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastFriendLva_mid);
                this.columnLastFriendLva_hash = new global::System.Data.DataColumn("LastFriendLva_hash", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastFriendLva_hash);
                this.columnYestodayMsgSendCount = new global::System.Data.DataColumn("YestodayMsgSendCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnYestodayMsgSendCount);
                this.columnMsgSendTotalCount = new global::System.Data.DataColumn("MsgSendTotalCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMsgSendTotalCount);
                this.columnNoReplyClientType = new global::System.Data.DataColumn("NoReplyClientType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNoReplyClientType);
                this.columnHaveBlackedClient = new global::System.Data.DataColumn("HaveBlackedClient", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHaveBlackedClient);
                this.columnOpenNewDoubleSession = new global::System.Data.DataColumn("OpenNewDoubleSession", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOpenNewDoubleSession);
                this.columnSendWaitingWxReply = new global::System.Data.DataColumn("SendWaitingWxReply", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSendWaitingWxReply);
                this.columnWaitingReplyMask = new global::System.Data.DataColumn("WaitingReplyMask", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWaitingReplyMask);
                this.columnSendAsyncMaster = new global::System.Data.DataColumn("SendAsyncMaster", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSendAsyncMaster);
                this.columnJoinGroupCount = new global::System.Data.DataColumn("JoinGroupCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnJoinGroupCount);
                this.columnPublicSessionJoinRooms = new global::System.Data.DataColumn("PublicSessionJoinRooms", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPublicSessionJoinRooms);
                this.columnExchangeRoomMaxCount = new global::System.Data.DataColumn("ExchangeRoomMaxCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnExchangeRoomMaxCount);
                this.columnPublicSessionMemberMaxCount = new global::System.Data.DataColumn("PublicSessionMemberMaxCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPublicSessionMemberMaxCount);
                this.columnPublicSessionMaxOpLeftNum = new global::System.Data.DataColumn("PublicSessionMaxOpLeftNum", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPublicSessionMaxOpLeftNum);
                this.columnFriendCount = new global::System.Data.DataColumn("FriendCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFriendCount);
                this.columnDirectLoginCount = new global::System.Data.DataColumn("DirectLoginCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDirectLoginCount);
                this.columnMsgSlotTimes = new global::System.Data.DataColumn("MsgSlotTimes", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMsgSlotTimes);
                this.columnLastInvalidIllHab_mid = new global::System.Data.DataColumn("LastInvalidIllHab_mid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastInvalidIllHab_mid);
                this.columnLastInvalidAdd_mid = new global::System.Data.DataColumn("LastInvalidAdd_mid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastInvalidAdd_mid);
                this.columnLastInvalidAdd_hash = new global::System.Data.DataColumn("LastInvalidAdd_hash", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastInvalidAdd_hash);
                this.columnLastBackupId = new global::System.Data.DataColumn("LastBackupId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastBackupId);
                this.columnCallTime = new global::System.Data.DataColumn("CallTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCallTime);
                this.columnFriendReadCount = new global::System.Data.DataColumn("FriendReadCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFriendReadCount);
                this.columnMaxOnlineNum = new global::System.Data.DataColumn("MaxOnlineNum", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMaxOnlineNum);
                this.columnBorn = new global::System.Data.DataColumn("Born", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBorn);
                this.columnAreaCode = new global::System.Data.DataColumn("AreaCode", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAreaCode);
                this.columnBrandType = new global::System.Data.DataColumn("BrandType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBrandType);
                this.columnSex = new global::System.Data.DataColumn("Sex", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSex);
                this.columnScheduledTimes = new global::System.Data.DataColumn("ScheduledTimes", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnScheduledTimes);
                this.columnReplyContentMask = new global::System.Data.DataColumn("ReplyContentMask", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReplyContentMask);
                this.columnReplyCannotResolveMask = new global::System.Data.DataColumn("ReplyCannotResolveMask", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReplyCannotResolveMask);
                this.columnReplayType = new global::System.Data.DataColumn("ReplayType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReplayType);
                this.columnReplayPriority = new global::System.Data.DataColumn("ReplayPriority", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReplayPriority);
                this.columnReplayData = new global::System.Data.DataColumn("ReplayData", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReplayData);
                this.columnSendCustomMenu = new global::System.Data.DataColumn("SendCustomMenu", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSendCustomMenu);
                this.columnWaitingReplyWxAutoReply = new global::System.Data.DataColumn("WaitingReplyWxAutoReply", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWaitingReplyWxAutoReply);
                this.columnAccessAreaCode = new global::System.Data.DataColumn("AccessAreaCode", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAccessAreaCode);
                this.columnImgClientNum = new global::System.Data.DataColumn("ImgClientNum", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnImgClientNum);
                this.columnFriendResponseTimeout = new global::System.Data.DataColumn("FriendResponseTimeout", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFriendResponseTimeout);
                this.columnActiveInWxClientNum = new global::System.Data.DataColumn("ActiveInWxClientNum", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnActiveInWxClientNum);
                this.columnSingleHourMaxOutMsgCount = new global::System.Data.DataColumn("SingleHourMaxOutMsgCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSingleHourMaxOutMsgCount);
                this.columnSingleHourMaxOutMsgTextCount = new global::System.Data.DataColumn("SingleHourMaxOutMsgTextCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSingleHourMaxOutMsgTextCount);
                this.columnDirectMsg = new global::System.Data.DataColumn("DirectMsg", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDirectMsg);
                this.columnAccessThirdDataServerDataChannel = new global::System.Data.DataColumn("AccessThirdDataServerDataChannel", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAccessThirdDataServerDataChannel);
                this.columnLogonToThirdDataServerDataChannelOK = new global::System.Data.DataColumn("LogonToThirdDataServerDataChannelOK", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogonToThirdDataServerDataChannelOK);
                this.columnSendMsgToWxViaThirdDataServerDataChannel = new global::System.Data.DataColumn("SendMsgToWxViaThirdDataServerDataChannel", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSendMsgToWxViaThirdDataServerDataChannel);
                this.columnSupportThirdDataServerDataChannel = new global::System.Data.DataColumn("SupportThirdDataServerDataChannel", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSupportThirdDataServerDataChannel);
                this.columnPublicSessionReleaseOPLeft_groupid = new global::System.Data.DataColumn("PublicSessionReleaseOPLeft_groupid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPublicSessionReleaseOPLeft_groupid);
                this.columnLastSendPublicSessionReleaseOPLeft_hash = new global::System.Data.DataColumn("LastSendPublicSessionReleaseOPLeft_hash", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastSendPublicSessionReleaseOPLeft_hash);
                this.columnSendUnReadMsg = new global::System.Data.DataColumn("SendUnReadMsg", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSendUnReadMsg);
                this.columnAccountLastLoginDeviceType = new global::System.Data.DataColumn("AccountLastLoginDeviceType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAccountLastLoginDeviceType);
                this.columnPublicUserAlias = new global::System.Data.DataColumn("PublicUserAlias", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPublicUserAlias);
                this.columnTransferIndex = new global::System.Data.DataColumn("TransferIndex", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTransferIndex);
                this.columnOpRecordList = new global::System.Data.DataColumn("OpRecordList", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOpRecordList);
                this.columnIsOpenSimpleReply = new global::System.Data.DataColumn("IsOpenSimpleReply", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsOpenSimpleReply);
                this.columnIsOpenBlock = new global::System.Data.DataColumn("IsOpenBlock", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsOpenBlock);
                this.columnShortTransferOpenStatus = new global::System.Data.DataColumn("ShortTransferOpenStatus", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnShortTransferOpenStatus);
                this.columnId = new global::System.Data.DataColumn("Id", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnId);
                this.columnId.AutoIncrement = true;
                this.columnId.AutoIncrementSeed = ((long)(1));
                this.columnId.AutoIncrementStep = ((long)(1));
                this.columnId.AllowDBNull = false;
                this.columnId.ReadOnly = true;
                this.columnId.Unique = true;
                this.Constraints.Add(new global::System.Data.UniqueConstraint("CollectionTableKey1", new global::System.Data.DataColumn[] {
                                this.columnSessionId}, true));
            }
        }
    }
}

#pragma warning restore 1591
