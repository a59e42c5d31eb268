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
            internal void InitVars() {
                this.columnUserName = base.Columns["UserName"];
                this.columnAlias = base.Columns["Alias"];
                this.columnChatType = base.Columns["ChatType"];
                this.columnChatStatus = base.Columns["ChatStatus"];
                this.columnIsDelete = base.Columns["IsDelete"];
                this.columnLastSender = base.Columns["LastSender"];
                this.columnLastFriendTime = base.Columns["LastFriendTime"];
                this.columnLastMessageId = base.Columns["LastMessageId"];
                this.columnSortTimestamp = base.Columns["SortTimestamp"];
                this.columnLastMessageType = base.Columns["LastMessageType"];
                this.columnLastMessageContent = base.Columns["LastMessageContent"];
                this.columnLastContentType = base.Columns["LastContentType"];
                this.columnLastTransferStatus = base.Columns["LastTransferStatus"];
                this.columnLastTransferDirection = base.Columns["LastTransferDirection"];
                this.columnLastNotifyXml = base.Columns["LastNotifyXml"];
                this.columnUnreadCount = base.Columns["UnreadCount"];
                this.columnAtInfo = base.Columns["AtInfo"];
                this.columnTopChat = base.Columns["TopChat"];
                this.columnNoDisturb = base.Columns["NoDisturb"];
                this.columnPhoto = base.Columns["Photo"];
                this.columnDraftTime = base.Columns["DraftTime"];
                this.columnDraftContent = base.Columns["DraftContent"];
                this.columnUpdateTime = base.Columns["UpdateTime"];
            }
        }
    }
}
