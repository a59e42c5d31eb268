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
        public partial class ChatSessionDataTable : global::System.Data.TypedTableBase<ChatSessionRow> {
            /// <summary>
            /// InitClass expects a table with no columns yet. Adding a column whose name is already
            /// in Columns throws DuplicateNameException, so a second call on the same instance
            /// fails on the first column, Id. DebuggerNonUserCode makes the debugger step over this
            /// method, and NoInlining keeps it as its own stack frame.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void InitClass() {
                // Each constructor call passes a name, a data type, a null expression and
                // MappingType.Element. The null expression makes the column hold stored values
                // rather than compute them. Element makes the column read and write as a child XML
                // element of its row when the DataSet is serialized.
                this.columnId = new global::System.Data.DataColumn("Id", typeof(decimal), null, global::System.Data.MappingType.Element);
                // Add order sets Ordinal: Id is added first and gets ordinal 0, so index access
                // such as row[0] reads Id. Inserting a new Add call above an existing one shifts
                // the ordinal of every later column by one, which breaks code that reads columns
                // by position.
                base.Columns.Add(this.columnId);
                // Talker is the first string column. Until a value is set, a new row holds DBNull
                // here, because DefaultValue stays DBNull and AllowDBNull stays true for every
                // column except Id.
                this.columnTalker = new global::System.Data.DataColumn("Talker", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTalker);
                // StartDate, FirstTime and LastTime are long, the 64-bit integer type, so they
                // hold whole numbers only, within the Int64 range of about ±9.2e18.
                this.columnStartDate = new global::System.Data.DataColumn("StartDate", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStartDate);
                this.columnFirstTime = new global::System.Data.DataColumn("FirstTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFirstTime);
                this.columnLastTime = new global::System.Data.DataColumn("LastTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastTime);
                // MessageCount and UnreadCount are decimal rather than long, like most numeric
                // columns below. Decimal keeps 28 to 29 significant digits, so it can hold whole
                // values beyond the Int64 range, and reading either count gives back a boxed
                // decimal.
                this.columnMessageCount = new global::System.Data.DataColumn("MessageCount", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMessageCount);
                this.columnUnreadCount = new global::System.Data.DataColumn("UnreadCount", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUnreadCount);
                // NickName has no length limit, because MaxLength is never set and keeps its
                // default of -1.
                this.columnNickName = new global::System.Data.DataColumn("NickName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickName);
                this.columnLastContent = new global::System.Data.DataColumn("LastContent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastContent);
                // LastType and LastSubType are long, while the neighbouring Tag, Readed and
                // NeedSave are decimal. A reader that casts a boxed value must use the type set
                // here, because unboxing a long column's value as decimal throws
                // InvalidCastException.
                this.columnLastType = new global::System.Data.DataColumn("LastType", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastType);
                this.columnLastSubType = new global::System.Data.DataColumn("LastSubType", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastSubType);
                this.columnTag = new global::System.Data.DataColumn("Tag", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTag);
                this.columnReaded = new global::System.Data.DataColumn("Readed", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReaded);
                this.columnNeedSave = new global::System.Data.DataColumn("NeedSave", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNeedSave);
                // SortTime is decimal even though StartDate, FirstTime and LastTime are long.
                // Copying a value between them converts it, and any cast on a boxed value must
                // match the column it came from.
                this.columnSortTime = new global::System.Data.DataColumn("SortTime", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSortTime);
                this.columnRoomFlag = new global::System.Data.DataColumn("RoomFlag", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRoomFlag);
                // LocalOrder is an ordinary value column and does not set row order. Rows keep
                // insertion order in Rows unless a DataView or Select call sorts on this column.
                this.columnLocalOrder = new global::System.Data.DataColumn("LocalOrder", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocalOrder);
                // HashUsername has no uniqueness rule, so two rows may share a value. Only Id
                // carries a constraint in this method.
                this.columnHashUsername = new global::System.Data.DataColumn("HashUsername", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHashUsername);
                this.columnFace = new global::System.Data.DataColumn("Face", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFace);
                this.columnLastChatter = new global::System.Data.DataColumn("LastChatter", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastChatter);
                this.columnUpdated = new global::System.Data.DataColumn("Updated", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUpdated);
                this.columnHeadHttpUrl = new global::System.Data.DataColumn("HeadHttpUrl", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHeadHttpUrl);
                this.columnState = new global::System.Data.DataColumn("State", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnState);
                // Idx is a plain decimal column, not an index or key, so repeated Idx values are
                // accepted.
                this.columnIdx = new global::System.Data.DataColumn("Idx", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdx);
                this.columnIsAlert = new global::System.Data.DataColumn("IsAlert", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsAlert);
                this.columnIsLocalData = new global::System.Data.DataColumn("IsLocalData", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsLocalData);
                this.columnIsHasNoticed = new global::System.Data.DataColumn("IsHasNoticed", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsHasNoticed);
                // IsSticked and the later Sticked column are two separate decimal columns, so
                // setting one leaves the other unchanged.
                this.columnIsSticked = new global::System.Data.DataColumn("IsSticked", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsSticked);
                this.columnSortStickedTime = new global::System.Data.DataColumn("SortStickedTime", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSortStickedTime);
                this.columnLastChatterHashUsername = new global::System.Data.DataColumn("LastChatterHashUsername", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastChatterHashUsername);
                // LastChatterDisplayName and LastChatterNickName are strings that follow the
                // decimal LastChatterHashUsername. The three are independent columns, so a row can
                // have any mix of set values and DBNull among them.
                this.columnLastChatterDisplayName = new global::System.Data.DataColumn("LastChatterDisplayName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastChatterDisplayName);
                this.columnLastChatterNickName = new global::System.Data.DataColumn("LastChatterNickName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastChatterNickName);
                // NickNameLower and the two Lower columns after it are ordinary stored string
                // columns with a null expression. Nothing here fills them from NickName or the
                // LastChatter names, so they hold only what is assigned to them directly.
                this.columnNickNameLower = new global::System.Data.DataColumn("NickNameLower", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickNameLower);
                this.columnLastChatterDisplayNameLower = new global::System.Data.DataColumn("LastChatterDisplayNameLower", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastChatterDisplayNameLower);
                this.columnLastChatterNickNameLower = new global::System.Data.DataColumn("LastChatterNickNameLower", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastChatterNickNameLower);
                this.columnIsBanner = new global::System.Data.DataColumn("IsBanner", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsBanner);
                // LastDateTime is decimal and the LastStatus column after it is long, so the two
                // come back as different boxed types when read.
                this.columnLastDateTime = new global::System.Data.DataColumn("LastDateTime", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastDateTime);
                this.columnLastStatus = new global::System.Data.DataColumn("LastStatus", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastStatus);
                this.columnLastLocalID = new global::System.Data.DataColumn("LastLocalID", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastLocalID);
                this.columnLastIsIn = new global::System.Data.DataColumn("LastIsIn", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastIsIn);
                // HashUsername1 to HashUsername3 are numbered sibling columns next to
                // HashUsername. This schema sets up no relation, expression or constraint between
                // any of them.
                this.columnHashUsername1 = new global::System.Data.DataColumn("HashUsername1", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHashUsername1);
                this.columnHashUsername2 = new global::System.Data.DataColumn("HashUsername2", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHashUsername2);
                this.columnHashUsername3 = new global::System.Data.DataColumn("HashUsername3", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHashUsername3);
                // CurMsgHashID and the later LastMsgHashID are both decimal, so whole values of up
                // to 28 to 29 digits are stored without rounding.
                this.columnCurMsgHashID = new global::System.Data.DataColumn("CurMsgHashID", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCurMsgHashID);
                this.columnMatchFlag = new global::System.Data.DataColumn("MatchFlag", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMatchFlag);
                this.columnIsOuter = new global::System.Data.DataColumn("IsOuter", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsOuter);
                this.columnLocked = new global::System.Data.DataColumn("Locked", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocked);
                // Version is an ordinary long value column. The DataRow's own row-version tracking
                // through DataRowVersion is separate from it and does not read or change it.
                this.columnVersion = new global::System.Data.DataColumn("Version", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVersion);
                this.columnLastTypeTopic = new global::System.Data.DataColumn("LastTypeTopic", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastTypeTopic);
                // MessageContent and MessageContentSearch are independent string columns. The
                // Search column has no expression linking it to MessageContent.
                this.columnMessageContent = new global::System.Data.DataColumn("MessageContent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMessageContent);
                this.columnMessageContentSearch = new global::System.Data.DataColumn("MessageContentSearch", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMessageContentSearch);
                this.columnLastIsBlock = new global::System.Data.DataColumn("LastIsBlock", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastIsBlock);
                this.columnLastMsgHashID = new global::System.Data.DataColumn("LastMsgHashID", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastMsgHashID);
                this.columnTalkerType = new global::System.Data.DataColumn("TalkerType", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTalkerType);
                // ServeID is a string, so unlike the numeric Id, its values compare as text; for
                // example, a DataView sorted on this column puts "10" before "9".
                this.columnServeID = new global::System.Data.DataColumn("ServeID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnServeID);
                // TalkerType_ is a separate column from TalkerType, not an alias. The trailing
                // underscore is part of its name, so a lookup by name must include it.
                this.columnTalkerType_ = new global::System.Data.DataColumn("TalkerType_", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTalkerType_);
                this.columnCreateTime = new global::System.Data.DataColumn("CreateTime", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCreateTime);
                this.columnNeedSaveTag = new global::System.Data.DataColumn("NeedSaveTag", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNeedSaveTag);
                this.columnOrderVersion = new global::System.Data.DataColumn("OrderVersion", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOrderVersion);
                this.columnGroupSizeInfo = new global::System.Data.DataColumn("GroupSizeInfo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnGroupSizeInfo);
                this.columnRemark = new global::System.Data.DataColumn("Remark", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRemark);
                // Query, MatchingTime and MatchingCountDown are plain decimal columns. With no
                // expression set, none of them is computed from another column.
                this.columnQuery = new global::System.Data.DataColumn("Query", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnQuery);
                this.columnMatchingTime = new global::System.Data.DataColumn("MatchingTime", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMatchingTime);
                this.columnMatchingCountDown = new global::System.Data.DataColumn("MatchingCountDown", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMatchingCountDown);
                this.columnSticked = new global::System.Data.DataColumn("Sticked", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSticked);
                // NickName1 to NickName3 are three more string columns beside NickName, and
                // nothing in the schema copies values between them or compares them.
                this.columnNickName1 = new global::System.Data.DataColumn("NickName1", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickName1);
                this.columnNickName2 = new global::System.Data.DataColumn("NickName2", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickName2);
                this.columnNickName3 = new global::System.Data.DataColumn("NickName3", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickName3);
                // NotChatable, IsInCare, IsAssist and IsMatchFirst are stored as decimal rather
                // than bool, so the column accepts any numeric value, not only 0 and 1.
                this.columnNotChatable = new global::System.Data.DataColumn("NotChatable", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNotChatable);
                this.columnIsInCare = new global::System.Data.DataColumn("IsInCare", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsInCare);
                this.columnIsAssist = new global::System.Data.DataColumn("IsAssist", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsAssist);
                this.columnIsMatchFirst = new global::System.Data.DataColumn("IsMatchFirst", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsMatchFirst);
                this.columnUnreadReplyTag = new global::System.Data.DataColumn("UnreadReplyTag", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUnreadReplyTag);
                // Sorted is the last column added, so it gets the highest ordinal, 73, in this
                // 74-column table.
                this.columnSorted = new global::System.Data.DataColumn("Sorted", typeof(decimal), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSorted);
                // The true argument makes this the primary key, so the table's PrimaryKey becomes
                // {Id}, Id gets Unique true and AllowDBNull false, and Rows.Find(5) looks up the
                // row whose Id is 5. While constraints are enforced, adding a second row with Id
                // 5, or a row whose Id is DBNull, throws. The constraint name must stay unique in
                // the collection, or adding it throws DuplicateNameException.
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnId}, true));
            }
        }
    }
}

#pragma warning restore 1591
