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
                this.columnIsChatRoom = new global::System.Data.DataColumn("IsChatRoom", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsChatRoom);
                this.columnIsGroupChat = new global::System.Data.DataColumn("IsGroupChat", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsGroupChat);
                this.columnIsLooked = new global::System.Data.DataColumn("IsLooked", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsLooked);
                this.columnLastContent = new global::System.Data.DataColumn("LastContent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastContent);
                this.columnLastDesc = new global::System.Data.DataColumn("LastDesc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastDesc);
                this.columnLastTime = new global::System.Data.DataColumn("LastTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastTime);
                this.columnLocalPhoto = new global::System.Data.DataColumn("LocalPhoto", typeof(byte[]), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocalPhoto);
                this.columnLocalPinyin = new global::System.Data.DataColumn("LocalPinyin", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocalPinyin);
                this.columnLocalRemark = new global::System.Data.DataColumn("LocalRemark", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocalRemark);
                this.columnLocalRemarkPinyin = new global::System.Data.DataColumn("LocalRemarkPinyin", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocalRemarkPinyin);
                this.columnLocalRemarkPinyinInitial = new global::System.Data.DataColumn("LocalRemarkPinyinInitial", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocalRemarkPinyinInitial);
                this.columnLocalRemarkPinyinShort = new global::System.Data.DataColumn("LocalRemarkPinyinShort", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocalRemarkPinyinShort);
                this.columnMobilePinyin = new global::System.Data.DataColumn("MobilePinyin", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMobilePinyin);
                this.columnMobilePinyinInitial = new global::System.Data.DataColumn("MobilePinyinInitial", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMobilePinyinInitial);
                this.columnMobilePinyinShort = new global::System.Data.DataColumn("MobilePinyinShort", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMobilePinyinShort);
                this.columnNickNamePinyin = new global::System.Data.DataColumn("NickNamePinyin", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickNamePinyin);
                this.columnNickNamePinyinInitial = new global::System.Data.DataColumn("NickNamePinyinInitial", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickNamePinyinInitial);
                this.columnNickNamePinyinShort = new global::System.Data.DataColumn("NickNamePinyinShort", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickNamePinyinShort);
                this.columnSortKey = new global::System.Data.DataColumn("SortKey", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSortKey);
                this.columnThumbPhoto = new global::System.Data.DataColumn("ThumbPhoto", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnThumbPhoto);
                this.columnUserName = new global::System.Data.DataColumn("UserName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserName);
                this.columnContactType = new global::System.Data.DataColumn("ContactType", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnContactType);
                this.columnUnLookCount = new global::System.Data.DataColumn("UnLookCount", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUnLookCount);
                this.columnSessionName = new global::System.Data.DataColumn("SessionName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSessionName);
                this.columnRecogchats = new global::System.Data.DataColumn("Recogchats", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRecogchats);
                this.columnTop_Order = new global::System.Data.DataColumn("Top_Order", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTop_Order);
                this.columnSessionstate = new global::System.Data.DataColumn("Sessionstate", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSessionstate);
                this.columnGroup = new global::System.Data.DataColumn("Group", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnGroup);
                this.columnFirmGroup = new global::System.Data.DataColumn("FirmGroup", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFirmGroup);
                this.columnField_Sticktop = new global::System.Data.DataColumn("Field_Sticktop", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnField_Sticktop);
                this.columnColor = new global::System.Data.DataColumn("Color", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnColor);
                this.columnPermissions = new global::System.Data.DataColumn("Permissions", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPermissions);
                this.columnRoomID = new global::System.Data.DataColumn("RoomID", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRoomID);
                this.columnRoomName = new global::System.Data.DataColumn("RoomName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRoomName);
                this.columnRoomBulletin = new global::System.Data.DataColumn("RoomBulletin", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRoomBulletin);
                this.columnRoomDesc = new global::System.Data.DataColumn("RoomDesc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRoomDesc);
                this.columnDefaultProductID = new global::System.Data.DataColumn("DefaultProductID", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDefaultProductID);
                this.columnOrginalUserName = new global::System.Data.DataColumn("OrginalUserName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOrginalUserName);
                this.columnShowFullRoomname = new global::System.Data.DataColumn("ShowFullRoomname", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnShowFullRoomname);
                this.columnIsBanned = new global::System.Data.DataColumn("IsBanned", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsBanned);
                this.columnLastChatID = new global::System.Data.DataColumn("LastChatID", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastChatID);
                this.columnSyncDateTime = new global::System.Data.DataColumn("SyncDateTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSyncDateTime);
                this.columnIsMsgNoRemind = new global::System.Data.DataColumn("IsMsgNoRemind", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsMsgNoRemind);
                this.columnIsShowToContract = new global::System.Data.DataColumn("IsShowToContract", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsShowToContract);
                this.columnWorkID = new global::System.Data.DataColumn("WorkID", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWorkID);
                this.columnWorkMemo = new global::System.Data.DataColumn("WorkMemo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWorkMemo);
                this.columnIsSessionDisabled = new global::System.Data.DataColumn("IsSessionDisabled", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsSessionDisabled);
                this.columnIsSessionHasUpdated = new global::System.Data.DataColumn("IsSessionHasUpdated", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsSessionHasUpdated);
                this.columnIsIgnoreMyMessage = new global::System.Data.DataColumn("IsIgnoreMyMessage", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsIgnoreMyMessage);
                this.columnTagNames = new global::System.Data.DataColumn("TagNames", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTagNames);
                this.columnMaxPerson = new global::System.Data.DataColumn("MaxPerson", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMaxPerson);
                this.columnCreateTime = new global::System.Data.DataColumn("CreateTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCreateTime);
                this.columnIsNotMobile = new global::System.Data.DataColumn("IsNotMobile", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsNotMobile);
                this.columnIsDestroy = new global::System.Data.DataColumn("IsDestroy", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsDestroy);
                this.columnIsItermittent = new global::System.Data.DataColumn("IsItermittent", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsItermittent);
                this.columnID = new global::System.Data.DataColumn("ID", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnID);
                this.columnIsLost = new global::System.Data.DataColumn("IsLost", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsLost);
                this.columnWorkSheetLockMd5 = new global::System.Data.DataColumn("WorkSheetLockMd5", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWorkSheetLockMd5);
                this.columnAttentionState = new global::System.Data.DataColumn("AttentionState", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAttentionState);
                this.columnAtMeCount = new global::System.Data.DataColumn("AtMeCount", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAtMeCount);
                this.columnIsAtMe = new global::System.Data.DataColumn("IsAtMe", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsAtMe);
                this.columnResetCount = new global::System.Data.DataColumn("ResetCount", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnResetCount);
                this.columnLastChatTime = new global::System.Data.DataColumn("LastChatTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastChatTime);
                this.columnLingShi = new global::System.Data.DataColumn("LingShi", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLingShi);
                this.columnStrongReminder = new global::System.Data.DataColumn("StrongReminder", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStrongReminder);
                this.columnFollowMsg = new global::System.Data.DataColumn("FollowMsg", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFollowMsg);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint_sessions", new global::System.Data.DataColumn[] {
                                this.columnUserName}, true));
                this.columnIsChatRoom.AllowDBNull = false;
                this.columnIsGroupChat.AllowDBNull = false;
                this.columnIsLooked.AllowDBNull = false;
                this.columnLastContent.AllowDBNull = false;
                this.columnLastDesc.AllowDBNull = false;
                this.columnLastTime.AllowDBNull = false;
                this.columnLocalPhoto.AllowDBNull = false;
                this.columnLocalPinyin.AllowDBNull = false;
                this.columnLocalRemark.AllowDBNull = false;
                this.columnLocalRemarkPinyin.AllowDBNull = false;
                this.columnLocalRemarkPinyinInitial.AllowDBNull = false;
                this.columnLocalRemarkPinyinShort.AllowDBNull = false;
                this.columnMobilePinyin.AllowDBNull = false;
                this.columnMobilePinyinInitial.AllowDBNull = false;
                this.columnMobilePinyinShort.AllowDBNull = false;
                this.columnNickNamePinyin.AllowDBNull = false;
                this.columnNickNamePinyinInitial.AllowDBNull = false;
                this.columnNickNamePinyinShort.AllowDBNull = false;
                this.columnThumbPhoto.AllowDBNull = false;
                this.columnUserName.AllowDBNull = false;
                this.columnUserName.Unique = true;
                this.columnContactType.AllowDBNull = false;
                this.columnSessionName.AllowDBNull = false;
                this.columnRecogchats.AllowDBNull = false;
                this.columnTop_Order.AllowDBNull = false;
                this.columnSessionstate.AllowDBNull = false;
                this.columnGroup.AllowDBNull = false;
                this.columnFirmGroup.AllowDBNull = false;
                this.columnField_Sticktop.AllowDBNull = false;
                this.columnColor.AllowDBNull = false;
                this.columnPermissions.AllowDBNull = false;
                this.columnRoomID.AllowDBNull = false;
                this.columnRoomName.AllowDBNull = false;
                this.columnRoomBulletin.AllowDBNull = false;
                this.columnRoomDesc.AllowDBNull = false;
                this.columnDefaultProductID.AllowDBNull = false;
                this.columnOrginalUserName.AllowDBNull = false;
                this.columnShowFullRoomname.AllowDBNull = false;
                this.columnIsBanned.AllowDBNull = false;
                this.columnLastChatID.AllowDBNull = false;
                this.columnSyncDateTime.AllowDBNull = false;
                this.columnIsMsgNoRemind.AllowDBNull = false;
                this.columnIsShowToContract.AllowDBNull = false;
                this.columnWorkID.AllowDBNull = false;
                this.columnWorkMemo.AllowDBNull = false;
                this.columnIsSessionDisabled.AllowDBNull = false;
                this.columnIsSessionHasUpdated.AllowDBNull = false;
                this.columnIsIgnoreMyMessage.AllowDBNull = false;
                this.columnTagNames.AllowDBNull = false;
                this.columnMaxPerson.AllowDBNull = false;
                this.columnCreateTime.AllowDBNull = false;
                this.columnIsNotMobile.AllowDBNull = false;
                this.columnIsDestroy.AllowDBNull = false;
                this.columnIsItermittent.AllowDBNull = false;
                this.columnID.AllowDBNull = false;
                this.columnIsLost.AllowDBNull = false;
                this.columnWorkSheetLockMd5.AllowDBNull = false;
                this.columnAttentionState.AllowDBNull = false;
                this.columnAtMeCount.AllowDBNull = false;
                this.columnIsAtMe.AllowDBNull = false;
                this.columnResetCount.AllowDBNull = false;
                this.columnLastChatTime.AllowDBNull = false;
                this.columnLingShi.AllowDBNull = false;
                this.columnStrongReminder.AllowDBNull = false;
                this.columnFollowMsg.AllowDBNull = false;
            }
        }
    }
}

#pragma warning restore 1591
