using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Data;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

namespace WCClient.Code.DS {
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSCRMCache")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DSCRMCache : global::System.Data.DataSet {
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class CRMDataTable: global::System.Data.TypedTableBase<CRMRow> {
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void InitVars() {
                this.columnLogoURL = ((global::System.Data.DataColumn)(base.Columns["LogoURL"]));
                this.columnServerUID = ((global::System.Data.DataColumn)(base.Columns["ServerUID"]));
                this.columnTel = ((global::System.Data.DataColumn)(base.Columns["Tel"]));
                this.columnBranchName = ((global::System.Data.DataColumn)(base.Columns["BranchName"]));
                this.columnCompanyName = ((global::System.Data.DataColumn)(base.Columns["CompanyName"]));
                this.columnDistrict = ((global::System.Data.DataColumn)(base.Columns["District"]));
                this.columnProvince = ((global::System.Data.DataColumn)(base.Columns["Province"]));
                this.columnAddress = ((global::System.Data.DataColumn)(base.Columns["Address"]));
                this.columnBranchUid = ((global::System.Data.DataColumn)(base.Columns["BranchUid"]));
                this.columnMerchantUid = ((global::System.Data.DataColumn)(base.Columns["MerchantUid"]));
                this.columnEvent = ((global::System.Data.DataColumn)(base.Columns["Event"]));
                this.columnWCID = ((global::System.Data.DataColumn)(base.Columns["WCID"]));
                this.columnUID = ((global::System.Data.DataColumn)(base.Columns["UID"]));
                this.columnName = ((global::System.Data.DataColumn)(base.Columns["Name"]));
                this.columnWetChatID = ((global::System.Data.DataColumn)(base.Columns["WetChatID"]));
                this.columnNickName = ((global::System.Data.DataColumn)(base.Columns["NickName"]));
                this.columnLocation = ((global::System.Data.DataColumn)(base.Columns["Location"]));
                this.columnRemark = ((global::System.Data.DataColumn)(base.Columns["Remark"]));
                this.columnCreateOn = ((global::System.Data.DataColumn)(base.Columns["CreateOn"]));
                this.columnSex = ((global::System.Data.DataColumn)(base.Columns["Sex"]));
                this.columnType = ((global::System.Data.DataColumn)(base.Columns["Type"]));
                this.columnLastLinkOn = ((global::System.Data.DataColumn)(base.Columns["LastLinkOn"]));
                this.columnLastSayOn = ((global::System.Data.DataColumn)(base.Columns["LastSayOn"]));
                this.columnLastSayContent = ((global::System.Data.DataColumn)(base.Columns["LastSayContent"]));
                this.columnIconURL = ((global::System.Data.DataColumn)(base.Columns["IconURL"]));
                this.columnApplyReason = ((global::System.Data.DataColumn)(base.Columns["ApplyReason"]));
                this.columnApplyCompanyName = ((global::System.Data.DataColumn)(base.Columns["ApplyCompanyName"]));
                this.columnApplyOn = ((global::System.Data.DataColumn)(base.Columns["ApplyOn"]));
                this.columnDownLinkWCs = ((global::System.Data.DataColumn)(base.Columns["DownLinkWCs"]));
                this.columnUpLinkWC = ((global::System.Data.DataColumn)(base.Columns["UpLinkWC"]));
                this.columnGroupUid = ((global::System.Data.DataColumn)(base.Columns["GroupUid"]));
                this.columnGroupOwnerWXId = ((global::System.Data.DataColumn)(base.Columns["GroupOwnerWXId"]));
                this.columnGroupOwnerRemark = ((global::System.Data.DataColumn)(base.Columns["GroupOwnerRemark"]));
                this.columnGroupOwnerNickName = ((global::System.Data.DataColumn)(base.Columns["GroupOwnerNickName"]));
                this.columnInviterNickName = ((global::System.Data.DataColumn)(base.Columns["InviterNickName"]));
                this.columnInviterRemark = ((global::System.Data.DataColumn)(base.Columns["InviterRemark"]));
                this.columnInviterWXId = ((global::System.Data.DataColumn)(base.Columns["InviterWXId"]));
                this.columnInviterUid = ((global::System.Data.DataColumn)(base.Columns["InviterUid"]));
                this.columnInvitedTips = ((global::System.Data.DataColumn)(base.Columns["InvitedTips"]));
                this.columnNicknameItems = ((global::System.Data.DataColumn)(base.Columns["NicknameItems"]));
                this.columnIsAdmin = ((global::System.Data.DataColumn)(base.Columns["IsAdmin"]));
                this.columnIsBlocked = ((global::System.Data.DataColumn)(base.Columns["IsBlocked"]));
                this.columnIsFriend = ((global::System.Data.DataColumn)(base.Columns["IsFriend"]));
                this.columnIsDelByOS = ((global::System.Data.DataColumn)(base.Columns["IsDelByOS"]));
                this.columnIsFriendChat = ((global::System.Data.DataColumn)(base.Columns["IsFriendChat"]));
            }
        }
    }
}
