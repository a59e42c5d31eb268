/*
 * Defines the typed in-memory table of chat messages, with one row per message keyed by the string
 * column msgid. InitClass builds 21 columns in a fixed order, makes msgid a non-null, unique
 * primary key, and gives five integer columns a default of 0. The positional AddChatMessageRow
 * overload fills a new row in that same column order, and FindBymsgid looks rows up through the
 * primary key. Clone and InitVars keep the typed column fields pointing at the right table's
 * columns after copying. The deleted-row event keeps its subscriber list with a lock-free
 * compare-and-swap loop.
 */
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
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class ChatMessageDataTable : global::System.Data.TypedTableBase<ChatMessageRow> {
            
            /// <summary>
            /// Subscribing and unsubscribing do not take a lock. Each accessor builds a new
            /// delegate and publishes it with Interlocked.CompareExchange. It retries if another
            /// thread changed the field in between, so concurrent subscribers are never lost.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public event ChatMessageRowChangeEventHandler ChatMessageRowDeleted {
                add {
                    // Takes a snapshot of the current invocation list; it may be null when nobody
                    // is subscribed, which Delegate.Combine accepts.
                    ChatMessageRowChangeEventHandler current = this.chatMessageRowDeleted;
                    ChatMessageRowChangeEventHandler expected;
                    do {
                        expected = current;
                        ChatMessageRowChangeEventHandler combined = ((ChatMessageRowChangeEventHandler)(global::System.Delegate.Combine(expected, value)));
                        // CompareExchange stores combined only if the field still equals expected,
                        // and it returns what was actually there. If two threads add at once, one
                        // sees a mismatch and loops again from the newer list, so both handlers
                        // end up subscribed.
                        current = global::System.Threading.Interlocked.CompareExchange<ChatMessageRowChangeEventHandler>(ref this.chatMessageRowDeleted, combined, expected);
                    } while (((object)(current)) != ((object)(expected)));
                }
                remove {
                    // Same retry pattern as add. Delegate.Remove returns the list unchanged when
                    // value is not subscribed, and null when it was the only handler, so the field
                    // becomes null.
                    ChatMessageRowChangeEventHandler current = this.chatMessageRowDeleted;
                    ChatMessageRowChangeEventHandler expected;
                    do {
                        expected = current;
                        ChatMessageRowChangeEventHandler reduced = ((ChatMessageRowChangeEventHandler)(global::System.Delegate.Remove(expected, value)));
                        // The loop ends once the swap succeeds, meaning no other thread replaced
                        // the list between the read and the write.
                        current = global::System.Threading.Interlocked.CompareExchange<ChatMessageRowChangeEventHandler>(ref this.chatMessageRowDeleted, reduced, expected);
                    } while (((object)(current)) != ((object)(expected)));
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddChatMessageRow(ChatMessageRow row) {
                // The row must come from this table's NewRow. Adding it enforces the msgid rules
                // from InitClass, so a null or duplicate msgid makes the add throw and the row is
                // not added.
                this.Rows.Add(row);
            }
            
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ChatMessageRow AddChatMessageRow(string msgid, string content, int msgtype, int contenttype, long ticks, long sessionid, string other, string sender, string sendername, string nickname, string receiver, string receivername, System.DateTime createtime, string clientmsgid, int temp, int state, string avatar, int read, string appdata, string visitorid, string clientdata) {
                // NewRow gives a detached row with the column defaults set by InitClass, such as 0
                // for state and read, before the values below overwrite them.
                ChatMessageRow rowChatMessageRow = ((ChatMessageRow)(this.NewRow()));
                // The values are matched to columns by position, not by name, so this order must
                // match the order of Columns.Add in InitClass. For example, msgid lands in column
                // 0 and clientdata in column 20. Reordering either side without the other would
                // put values in the wrong columns or fail type conversion, such as createtime
                // landing in an int column.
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
                // The row joins the table only here, after all values are set, so the unique check
                // on msgid runs against the final value.
                this.Rows.Add(rowChatMessageRow);
                return rowChatMessageRow;
            }
            
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ChatMessageRow FindBymsgid(string msgid) {
                // Rows.Find needs a primary key, which exists only because Constraint1 in
                // InitClass is created as a primary key. It returns null when no row has this
                // msgid.
                return ((ChatMessageRow)(this.Rows.Find(new object[] {
                            msgid})));
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Data.DataTable Clone() {
                // Copies the schema, not the rows. InitVars then points the typed column fields at
                // the clone's own columns, found by name, so its accessors do not refer to columns
                // of the original table.
                ChatMessageDataTable cln = ((ChatMessageDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }
            
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataTable CreateInstance() {
                // DataTable's copy machinery calls this to create the typed class rather than a
                // plain DataTable.
                return new ChatMessageDataTable();
            }
            
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                // Binds each field to an existing column by name. A name missing from the
                // collection leaves that field null, so these strings must match the names used in
                // InitClass.
                this.msgidColumn = base.Columns["msgid"];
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
            
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                // The order of these Add calls fixes each column's ordinal, which the positional
                // AddChatMessageRow overload relies on.
                this.msgidColumn = new global::System.Data.DataColumn("msgid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.msgidColumn);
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
                // The final true argument makes this constraint the table's primary key on msgid,
                // which FindBymsgid depends on.
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.msgidColumn}, true));
                // Together with the unique flag, every row must carry a distinct, non-null msgid.
                // Inserting a second row with the same msgid is rejected.
                this.msgidColumn.AllowDBNull = false;
                this.msgidColumn.Unique = true;
                // These defaults fill in whatever a caller does not set on a new row. msgtype,
                // ticks and the string columns have no default, so they stay DBNull until set.
                this.columncontenttype.DefaultValue = 0;
                this.columnsessionid.DefaultValue = ((long)(0));
                this.columntemp.DefaultValue = 0;
                this.columnstate.DefaultValue = 0;
                this.columnread.DefaultValue = 0;
            }
        }
    }
}
#pragma warning restore 1591
