namespace WCClient.Code.DS {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSSettingCache")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DSSettingCache : global::System.Data.DataSet {
        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class TokensDataTable : global::System.Data.TypedTableBase<TokensRow> {
            /// <summary>
            ///Gets the typed table schema.
            ///</summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public static global::System.Xml.Schema.XmlSchemaComplexType GetTypedTableSchema(global::System.Xml.Schema.XmlSchemaSet xs) {
                global::System.Xml.Schema.XmlSchemaComplexType type = new global::System.Xml.Schema.XmlSchemaComplexType();
                global::System.Xml.Schema.XmlSchemaSequence sequence = new global::System.Xml.Schema.XmlSchemaSequence();
                DSSettingCache ds = new DSSettingCache();
                global::System.Xml.Schema.XmlSchemaAny any1 = new global::System.Xml.Schema.XmlSchemaAny();
                any1.Namespace = ((string)(GetString(458746)));
                any1.MinOccurs = new decimal(0);
                any1.MaxOccurs = decimal.MaxValue;
                any1.ProcessContents = global::System.Xml.Schema.XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any1);
                global::System.Xml.Schema.XmlSchemaAny any2 = new global::System.Xml.Schema.XmlSchemaAny();
                any2.Namespace = ((string)(GetString(458814)));
                any2.MinOccurs = new decimal(1);
                any2.ProcessContents = global::System.Xml.Schema.XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any2);
                global::System.Xml.Schema.XmlSchemaAttribute attribute1 = new global::System.Xml.Schema.XmlSchemaAttribute();
                attribute1.Name = ((string)(GetString(458900)));
                attribute1.FixedValue = ds.Namespace;
                type.Attributes.Add(attribute1);
                global::System.Xml.Schema.XmlSchemaAttribute attribute2 = new global::System.Xml.Schema.XmlSchemaAttribute();
                attribute2.Name = ((string)(GetString(458922)));
                attribute2.FixedValue = ((string)(GetString(480992)));
                type.Attributes.Add(attribute2);
                type.Particle = sequence;
                global::System.Xml.Schema.XmlSchema dsSchema = ds.GetSchemaSerializable();
                if ((xs.Contains(dsSchema.TargetNamespace) == true)) {
                    global::System.IO.MemoryStream s1 = new global::System.IO.MemoryStream();
                    global::System.IO.MemoryStream s2 = new global::System.IO.MemoryStream();
                    try {
                        global::System.Xml.Schema.XmlSchema schema = null;
                        dsSchema.Write(s1);
                        for (global::System.Collections.IEnumerator schemas = xs.Schemas(dsSchema.TargetNamespace).GetEnumerator(); schemas.MoveNext(); ) {
                            schema = ((global::System.Xml.Schema.XmlSchema)(schemas.Current));
                            s2.SetLength(0);
                            schema.Write(s2);
                            if ((s1.Length == s2.Length)) {
                                s1.Position = 0;
                                s2.Position = 0;
                                for (; ((s1.Position != s1.Length) 
                                            && (s1.ReadByte() == s2.ReadByte())); ) {
                                    ;
                                }
                                if ((s1.Position == s1.Length)) {
                                    return type;
                                }
                            }
                        }
                    }
                    finally {
                        if ((s1 != null)) {
                            s1.Close();
                        }
                        if ((s2 != null)) {
                            s2.Close();
                        }
                    }
                }
                xs.Add(dsSchema);
                return type;
            }
            
            internal static void InitializeRuntime() {
                HfkLUjD1TEayNw5M4co.ee6MowD21iA7mQOsvWl.WeduivIzov6IM();
            }
            
            internal static object GetString(int a) {
                return OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(a);
            }
            
            internal static void SetTableName(object a, object b) {
                ((global::System.Data.DataTable)(a)).TableName = ((string)(b));
            }
            
            internal static void BeginTableInit(object a) {
                ((global::System.Data.DataTable)(a)).BeginInit();
            }
            
            internal static void EndTableInit(object a) {
                ((global::System.Data.DataTable)(a)).EndInit();
            }
            
            internal static bool AlwaysTrue() {
                return true;
            }
            
            internal static bool AlwaysFalse() {
                return false;
            }
            
            internal static object GetTableName(object a) {
                return ((global::System.Data.DataTable)(a)).TableName;
            }
            
            internal static bool GetTableCaseSensitive(object a) {
                return ((global::System.Data.DataTable)(a)).CaseSensitive;
            }
            
            internal static object GetTableDataSet(object a) {
                return ((global::System.Data.DataTable)(a)).DataSet;
            }
            
            internal static bool GetDataSetCaseSensitive(object a) {
                return ((global::System.Data.DataSet)(a)).CaseSensitive;
            }
            
            internal static void SetTableCaseSensitive(object a, bool b) {
                ((global::System.Data.DataTable)(a)).CaseSensitive = b;
            }
            
            internal static object GetTableLocale(object a) {
                return ((global::System.Data.DataTable)(a)).Locale;
            }
            
            internal static object GetDataSetLocale(object a) {
                return ((global::System.Data.DataSet)(a)).Locale;
            }
            
            internal static bool StringsDiffer(object a, object b) {
                return (((string)(a)) != ((string)(b)));
            }
            
            internal static void SetTableLocale(object a, object b) {
                ((global::System.Data.DataTable)(a)).Locale = ((global::System.Globalization.CultureInfo)(b));
            }
            
            internal static object GetTableNamespace(object a) {
                return ((global::System.Data.DataTable)(a)).Namespace;
            }
            
            internal static object GetDataSetNamespace(object a) {
                return ((global::System.Data.DataSet)(a)).Namespace;
            }
            
            internal static void SetTableNamespace(object a, object b) {
                ((global::System.Data.DataTable)(a)).Namespace = ((string)(b));
            }
            
            internal static object GetTablePrefix(object a) {
                return ((global::System.Data.DataTable)(a)).Prefix;
            }
            
            internal static void SetTablePrefix(object a, object b) {
                ((global::System.Data.DataTable)(a)).Prefix = ((string)(b));
            }
            
            internal static int GetMinimumCapacity(object a) {
                return ((global::System.Data.DataTable)(a)).MinimumCapacity;
            }
            
            internal static void SetMinimumCapacity(object a, int b) {
                ((global::System.Data.DataTable)(a)).MinimumCapacity = b;
            }
            
            internal static object GetRows(object a) {
                return ((global::System.Data.DataTable)(a)).Rows;
            }
            
            internal static int GetCollectionCount(object a) {
                return ((global::System.Data.InternalDataCollectionBase)(a)).Count;
            }
            
            internal static object GetRowAt(object a, int b) {
                return ((global::System.Data.DataRowCollection)(a))[b];
            }
            
            internal static object CombineDelegates(object a, object b) {
                return global::System.Delegate.Combine(((global::System.Delegate)(a)), ((global::System.Delegate)(b)));
            }
            
            internal static object RemoveDelegate(object a, object b) {
                return global::System.Delegate.Remove(((global::System.Delegate)(a)), ((global::System.Delegate)(b)));
            }
            
            internal static void AddRow(object a, object b) {
                ((global::System.Data.DataRowCollection)(a)).Add(((global::System.Data.DataRow)(b)));
            }
            
            internal static object CreateNewRow(object a) {
                return ((global::System.Data.DataTable)(a)).NewRow();
            }
            
            internal static void SetItemArray(object a, object b) {
                ((global::System.Data.DataRow)(a)).ItemArray = ((object[])(b));
            }
            
            internal static object FindRow(object a, object b) {
                return ((global::System.Data.DataRowCollection)(a)).Find(((object[])(b)));
            }
            
            internal static object CloneTable(object a) {
                return ((global::System.Data.DataTable)(a)).Clone();
            }
            
            internal static void InitTableClass(object a) {
                ((DSSettingCache.TokensDataTable)(a)).VO1ZxLFRWf5();
            }
            
            internal static object GetColumns(object a) {
                return ((global::System.Data.DataTable)(a)).Columns;
            }
            
            internal static object GetColumnByName(object a, object b) {
                return ((global::System.Data.DataColumnCollection)(a))[((string)(b))];
            }
            
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static global::System.RuntimeTypeHandle ResolveTypeHandle(int token)
            {
                
                return jUPKmRDr9I8RHxonWab.TsxQ5sDVNtCmVJYSZ4Y.ROHuivNHAc6Bd(token);
            }
            
            internal static global::System.Type GetTypeFromHandle(global::System.RuntimeTypeHandle a) {
                return global::System.Type.GetTypeFromHandle(a);
            }
            
            internal static void AddColumn(object a, object b) {
                ((global::System.Data.DataColumnCollection)(a)).Add(((global::System.Data.DataColumn)(b)));
            }
            
            internal static object GetConstraints(object a) {
                return ((global::System.Data.DataTable)(a)).Constraints;
            }
            
            internal static void AddConstraint(object a, object b) {
                ((global::System.Data.ConstraintCollection)(a)).Add(((global::System.Data.Constraint)(b)));
            }
            
            internal static void SetAllowDBNull(object a, bool b) {
                ((global::System.Data.DataColumn)(a)).AllowDBNull = b;
            }
            
            internal static void SetUnique(object a, bool b) {
                ((global::System.Data.DataColumn)(a)).Unique = b;
            }
            
            internal static void RaiseBaseRowChanged(object a, object b) {
                ((DSSettingCache.TokensDataTable)(a)).OnRowChanged(((global::System.Data.DataRowChangeEventArgs)(b)));
            }
            
            internal static object GetChangedRow(object a) {
                return ((global::System.Data.DataRowChangeEventArgs)(a)).Row;
            }
            
            internal static global::System.Data.DataRowAction GetRowAction(object a) {
                return ((global::System.Data.DataRowChangeEventArgs)(a)).Action;
            }
            
            internal static void InvokeRowChangeHandler(object a, object b, object c) {
                ((DSSettingCache.TokensRowChangeEventHandler)(a)).Invoke(b, ((DSSettingCache.TokensRowChangeEvent)(c)));
            }
            
            internal static void RaiseBaseRowChanging(object a, object b) {
                ((DSSettingCache.TokensDataTable)(a)).OnRowChanging(((global::System.Data.DataRowChangeEventArgs)(b)));
            }
            
            internal static void RaiseBaseRowDeleted(object a, object b) {
                ((DSSettingCache.TokensDataTable)(a)).OnRowDeleted(((global::System.Data.DataRowChangeEventArgs)(b)));
            }
            
            internal static void RaiseBaseRowDeleting(object a, object b) {
                ((DSSettingCache.TokensDataTable)(a)).OnRowDeleting(((global::System.Data.DataRowChangeEventArgs)(b)));
            }
            
            internal static void RemoveRow(object a, object b) {
                ((global::System.Data.DataRowCollection)(a)).Remove(((global::System.Data.DataRow)(b)));
            }
            
            internal static void SetAnyNamespace(object a, object b)
            {
                ((global::System.Xml.Schema.XmlSchemaAny)(a)).Namespace = ((string)(b));
            }

            internal static void SetMinOccurs(object a, decimal b)
            {
                ((global::System.Xml.Schema.XmlSchemaParticle)(a)).MinOccurs = b;
            }

            internal static void SetMaxOccurs(object a, decimal b)
            {
                ((global::System.Xml.Schema.XmlSchemaParticle)(a)).MaxOccurs = b;
            }

            internal static void SetProcessContents(object a, global::System.Xml.Schema.XmlSchemaContentProcessing b)
            {
                ((global::System.Xml.Schema.XmlSchemaAny)(a)).ProcessContents = b;
            }

            internal static object GetGroupItems(object a) {
                return ((global::System.Xml.Schema.XmlSchemaGroupBase)(a)).Items;
            }
            
            internal static int AddSchemaObject(object a, object b) {
                return ((global::System.Xml.Schema.XmlSchemaObjectCollection)(a)).Add(((global::System.Xml.Schema.XmlSchemaObject)(b)));
            }
            
            internal static void SetAttributeName(object a, object b)
            {
                ((global::System.Xml.Schema.XmlSchemaAttribute)(a)).Name = ((string)(b));
            }

            internal static void SetAttributeFixedValue(object a, object b)
            {
                ((global::System.Xml.Schema.XmlSchemaAttribute)(a)).FixedValue = ((string)(b));
            }

            internal static object GetTypeAttributes(object a) {
                return ((global::System.Xml.Schema.XmlSchemaComplexType)(a)).Attributes;
            }
            
            internal static void SetParticle(object a, object b)
            {
                ((global::System.Xml.Schema.XmlSchemaComplexType)(a)).Particle = ((global::System.Xml.Schema.XmlSchemaParticle)(b));
            }

            internal static object GetSerializableSchema(object a) {
                return ((DSSettingCache)(a)).GetSchemaSerializable();
            }
            
            internal static object GetTargetNamespace(object a) {
                return ((global::System.Xml.Schema.XmlSchema)(a)).TargetNamespace;
            }
            
            internal static bool SchemaSetContains(object a, object b) {
                return ((global::System.Xml.Schema.XmlSchemaSet)(a)).Contains(((string)(b)));
            }
            
            internal static void WriteSchema(object a, object b)
            {
                ((global::System.Xml.Schema.XmlSchema)(a)).Write(((global::System.IO.Stream)(b)));
            }

            internal static object GetSchemas(object a, object b) {
                return ((global::System.Xml.Schema.XmlSchemaSet)(a)).Schemas(((string)(b)));
            }
            
            internal static object GetEnumeratorOf(object a) {
                return ((global::System.Collections.IEnumerable)(a)).GetEnumerator();
            }
            
            internal static object GetCurrent(object a) {
                return ((global::System.Collections.IEnumerator)(a)).Current;
            }
            
            internal static void SetStreamLength(object a, long b) {
                ((global::System.IO.Stream)(a)).SetLength(b);
            }
            
            internal static long GetStreamLength(object a) {
                return ((global::System.IO.Stream)(a)).Length;
            }
            
            internal static void SetStreamPosition(object a, long b) {
                ((global::System.IO.Stream)(a)).Position = b;
            }
            
            internal static long GetStreamPosition(object a) {
                return ((global::System.IO.Stream)(a)).Position;
            }
            
            internal static int ReadStreamByte(object a) {
                return ((global::System.IO.Stream)(a)).ReadByte();
            }
            
            internal static bool MoveNextItem(object a) {
                return ((global::System.Collections.IEnumerator)(a)).MoveNext();
            }
            
            internal static void CloseStream(object a) {
                ((global::System.IO.Stream)(a)).Close();
            }
        }
    }
}
#pragma warning restore 1591
