namespace WCClient.Code.DS {
    using System;
    
    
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
            internal void InitVars() {
                this.talkrIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258754)]));
                this.statusColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(420278)]));
                this.unReadMsgCountColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(377956)]));
                this.isIgnoreMsgColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464282)]));
                this.modifiedColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(28194)]));
                this.localIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(55880)]));
                this.productCatColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(14202)]));
                this.bansCategoryIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464602)]));
                this.descColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(27650)]));
                this.bansCategoryDescColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464524)]));
                this.productGroupIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258154)]));
                this.productGroupDescColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(25608)]));
                this.productClsIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(14934)]));
                this.lastMsgBodyColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258128)]));
                this.outBoundDueDateColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(259032)]));
                this.conversationTimeColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203862)]));
                this.productClsDescColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(56030)]));
                this.productDescColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(8280)]));
                this.defProductDescColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258980)]));
                this.ridColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258738)]));
                this.conversationTimeLocalStringColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(59972)]));
                this.isToppedColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(116442)]));
                this.messageTypeColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203234)]));
                this.channelIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(23884)]));
                this.voxTypeColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(377990)]));
                this.blanPTelColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(63410)]));
                this.amountColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(378140)]));
                this.errReasonColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464328)]));
                this.reSegmentFlagColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(237676)]));
                this.complexGroupIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(56004)]));
                this.pOrderStatusColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203500)]));
                this.pOperateModeColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(259128)]));
                this.responsibleBankIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(24218)]));
                this.smsFinishAccountDueColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258722)]));
                this.voxRIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258838)]));
                this.PortalTech_OrganizationIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203140)]));
                this.cashColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464376)]));
                this.standardInterestRateColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203672)]));
                this.standingInstructionColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(14148)]));
                this.userNoColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(259070)]));
                this.extraField1Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(27672)]));
                this.extraField2Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(66030)]));
                this.extraField3Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(56012)]));
                this.extraField4Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203590)]));
                this.extraField5Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(378306)]));
                this.extraField6Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(67120)]));
                this.extraField7Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464310)]));
                this.extraField8Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258472)]));
                this.extraField9Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258280)]));
                this.extraField10Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(401820)]));
                this.extraField11Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(37440)]));
                this.extraField12Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203464)]));
                this.extraField13Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(24380)]));
                this.extraField14Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(259084)]));
                this.extraField15Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203528)]));
                this.extraField16Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464476)]));
                this.extraField17Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(14998)]));
                this.chanelBalanceColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203198)]));
                this.localStringTimeStampColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(9088)]));
                this.opResultColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464620)]));
                this.bsendFlagColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258174)]));
                this.isPayPwdIsDefaultColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258424)]));
                this.modifiedRIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(259096)]));
                this.chanelOwingColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203334)]));
                this.otherInfo_AddressColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258810)]));
                this.insertedColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464350)]));
                this.localRIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(378178)]));
                this.msgRIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203428)]));
                this.includingExpensesColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(43170)]));
                this.conversationSummaryColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258404)]));
                this.customerOnlineIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464546)]));
                this.simpleGroupIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258378)]));
                this.chanelIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(14478)]));
                this.smsCategoryMessageCountColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258080)]));
                this.otherCoreSysInfoColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(68318)]));
                this.curGrpStatusColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(24710)]));
                this.smsMessageBodyColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258348)]));
                this.allTokensColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(181198)]));
                this.interestCntllTypeColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203634)]));
                this.otherInfoColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203800)]));
                this.errCodeColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(56080)]));
                this.outboundProductCodeColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(56068)]));
                this.firstProdIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(378274)]));
                this.guestUIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(44030)]));
                this.cashFeeColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258524)]));
                this.imgUrlColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(25254)]));
                this.mediaTypeColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(14818)]));
                this.lastProdCatIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258448)]));
                this.bansCategoryColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258780)]));
                this.bansCategoryIndexColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(8346)]));
                this.insertionTimeColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(377924)]));
                this.advertID_AdvertClickLog_RIDColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258102)]));
                this.rejectionCommentColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(15194)]));
                this.stdDeductionColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203380)]));
                this.smsCategoryIndexColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(203286)]));
                this.unReadMsgColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(112496)]));
                this.otherInfo_TelColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464406)]));
                this.settlementAccountColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(66014)]));
                this.rejectionCodeColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(56048)]));
                this.extraField18Column = ((global::System.Data.DataColumn)(this.Columns[DecryptString(378114)]));
                this.vipLevelColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(14878)]));
                this.visitColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(258204)]));
                this.otherInfo_NameColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464568)]));
                this.otherInfo_EmailColumn = ((global::System.Data.DataColumn)(this.Columns[DecryptString(464440)]));
            }
        }
    }
}
#pragma warning restore 1591
