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
        public partial class ChatMessageDataTable : global::System.Data.TypedTableBase<ChatMessageRow> {
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public event ChatMessageRowChangeEventHandler ChatMessageRowDeleted;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public void AddChatMessageRow(ChatMessageRow row) {
                this.Rows.Add(row);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public ChatMessageRow AddChatMessageRow(string msgid, string content, int msgtype, int contenttype, long ticks, long sessionid, string other, string sender, string sendername, string nickname, string receiver, string receivername, System.DateTime createtime, string clientmsgid, int temp, int state, string avatar, int read, string appdata, string visitorid, string clientdata) {
                ChatMessageRow rowChatMessageRow = ((ChatMessageRow)(this.NewRow()));
                object[] columnValuesArray = new object[] {
                        msgid,
                        content,
                        msgtype,
                        contenttype,
                        ticks,
                        sessionid,
                        other,
                        sender,
                        sendername,
                        nickname,
                        receiver,
                        receivername,
                        createtime,
                        clientmsgid,
                        temp,
                        state,
                        avatar,
                        read,
                        appdata,
                        visitorid,
                        clientdata};
                rowChatMessageRow.ItemArray = columnValuesArray;
                this.Rows.Add(rowChatMessageRow);
                return rowChatMessageRow;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public ChatMessageRow FindBymsgid(string msgid) {
                return ((ChatMessageRow)(this.Rows.Find(new object[] {
                            msgid})));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public override global::System.Data.DataTable Clone() {
                ChatMessageDataTable cln = ((ChatMessageDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override global::System.Data.DataTable CreateInstance() {
                return new ChatMessageDataTable();
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            internal void InitVars() {
                this.columnmsgid = base.Columns["msgid"];
                this.columncontent = base.Columns["content"];
                this.columnmsgtype = base.Columns["msgtype"];
                this.columncontenttype = base.Columns["contenttype"];
                this.columnticks = base.Columns["ticks"];
                this.columnsessionid = base.Columns["sessionid"];
                this.columnother = base.Columns["other"];
                this.columnsender = base.Columns["sender"];
                this.columnsendername = base.Columns["sendername"];
                this.columnnickname = base.Columns["nickname"];
                this.columnreceiver = base.Columns["receiver"];
                this.columnreceivername = base.Columns["receivername"];
                this.columncreatetime = base.Columns["createtime"];
                this.columnclientmsgid = base.Columns["clientmsgid"];
                this.columntemp = base.Columns["temp"];
                this.columnstate = base.Columns["state"];
                this.columnavatar = base.Columns["avatar"];
                this.columnread = base.Columns["read"];
                this.columnappdata = base.Columns["appdata"];
                this.columnvisitorid = base.Columns["visitorid"];
                this.columnclientdata = base.Columns["clientdata"];
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            private void InitClass() {
                this.columnmsgid = new global::System.Data.DataColumn("msgid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmsgid);
                this.columncontent = new global::System.Data.DataColumn("content", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncontent);
                this.columnmsgtype = new global::System.Data.DataColumn("msgtype", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmsgtype);
                this.columncontenttype = new global::System.Data.DataColumn("contenttype", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncontenttype);
                this.columnticks = new global::System.Data.DataColumn("ticks", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnticks);
                this.columnsessionid = new global::System.Data.DataColumn("sessionid", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnsessionid);
                this.columnother = new global::System.Data.DataColumn("other", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnother);
                this.columnsender = new global::System.Data.DataColumn("sender", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnsender);
                this.columnsendername = new global::System.Data.DataColumn("sendername", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnsendername);
                this.columnnickname = new global::System.Data.DataColumn("nickname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnickname);
                this.columnreceiver = new global::System.Data.DataColumn("receiver", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnreceiver);
                this.columnreceivername = new global::System.Data.DataColumn("receivername", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnreceivername);
                this.columncreatetime = new global::System.Data.DataColumn("createtime", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncreatetime);
                this.columnclientmsgid = new global::System.Data.DataColumn("clientmsgid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnclientmsgid);
                this.columntemp = new global::System.Data.DataColumn("temp", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntemp);
                this.columnstate = new global::System.Data.DataColumn("state", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnstate);
                this.columnavatar = new global::System.Data.DataColumn("avatar", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnavatar);
                this.columnread = new global::System.Data.DataColumn("read", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnread);
                this.columnappdata = new global::System.Data.DataColumn("appdata", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnappdata);
                this.columnvisitorid = new global::System.Data.DataColumn("visitorid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvisitorid);
                this.columnclientdata = new global::System.Data.DataColumn("clientdata", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnclientdata);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnmsgid}, true));
                this.columnmsgid.AllowDBNull = false;
                this.columnmsgid.Unique = true;
                this.columncontent.MaxLength = 2147483647;
                this.columnmsgtype.AllowDBNull = false;
                this.columnmsgtype.DefaultValue = 1;
                this.columncontenttype.DefaultValue = 0;
                this.columnticks.AllowDBNull = false;
                this.columnsessionid.AllowDBNull = false;
                this.columnsessionid.DefaultValue = ((long)(0));
                this.columnother.AllowDBNull = false;
                this.columnother.DefaultValue = 0;
                this.columnsender.AllowDBNull = false;
                this.columnreceiver.AllowDBNull = false;
                this.columncreatetime.AllowDBNull = false;
                this.columnclientmsgid.AllowDBNull = false;
                this.columntemp.DefaultValue = 0;
                this.columnstate.AllowDBNull = false;
                this.columnstate.DefaultValue = 0;
                this.columnavatar.AllowDBNull = false;
                this.columnread.DefaultValue = 0;
                this.columnappdata.AllowDBNull = false;
                this.columnvisitorid.AllowDBNull = false;
                this.columnclientdata.AllowDBNull = false;
            }
        }
    }
}
