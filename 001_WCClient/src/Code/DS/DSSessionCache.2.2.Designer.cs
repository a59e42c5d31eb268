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
            private void InitClass() {
                this.columnid = new global::System.Data.DataColumn("id", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnid);
                this.columntaskid = new global::System.Data.DataColumn("taskid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntaskid);
                this.columnversion = new global::System.Data.DataColumn("version", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnversion);
                this.columnclientVersion = new global::System.Data.DataColumn("clientVersion", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnclientVersion);
                this.columnpackageId = new global::System.Data.DataColumn("packageId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpackageId);
                this.columnmodifyTime = new global::System.Data.DataColumn("modifyTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmodifyTime);
                this.columnspeed = new global::System.Data.DataColumn("speed", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnspeed);
                this.columnstatus = new global::System.Data.DataColumn("status", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnstatus);
                this.columnenable = new global::System.Data.DataColumn("enable", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnenable);
                this.columntotalSize = new global::System.Data.DataColumn("totalSize", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntotalSize);
                this.columncompleteSize = new global::System.Data.DataColumn("completeSize", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncompleteSize);
                this.columnreportProgress = new global::System.Data.DataColumn("reportProgress", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnreportProgress);
                this.columnversionName = new global::System.Data.DataColumn("versionName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnversionName);
                this.columnpackageName = new global::System.Data.DataColumn("packageName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpackageName);
                this.columnerrorCode = new global::System.Data.DataColumn("errorCode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnerrorCode);
                this.columnerrorMsg = new global::System.Data.DataColumn("errorMsg", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnerrorMsg);
                this.columndownloadState = new global::System.Data.DataColumn("downloadState", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndownloadState);
                this.columncreateTime = new global::System.Data.DataColumn("createTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncreateTime);
                this.columnexpirationTime = new global::System.Data.DataColumn("expirationTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnexpirationTime);
                this.columnMD5 = new global::System.Data.DataColumn("MD5", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMD5);
                this.columnstrategyId = new global::System.Data.DataColumn("strategyId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnstrategyId);
                this.columnstrategyName = new global::System.Data.DataColumn("strategyName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnstrategyName);
                this.columnstrategyConfigs = new global::System.Data.DataColumn("strategyConfigs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnstrategyConfigs);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnid}, true));
                this.columnid.AllowDBNull = false;
                this.columnid.Unique = true;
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
