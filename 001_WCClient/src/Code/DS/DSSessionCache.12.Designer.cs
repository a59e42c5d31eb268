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
            internal void InitializeColumns() {
                this.columnTalker = ((global::System.Data.DataColumn)(base.Columns["Talker"]));
                this.columnLoadHistoryFinish = ((global::System.Data.DataColumn)(base.Columns["LoadHistoryFinish"]));
                this.columnIsGroup = ((global::System.Data.DataColumn)(base.Columns["IsGroup"]));
                this.columnNickName = ((global::System.Data.DataColumn)(base.Columns["NickName"]));
                this.columnRemark = ((global::System.Data.DataColumn)(base.Columns["Remark"]));
                this.columnSmallHead = ((global::System.Data.DataColumn)(base.Columns["SmallHead"]));
                this.columnBigHead = ((global::System.Data.DataColumn)(base.Columns["BigHead"]));
                this.columnContent = ((global::System.Data.DataColumn)(base.Columns["Content"]));
                this.columnTime = ((global::System.Data.DataColumn)(base.Columns["Time"]));
                this.columnStatus = ((global::System.Data.DataColumn)(base.Columns["Status"]));
                this.columnIsSender = ((global::System.Data.DataColumn)(base.Columns["IsSender"]));
                this.columnMsgType = ((global::System.Data.DataColumn)(base.Columns["MsgType"]));
                this.columnMsgSvrId = ((global::System.Data.DataColumn)(base.Columns["MsgSvrId"]));
                this.columnBytesExtra = ((global::System.Data.DataColumn)(base.Columns["BytesExtra"]));
                this.columnHeadUrl = ((global::System.Data.DataColumn)(base.Columns["HeadUrl"]));
                this.columnUnReadAtMeCount = ((global::System.Data.DataColumn)(base.Columns["UnReadAtMeCount"]));
                this.columnMyNickName = ((global::System.Data.DataColumn)(base.Columns["MyNickName"]));
                this.columnMyNickNameInGroup = ((global::System.Data.DataColumn)(base.Columns["MyNickNameInGroup"]));
            }
        }
    }
}
