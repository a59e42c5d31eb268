/*
 * Defines the CRM cache table's schema inside a typed DataSet that can be serialized and carries
 * an XML root name. The nested table class is a strongly typed table of CRMRow objects. Its
 * InitClass method creates each column with a fixed name and CLR type, registers them on the table
 * in a set order, and then makes ID the primary key. Column order and constraints are fixed here,
 * so any row data read or written through this table must fit this layout.
 */
namespace WeltaLia.Code.DS {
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

            /// <summary>
            /// Builds the table's schema in one pass: it creates each DataColumn, stores it in a
            /// field so typed accessors can reach it without looking it up by name, and adds it to
            /// Columns. Each Add appends the column, so its ordinal is its position in this
            /// sequence: ID is 0, sao_user_name is 1, and EXT4, the 28th added, is 27. The key
            /// constraint comes after all columns are added because it must refer to a column that
            /// is already in the table.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            private void InitClass() {
                // Each column uses a null expression, so values are stored rather than computed.
                // MappingType.Element writes the value as a child XML element of the row, not as
                // an attribute.
                this.columnID = new global::System.Data.DataColumn("ID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnID);
                this.columnSao_user_name = new global::System.Data.DataColumn("sao_user_name", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSao_user_name);
                // status and valid are Int32 columns, so a value that cannot convert to an integer
                // is rejected when it is assigned to the row.
                this.columnStatus = new global::System.Data.DataColumn("status", typeof(global::System.Int32), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStatus);
                // uploadOn, billDate, frmtime and totime are DateTime columns, so string input
                // must parse as a date before the row will accept it.
                this.columnUploadOn = new global::System.Data.DataColumn("uploadOn", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUploadOn);
                this.columnDocNo = new global::System.Data.DataColumn("docNo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDocNo);
                this.columnERPNo = new global::System.Data.DataColumn("ERPNo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnERPNo);
                this.columnBillDate = new global::System.Data.DataColumn("billDate", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBillDate);
                this.columnValid = new global::System.Data.DataColumn("valid", typeof(global::System.Int32), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValid);
                // docData is the only column declared with System.String rather than the string
                // keyword. Both name the same type, so it behaves like the other text columns.
                this.columndocData = new global::System.Data.DataColumn("docData", typeof(global::System.String), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndocData);
                this.columnCustCode = new global::System.Data.DataColumn("custCode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCustCode);
                this.columnCustName = new global::System.Data.DataColumn("custName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCustName);
                // qty and amt are Decimal columns, which keep exact base-10 values for quantities
                // and amounts.
                this.columnQty = new global::System.Data.DataColumn("qty", typeof(global::System.Decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnQty);
                this.columnAmt = new global::System.Data.DataColumn("amt", typeof(global::System.Decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAmt);
                this.columnDocType = new global::System.Data.DataColumn("docType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDocType);
                this.columnDXName = new global::System.Data.DataColumn("DXName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDXName);
                this.columnfrmtime = new global::System.Data.DataColumn("frmtime", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfrmtime);
                this.columntotime = new global::System.Data.DataColumn("totime", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntotime);
                // The mileage columns from distance through finish_mile are all Decimal. Their
                // values are stored side by side, and nothing in this schema computes one from
                // another.
                this.columndistance = new global::System.Data.DataColumn("distance", typeof(global::System.Decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndistance);
                this.columnstart_mile = new global::System.Data.DataColumn("start_mile", typeof(global::System.Decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnstart_mile);
                this.columncar_mile = new global::System.Data.DataColumn("car_mile", typeof(global::System.Decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncar_mile);
                // This field and the one for offset_mile lack the column prefix that the other
                // fields use, so typed code must refer to them by these exact names.
                this.base_mile = new global::System.Data.DataColumn("base_mile", typeof(global::System.Decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.base_mile);
                this.offset_mile = new global::System.Data.DataColumn("offset_mile", typeof(global::System.Decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.offset_mile);
                this.columnfinish_mile = new global::System.Data.DataColumn("finish_mile", typeof(global::System.Decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfinish_mile);
                // The EXT columns are added in the order EXT2, EXT1, EXT3, EXT5, EXT4. Code that
                // reads them by index gets that order, so EXT1 sits at ordinal 24 and EXT2 at 23.
                this.columnEXT2 = new global::System.Data.DataColumn("EXT2", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEXT2);
                this.columnEXT1 = new global::System.Data.DataColumn("EXT1", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEXT1);
                this.columnEXT3 = new global::System.Data.DataColumn("EXT3", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEXT3);
                this.columnEXT5 = new global::System.Data.DataColumn("EXT5", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEXT5);
                this.columnEXT4 = new global::System.Data.DataColumn("EXT4", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEXT4);
                // The final true argument marks this constraint as the primary key, which sets the
                // table's PrimaryKey to ID. That lets Rows.Find look up a row by its ID, and
                // adding a row whose ID is already present throws a ConstraintException.
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnID}, true));
                // A row whose ID is null or DBNull is rejected when it is added, so every cached
                // record has a usable key.
                this.columnID.AllowDBNull = false;
                // The column reports itself as unique, which agrees with the key constraint added
                // just above.
                this.columnID.Unique = true;
            }
        }
    }
}
#pragma warning restore 1591
