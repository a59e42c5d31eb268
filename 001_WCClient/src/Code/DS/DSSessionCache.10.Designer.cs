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
            internal void InitVars() {
                this.columnChatSession = ((global::System.Data.DataColumn)(this.Columns["ChatSession"]));
                this.columnChatRecordCreatorName = ((global::System.Data.DataColumn)(this.Columns["ChatRecordCreatorName"]));
                this.columnLastRecordTime = ((global::System.Data.DataColumn)(this.Columns["LastRecordTime"]));
                this.columnMark = ((global::System.Data.DataColumn)(this.Columns["Mark"]));
                this.columnNickName = ((global::System.Data.DataColumn)(this.Columns["NickName"]));
                this.columnPinYin = ((global::System.Data.DataColumn)(this.Columns["PinYin"]));
                this.columnPinYinInitial = ((global::System.Data.DataColumn)(this.Columns["PinYinInitial"]));
                this.columnRemark = ((global::System.Data.DataColumn)(this.Columns["Remark"]));
                this.columnPersonalSignature = ((global::System.Data.DataColumn)(this.Columns["PersonalSignature"]));
                this.columnRemarkPYQuanPin = ((global::System.Data.DataColumn)(this.Columns["RemarkPYQuanPin"]));
                this.columnRemarkPYInitial = ((global::System.Data.DataColumn)(this.Columns["RemarkPYInitial"]));
                this.columnPYQuanPin = ((global::System.Data.DataColumn)(this.Columns["PYQuanPin"]));
                this.columnPYInitial = ((global::System.Data.DataColumn)(this.Columns["PYInitial"]));
                this.columnContactFlag = ((global::System.Data.DataColumn)(this.Columns["ContactFlag"]));
                this.columnHeadImgUrl = ((global::System.Data.DataColumn)(this.Columns["HeadImgUrl"]));
                this.columnChatSessionUserName = ((global::System.Data.DataColumn)(this.Columns["ChatSessionUserName"]));
                this.columnContactHeadImgUrl = ((global::System.Data.DataColumn)(this.Columns["ContactHeadImgUrl"]));
                this.columnIsOwner = ((global::System.Data.DataColumn)(this.Columns["IsOwner"]));
                this.columnSex = ((global::System.Data.DataColumn)(this.Columns["Sex"]));
                this.columnNickNamePYQuanPin = ((global::System.Data.DataColumn)(this.Columns["NickNamePYQuanPin"]));
                this.columnNickNamePYInitial = ((global::System.Data.DataColumn)(this.Columns["NickNamePYInitial"]));
                this.columnStrRemark = ((global::System.Data.DataColumn)(this.Columns["StrRemark"]));
                this.columnStrNickName = ((global::System.Data.DataColumn)(this.Columns["StrNickName"]));
                this.columnChatSessionUnReadCount = ((global::System.Data.DataColumn)(this.Columns["ChatSessionUnReadCount"]));
                this.columnChatSessionLastSpeak = ((global::System.Data.DataColumn)(this.Columns["ChatSessionLastSpeak"]));
                this.columnChatSessionLastMsg = ((global::System.Data.DataColumn)(this.Columns["ChatSessionLastMsg"]));
                this.columnChatSessionID = ((global::System.Data.DataColumn)(this.Columns["ChatSessionID"]));
                this.columnGrouping = ((global::System.Data.DataColumn)(this.Columns["Grouping"]));
                this.columnRealName = ((global::System.Data.DataColumn)(this.Columns["RealName"]));
                this.columnVerifyContent = ((global::System.Data.DataColumn)(this.Columns["VerifyContent"]));
                this.columnChatRoomDetail = ((global::System.Data.DataColumn)(this.Columns["ChatRoomDetail"]));
                this.columnChatRoomUserName = ((global::System.Data.DataColumn)(this.Columns["ChatRoomUserName"]));
                this.columnIsChatRoomDetailInited = ((global::System.Data.DataColumn)(this.Columns["IsChatRoomDetailInited"]));
                this.columnVerifyUserTicket = ((global::System.Data.DataColumn)(this.Columns["VerifyUserTicket"]));
            }
        }
    }
}
#pragma warning restore 1591
