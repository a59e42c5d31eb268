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
        public partial class CloudTaskDataTable : global::System.Data.TypedTableBase<CloudTaskRow> {
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            private void InitClass() {
                this.columnID = new global::System.Data.DataColumn("ID", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnID);
                this.columnTaskID = new global::System.Data.DataColumn("TaskID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskID);
                this.columnAccountID = new global::System.Data.DataColumn("AccountID", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAccountID);
                this.columnTaskDesc = new global::System.Data.DataColumn("TaskDesc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskDesc);
                this.columnTaskModel = new global::System.Data.DataColumn("TaskModel", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskModel);
                this.columnTaskMenu = new global::System.Data.DataColumn("TaskMenu", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskMenu);
                this.columnTaskStatus = new global::System.Data.DataColumn("TaskStatus", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskStatus);
                this.columnTaskEnsureCount = new global::System.Data.DataColumn("TaskEnsureCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskEnsureCount);
                this.columnVersion = new global::System.Data.DataColumn("Version", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVersion);
                this.columnQQ = new global::System.Data.DataColumn("QQ", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnQQ);
                this.columnPhone = new global::System.Data.DataColumn("Phone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPhone);
                this.columnAdminGroupIDs = new global::System.Data.DataColumn("AdminGroupIDs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAdminGroupIDs);
                this.columnAllAdminGroupIDs = new global::System.Data.DataColumn("AllAdminGroupIDs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAllAdminGroupIDs);
                this.columnAllFriendWxIDs = new global::System.Data.DataColumn("AllFriendWxIDs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAllFriendWxIDs);
                this.columnAddFriendWxIDs = new global::System.Data.DataColumn("AddFriendWxIDs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAddFriendWxIDs);
                this.columnModifyGroupNames = new global::System.Data.DataColumn("ModifyGroupNames", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnModifyGroupNames);
                this.columnGroupIDs = new global::System.Data.DataColumn("GroupIDs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnGroupIDs);
                this.columnAllGroupIDs = new global::System.Data.DataColumn("AllGroupIDs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAllGroupIDs);
                this.columnModifyNameWxIDs = new global::System.Data.DataColumn("ModifyNameWxIDs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnModifyNameWxIDs);
                this.columnTaskPriority = new global::System.Data.DataColumn("TaskPriority", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskPriority);
                this.columnJoinWxIDs = new global::System.Data.DataColumn("JoinWxIDs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnJoinWxIDs);
                this.columnModifyMembers = new global::System.Data.DataColumn("ModifyMembers", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnModifyMembers);
                this.columnTestPhones = new global::System.Data.DataColumn("TestPhones", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTestPhones);
                this.columnAutoReply = new global::System.Data.DataColumn("AutoReply", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAutoReply);
                this.columnSleepInterval = new global::System.Data.DataColumn("SleepInterval", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSleepInterval);
                this.columnCloudAccounts = new global::System.Data.DataColumn("CloudAccounts", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCloudAccounts);
                this.columnRobotAccounts = new global::System.Data.DataColumn("RobotAccounts", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRobotAccounts);
                this.columnRegContext = new global::System.Data.DataColumn("RegContext", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRegContext);
                this.columnRegExpVars = new global::System.Data.DataColumn("RegExpVars", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRegExpVars);
                this.columnRegMinRobotCount = new global::System.Data.DataColumn("RegMinRobotCount", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRegMinRobotCount);
                this.columnRegCloudRepost = new global::System.Data.DataColumn("RegCloudRepost", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRegCloudRepost);
                this.columnRegRPartAccounts = new global::System.Data.DataColumn("RegRPartAccounts", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRegRPartAccounts);
                this.columnRegCPartAccounts = new global::System.Data.DataColumn("RegCPartAccounts", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRegCPartAccounts);
                this.columnAddWxIDs = new global::System.Data.DataColumn("AddWxIDs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAddWxIDs);
                this.columnTaskType = new global::System.Data.DataColumn("TaskType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskType);
                this.columnNotMatchAddAccounts = new global::System.Data.DataColumn("NotMatchAddAccounts", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNotMatchAddAccounts);
                this.columnModifyNamePhones = new global::System.Data.DataColumn("ModifyNamePhones", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnModifyNamePhones);
                this.columnShowDomain = new global::System.Data.DataColumn("ShowDomain", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnShowDomain);
                this.columnDefAccounts = new global::System.Data.DataColumn("DefAccounts", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDefAccounts);
                this.columnCheckMaxNum = new global::System.Data.DataColumn("CheckMaxNum", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCheckMaxNum);
                this.columnPushType = new global::System.Data.DataColumn("PushType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPushType);
                this.columnSplitLines = new global::System.Data.DataColumn("SplitLines", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSplitLines);
                this.columnSplitName = new global::System.Data.DataColumn("SplitName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSplitName);
                this.columnCheckDelete = new global::System.Data.DataColumn("CheckDelete", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCheckDelete);
                this.columnRefreshAccounts = new global::System.Data.DataColumn("RefreshAccounts", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRefreshAccounts);
                this.columnPassSource = new global::System.Data.DataColumn("PassSource", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPassSource);
                this.columnScanNoFriend = new global::System.Data.DataColumn("ScanNoFriend", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnScanNoFriend);
                this.columnTaskExpired = new global::System.Data.DataColumn("TaskExpired", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskExpired);
                this.columnMatchNum = new global::System.Data.DataColumn("MatchNum", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMatchNum);
                this.columnPartModify = new global::System.Data.DataColumn("PartModify", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPartModify);
                this.columnMainPass = new global::System.Data.DataColumn("MainPass", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMainPass);
                this.columnSaveFriends = new global::System.Data.DataColumn("SaveFriends", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSaveFriends);
                this.columnBeforeDayNums = new global::System.Data.DataColumn("BeforeDayNums", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBeforeDayNums);
                this.columnNotRemark = new global::System.Data.DataColumn("NotRemark", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNotRemark);
                this.columnPostInterval = new global::System.Data.DataColumn("PostInterval", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPostInterval);
                this.columnPostRetry = new global::System.Data.DataColumn("PostRetry", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPostRetry);
                this.columnPostError = new global::System.Data.DataColumn("PostError", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPostError);
                this.columnTaskShare = new global::System.Data.DataColumn("TaskShare", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTaskShare);
                this.columnRedirectWxIDs = new global::System.Data.DataColumn("RedirectWxIDs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRedirectWxIDs);
                this.columnTimingClear = new global::System.Data.DataColumn("TimingClear", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTimingClear);
                this.columnClearDayNums = new global::System.Data.DataColumn("ClearDayNums", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnClearDayNums);
                this.columnPassInfoWhere = new global::System.Data.DataColumn("PassInfoWhere", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPassInfoWhere);
                this.columnExtInfoWhere = new global::System.Data.DataColumn("ExtInfoWhere", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnExtInfoWhere);
                this.columnExtendInfo = new global::System.Data.DataColumn("ExtendInfo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnExtendInfo);
                this.columnUseGroupType = new global::System.Data.DataColumn("UseGroupType", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUseGroupType);
                this.columnClearSame = new global::System.Data.DataColumn("ClearSame", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnClearSame);
                this.columnPassBelong = new global::System.Data.DataColumn("PassBelong", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPassBelong);
                this.columnTestPass = new global::System.Data.DataColumn("TestPass", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTestPass);
                this.columnCheckSame = new global::System.Data.DataColumn("CheckSame", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCheckSame);
                this.columnPassMax = new global::System.Data.DataColumn("PassMax", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPassMax);
                this.columnIncEmotion = new global::System.Data.DataColumn("IncEmotion", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIncEmotion);
                this.columnPullScan = new global::System.Data.DataColumn("PullScan", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPullScan);
                this.columnPullList = new global::System.Data.DataColumn("PullList", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPullList);
                this.columnPullImgID = new global::System.Data.DataColumn("PullImgID", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPullImgID);
                this.columnLoopTask = new global::System.Data.DataColumn("LoopTask", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLoopTask);
                this.columnSkipVerify = new global::System.Data.DataColumn("SkipVerify", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSkipVerify);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnID}, true));
                this.columnID.AllowDBNull = false;
                this.columnID.Unique = true;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public CloudTaskRow NewCloudTaskRow() {
                return ((CloudTaskRow)(this.NewRow()));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new CloudTaskRow(builder);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override global::System.Type GetRowType() {
                return typeof(CloudTaskRow);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.CloudTaskRowChanged != null)) {
                    this.CloudTaskRowChanged(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.CloudTaskRowChanging != null)) {
                    this.CloudTaskRowChanging(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.CloudTaskRowDeleted != null)) {
                    this.CloudTaskRowDeleted(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.CloudTaskRowDeleting != null)) {
                    this.CloudTaskRowDeleting(this, new CloudTaskRowChangeEvent(((CloudTaskRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public void RemoveCloudTaskRow(CloudTaskRow row) {
                this.Rows.Remove(row);
            }
        }
    }
}

#pragma warning restore 1591
