namespace WCClient.Code.DS {
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSCRMCache")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DSCRMCache : global::System.Data.DataSet {
        
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class CRMDataTable : global::System.Data.TypedTableBase<CRMRow> {
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void InitClass() {
                this.columnTaskID = new global::System.Data.DataColumn("TaskID", typeof(global::System.Guid), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskID);
                this.columnMemberID = new global::System.Data.DataColumn("MemberID", typeof(global::System.Guid), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMemberID);
                this.columnChatRoomID = new global::System.Data.DataColumn("ChatRoomID", typeof(global::System.Guid), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChatRoomID);
                this.columnChatRoomMemberID = new global::System.Data.DataColumn("ChatRoomMemberID", typeof(global::System.Guid), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChatRoomMemberID);
                this.columnCusWX = new global::System.Data.DataColumn("CusWX", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCusWX);
                this.columnCusGender = new global::System.Data.DataColumn("CusGender", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCusGender);
                this.columnCusAge = new global::System.Data.DataColumn("CusAge", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCusAge);
                this.columnCusPhone = new global::System.Data.DataColumn("CusPhone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCusPhone);
                this.columnCusCareer = new global::System.Data.DataColumn("CusCareer", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCusCareer);
                this.columnCusIncome = new global::System.Data.DataColumn("CusIncome", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCusIncome);
                this.columnCusRequest = new global::System.Data.DataColumn("CusRequest", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCusRequest);
                this.columnDevelSteps = new global::System.Data.DataColumn("DevelSteps", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDevelSteps);
                this.columnComment = new global::System.Data.DataColumn("Comment", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnComment);
                this.columnCusCheckIn = new global::System.Data.DataColumn("CusCheckIn", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCusCheckIn);
                this.columnStoreName = new global::System.Data.DataColumn("StoreName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStoreName);
                this.columnCreateDate = new global::System.Data.DataColumn("CreateDate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCreateDate);
                this.columnCusGrade = new global::System.Data.DataColumn("CusGrade", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCusGrade);
                this.columnNote = new global::System.Data.DataColumn("Note", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNote);
                this.columnMobile = new global::System.Data.DataColumn("Mobile", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMobile);
                this.columnTel = new global::System.Data.DataColumn("Tel", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTel);
                this.columnClientMobile = new global::System.Data.DataColumn("ClientMobile", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnClientMobile);
                this.columnClientExpense = new global::System.Data.DataColumn("ClientExpense", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnClientExpense);
                this.columnVipCode = new global::System.Data.DataColumn("VipCode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVipCode);
                this.columnCustomName = new global::System.Data.DataColumn("CustomName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCustomName);
                this.columnCustomFrom = new global::System.Data.DataColumn("CustomFrom", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCustomFrom);
                this.columnCustomAddress = new global::System.Data.DataColumn("CustomAddress", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCustomAddress);
                this.columnWEIXIN = new global::System.Data.DataColumn("WEIXIN", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWEIXIN);
                this.columnLowPrice = new global::System.Data.DataColumn("LowPrice", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLowPrice);
                this.columnHighPrice = new global::System.Data.DataColumn("HighPrice", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHighPrice);
                this.columnModel = new global::System.Data.DataColumn("Model", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnModel);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnTaskID}, true));
                this.columnTaskID.AllowDBNull = false;
                this.columnTaskID.Unique = true;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CRMRow NewCRMRow() {
                return ((CRMRow)(this.NewRow()));
            }
        }
    }
}
#pragma warning restore 1591
