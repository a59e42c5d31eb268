/*
 * Defines a typed DataSet whose nested CloudTaskRow row type offers static helpers. Two of them
 * fetch a column object from a CloudTaskDataTable, and the third tests whether a row's value in a
 * given column is null. Every helper takes plain objects and casts them, so a column returned by
 * GetOpenNameColumn or GetOperatorNameColumn can be passed, together with a row, to IsColumnNull.
 */
namespace WCClient.Code.DS {
    using System;
    
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSSessionCache")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DSSessionCache : global::System.Data.DataSet {
        
        public class CloudTaskRow : global::System.Data.DataRow {
            /// <summary>
            /// Code outside this assembly cannot call this constructor directly. Rows are built
            /// from a DataRowBuilder.
            /// </summary>
            internal CloudTaskRow(global::System.Data.DataRowBuilder rb) : base(rb) {
            }
            
            /// <summary>
            /// The argument must be a CloudTaskDataTable. Any other object makes the cast throw
            /// InvalidCastException.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetOpenNameColumn(object table) => ((DSSessionCache.CloudTaskDataTable)table).opennameColumn;
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetOperatorNameColumn(object table) => ((DSSessionCache.CloudTaskDataTable)table).operatornameColumn;
            /// <summary>
            /// Both casts run before IsNull is called, so a row that is not a DataRow or a column
            /// that is not a DataColumn throws InvalidCastException.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsColumnNull(object row, object column) => ((global::System.Data.DataRow)row).IsNull((global::System.Data.DataColumn)column);
        }
    }
}
