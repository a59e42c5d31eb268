#pragma warning disable 1591

namespace WCClient.Code.DS {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSOperatorCache")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DSOperatorCache : global::System.Data.DataSet {
        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class OperatorsDataTable : global::System.Data.TypedTableBase<OperatorsRow> {

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            private void InitClass() {
                this.columnId = new global::System.Data.DataColumn("Id", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnId);
                this.columnWXNick = new global::System.Data.DataColumn("WXNick", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWXNick);
                this.columnWXHead = new global::System.Data.DataColumn("WXHead", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWXHead);
                this.columnType = new global::System.Data.DataColumn("Type", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnType);
                this.columnHappyFace = new global::System.Data.DataColumn("HappyFace", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHappyFace);
                this.columnMobile = new global::System.Data.DataColumn("Mobile", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMobile);
                this.columnLogCata1 = new global::System.Data.DataColumn("LogCata1", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogCata1);
                this.columnLogCata2 = new global::System.Data.DataColumn("LogCata2", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogCata2);
                this.columnLogCata3 = new global::System.Data.DataColumn("LogCata3", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogCata3);
                this.columnLogSub1 = new global::System.Data.DataColumn("LogSub1", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogSub1);
                this.columnLogSub2 = new global::System.Data.DataColumn("LogSub2", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogSub2);
                this.columnLogSub3 = new global::System.Data.DataColumn("LogSub3", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogSub3);
                this.columnMLVL20 = new global::System.Data.DataColumn("MLVL20", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMLVL20);
                this.columnMLVLSND = new global::System.Data.DataColumn("MLVLSND", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMLVLSND);
                this.columnSendLast = new global::System.Data.DataColumn("SendLast", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSendLast);
                this.columnRecvLast = new global::System.Data.DataColumn("RecvLast", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRecvLast);
                this.columnAriticleLimit = new global::System.Data.DataColumn("AriticleLimit", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAriticleLimit);
                this.columnMsgToday = new global::System.Data.DataColumn("MsgToday", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMsgToday);
                this.columnMsgTotal = new global::System.Data.DataColumn("MsgTotal", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMsgTotal);
                this.columnWXTodayRegis = new global::System.Data.DataColumn("WXTodayRegis", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWXTodayRegis);
                this.columnWXTotalRegis = new global::System.Data.DataColumn("WXTotalRegis", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWXTotalRegis);
                this.columnUseLast = new global::System.Data.DataColumn("UseLast", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUseLast);
                this.columnUseTotal = new global::System.Data.DataColumn("UseTotal", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUseTotal);
                this.columnCanGroup = new global::System.Data.DataColumn("CanGroup", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCanGroup);
                this.columnCDATE = new global::System.Data.DataColumn("CDATE", typeof(System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCDATE);
                this.columnMDATE = new global::System.Data.DataColumn("MDATE", typeof(System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMDATE);
                this.columnNum = new global::System.Data.DataColumn("Num", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNum);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnId}, true));
                this.columnId.AutoIncrement = true;
                this.columnId.AllowDBNull = false;
                this.columnId.Unique = true;
                this.columnWXNick.AllowDBNull = false;
                this.columnWXHead.AllowDBNull = false;
                this.columnHappyFace.DefaultValue = ((int)(0));
                this.columnMobile.DefaultValue = global::System.DBNull.Value;
                this.columnSendLast.DefaultValue = ((long)(0));
                this.columnRecvLast.DefaultValue = ((long)(0));
                this.columnAriticleLimit.DefaultValue = ((long)(0));
                this.columnMsgToday.DefaultValue = ((int)(0));
                this.columnMsgTotal.DefaultValue = ((long)(0));
                this.columnWXTodayRegis.DefaultValue = ((int)(0));
                this.columnWXTotalRegis.DefaultValue = ((long)(0));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public OperatorsRow NewOperatorsRow() {
                return ((OperatorsRow)(this.NewRow()));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new OperatorsRow(builder);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override global::System.Type GetRowType() {
                return typeof(OperatorsRow);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.OperatorsRowChanged != null)) {
                    this.OperatorsRowChanged(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.OperatorsRowChanging != null)) {
                    this.OperatorsRowChanging(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.OperatorsRowDeleted != null)) {
                    this.OperatorsRowDeleted(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.OperatorsRowDeleting != null)) {
                    this.OperatorsRowDeleting(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void RemoveOperatorsRow(OperatorsRow row) {
                this.Rows.Remove(row);
            }
        }
    }
}

#pragma warning restore 1591
