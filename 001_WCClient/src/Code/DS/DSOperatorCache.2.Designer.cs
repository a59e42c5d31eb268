#pragma warning disable 1591

namespace WCClient.Code.DS {
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System.Data;
    
    
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlRootAttribute("DSOperatorCache")]
    public partial class DSOperatorCache : DataSet {
        [System.Serializable()]
        [System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class OperatorsDataTable : TypedTableBase<OperatorsRow> {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCode()]
            private void InitClass() {
				this.columnID = new System.Data.DataColumn("ID", typeof(long), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnID);
				this.columnTrueName = new System.Data.DataColumn("TrueName", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnTrueName);
				this.columnPassword = new System.Data.DataColumn("Password", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnPassword);
				this.columnWxClientFriendWxID = new System.Data.DataColumn("WxClientFriendWxID", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientFriendWxID);
				this.columnWxClientMsgID = new System.Data.DataColumn("WxClientMsgID", typeof(long), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientMsgID);
				this.columnWxClientFriendText = new System.Data.DataColumn("WxClientFriendText", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientFriendText);
				this.columnAdmin = new System.Data.DataColumn("Admin", typeof(int), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnAdmin);
				this.columnWxClientMsgText = new System.Data.DataColumn("WxClientMsgText", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientMsgText);
				this.columnWxClientPostBarText = new System.Data.DataColumn("WxClientPostBarText", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientPostBarText);
				this.columnWxClientPostBarImage1 = new System.Data.DataColumn("WxClientPostBarImage1", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientPostBarImage1);
				this.columnWxClientPostBarImage2 = new System.Data.DataColumn("WxClientPostBarImage2", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientPostBarImage2);
				this.columnWxClientPostBarImage3 = new System.Data.DataColumn("WxClientPostBarImage3", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientPostBarImage3);
				this.columnWxClientPostBarImage4 = new System.Data.DataColumn("WxClientPostBarImage4", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientPostBarImage4);
				this.columnWxClientPostBarImage5 = new System.Data.DataColumn("WxClientPostBarImage5", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientPostBarImage5);
				this.columnLisence = new System.Data.DataColumn("Lisence", typeof(int), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnLisence);
				this.columnWxClientPostBarImage6 = new System.Data.DataColumn("WxClientPostBarImage6", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientPostBarImage6);
				this.columnWxClientPostBarImage7 = new System.Data.DataColumn("WxClientPostBarImage7", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientPostBarImage7);
				this.columnWxClientPostBarImage8 = new System.Data.DataColumn("WxClientPostBarImage8", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientPostBarImage8);
				this.columnClientType = new System.Data.DataColumn("ClientType", typeof(int), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnClientType);
				this.columnWxClientPostBarTime = new System.Data.DataColumn("WxClientPostBarTime", typeof(System.DateTime), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientPostBarTime);
				this.columnWxClientPostBarImage9 = new System.Data.DataColumn("WxClientPostBarImage9", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientPostBarImage9);
				this.columnMMAutoReplyAIKEY = new System.Data.DataColumn("MMAutoReplyAIKEY", typeof(string), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnMMAutoReplyAIKEY);
				this.columnClientCount = new System.Data.DataColumn("ClientCount", typeof(int), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnClientCount);
				this.columnWxClientMsgOverdueTime = new System.Data.DataColumn("WxClientMsgOverdueTime", typeof(long), null, System.Data.MappingType.Element);
				base.Columns.Add(this.columnWxClientMsgOverdueTime);
				this.Constraints.Add(new System.Data.UniqueConstraint("Constraint1", new System.Data.DataColumn[] {
								this.columnID}, true));
				this.columnID.AllowDBNull = false;
				this.columnID.Unique = true;
				this.columnClientType.DefaultValue = ((object)(0));
				this.columnClientCount.DefaultValue = ((object)(0));
				this.columnWxClientMsgOverdueTime.DefaultValue = ((object)(0L));
			}
            
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCode()]
            public OperatorsRow NewOperatorsRow() {
                return ((OperatorsRow)(this.NewRow()));
            }
            
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new OperatorsRow(builder);
            }
            
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCode()]
            protected override global::System.Type GetRowType() {
                return typeof(OperatorsRow);
            }
            
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCode()]
            protected override void OnRowChanged(DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.OperatorsRowChanged != null)) {
                    this.OperatorsRowChanged(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCode()]
            protected override void OnRowChanging(DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.OperatorsRowChanging != null)) {
                    this.OperatorsRowChanging(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCode()]
            protected override void OnRowDeleted(DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.OperatorsRowDeleted != null)) {
                    this.OperatorsRowDeleted(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCode()]
            protected override void OnRowDeleting(DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.OperatorsRowDeleting != null)) {
                    this.OperatorsRowDeleting(this, new OperatorsRowChangeEvent(((OperatorsRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCode()]
            public void RemoveOperatorsRow(OperatorsRow row) {
                this.Rows.Remove(row);
            }
        }
    }
}

#pragma warning restore 1591
