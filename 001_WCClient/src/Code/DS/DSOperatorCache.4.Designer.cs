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
            private void InitializeColumns() {
                this.columnMID = new global::System.Data.DataColumn("MID", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMID);
                this.columnMName = new global::System.Data.DataColumn("MName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMName);
                this.columnOperaID = new global::System.Data.DataColumn("OperaID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOperaID);
                this.columnOperaName = new global::System.Data.DataColumn("OperaName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOperaName);
                this.columnOperaToken = new global::System.Data.DataColumn("OperaToken", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOperaToken);
                this.columnOperaSecretKey = new global::System.Data.DataColumn("OperaSecretKey", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOperaSecretKey);
                this.columnLogin_UserName = new global::System.Data.DataColumn("Login_UserName", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogin_UserName);
                this.columnLogin_Password = new global::System.Data.DataColumn("Login_Password", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogin_Password);
                this.columnLogin_Type = new global::System.Data.DataColumn("Login_Type", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogin_Type);
                this.columnLogin_Identity = new global::System.Data.DataColumn("Login_Identity", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogin_Identity);
                this.columnLogin_Cookie = new global::System.Data.DataColumn("Login_Cookie", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogin_Cookie);
                this.columnLogin_KEY = new global::System.Data.DataColumn("Login_KEY", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogin_KEY);
                this.columnLogin_VALUE = new global::System.Data.DataColumn("Login_VALUE", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogin_VALUE);
                this.columnLogin_DeviceID = new global::System.Data.DataColumn("Login_DeviceID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogin_DeviceID);
                this.columnLogin_Model = new global::System.Data.DataColumn("Login_Model", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogin_Model);
                this.columnLogin_PhoneModel = new global::System.Data.DataColumn("Login_PhoneModel", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogin_PhoneModel);
                this.columnLogin_Time = new global::System.Data.DataColumn("Login_Time", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLogin_Time);
                this.columnField18 = new global::System.Data.DataColumn("Field18", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnField18);
                this.columnField19 = new global::System.Data.DataColumn("Field19", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnField19);
                this.columnField20 = new global::System.Data.DataColumn("Field20", typeof(object), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnField20);
                this.columnField21 = new global::System.Data.DataColumn("Field21", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnField21);
                this.columnField22 = new global::System.Data.DataColumn("Field22", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnField22);
                this.columnField23 = new global::System.Data.DataColumn("Field23", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnField23);
                this.columnField24 = new global::System.Data.DataColumn("Field24", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnField24);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnMID}, true));
                this.columnMID.AllowDBNull = false;
                this.columnMID.Unique = true;
                this.columnField19.DefaultValue = ((object)(0));
                this.columnField23.DefaultValue = ((object)(0));
                this.columnField24.DefaultValue = ((object)(0L));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public OperatorsRow NewOperatorsRow() {
                return ((OperatorsRow)(this.NewRow()));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new OperatorsRow(builder);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override global::System.Type GetRowType() {
                return typeof(OperatorsRow);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.OperatorsRowChanged != null)) {
                    this.OperatorsRowChanged(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.OperatorsRowChanging != null)) {
                    this.OperatorsRowChanging(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.OperatorsRowDeleted != null)) {
                    this.OperatorsRowDeleted(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.OperatorsRowDeleting != null)) {
                    this.OperatorsRowDeleting(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public void RemoveOperatorsRow(OperatorsRow row) {
                this.Rows.Remove(row);
            }
        }
    }
}
#pragma warning restore 1591
