#pragma warning disable 1591
using System;
using System.Data.Common;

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
            private void InitClass() {
                this.columnMallID = new global::System.Data.DataColumn("MallID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMallID);
                this.columnBrand = new global::System.Data.DataColumn("Brand", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBrand);
                this.columnFloor = new global::System.Data.DataColumn("Floor", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFloor);
                this.columnLocation = new global::System.Data.DataColumn("Location", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocation);
                this.columnPID = new global::System.Data.DataColumn("PID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPID);
                this.columnPhone = new global::System.Data.DataColumn("Phone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPhone);
                this.columnUserID = new global::System.Data.DataColumn("UserID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserID);
                this.columnOptime = new global::System.Data.DataColumn("Optime", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOptime);
                this.columnOpHandle = new global::System.Data.DataColumn("OpHandle", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOpHandle);
                this.columnFavStatus = new global::System.Data.DataColumn("FavStatus", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFavStatus);
                this.columnCustomerLinkman = new global::System.Data.DataColumn("CustomerLinkman", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCustomerLinkman);
                this.columnCustomerLinkmanTel = new global::System.Data.DataColumn("CustomerLinkmanTel", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCustomerLinkmanTel);
                this.columnContact = new global::System.Data.DataColumn("Contact", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnContact);
                this.columnContactTel = new global::System.Data.DataColumn("ContactTel", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnContactTel);
                this.columnBrandClass = new global::System.Data.DataColumn("BrandClass", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBrandClass);
                this.columnBrType = new global::System.Data.DataColumn("BrType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBrType);
                this.columnIsArrived = new global::System.Data.DataColumn("IsArrived", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsArrived);
                this.columnAwareDay = new global::System.Data.DataColumn("AwareDay", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAwareDay);
                this.columnIntentArea = new global::System.Data.DataColumn("IntentArea", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIntentArea);
                this.columnInvestmentPeople = new global::System.Data.DataColumn("InvestmentPeople", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInvestmentPeople);
                this.columnSigningPeople = new global::System.Data.DataColumn("SigningPeople", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSigningPeople);
                this.columnReceptionPerson = new global::System.Data.DataColumn("ReceptionPerson", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReceptionPerson);
                this.columnShandler = new global::System.Data.DataColumn("Shandler", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnShandler);
                this.columnPrandler = new global::System.Data.DataColumn("Prandler", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPrandler);
                this.columnInvestigator = new global::System.Data.DataColumn("Investigator", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInvestigator);
                this.columnIfOpHandle = new global::System.Data.DataColumn("IfOpHandle", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIfOpHandle);
                this.columnAddress = new global::System.Data.DataColumn("Address", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAddress);
                this.columnAccuracy = new global::System.Data.DataColumn("Accuracy", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAccuracy);
                this.columnCategory = new global::System.Data.DataColumn("Category", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCategory);
                this.columnAskingRent = new global::System.Data.DataColumn("AskingRent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAskingRent);
                this.columnMinArea = new global::System.Data.DataColumn("MinArea", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMinArea);
                this.columnMaxArea = new global::System.Data.DataColumn("MaxArea", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMaxArea);
                this.columnMinPerhead = new global::System.Data.DataColumn("MinPerhead", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMinPerhead);
                this.columnMaxPerhead = new global::System.Data.DataColumn("MaxPerhead", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMaxPerhead);
                this.columnMaxStoreNumber = new global::System.Data.DataColumn("MaxStoreNumber", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMaxStoreNumber);
                this.columnMaxNumber = new global::System.Data.DataColumn("MaxNumber", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMaxNumber);
                this.columnMinNumber = new global::System.Data.DataColumn("MinNumber", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMinNumber);
                this.columnSigningEffect = new global::System.Data.DataColumn("SigningEffect", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSigningEffect);
                this.columnDelaySigning = new global::System.Data.DataColumn("DelaySigning", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDelaySigning);
                this.columnLaterTime = new global::System.Data.DataColumn("LaterTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLaterTime);
                this.columnInformationSource = new global::System.Data.DataColumn("InformationSource", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInformationSource);
                this.columnRemark = new global::System.Data.DataColumn("Remark", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRemark);
                this.columnArchivedTime = new global::System.Data.DataColumn("ArchivedTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnArchivedTime);
                this.columnContractSignTime = new global::System.Data.DataColumn("ContractSignTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnContractSignTime);
                this.columnDistrStore = new global::System.Data.DataColumn("DistrStore", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDistrStore);
                this.columnEquivalentBrand = new global::System.Data.DataColumn("EquivalentBrand", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEquivalentBrand);
                this.columnShops = new global::System.Data.DataColumn("Shops", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnShops);
                this.columnRegin = new global::System.Data.DataColumn("Regin", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRegin);
                this.columnSaleAreaStart = new global::System.Data.DataColumn("SaleAreaStart", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSaleAreaStart);
                this.columnSaleAreaEnd = new global::System.Data.DataColumn("SaleAreaEnd", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSaleAreaEnd);
                this.columnRuleType = new global::System.Data.DataColumn("RuleType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRuleType);
                this.columnChangeArea = new global::System.Data.DataColumn("ChangeArea", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChangeArea);
                this.columnSettleInWay = new global::System.Data.DataColumn("SettleInWay", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSettleInWay);
                this.columnStoreSignTime = new global::System.Data.DataColumn("StoreSignTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStoreSignTime);
                this.columnPriSignTime = new global::System.Data.DataColumn("PriSignTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPriSignTime);
                this.columnBusinessFormat = new global::System.Data.DataColumn("BusinessFormat", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBusinessFormat);
                this.columnIncreasingRent = new global::System.Data.DataColumn("IncreasingRent", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIncreasingRent);
                this.columnFloorone = new global::System.Data.DataColumn("Floorone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFloorone);
                this.columnFloortwo = new global::System.Data.DataColumn("Floortwo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFloortwo);
                this.columnTenantsName = new global::System.Data.DataColumn("TenantsName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTenantsName);
                this.columnSalerules = new global::System.Data.DataColumn("Salerules", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSalerules);
                this.columnChurnrate = new global::System.Data.DataColumn("Churnrate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChurnrate);
                this.columnCommoditytype = new global::System.Data.DataColumn("Commoditytype", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCommoditytype);
                this.columnCheckSafe = new global::System.Data.DataColumn("CheckSafe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCheckSafe);
                this.columnIncome = new global::System.Data.DataColumn("Income", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIncome);
                this.columnIncomeAmount = new global::System.Data.DataColumn("IncomeAmount", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIncomeAmount);
                this.columnIncomeRuing = new global::System.Data.DataColumn("IncomeRuing", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIncomeRuing);
                this.columnContractStartDate = new global::System.Data.DataColumn("ContractStartDate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnContractStartDate);
                this.columnContractEndDate = new global::System.Data.DataColumn("ContractEndDate", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnContractEndDate);
                this.columnSub_Bank_accounts = new global::System.Data.DataColumn("Sub_Bank_accounts", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSub_Bank_accounts);
                this.columnBank_accounts = new global::System.Data.DataColumn("Bank_accounts", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBank_accounts);
                this.columnBank_customers_name = new global::System.Data.DataColumn("Bank_customers_name", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBank_customers_name);
                this.columnYearRent = new global::System.Data.DataColumn("YearRent", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnYearRent);
                this.columnPracoption = new global::System.Data.DataColumn("Pracoption", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPracoption);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public CRMRow NewCRMRow() {
                return ((CRMRow)(this.NewRow()));
            }
        }
    }
}

#pragma warning restore 1591
