#pragma warning disable 1591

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
        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class CRMDataTable : global::System.Data.TypedTableBase<CRMRow> {
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            internal void InitVars() {
                this.columnID = base.Columns["ID"];
                this.columnCustomerName = base.Columns["CustomerName"];
                this.columnCreatorContractID = base.Columns["CreatorContractID"];
                this.columnOPContractID1 = base.Columns["OPContractID1"];
                this.columnOPContractID2 = base.Columns["OPContractID2"];
                this.columnOPContractID3 = base.Columns["OPContractID3"];
                this.columnEnterpriseName = base.Columns["EnterpriseName"];
                this.columnAddress = base.Columns["Address"];
                this.columnContactName1 = base.Columns["ContactName1"];
                this.columnContactName2 = base.Columns["ContactName2"];
                this.columnContactName3 = base.Columns["ContactName3"];
                this.columnMobileNumber1 = base.Columns["MobileNumber1"];
                this.columnMobileNumber2 = base.Columns["MobileNumber2"];
                this.columnMobileNumber3 = base.Columns["MobileNumber3"];
                this.columnTelNumber1 = base.Columns["TelNumber1"];
                this.columnTelNumber2 = base.Columns["TelNumber2"];
                this.columnTelNumber3 = base.Columns["TelNumber3"];
                this.columnFaxNo1 = base.Columns["FaxNo1"];
                this.columnFaxNo2 = base.Columns["FaxNo2"];
                this.columnFaxNo3 = base.Columns["FaxNo3"];
                this.columnEMail1 = base.Columns["EMail1"];
                this.columnEMail2 = base.Columns["EMail2"];
                this.columnEMail3 = base.Columns["EMail3"];
                this.columnBackupMail = base.Columns["BackupMail"];
                this.columnQQ1 = base.Columns["QQ1"];
                this.columnQQ2 = base.Columns["QQ2"];
                this.columnQQ3 = base.Columns["QQ3"];
                this.columnWechat1 = base.Columns["Wechat1"];
                this.columnWechat2 = base.Columns["Wechat2"];
                this.columnWechat3 = base.Columns["Wechat3"];
                this.columnOtherMessenger1 = base.Columns["OtherMessenger1"];
                this.columnOtherMessenger2 = base.Columns["OtherMessenger2"];
                this.columnOtherMessenger3 = base.Columns["OtherMessenger3"];
                this.columnContent = base.Columns["Content"];
                this.columnRemark = base.Columns["Remark"];
                this.columnDoorAppType = base.Columns["DoorAppType"];
                this.columnCreatorContractName = base.Columns["CreatorContractName"];
                this.columnOPContractName1 = base.Columns["OPContractName1"];
                this.columnOPContractName2 = base.Columns["OPContractName2"];
                this.columnOPContractName3 = base.Columns["OPContractName3"];
                this.columnCusttomerType = base.Columns["CusttomerType"];
                this.columnCusttomerSubType = base.Columns["CusttomerSubType"];
                this.columnCusttomerSubTypeName = base.Columns["CusttomerSubTypeName"];
                this.columnIndustry = base.Columns["Industry"];
                this.columnIndustryName = base.Columns["IndustryName"];
                this.columnCountry = base.Columns["Country"];
                this.columnLoginState = base.Columns["LoginState"];
                this.columnLoginTime = base.Columns["LoginTime"];
                this.columnIStore578OP1 = base.Columns["IStore578OP1"];
                this.columnIStore578OP2 = base.Columns["IStore578OP2"];
                this.columnIStore578OP3 = base.Columns["IStore578OP3"];
                this.columnSellWX = base.Columns["SellWX"];
                this.columnDistributorPrice = base.Columns["DistributorPrice"];
                this.columnLastConentTime = base.Columns["LastConentTime"];
                this.columnRecvMessageCount = base.Columns["RecvMessageCount"];
                this.columnSendMessageCount = base.Columns["SendMessageCount"];
                this.columnGroupCode1 = base.Columns["GroupCode1"];
                this.columnGroupCode2 = base.Columns["GroupCode2"];
                this.columnGroupCode3 = base.Columns["GroupCode3"];
                this.columnGroupName1 = base.Columns["GroupName1"];
                this.columnGroupName2 = base.Columns["GroupName2"];
                this.columnGroupName3 = base.Columns["GroupName3"];
                this.columnContractStatus = base.Columns["ContractStatus"];
                this.columnRelContractCount = base.Columns["RelContractCount"];
                this.columnCountryCode = base.Columns["CountryCode"];
                this.columnProvinceCode = base.Columns["ProvinceCode"];
                this.columnCityCode = base.Columns["CityCode"];
                this.columnAreaCode = base.Columns["AreaCode"];
                this.columnStreetCode = base.Columns["StreetCode"];
                this.columnSource = base.Columns["Source"];
            }
        }
    }
}

#pragma warning restore 1591
