#pragma warning disable 1591

namespace WCClient.Code.DS {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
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
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void InitVars() {
                this._workId = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.WorkIdColumnName]));
                this._groupid = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.groupidColumnName]));
                this._userType = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.userTypeColumnName]));
                this._usernamessend = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.usernamessendColumnName]));
                this._sRemark = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.sRemarkColumnName]));
                this._nickname = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.nicknameColumnName]));
                this._headimurl = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.headimurlColumnName]));
                this._lastMsg = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.lastMsgColumnName]));
                this._AtTimeSend = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.AtTimeSendColumnName]));
                this._AtTimeSendTicks = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.AtTimeSendTicksColumnName]));
                this._lFirstPy = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.lFirstPyColumnName]));
                this._lPinyin = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.lPinyinColumnName]));
                this._isTeamJoin = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.isTeamJoinColumnName]));
                this._isTop = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.isTopColumnName]));
                this._isTopTicks = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.isTopTicksColumnName]));
                this._isTopEx = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.isTopExColumnName]));
                this._isTopTicksEx = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.isTopTicksExColumnName]));
                this._isTopGlobal = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.isTopGlobalColumnName]));
                this._isTopTicksGlobal = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.isTopTicksGlobalColumnName]));
                this._sortNewPosition = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.sortNewPositionColumnName]));
                this._lastUpdate = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.lastUpdateColumnName]));
                this._lastUpdateTicks = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.lastUpdateTicksColumnName]));
                this._lastAtTimeReadMships = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.lastAtTimeReadMshipsColumnName]));
                this._lastAtTimeReadMshipsTicks = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.lastAtTimeReadMshipsTicksColumnName]));
                this._lastAtTimeSayMships = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.lastAtTimeSayMshipsColumnName]));
                this._lastAtTimeSayMshipsTicks = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.lastAtTimeSayMshipsTicksColumnName]));
                this._unRead = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.unReadColumnName]));
                this._offSet = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.offSetColumnName]));
                this._IsMute = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.IsMuteColumnName]));
                this._IsContact = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.IsContactColumnName]));
                this._ChatGuard = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.ChatGuardColumnName]));
                this._BizFlag = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.BizFlagColumnName]));
                this._openId = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.openIdColumnName]));
                this._locationMid = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.locationMidColumnName]));
                this._isHideMessageAlert = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.isHideMessageAlertColumnName]));
                this._isOfficialSupportBeforeChat = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.isOfficialSupportBeforeChatColumnName]));
                this._officialSupportBeforeChatMessage = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.officialSupportBeforeChatMessageColumnName]));
                this._remindReplyMembersByMe = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.remindReplyMembersByMeColumnName]));
                this._sendBeginUsn = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.sendBeginUsnColumnName]));
                this._IsJustInit = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.IsJustInitColumnName]));
                this._sendCredit = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.sendCreditColumnName]));
                this._sendTxt = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.sendTxtColumnName]));
                this._sendMd5 = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.sendMd5ColumnName]));
                this._lPinyinInit = ((global::System.Data.DataColumn)(base.Columns[global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable.lPinyinInitColumnName]));
            }
        }
    }
}

#pragma warning restore 1591
