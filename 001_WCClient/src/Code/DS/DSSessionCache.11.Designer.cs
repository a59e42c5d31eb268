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
        [global::System.Xml.Serialization.XmlSchemaProvider("GetTypedTableSchema")]
        public partial class ChatSessionDataTable : global::System.Data.TypedTableBase<ChatSessionRow> {

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void InitClass() {
                this.columnTalker = new global::System.Data.DataColumn("talker", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTalker);
                this.columnSortTimeStamp = new global::System.Data.DataColumn("sortTimeStamp", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSortTimeStamp);
                this.columnLastTime = new global::System.Data.DataColumn("lastTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastTime);
                this.columnBackupLastTime = new global::System.Data.DataColumn("backupLastTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBackupLastTime);
                this.columnContent = new global::System.Data.DataColumn("content", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnContent);
                this.columnMessage = new global::System.Data.DataColumn("message", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMessage);
                this.columnDisplayName = new global::System.Data.DataColumn("displayName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDisplayName);
                this.columnReplyContent = new global::System.Data.DataColumn("replyContent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReplyContent);
                this.columnStatus = new global::System.Data.DataColumn("status", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStatus);
                this.columnIsSend = new global::System.Data.DataColumn("isSend", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsSend);
                this.columnAtCount = new global::System.Data.DataColumn("atCount", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAtCount);
                this.columnUnReadCount = new global::System.Data.DataColumn("unReadCount", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUnReadCount);
                this.columnBizCount = new global::System.Data.DataColumn("bizCount", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBizCount);
                this.columnDraft = new global::System.Data.DataColumn("draft", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDraft);
                this.columnParentRef = new global::System.Data.DataColumn("parentRef", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnParentRef);
                this.columnIsChatRoom = new global::System.Data.DataColumn("isChatRoom", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsChatRoom);
                this.columnSubCount = new global::System.Data.DataColumn("subCount", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSubCount);
                this.columnParentRef2 = new global::System.Data.DataColumn("parentRef2", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnParentRef2);
                this.columnParentRef3 = new global::System.Data.DataColumn("parentRef3", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnParentRef3);
                this.columnIsAttentionTag = new global::System.Data.DataColumn("isAttentionTag", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsAttentionTag);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnTalker}, true));
            }
        }
    }
}
