/*
 * Defines the column layout of a chat-session table nested in a typed DataSet, so that each row
 * holds one contact's profile. InitClass builds twenty-eight DataColumn objects in a fixed order.
 * It stores each one in its own field and appends it to the table's Columns collection. Typed row
 * accessors elsewhere in the class can then reach a column through its field rather than by name
 * lookup. Most columns hold strings; seven hold integers: five int columns, one long and UserIndex
 * left as text.
 */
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
        public partial class ChatSessionDataTable : global::System.Data.TypedTableBase<ChatSessionRow> {
            
            /// <summary>
            /// Fills the empty column collection of a new table. Each step assigns the field first
            /// and then calls base.Columns.Add, so the field and the table always point at the same
            /// column object. Running it twice on one table would fail, because
            /// DataColumnCollection.Add throws DuplicateNameException for a name already present.
            /// Column ordinals follow call order, counting from zero.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void InitClass() {
                // UserName is added first and takes ordinal 0. The null third argument means no
                // Expression, so the column stores values instead of computing them.
                // MappingType.Element makes XML serialization write it as a child element rather
                // than an attribute.
                this.columnUserName = new global::System.Data.DataColumn("UserName", typeof(string), null, global::System.Data.MappingType.Element);
                // Adding a column that already belongs to another table raises an exception, so
                // each field must hold a fresh DataColumn built on the line above.
                base.Columns.Add(this.columnUserName);
                this.columnUserNameRemark = new global::System.Data.DataColumn("UserNameRemark", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserNameRemark);
                this.columnUserNickName = new global::System.Data.DataColumn("UserNickName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserNickName);
                // UserIndex is typed as string, not as a number. Any sorting or comparison on it
                // is therefore ordinal text comparison, so "10" sorts before "9".
                this.columnUserIndex = new global::System.Data.DataColumn("UserIndex", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserIndex);
                // UserProperty is ordinal 4 and typed Int32. A new DataColumn allows DBNull by
                // default, so a row may hold no number here and readers must test for null before
                // casting.
                this.columnUserProperty = new global::System.Data.DataColumn("UserProperty", typeof(System.Int32), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserProperty);
                // UserSex is ordinal 5 and uses the same Int32 type. The int keyword used further
                // down names that same type.
                this.columnUserSex = new global::System.Data.DataColumn("UserSex", typeof(System.Int32), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserSex);
                this.columnUserArea = new global::System.Data.DataColumn("UserArea", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserArea);
                this.columnUserProvince = new global::System.Data.DataColumn("UserProvince", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserProvince);
                this.columnUserCity = new global::System.Data.DataColumn("UserCity", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserCity);
                this.columnUserSignature = new global::System.Data.DataColumn("UserSignature", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserSignature);
                this.columnUserPYQuanPin = new global::System.Data.DataColumn("UserPYQuanPin", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserPYQuanPin);
                this.columnUserPYInitial = new global::System.Data.DataColumn("UserPYInitial", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserPYInitial);
                this.columnUserWxId = new global::System.Data.DataColumn("UserWxId", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserWxId);
                // UserAPNstatus (ordinal 13) and UserStatus (ordinal 14) are int columns placed
                // after the three text identity columns at ordinals 10 to 12.
                this.columnUserAPNstatus = new global::System.Data.DataColumn("UserAPNstatus", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserAPNstatus);
                this.columnUserStatus = new global::System.Data.DataColumn("UserStatus", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserStatus);
                // LastUpdateTime is ordinal 15 and is the only long column. Assigning an int value
                // still works, because the column converts it to Int64 when the row stores it.
                this.columnLastUpdateTime = new global::System.Data.DataColumn("LastUpdateTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastUpdateTime);
                // UserSignature2 and UserSignatureDesc sit at ordinals 16 and 17, apart from
                // UserSignature at ordinal 9. Code that reads columns by position must use these
                // numbers.
                this.columnUserSignature2 = new global::System.Data.DataColumn("UserSignature2", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserSignature2);
                this.columnUserSignatureDesc = new global::System.Data.DataColumn("UserSignatureDesc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserSignatureDesc);
                this.columnColor = new global::System.Data.DataColumn("Color", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnColor);
                this.columnUserMicroBlogSign = new global::System.Data.DataColumn("UserMicroBlogSign", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserMicroBlogSign);
                // UserRealAccount is ordinal 20, the last int column before the Sina group begins.
                this.columnUserRealAccount = new global::System.Data.DataColumn("UserRealAccount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserRealAccount);
                // The Sina-prefixed columns fill ordinals 21 to 27 in the order shown here.
                // Reordering these calls would shift every ordinal after the moved line.
                this.columnUserSinaNickName = new global::System.Data.DataColumn("UserSinaNickName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserSinaNickName);
                this.columnUserSinaSignature = new global::System.Data.DataColumn("UserSinaSignature", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserSinaSignature);
                this.columnUserSinaArea = new global::System.Data.DataColumn("UserSinaArea", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserSinaArea);
                this.columnUserSinaProvince = new global::System.Data.DataColumn("UserSinaProvince", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserSinaProvince);
                this.columnUserSinaCity = new global::System.Data.DataColumn("UserSinaCity", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserSinaCity);
                // UserSinaSex is ordinal 26 and is the only non-string column in the Sina group.
                this.columnUserSinaSex = new global::System.Data.DataColumn("UserSinaSex", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserSinaSex);
                // UserSinaBlogAddr is the last column, ordinal 27, which brings the table to
                // twenty-eight columns once the method returns.
                this.columnUserSinaBlogAddr = new global::System.Data.DataColumn("UserSinaBlogAddr", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserSinaBlogAddr);
            }
        }
    }
}

#pragma warning restore 1591
