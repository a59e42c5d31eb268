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
                this.columnPrimary = base.Columns["Primary"];
                this.columnTalker = base.Columns["Talker"];
                this.columnLasttime = base.Columns["Lasttime"];
                this.columnContent = base.Columns["Content"];
                this.columnType = base.Columns["Type"];
                this.columnSubType = base.Columns["SubType"];
                this.columnTag = base.Columns["Tag"];
                this.columnFunctype = base.Columns["Functype"];
                this.columnMessageId = base.Columns["MessageId"];
                this.columnHotSessionSort = base.Columns["HotSessionSort"];
                this.columnNoPush = base.Columns["NoPush"];
                this.columnSticktop = base.Columns["Sticktop"];
                this.columnFaceReward = base.Columns["FaceReward"];
                this.columnHotSessionState = base.Columns["HotSessionState"];
                this.columnUnread = base.Columns["Unread"];
                this.columnSendTime = base.Columns["SendTime"];
                this.columnHotSessionStyle = base.Columns["HotSessionStyle"];
                this.columnHotSessionContent = base.Columns["HotSessionContent"];
                this.columnExtraMessageId = base.Columns["ExtraMessageId"];
                this.columnStatus = base.Columns["Status"];
                this.columnIsSend = base.Columns["IsSend"];
                this.columnUnReadHideState = base.Columns["UnReadHideState"];
                this.columnHotSessionJsonContent = base.Columns["HotSessionJsonContent"];
                this.columnUnReadHideKey = base.Columns["UnReadHideKey"];
                this.columnUnReadCount = base.Columns["UnReadCount"];
                this.columnUnReadMessageId = base.Columns["UnReadMessageId"];
                this.columnSessionStyle = base.Columns["SessionStyle"];
                this.columnHotSessionExt = base.Columns["HotSessionExt"];
                this.columnPinStickTop = base.Columns["PinStickTop"];
                this.columnAtUserStr = base.Columns["AtUserStr"];
                this.columnSessionBackgroundState = base.Columns["SessionBackgroundState"];
                this.columnFromSerializeCount = base.Columns["FromSerializeCount"];
                this.columnToSerializeCount = base.Columns["ToSerializeCount"];
                this.columnSessionBackgroundContent = base.Columns["SessionBackgroundContent"];
                this.columnSessionTabMask = base.Columns["SessionTabMask"];
            }
        }
    }
}
#pragma warning restore 1591
