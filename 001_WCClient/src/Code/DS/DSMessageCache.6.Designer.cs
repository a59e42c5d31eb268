namespace WCClient.Code.DS {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSMessageCache")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DSMessageCache : global::System.Data.DataSet {
        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class ChatMessageDataTable : global::System.Data.TypedTableBase<ChatMessageRow> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            private void InitializeColumns() {
                this.columne_id = new global::System.Data.DataColumn("e_id", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columne_id);
                this.columnfromUser = new global::System.Data.DataColumn("fromUser", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfromUser);
                this.columnmsgType = new global::System.Data.DataColumn("msgType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmsgType);
                this.columnisError = new global::System.Data.DataColumn("isError", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnisError);
                this.columncreateTime = new global::System.Data.DataColumn("createTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncreateTime);
                this.columnmiscSize = new global::System.Data.DataColumn("miscSize", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmiscSize);
                this.columntoUser = new global::System.Data.DataColumn("toUser", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntoUser);
                this.columncontent = new global::System.Data.DataColumn("content", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncontent);
                this.columnbytes = new global::System.Data.DataColumn("bytes", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnbytes);
                this.columnlocalImage = new global::System.Data.DataColumn("localImage", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlocalImage);
                this.columnlocalImagePath = new global::System.Data.DataColumn("localImagePath", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlocalImagePath);
                this.columnmiscBytes = new global::System.Data.DataColumn("miscBytes", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmiscBytes);
                this.columnlongitude = new global::System.Data.DataColumn("longitude", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlongitude);
                this.columnmiscPath = new global::System.Data.DataColumn("miscPath", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmiscPath);
                this.columnlocalImageReady = new global::System.Data.DataColumn("localImageReady", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlocalImageReady);
                this.columnmiscReady = new global::System.Data.DataColumn("miscReady", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmiscReady);
                this.columnminiImage = new global::System.Data.DataColumn("miniImage", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnminiImage);
                this.columnisLocal = new global::System.Data.DataColumn("isLocal", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnisLocal);
                this.columnmiscName = new global::System.Data.DataColumn("miscName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmiscName);
                this.columnvideoLen = new global::System.Data.DataColumn("videoLen", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvideoLen);
                this.columnplayLen = new global::System.Data.DataColumn("playLen", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnplayLen);
                this.columndownloading = new global::System.Data.DataColumn("downloading", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndownloading);
                this.columnisMute = new global::System.Data.DataColumn("isMute", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnisMute);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columne_id}, true));
                this.columne_id.AllowDBNull = false;
                this.columne_id.Unique = true;
                this.columnisError.DefaultValue = ((int)(0));
                this.columnmiscSize.DefaultValue = ((long)(0));
                this.columnlocalImageReady.DefaultValue = ((int)(0));
                this.columnmiscReady.DefaultValue = ((int)(0));
                this.columnisLocal.DefaultValue = ((int)(0));
                this.columnisMute.DefaultValue = ((int)(0));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ChatMessageRow NewChatMessageRow() {
                return ((ChatMessageRow)(this.NewRow()));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ChatMessageRow(builder);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override global::System.Type GetRowType() {
                return typeof(ChatMessageRow);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.ChatMessageRowChanged != null)) {
                    this.ChatMessageRowChanged(this, new ChatMessageRowChangeEvent(((ChatMessageRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.ChatMessageRowChanging != null)) {
                    this.ChatMessageRowChanging(this, new ChatMessageRowChangeEvent(((ChatMessageRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.ChatMessageRowDeleted != null)) {
                    this.ChatMessageRowDeleted(this, new ChatMessageRowChangeEvent(((ChatMessageRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.ChatMessageRowDeleting != null)) {
                    this.ChatMessageRowDeleting(this, new ChatMessageRowChangeEvent(((ChatMessageRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void RemoveChatMessageRow(ChatMessageRow row) {
                this.Rows.Remove(row);
            }
        }
    }
}

#pragma warning restore 1591
