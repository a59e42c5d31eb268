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
                this.columnnID = new global::System.Data.DataColumn("nID", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnID);
                this.columnUserName = new global::System.Data.DataColumn("UserName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserName);
                this.columnRealName = new global::System.Data.DataColumn("RealName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRealName);
                this.columnContacts = new global::System.Data.DataColumn("Contacts", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnContacts);
                this.columnClasses = new global::System.Data.DataColumn("Classes", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnClasses);
                this.columnTelephone = new global::System.Data.DataColumn("Telephone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTelephone);
                this.columnLoginName = new global::System.Data.DataColumn("LoginName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLoginName);
                this.columndPassWord = new global::System.Data.DataColumn("dPassWord", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndPassWord);
                this.columnnType = new global::System.Data.DataColumn("nType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnType);
                this.columnIdentity = new global::System.Data.DataColumn("Identity", typeof(System.Guid), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdentity);
                this.columnOptLoginFlag = new global::System.Data.DataColumn("OptLoginFlag", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOptLoginFlag);
                this.columnOptHeartbeatFlag = new global::System.Data.DataColumn("OptHeartbeatFlag", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOptHeartbeatFlag);
                this.columnnMateNum = new global::System.Data.DataColumn("nMateNum", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnMateNum);
                this.columnnMachineNum = new global::System.Data.DataColumn("MachineNum", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnMachineNum);
                this.columnnYearclass = new global::System.Data.DataColumn("nYearclass", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnYearclass);
                this.columnnUserLvl = new global::System.Data.DataColumn("nUserLvl", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnUserLvl);
                this.columnnClassgrade = new global::System.Data.DataColumn("nClassgrade", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnClassgrade);
                this.columndCommTime = new global::System.Data.DataColumn("dCommTime", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndCommTime);
                this.columnnRoleLvl = new global::System.Data.DataColumn("nRoleLvl", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnRoleLvl);
                this.columndDealLvl = new global::System.Data.DataColumn("dDealLvl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndDealLvl);
                this.columnChannelPass = new global::System.Data.DataColumn("ChannelPass", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChannelPass);
                this.columnDogMachineCode = new global::System.Data.DataColumn("DogMachineCode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDogMachineCode);
                this.columnDogImgByteLen = new global::System.Data.DataColumn("DogImgByteLen", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDogImgByteLen);
                this.columnDogImgBytes = new global::System.Data.DataColumn("DogImgBytes", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDogImgBytes);
                this.columnChannelId = new global::System.Data.DataColumn("ChannelId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChannelId);
                this.columnChannelName = new global::System.Data.DataColumn("ChannelName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChannelName);
                this.columnOperatorLoginPassword = new global::System.Data.DataColumn("OperatorLoginPassword", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOperatorLoginPassword);
                this.columnnOperatorLvl = new global::System.Data.DataColumn("nOperatorLvl", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnOperatorLvl);
                this.columnnPlatFormID = new global::System.Data.DataColumn("nPlatFormID", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnPlatFormID);
                this.columnnTTask = new global::System.Data.DataColumn("nTTask", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnTTask);
                this.columnnOptVlaue = new global::System.Data.DataColumn("nOptVlaue", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnOptVlaue);
                this.columnnStatus = new global::System.Data.DataColumn("nStatus", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnStatus);
                this.columndNote = new global::System.Data.DataColumn("dNote", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndNote);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnLoginName}, true));
                this.columnIdentity.AllowDBNull = false;
                this.columnChannelPass.AllowDBNull = false;
                this.columnChannelId.AllowDBNull = false;
                this.columnChannelName.AllowDBNull = false;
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
