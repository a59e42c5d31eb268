using System;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

namespace WCClient.Code.DS
{
    [Serializable]
    [System.ComponentModel.Design.HelpKeyword("vs.data.DataSet")]
    [DesignerCategory("code")]
    [System.Xml.Serialization.XmlSchemaProvider("GetTypedDataSetSchema")]
    [System.Xml.Serialization.XmlRoot("DSOperatorCache")]
    [ToolboxItem(true)]
    public partial class DSOperatorCache : DataSet
    {
        [Serializable]
        [System.Xml.Serialization.XmlSchemaProvider("GetTypedTableSchema")]
        public partial class OperatorsDataTable : TypedTableBase<OperatorsRow>
        {
            [DebuggerNonUserCode]
            [GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void InitClass()
            {
                this.column1 = new DataColumn("Column1", typeof(long), null, MappingType.Element);
                base.Columns.Add(this.column1);
                this.column2 = new DataColumn("Column2", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column2);
                this.column3 = new DataColumn("Column3", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column3);
                this.column4 = new DataColumn("Column4", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column4);
                this.column5 = new DataColumn("Column5", typeof(long), null, MappingType.Element);
                base.Columns.Add(this.column5);
                this.column6 = new DataColumn("Column6", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column6);
                this.column7 = new DataColumn("Column7", typeof(int), null, MappingType.Element);
                base.Columns.Add(this.column7);
                this.column8 = new DataColumn("Column8", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column8);
                this.column9 = new DataColumn("Column9", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column9);
                this.column10 = new DataColumn("Column10", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column10);
                this.column11 = new DataColumn("Column11", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column11);
                this.column12 = new DataColumn("Column12", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column12);
                this.column13 = new DataColumn("Column13", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column13);
                this.column14 = new DataColumn("Column14", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column14);
                this.column15 = new DataColumn("Column15", typeof(int), null, MappingType.Element);
                base.Columns.Add(this.column15);
                this.column16 = new DataColumn("Column16", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column16);
                this.column17 = new DataColumn("Column17", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column17);
                this.column18 = new DataColumn("Column18", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column18);
                this.column19 = new DataColumn("Column19", typeof(int), null, MappingType.Element);
                base.Columns.Add(this.column19);
                this.column20 = new DataColumn("Column20", typeof(DateTime), null, MappingType.Element);
                base.Columns.Add(this.column20);
                this.column21 = new DataColumn("Column21", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column21);
                this.column22 = new DataColumn("Column22", typeof(string), null, MappingType.Element);
                base.Columns.Add(this.column22);
                this.column23 = new DataColumn("Column23", typeof(int), null, MappingType.Element);
                base.Columns.Add(this.column23);
                this.column24 = new DataColumn("Column24", typeof(long), null, MappingType.Element);
                base.Columns.Add(this.column24);
                this.Constraints.Add(new UniqueConstraint("Constraint1", new DataColumn[] { this.column1 }, true));
                this.column1.AllowDBNull = false;
                this.column1.Unique = true;
                this.column19.DefaultValue = 0;
                this.column23.DefaultValue = 0;
                this.column24.DefaultValue = 0L;
            }

            [MethodImpl(MethodImplOptions.NoInlining), DebuggerNonUserCode, GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public OperatorsRow NewOperatorsRow()
            {
                return (OperatorsRow)base.NewRow();
            }

            [DebuggerNonUserCode]
            [GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new OperatorsRow(builder);
            }

            [DebuggerNonUserCode]
            [GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override Type GetRowType()
            {
                return typeof(OperatorsRow);
            }

            [MethodImpl(MethodImplOptions.NoInlining), DebuggerNonUserCode, GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowChanged(DataRowChangeEventArgs e)
            {
                base.OnRowChanged(e);
                if (this.OperatorsRowChanged != null)
                {
                    this.OperatorsRowChanged(this, new OperatorsRowChangeEvent((OperatorsRow)e.Row, e.Action));
                }
            }

            [GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0"), DebuggerNonUserCode, MethodImpl(MethodImplOptions.NoInlining)]
            protected override void OnRowChanging(DataRowChangeEventArgs e)
            {
                base.OnRowChanging(e);
                if (this.OperatorsRowChanging != null)
                {
                    this.OperatorsRowChanging(this, new OperatorsRowChangeEvent((OperatorsRow)e.Row, e.Action));
                }
            }

            [DebuggerNonUserCode, MethodImpl(MethodImplOptions.NoInlining), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowDeleted(DataRowChangeEventArgs e)
            {
                base.OnRowDeleted(e);
                if (this.OperatorsRowDeleted != null)
                {
                    this.OperatorsRowDeleted(this, new OperatorsRowChangeEvent((OperatorsRow)e.Row, e.Action));
                }
            }

            [GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0"), MethodImpl(MethodImplOptions.NoInlining), DebuggerNonUserCode]
            protected override void OnRowDeleting(DataRowChangeEventArgs e)
            {
                base.OnRowDeleting(e);
                if (this.OperatorsRowDeleting != null)
                {
                    this.OperatorsRowDeleting(this, new OperatorsRowChangeEvent((OperatorsRow)e.Row, e.Action));
                }
            }

            [GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0"), MethodImpl(MethodImplOptions.NoInlining), DebuggerNonUserCode]
            public void RemoveOperatorsRow(OperatorsRow row)
            {
                this.Rows.Remove(row);
            }
        }
    }
}
