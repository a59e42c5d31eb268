namespace WCClient.Code.DS {
    using System;
    
    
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
            public ChatMessageRow AddChatMessageRow(string msgid, string content, int msgtype, int contenttype, long ticks, long sessionid, string other, string sender, string sendername, string nickname, string receiver, string receivername, System.DateTime createtime, string clientmsgid, int temp, int state, string avatar, int read, string appdata, string visitorid, string clientdata, string translate, int interrupt) {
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
                        clientdata,
                        translate,
                        interrupt};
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
                cln.InitColumns();
                return cln;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override global::System.Data.DataTable CreateInstance() {
                return new ChatMessageDataTable();
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            internal void InitColumns() {
                this.columnmsgid = ((global::System.Data.DataColumn)(base.Columns["msgid"]));
                this.columncontent = ((global::System.Data.DataColumn)(base.Columns["content"]));
                this.columnmsgtype = ((global::System.Data.DataColumn)(base.Columns["msgtype"]));
                this.columncontenttype = ((global::System.Data.DataColumn)(base.Columns["contenttype"]));
                this.columnticks = ((global::System.Data.DataColumn)(base.Columns["ticks"]));
                this.columnsessionid = ((global::System.Data.DataColumn)(base.Columns["sessionid"]));
                this.columnother = ((global::System.Data.DataColumn)(base.Columns["other"]));
                this.columnsender = ((global::System.Data.DataColumn)(base.Columns["sender"]));
                this.columnsendername = ((global::System.Data.DataColumn)(base.Columns["sendername"]));
                this.columnnickname = ((global::System.Data.DataColumn)(base.Columns["nickname"]));
                this.columnreceiver = ((global::System.Data.DataColumn)(base.Columns["receiver"]));
                this.columnreceivername = ((global::System.Data.DataColumn)(base.Columns["receivername"]));
                this.columncreatetime = ((global::System.Data.DataColumn)(base.Columns["createtime"]));
                this.columnclientmsgid = ((global::System.Data.DataColumn)(base.Columns["clientmsgid"]));
                this.columntemp = ((global::System.Data.DataColumn)(base.Columns["temp"]));
                this.columnstate = ((global::System.Data.DataColumn)(base.Columns["state"]));
                this.columnavatar = ((global::System.Data.DataColumn)(base.Columns["avatar"]));
                this.columnread = ((global::System.Data.DataColumn)(base.Columns["read"]));
                this.columnappdata = ((global::System.Data.DataColumn)(base.Columns["appdata"]));
                this.columnvisitorid = ((global::System.Data.DataColumn)(base.Columns["visitorid"]));
                this.columnclientdata = ((global::System.Data.DataColumn)(base.Columns["clientdata"]));
                this.columntranslate = ((global::System.Data.DataColumn)(base.Columns["translate"]));
                this.columninterrupt = ((global::System.Data.DataColumn)(base.Columns["interrupt"]));
            }
        }
    }
}
