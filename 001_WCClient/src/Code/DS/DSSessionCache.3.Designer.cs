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
        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class CloudTaskDataTable : global::System.Data.TypedTableBase<CloudTaskRow> {
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void InitCloudTaskColumns() {
                this.columnid = new global::System.Data.DataColumn("id", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnid);
                this.columnType = new global::System.Data.DataColumn("Type", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnType);
                this.columnCreateTime = new global::System.Data.DataColumn("CreateTime", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCreateTime);
                this.columnWxId = new global::System.Data.DataColumn("WxId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWxId);
                this.columnTaskId = new global::System.Data.DataColumn("TaskId", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskId);
                this.columnIsDeleted = new global::System.Data.DataColumn("IsDeleted", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsDeleted);
                this.columnResultId = new global::System.Data.DataColumn("ResultId", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnResultId);
                this.columnWxAccount = new global::System.Data.DataColumn("WxAccount", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWxAccount);
                this.columnWxNickName = new global::System.Data.DataColumn("WxNickName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWxNickName);
                this.columnFriendWxId = new global::System.Data.DataColumn("FriendWxId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFriendWxId);
                this.columnFriendWxAccount = new global::System.Data.DataColumn("FriendWxAccount", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFriendWxAccount);
                this.columnSubResultId = new global::System.Data.DataColumn("SubResultId", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSubResultId);
                this.columnFriendWxNickName = new global::System.Data.DataColumn("FriendWxNickName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFriendWxNickName);
                this.columnRetryCount = new global::System.Data.DataColumn("RetryCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRetryCount);
                this.columnResultMessage = new global::System.Data.DataColumn("ResultMessage", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnResultMessage);
                this.columnMaxRetryCount = new global::System.Data.DataColumn("MaxRetryCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMaxRetryCount);
                this.columnSubResultMessage = new global::System.Data.DataColumn("SubResultMessage", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSubResultMessage);
                this.columnSubResultData = new global::System.Data.DataColumn("SubResultData", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSubResultData);
                this.columnJsonData = new global::System.Data.DataColumn("JsonData", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnJsonData);
                this.columnRetryInterval = new global::System.Data.DataColumn("RetryInterval", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRetryInterval);
                this.columnCloudDeviceId = new global::System.Data.DataColumn("CloudDeviceId", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCloudDeviceId);
                this.columnLoginDeviceType = new global::System.Data.DataColumn("LoginDeviceType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLoginDeviceType);
                this.columnRemark = new global::System.Data.DataColumn("Remark", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRemark);
                this.columnFeedId = new global::System.Data.DataColumn("FeedId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFeedId);
                base.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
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

#pragma warning restore 1591
