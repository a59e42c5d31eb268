namespace WCClient.Code.DS {
    using System;
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSSessionCache")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DSSessionCache : global::System.Data.DataSet
    {
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class CloudTaskDataTable : global::System.Data.TypedTableBase<CloudTaskRow>
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            private void InitializeColumns()
            {
                this.columnTaskId = new global::System.Data.DataColumn("TaskId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskId);
                this.columnSessionId = new global::System.Data.DataColumn("SessionId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSessionId);
                this.columnServerId = new global::System.Data.DataColumn("ServerId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnServerId);
                this.columnPath = new global::System.Data.DataColumn("Path", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPath);
                this.columnTransFile = new global::System.Data.DataColumn("TransFile", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTransFile);
                this.columnMediaStreamAsXML = new global::System.Data.DataColumn("MediaStreamAsXML", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMediaStreamAsXML);
                this.columnStreamId = new global::System.Data.DataColumn("StreamId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStreamId);
                this.columnChunkSize = new global::System.Data.DataColumn("ChunkSize", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChunkSize);
                this.columnAppServerUrl = new global::System.Data.DataColumn("AppServerUrl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAppServerUrl);
                this.columnTransType = new global::System.Data.DataColumn("TransType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTransType);
                this.columnCreateType = new global::System.Data.DataColumn("CreateType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCreateType);
                this.columnNeedNotify = new global::System.Data.DataColumn("NeedNotify", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNeedNotify);
                this.columnOperateType = new global::System.Data.DataColumn("OperateType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOperateType);
                this.columnRemoteFileOrFolder = new global::System.Data.DataColumn("RemoteFileOrFolder", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRemoteFileOrFolder);
                this.columnRemotePath = new global::System.Data.DataColumn("RemotePath", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRemotePath);
                this.columnDesitination = new global::System.Data.DataColumn("Desitination", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDesitination);
                this.columnDesFilename = new global::System.Data.DataColumn("DesFilename", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDesFilename);
                this.columnFileOrFolder = new global::System.Data.DataColumn("FileOrFolder", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFileOrFolder);
                this.columnCreateTime = new global::System.Data.DataColumn("CreateTime", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCreateTime);
                this.columnCompletedTime = new global::System.Data.DataColumn("CompletedTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCompletedTime);
                this.columnTotalProgress = new global::System.Data.DataColumn("TotalProgress", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTotalProgress);
                this.columnCurrentProgress = new global::System.Data.DataColumn("CurrentProgress", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCurrentProgress);
                this.columnStatus = new global::System.Data.DataColumn("Status", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStatus);
                this.columnMessage = new global::System.Data.DataColumn("Message", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMessage);
                this.columnDeletestatus = new global::System.Data.DataColumn("Deletestatus", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDeletestatus);
                this.columnisUpload = new global::System.Data.DataColumn("isUpload", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnisUpload);
                this.columnServerUrl = new global::System.Data.DataColumn("ServerUrl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnServerUrl);
                this.columnUploadNameSpace = new global::System.Data.DataColumn("UploadNameSpace", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUploadNameSpace);
                this.columnUploadFileParentID = new global::System.Data.DataColumn("UploadFileParentID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUploadFileParentID);
                this.columnUploadFileSize = new global::System.Data.DataColumn("UploadFileSize", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUploadFileSize);
                this.columnUploadFileFullName = new global::System.Data.DataColumn("UploadFileFullName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUploadFileFullName);
                this.columnCMSDOwnloadURL = new global::System.Data.DataColumn("CMSDOwnloadURL", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCMSDOwnloadURL);
                this.columnisSelfCloudTask = new global::System.Data.DataColumn("isSelfCloudTask", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnisSelfCloudTask);
                this.columnChunkCount = new global::System.Data.DataColumn("ChunkCount", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChunkCount);
                this.columnisPublishSubject = new global::System.Data.DataColumn("isPublishSubject", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnisPublishSubject);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnTaskId}, true));
                this.columnTaskId.AllowDBNull = false;
                this.columnTaskId.Unique = true;
                this.columnChunkSize.AllowDBNull = false;
                this.columnisPublishSubject.AllowDBNull = false;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public CloudTaskRow NewCloudTaskRow() {
                return ((CloudTaskRow)(this.NewRow()));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new CloudTaskRow(builder);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override global::System.Type GetRowType() {
                return typeof(CloudTaskRow);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.CloudTaskRowChanged != null)) {
                    this.CloudTaskRowChanged(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.CloudTaskRowChanging != null)) {
                    this.CloudTaskRowChanging(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.CloudTaskRowDeleted != null)) {
                    this.CloudTaskRowDeleted(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.CloudTaskRowDeleting != null)) {
                    this.CloudTaskRowDeleting(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public void RemoveCloudTaskRow(CloudTaskRow row) {
                this.Rows.Remove(row);
            }
        }
    }
}

#pragma warning restore 1591
