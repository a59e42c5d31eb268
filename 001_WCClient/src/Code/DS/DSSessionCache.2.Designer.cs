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
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            private void InitializeColumns2() {
                this.columnUsername = new global::System.Data.DataColumn("username", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUsername);
                this.columnNickname = new global::System.Data.DataColumn("nickname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickname);
                this.columnIndex = new global::System.Data.DataColumn("index", typeof(uint), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIndex);
                this.columnType = new global::System.Data.DataColumn("type", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnType);
                this.columnUnreadCount = new global::System.Data.DataColumn("unreadCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUnreadCount);
                this.columnStatusFlag = new global::System.Data.DataColumn("statusFlag", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStatusFlag);
                this.columnChatContent = new global::System.Data.DataColumn("chatContent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChatContent);
                this.columnMsgID = new global::System.Data.DataColumn("msgID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMsgID);
                this.columnMsgType = new global::System.Data.DataColumn("msgType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMsgType);
                this.columnMsgSendTime = new global::System.Data.DataColumn("msgSendTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMsgSendTime);
                this.columnMsgSendIsSelf = new global::System.Data.DataColumn("msgSendIsSelf", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMsgSendIsSelf);
                this.columnMsgSort = new global::System.Data.DataColumn("msgSort", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMsgSort);
                this.columnVideoflag = new global::System.Data.DataColumn("videoflag", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVideoflag);
                this.columnNickPinyin = new global::System.Data.DataColumn("nickPinyin", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickPinyin);
                this.columnNickHeadimgUrl = new global::System.Data.DataColumn("nickHeadimgUrl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickHeadimgUrl);
                this.columnLastChatTime = new global::System.Data.DataColumn("lastChatTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastChatTime);
                this.columnTopPos = new global::System.Data.DataColumn("topPos", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTopPos);
                this.columnShowHead = new global::System.Data.DataColumn("showHead", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnShowHead);
                this.columnNotDisturb = new global::System.Data.DataColumn("notDisturb", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNotDisturb);
                this.columnTalkerPinyin = new global::System.Data.DataColumn("talkerPinyin", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTalkerPinyin);
                this.columnMsgPagePos = new global::System.Data.DataColumn("msgPagePos", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMsgPagePos);
                this.columnDisk = new global::System.Data.DataColumn("disk", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDisk);
                this.columnDiskTime = new global::System.Data.DataColumn("diskTime", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDiskTime);
                this.columnDiskDateTime = new global::System.Data.DataColumn("diskDateTime", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDiskDateTime);
                this.columnQueryPos = new global::System.Data.DataColumn("queryPos", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnQueryPos);
                this.columnapply = new global::System.Data.DataColumn("apply", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnapply);
                this.columnNearbyFlag = new global::System.Data.DataColumn("nearbyFlag", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNearbyFlag);
                this.columnshowUsername = new global::System.Data.DataColumn("showUsername", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnshowUsername);
                this.columnRoomOnliners = new global::System.Data.DataColumn("roomOnliners", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRoomOnliners);
                this.columnExtPos = new global::System.Data.DataColumn("extPos", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnExtPos);
                this.columnBuildTime = new global::System.Data.DataColumn("buildTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBuildTime);
                this.columnLocation = new global::System.Data.DataColumn("location", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocation);
                this.columnStrangerSource = new global::System.Data.DataColumn("strangerSource", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStrangerSource);
                this.columnIsSmartCleanCacheSession = new global::System.Data.DataColumn("isSmartCleanCacheSession", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsSmartCleanCacheSession);
                this.columnDelStatus = new global::System.Data.DataColumn("delStatus", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDelStatus);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnUsername}, true));
                this.columnUsername.AllowDBNull = false;
                this.columnUsername.Unique = true;
                this.columnUnreadCount.DefaultValue = ((int)(0));
                this.columnType.DefaultValue = ((int)(0));
                this.columnStatusFlag.DefaultValue = ((int)(0));
                this.columnLastChatTime.DefaultValue = ((long)(0));
                this.columnMsgType.DefaultValue = ((int)(0));
                this.columnShowHead.DefaultValue = ((int)(0));
                this.columnNotDisturb.DefaultValue = ((int)(0));
                this.columnDisk.DefaultValue = "";
                this.columnDiskDateTime.DefaultValue = ((int)(0));
                this.columnapply.DefaultValue = "";
                this.columnVideoflag.DefaultValue = ((int)(0));
                this.columnMsgSendTime.DefaultValue = ((long)(0));
                this.columnMsgSendIsSelf.DefaultValue = ((int)(0));
                this.columnMsgSort.DefaultValue = ((int)(0));
                this.columnNickPinyin.DefaultValue = "";
                this.columnNickHeadimgUrl.DefaultValue = "";
                this.columnTopPos.DefaultValue = ((int)(0));
                this.columnTalkerPinyin.DefaultValue = "";
                this.columnMsgPagePos.DefaultValue = ((int)(0));
                this.columnDiskTime.DefaultValue = ((int)(0));
                this.columnQueryPos.DefaultValue = ((int)(0));
                this.columnNearbyFlag.DefaultValue = ((long)(0));
                this.columnshowUsername.DefaultValue = "";
                this.columnRoomOnliners.DefaultValue = ((long)(0));
                this.columnExtPos.DefaultValue = ((int)(0));
                this.columnStrangerSource.DefaultValue = ((int)(0));
                this.columnIsSmartCleanCacheSession.DefaultValue = ((int)(0));
                this.columnDelStatus.DefaultValue = ((int)(0));
            }
        }
    }
}

#pragma warning restore 1591
