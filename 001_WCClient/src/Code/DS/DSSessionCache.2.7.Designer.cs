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
        public partial class CloudTaskDataTable : global::System.Data.TypedTableBase<CloudTaskRow> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void InitializeColumns() {
                this.columnLocalTaskID = new global::System.Data.DataColumn("LocalTaskID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocalTaskID);
                this.columnCloudTaskID = new global::System.Data.DataColumn("CloudTaskID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCloudTaskID);
                this.columnLocalBlockID = new global::System.Data.DataColumn("LocalBlockID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocalBlockID);
                this.columnCloudBlockID = new global::System.Data.DataColumn("CloudBlockID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCloudBlockID);
                this.columnCloudVID = new global::System.Data.DataColumn("CloudVID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCloudVID);
                this.columnEntity = new global::System.Data.DataColumn("Entity", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEntity);
                this.columnHost = new global::System.Data.DataColumn("Host", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHost);
                this.columnProject = new global::System.Data.DataColumn("Project", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnProject);
                this.columnTaskName = new global::System.Data.DataColumn("TaskName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskName);
                this.columnTaskInfo = new global::System.Data.DataColumn("TaskInfo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskInfo);
                this.columnTaskDir = new global::System.Data.DataColumn("TaskDir", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskDir);
                this.columnTaskFilter = new global::System.Data.DataColumn("TaskFilter", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskFilter);
                this.columnTaskFilterExclude = new global::System.Data.DataColumn("TaskFilterExclude", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskFilterExclude);
                this.columnTaskFilterExcludeParents = new global::System.Data.DataColumn("TaskFilterExcludeParents", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskFilterExcludeParents);
                this.columnTaskFilterExcludeChilds = new global::System.Data.DataColumn("TaskFilterExcludeChilds", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskFilterExcludeChilds);
                this.columnTaskIntervalMax = new global::System.Data.DataColumn("TaskIntervalMax", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskIntervalMax);
                this.columnTaskIntervalMin = new global::System.Data.DataColumn("TaskIntervalMin", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskIntervalMin);
                this.columnIsPublic = new global::System.Data.DataColumn("IsPublic", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsPublic);
                this.columnBuilCreateDate = new global::System.Data.DataColumn("BuilCreateDate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBuilCreateDate);
                this.columnBuilCreateUserID = new global::System.Data.DataColumn("BuilCreateUserID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBuilCreateUserID);
                this.columnVer = new global::System.Data.DataColumn("Ver", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVer);
                this.columnTaskOptWnd = new global::System.Data.DataColumn("TaskOptWnd", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskOptWnd);
                this.columnDataPack = new global::System.Data.DataColumn("DataPack", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDataPack);
                this.columnTaskFilterConnectors = new global::System.Data.DataColumn("TaskFilterConnectors", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskFilterConnectors);
                base.Constraints.Add(new global::System.Data.UniqueConstraint("_cctk", new global::System.Data.DataColumn[] {
                        this.columnLocalTaskID}, true));
                this.columnLocalTaskID.AllowDBNull = false;
                this.columnLocalTaskID.Unique = true;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CloudTaskRow NewCloudTaskRow() {
                return ((CloudTaskRow)(this.NewRow()));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new CloudTaskRow(builder);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override global::System.Type GetRowType() {
                return typeof(CloudTaskRow);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.CloudTaskRowChanged != null)) {
                    this.CloudTaskRowChanged(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.CloudTaskRowChanging != null)) {
                    this.CloudTaskRowChanging(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.CloudTaskRowDeleted != null)) {
                    this.CloudTaskRowDeleted(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.CloudTaskRowDeleting != null)) {
                    this.CloudTaskRowDeleting(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void RemoveCloudTaskRow(CloudTaskRow row) {
                this.Rows.Remove(row);
            }
        }
    }
}
#pragma warning restore 1591
