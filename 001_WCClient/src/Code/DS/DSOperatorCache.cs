/*
 * Holds operator role data in memory as a DataSet with an OperatorRolesDataTable.
 * InitializeColumns builds the table's sixteen columns and stores them in the m_ fields, which the
 * rest of the table reads, so it must run before rows are created or read. The table is keyed by a
 * unique, non-null long ID. Every row the table creates comes from NewRowFromBuilder, which is why
 * the typed casts in the event overrides hold. Each row event is first handled by the base class
 * and then raised again as a typed OperatorRolesRowChangeEvent.
 */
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
        public partial class OperatorRolesDataTable : global::System.Data.TypedTableBase<OperatorRolesRow> {
            
            /// <summary>
            /// Creates the columns, then the key constraint, then the defaults. The
            /// UniqueConstraint refers to m_ID, so it can only be added after that column belongs
            /// to the table.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void InitializeColumns() {
                // ID is a long column. Together with the lines after the constraint, it becomes
                // the table's non-null primary key.
                this.m_ID = new global::System.Data.DataColumn("ID", typeof(long), null, global::System.Data.MappingType.Element);
                // Columns get ordinal positions in the order they are added: ID is 0, BranchNo 1,
                // and so on up to Column16 at 15. Code that reads columns by index depends on this
                // order.
                base.Columns.Add(this.m_ID);
                // BranchNo and FieldNo are strings and get no default value, so a new row holds
                // DBNull in them until they are set.
                this.m_BranchNo = new global::System.Data.DataColumn("BranchNo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_BranchNo);
                // TableNo is a long with no default, so a new row holds DBNull here until it is
                // set.
                this.m_TableNo = new global::System.Data.DataColumn("TableNo", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_TableNo);
                this.m_FieldNo = new global::System.Data.DataColumn("FieldNo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_FieldNo);
                // ROnly and WOnly are int columns, while every other numeric column except ID is a
                // long.
                this.m_ROnly = new global::System.Data.DataColumn("ROnly", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_ROnly);
                this.m_WOnly = new global::System.Data.DataColumn("WOnly", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_WOnly);
                this.m_AddRight = new global::System.Data.DataColumn("AddRight", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_AddRight);
                this.m_DeleteRight = new global::System.Data.DataColumn("DeleteRight", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_DeleteRight);
                this.m_IsText = new global::System.Data.DataColumn("IsText", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_IsText);
                this.m_Column10 = new global::System.Data.DataColumn("Column10", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_Column10);
                this.m_Column11 = new global::System.Data.DataColumn("Column11", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_Column11);
                this.m_Column12 = new global::System.Data.DataColumn("Column12", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_Column12);
                this.m_Column13 = new global::System.Data.DataColumn("Column13", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_Column13);
                this.m_Column14 = new global::System.Data.DataColumn("Column14", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_Column14);
                this.m_Column15 = new global::System.Data.DataColumn("Column15", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_Column15);
                this.m_Column16 = new global::System.Data.DataColumn("Column16", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.m_Column16);
                // Passing true makes this constraint the table's primary key on ID. Adding a row
                // whose ID already exists then throws a ConstraintException.
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.m_ID}, true));
                // Together with the constraint, these two settings make a row with a null ID or a
                // repeated ID fail when it is added.
                this.m_ID.AllowDBNull = false;
                this.m_ID.Unique = true;
                // The casts match each default to its column's type: int here and for WOnly, long
                // for the rest.
                this.m_ROnly.DefaultValue = ((int)(0));
                this.m_WOnly.DefaultValue = ((int)(0));
                // From AddRight through Column16, every column starts at 0 in a new row unless it
                // is set.
                this.m_AddRight.DefaultValue = ((long)(0));
                this.m_DeleteRight.DefaultValue = ((long)(0));
                this.m_IsText.DefaultValue = ((long)(0));
                this.m_Column10.DefaultValue = ((long)(0));
                this.m_Column11.DefaultValue = ((long)(0));
                this.m_Column12.DefaultValue = ((long)(0));
                this.m_Column13.DefaultValue = ((long)(0));
                this.m_Column14.DefaultValue = ((long)(0));
                this.m_Column15.DefaultValue = ((long)(0));
                this.m_Column16.DefaultValue = ((long)(0));
            }
            
            /// <summary>
            /// Returns a detached row that already holds the column defaults. It joins the table
            /// only when it is added to Rows.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public OperatorRolesRow NewOperatorRolesRow() {
                // NewRow builds the row through NewRowFromBuilder below, so this cast cannot fail.
                return ((OperatorRolesRow)(this.NewRow()));
            }
            
            /// <summary>
            /// The base DataTable calls this whenever it needs a new row object, including while
            /// loading data, so every row in this table is an OperatorRolesRow.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new OperatorRolesRow(builder);
            }
            
            /// <summary>
            /// Tells the base class that this table holds OperatorRolesRow instances.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override global::System.Type GetRowType() {
                return typeof(OperatorRolesRow);
            }
            
            /// <summary>
            /// Runs after a row change has been applied to the table.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                // Base handling comes first, so the plain RowChanged handlers run before the typed
                // ones.
                base.OnRowChanged(e);
                // When nothing is subscribed to the typed event, the method does nothing more.
                if ((this.OperatorRolesRowChanged != null)) {
                    // Wraps the same row and DataRowAction that the base event carried.
                    this.OperatorRolesRowChanged(this, new OperatorRolesRowChangeEvent(((OperatorRolesRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Runs before a row change is applied, which lets typed handlers see the change while
            /// it is still pending.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                // The base RowChanging event is raised first.
                base.OnRowChanging(e);
                if ((this.OperatorRolesRowChanging != null)) {
                    this.OperatorRolesRowChanging(this, new OperatorRolesRowChangeEvent(((OperatorRolesRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Runs after a row has been marked deleted. The row's current values can no longer be
            /// read at this point, so handlers should only use its original version or its state.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                // The base RowDeleted event is raised first.
                base.OnRowDeleted(e);
                if ((this.OperatorRolesRowDeleted != null)) {
                    // The row passed here is in the Deleted state, so reading its typed properties
                    // throws.
                    this.OperatorRolesRowDeleted(this, new OperatorRolesRowChangeEvent(((OperatorRolesRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Runs before a row is deleted, while its values can still be read.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                // The base RowDeleting event is raised first.
                base.OnRowDeleting(e);
                if ((this.OperatorRolesRowDeleting != null)) {
                    this.OperatorRolesRowDeleting(this, new OperatorRolesRowChangeEvent(((OperatorRolesRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Removes the row from the table instead of marking it for deletion, so afterwards the
            /// row is detached and the table keeps no deleted row for change tracking.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void RemoveOperatorRolesRow(OperatorRolesRow row) {
                // The row must belong to this table's Rows, or the collection throws.
                this.Rows.Remove(row);
            }
        }
    }
}

#pragma warning restore 1591
