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
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void InitClass() {
                this.columnid = new global::System.Data.DataColumn("id", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnid);
                this.columnFormerLastMessageContent = new global::System.Data.DataColumn("FormerLastMessageContent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFormerLastMessageContent);
                this.columnParam = new global::System.Data.DataColumn("Param", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnParam);
                this.columnParentID = new global::System.Data.DataColumn("ParentID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnParentID);
                this.columnCreateDate = new global::System.Data.DataColumn("CreateDate", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCreateDate);
                this.columnLastMessageTime = new global::System.Data.DataColumn("LastMessageTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastMessageTime);
                this.columnLastMessageContent = new global::System.Data.DataColumn("LastMessageContent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastMessageContent);
                this.columnNickname = new global::System.Data.DataColumn("Nickname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickname);
                this.columnAvatarFile = new global::System.Data.DataColumn("AvatarFile", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAvatarFile);
                this.columnRemark = new global::System.Data.DataColumn("Remark", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRemark);
                this.columnSelected = new global::System.Data.DataColumn("Selected", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSelected);
                this.columnLastMessage = new global::System.Data.DataColumn("LastMessage", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastMessage);
                this.columnUnreadCount = new global::System.Data.DataColumn("UnreadCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUnreadCount);
                this.columnNoteMsg = new global::System.Data.DataColumn("NoteMsg", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNoteMsg);
                this.columnLoadedMinDate = new global::System.Data.DataColumn("LoadedMinDate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLoadedMinDate);
                this.columnCurrentMaxDate = new global::System.Data.DataColumn("CurrentMaxDate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCurrentMaxDate);
                this.columnCurrentMinDate = new global::System.Data.DataColumn("CurrentMinDate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCurrentMinDate);
                this.columnSkipCount = new global::System.Data.DataColumn("SkipCount", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSkipCount);
                this.columnIntervalMinDate = new global::System.Data.DataColumn("IntervalMinDate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIntervalMinDate);
                this.columnIntervalMaxDate = new global::System.Data.DataColumn("IntervalMaxDate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIntervalMaxDate);
                this.columnVisitIntervalMinDate = new global::System.Data.DataColumn("VisitIntervalMinDate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVisitIntervalMinDate);
                this.columnVisitIntervalMaxDate = new global::System.Data.DataColumn("VisitIntervalMaxDate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVisitIntervalMaxDate);
                this.columnIsReceptionSendMsg = new global::System.Data.DataColumn("IsReceptionSendMsg", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsReceptionSendMsg);
                this.columnReceptionSendMsgID = new global::System.Data.DataColumn("ReceptionSendMsgID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReceptionSendMsgID);
                this.columnChatMessage = new global::System.Data.DataColumn("ChatMessage", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChatMessage);
                this.columnChatMessageType = new global::System.Data.DataColumn("ChatMessageType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChatMessageType);
                this.columnFormerID = new global::System.Data.DataColumn("FormerID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFormerID);
                this.columnVisitor = new global::System.Data.DataColumn("Visitor", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVisitor);
                this.columnVisitEnd = new global::System.Data.DataColumn("VisitEnd", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVisitEnd);
                this.columnExcessiveCount = new global::System.Data.DataColumn("ExcessiveCount", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnExcessiveCount);
                this.columnLastMessageNID = new global::System.Data.DataColumn("LastMessageNID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastMessageNID);
                this.columnMaximizeChatUID = new global::System.Data.DataColumn("MaximizeChatUID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMaximizeChatUID);
                this.columnIsEntireSession = new global::System.Data.DataColumn("IsEntireSession", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsEntireSession);
                this.columnEntireSession = new global::System.Data.DataColumn("EntireSession", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEntireSession);
                this.columnVisitorMode = new global::System.Data.DataColumn("VisitorMode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVisitorMode);
                this.columnVisitCategory = new global::System.Data.DataColumn("VisitCategory", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVisitCategory);
                this.columnFormerVisitCategory = new global::System.Data.DataColumn("FormerVisitCategory", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFormerVisitCategory);
                this.columnSessionStatus = new global::System.Data.DataColumn("SessionStatus", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSessionStatus);
                this.columnIsAddedForwardMsg = new global::System.Data.DataColumn("IsAddedForwardMsg", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsAddedForwardMsg);
                this.columnIsAddedBackwardMsg = new global::System.Data.DataColumn("IsAddedBackwardMsg", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsAddedBackwardMsg);
                this.columnVisitNumber = new global::System.Data.DataColumn("VisitNumber", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVisitNumber);
                this.columnLastReceptionRole = new global::System.Data.DataColumn("LastReceptionRole", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastReceptionRole);
                this.columnLastUnifiedCode = new global::System.Data.DataColumn("LastUnifiedCode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastUnifiedCode);
                this.columnIsFileTransmission = new global::System.Data.DataColumn("IsFileTransmission", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsFileTransmission);
                this.columnFileTransmissionMessageId = new global::System.Data.DataColumn("FileTransmissionMessageId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFileTransmissionMessageId);
                this.columnIsIncludedMsgContent = new global::System.Data.DataColumn("IsIncludedMsgContent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsIncludedMsgContent);
                this.columnAllMessageIndicators = new global::System.Data.DataColumn("AllMessageIndicators", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAllMessageIndicators);
                this.columnReceptionClientControlAllowed = new global::System.Data.DataColumn("ReceptionClientControlAllowed", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReceptionClientControlAllowed);
                this.columnVisitorClientControlAllowed = new global::System.Data.DataColumn("VisitorClientControlAllowed", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVisitorClientControlAllowed);
                this.columnAssign = new global::System.Data.DataColumn("Assign", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAssign);
                this.columnReceptionID = new global::System.Data.DataColumn("ReceptionID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReceptionID);
                this.columnSearchRelation = new global::System.Data.DataColumn("SearchRelation", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSearchRelation);
                this.columnStaffMobile = new global::System.Data.DataColumn("StaffMobile", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStaffMobile);
                this.columnIsReceptionVisitEnd = new global::System.Data.DataColumn("IsReceptionVisitEnd", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsReceptionVisitEnd);
                this.columnInvisible = new global::System.Data.DataColumn("Invisible", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInvisible);
                this.columnVisitType = new global::System.Data.DataColumn("VisitType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVisitType);
                this.columnNewAccount = new global::System.Data.DataColumn("NewAccount", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNewAccount);
                this.PrimaryKey = new global::System.Data.DataColumn[] {
                        this.columnid};
                this.columnid.AllowDBNull = false;
                this.columnid.Unique = true;
            }
        }
    }
}
