/*
 * Builds a spreadsheet export from a JSON reply and reports progress to a Chromium page in the
 * settings form by running scripts in it. ExportContext holds the reply's success flag and JSON,
 * and Execute either shows an error message or turns the JSON into data and group tables. It then
 * fills derived columns row by row, resolves operator and group names, and saves the rows through
 * NPOIHelper under display headings. Its static helpers each wrap one cast and one library call.
 * InteropHelpers2 offers similar one-line wrappers over CheckData, WinForms controls, string
 * concatenation and logging.
 */
using Chromium.Remote;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMessageObject : JSObject
    {
        private sealed partial class InteropHelpers2
        {
            /// <summary>
            /// Delegates to CheckData.Check_Bool, so the conversion rules for untyped values are
            /// that method's.
            /// </summary>
            internal static bool CheckBool(object value)
            {
                return CheckData.Check_Bool(value);
            }

            /// <summary>
            /// Casts to Control, so any argument that is not a Control throws InvalidCastException
            /// here.
            /// </summary>
            internal static bool IsControlHandleCreated(object control)
            {
                return ((Control)control).IsHandleCreated;
            }

            /// <summary>
            /// Reports Control.IsDisposed for the given object, which must be a Control.
            /// </summary>
            internal static bool IsControlDisposed(object control)
            {
                return ((Control)control).IsDisposed;
            }

            /// <summary>
            /// Control.BeginInvoke queues the delegate on the control's UI thread and returns at
            /// once with an IAsyncResult, without waiting for the delegate to run.
            /// </summary>
            internal static object BeginControlInvoke(object control, object method)
            {
                return ((Control)control).BeginInvoke((Delegate)method);
            }

            /// <summary>
            /// Both arguments must be strings or null; string.Concat treats a null as empty.
            /// </summary>
            internal static object ConcatStrings(object first, object second)
            {
                return string.Concat((string)first, (string)second);
            }

            /// <summary>
            /// Passes the message to LogHelper.Log unchanged.
            /// </summary>
            internal static void LogMessage(object message)
            {
                LogHelper.Log((string)message);
            }
        }

        private sealed partial class ExportContext
        {
            /// <summary>
            /// Read by Execute to choose between the error branch and the export branch, and
            /// overwritten there with the save result.
            /// </summary>
            public bool success;
            /// <summary>
            /// The reply payload; it may be null only on the failure path, since the export path
            /// reads fields from it without a check.
            /// </summary>
            public JObject jData;
            /// <summary>
            /// Gives Execute access to Helpers.Owner, whose settingForm hosts the page and whose
            /// BoundEventNames supply labels, and to Helpers.SaveDialog for the target path.
            /// </summary>
            public InteropHelpers2 Helpers;

            /// <summary>
            /// Uses the fields to report an error to the page, report an empty result, or write the
            /// file, in that order of checks.
            /// </summary>
            internal void Execute()
            {
                if (!success)
                {
                    // A null jData leaves type null, so the comparisons below cannot match it and
                    // the default message is kept.
                    string type = jData == null ? null : (string)CheckString(GetJsonValue(jData, GetStringById(25832)));
                    // The default message, replaced below only when type equals one of three
                    // resource strings; a type equal to the first one, for example, takes the
                    // message from GetAppValueTwo.
                    string message = (string)InvokeClosure.GetAppValueOne();
                    if (CompareStrings(type, GetStringById(423502)) == 0)
                    {
                        message = (string)InvokeClosure.GetAppValueTwo();
                    }
                    if (CompareStrings(type, GetStringById(137098)) == 0)
                    {
                        message = (string)InvokeClosure.GetAppValueThree();
                    }
                    if (CompareStrings(type, GetStringById(22664)) == 0)
                    {
                        message = (string)InvokeClosure.GetAppValueFour();
                    }
                    // The chosen message is wrapped between two resource fragments to form one
                    // script, and the method ends without touching the file.
                    ExecuteScript(GetChromium(Helpers.Owner.settingForm), ConcatThreeStrings(GetStringById(424188), message, GetStringById(7358)));
                    return;
                }

                // Both tables are deserialized from string fields of the JSON; the group table may
                // come back null and is checked before each use.
                DataTable dataTable = JsonConvert.DeserializeObject<DataTable>((string)CheckString(GetJsonValue(jData, GetStringById(25868))));
                DataTable groupTable = JsonConvert.DeserializeObject<DataTable>((string)CheckString(GetJsonValue(jData, GetStringById(148152))));
                ExecuteScript(GetChromium(Helpers.Owner.settingForm), ConcatThreeStrings(GetStringById(423828), GetAppInfo(), GetStringById(7358)));
                // The path is read from the save dialog here, before the empty check, but is used
                // only by the save call at the end.
                string fileName = (string)GetFileName(Helpers.SaveDialog);
                // An absent or empty data table runs the same first script as a finished save and
                // then a second script carrying the default value, and no file is written.
                if (dataTable == null || GetCount(GetRows(dataTable)) == 0)
                {
                    ExecuteScript(GetChromium(Helpers.Owner.settingForm), GetStringById(423878));
                    ExecuteScript(GetChromium(Helpers.Owner.settingForm), ConcatThreeStrings(GetStringById(135962), GetDefaultValue(), GetStringById(7358)));
                    return;
                }

                // DataColumnCollection.Add throws DuplicateNameException if the deserialized table
                // already has a column with one of these names; new cells start as DBNull.
                AddColumn(GetColumns(dataTable), GetStringById(423930));
                AddColumn(GetColumns(dataTable), GetStringById(26586));
                AddColumn(GetColumns(dataTable), GetStringById(423962));
                AddColumn(GetColumns(dataTable), GetStringById(423992));
                AddColumn(GetColumns(dataTable), GetStringById(424010));

                // Maps column names to the headings passed to PageSaveToXls; Dictionary.Add throws
                // if two ids resolve to the same text.
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add((string)GetStringById(422818), (string)GetStringById(424030));
                dictionary.Add((string)GetStringById(26586), (string)GetStringById(424042));
                dictionary.Add((string)GetStringById(423962), (string)GetStringById(424054));
                dictionary.Add((string)GetStringById(423930), (string)GetStringById(424066));
                dictionary.Add((string)GetStringById(424010), (string)GetStringById(424078));
                dictionary.Add((string)GetStringById(423992), (string)GetStringById(424094));
                dictionary.Add((string)GetStringById(902), (string)GetStringById(424106));

                // The row count is read again on each pass, but the loop changes only cells, so
                // for three rows it visits indexes 0, 1 and 2.
                for (int num = 0; num < GetCount(GetRows(dataTable)); num++)
                {
                    DataRow dataRow = (DataRow)GetRow(GetRows(dataTable), num);
                    string telephone = (string)SplitTelephone(CheckString(GetCellValue(dataRow, GetStringById(422818))));
                    SetCellValue(dataRow, GetStringById(422818), telephone);
                    // Joins two cells with a separator between them: cells "A" and "B" give "A",
                    // then the separator, then "B".
                    SetCellValue(dataRow, GetStringById(424010), ConcatThreeStrings(CheckString(GetCellValue(dataRow, GetStringById(424118))), GetStringById(81980), CheckString(GetCellValue(dataRow, GetStringById(424138)))));
                    // Writes the cell back in the form Check_String returns, so a raw database
                    // value is replaced by its string form.
                    SetCellValue(dataRow, GetStringById(902), CheckString(GetCellValue(dataRow, GetStringById(902))));
                    SetCellValue(dataRow, GetStringById(423962), CheckString(GetCellValue(dataRow, GetStringById(197590))));
                    // The integer in one cell is the key into BoundEventNames, and the label found
                    // there becomes the cell's value.
                    SetCellValue(dataRow, GetStringById(423930), Helpers.Owner.BoundEventNames[CheckInt(GetCellValue(dataRow, GetStringById(424154)))]);
                    // A date cell that converts to DateTime.MinValue clears the text written two
                    // lines above, so that value shows as an empty string.
                    if (AreDatesEqual(CheckDateTime(GetCellValue(dataRow, GetStringById(197590))), DateTime.MinValue))
                    {
                        SetCellValue(dataRow, GetStringById(423962), "");
                    }

                    // The first operator whose id equals the row's id supplies the name; with no
                    // match the name column stays DBNull.
                    foreach (SimpleOperatorItem operatorInfo in OperatorCacheManager.GetOperators())
                    {
                        if (CheckLong(GetCellValue(dataRow, GetStringById(193266))) == GetOperatorId(operatorInfo))
                        {
                            SetCellValue(dataRow, GetStringById(26586), GetOperatorName(operatorInfo));
                            break;
                        }
                    }

                    // Group names are looked up only when the group table has rows; otherwise that
                    // column stays DBNull for every row.
                    if (groupTable != null && GetCount(GetRows(groupTable)) > 0)
                    {
                        // This loop enumerates by hand and disposes the enumerator in finally if
                        // it is IDisposable, which is what a foreach would do.
                        IEnumerator enumerator = (IEnumerator)GetRowEnumerator(GetRows(groupTable));
                        try
                        {
                            while (MoveNextRow(enumerator))
                            {
                                DataRow groupRow = (DataRow)GetCurrent(enumerator);
                                // Ids on both sides go through Check_Long, and the first group row
                                // whose id equals the row's group id wins.
                                if (CheckLong(GetCellValue(groupRow, GetStringById(30548))) == CheckLong(GetCellValue(dataRow, GetStringById(424178))))
                                {
                                    SetCellValue(dataRow, GetStringById(423992), CheckString(GetCellValue(groupRow, GetStringById(95352))));
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            IDisposable disposable = enumerator as IDisposable;
                            if (disposable != null)
                            {
                                DisposeObject(disposable);
                            }
                        }
                    }
                }

                // The save result overwrites success. The first script runs either way; the page is
                // told the export finished, with the random key, only when the file was written.
                success = NPOIHelper.PageSaveToXls(fileName, dataTable, dictionary);
                ExecuteScript(GetChromium(Helpers.Owner.settingForm), GetStringById(423878));
                if (success)
                    ExecuteScript(GetChromium(Helpers.Owner.settingForm), ConcatThreeStrings(GetStringById(135962), GetRandomKey(), GetStringById(7358)));
            }

            /// <summary>
            /// Each text used as a JSON key, column name, heading or script fragment comes from the
            /// resource table by this integer id.
            /// </summary>
            internal static object GetStringById(int id)
            {
                return StringTable.ResourceLookup.GetString(id);
            }

            /// <summary>
            /// JObject's indexer returns null for a missing key, which CheckString then converts.
            /// </summary>
            internal static object GetJsonValue(object json, object key)
            {
                return ((JObject)json)[(string)key];
            }

            internal static object CheckString(object value)
            {
                return CheckData.Check_String(value);
            }

            internal static object GetChromium(object form)
            {
                return ((WinFormium)form).Chromium;
            }

            internal static object GetAppInfo()
            {
                return SessionServices.SessionProvider.GetAppInfo();
            }

            internal static object ConcatThreeStrings(object first, object second, object third)
            {
                return string.Concat((string)first, (string)second, (string)third);
            }

            /// <summary>
            /// Runs the script in the page; Execute ignores the bool result.
            /// </summary>
            internal static bool ExecuteScript(object browser, object script)
            {
                return ((BrowserCore)browser).ExecuteJavascript((string)script);
            }

            internal static object GetFileName(object dialog)
            {
                return ((FileDialog)dialog).FileName;
            }

            internal static object GetRows(object table)
            {
                return ((DataTable)table).Rows;
            }

            /// <summary>
            /// InternalDataCollectionBase is the base of DataRowCollection, so this counts rows for
            /// both tables.
            /// </summary>
            internal static int GetCount(object collection)
            {
                return ((InternalDataCollectionBase)collection).Count;
            }

            internal static object GetDefaultValue()
            {
                return SessionServices.SessionProvider.GetDefaultValue();
            }

            internal static object GetColumns(object table)
            {
                return ((DataTable)table).Columns;
            }

            internal static object AddColumn(object columns, object columnName)
            {
                return ((DataColumnCollection)columns).Add((string)columnName);
            }

            internal static object GetRow(object rows, int index)
            {
                return ((DataRowCollection)rows)[index];
            }

            internal static object GetCellValue(object row, object columnName)
            {
                return ((DataRow)row)[(string)columnName];
            }

            internal static object SplitTelephone(object telephone)
            {
                return StringHelper.PartTelphone((string)telephone);
            }

            internal static void SetCellValue(object row, object columnName, object value)
            {
                ((DataRow)row)[(string)columnName] = value;
            }

            internal static int CheckInt(object value)
            {
                return CheckData.Check_Int(value);
            }

            internal static DateTime CheckDateTime(object value)
            {
                return CheckData.Check_DateTime(value);
            }

            /// <summary>
            /// Exact equality, ticks included, as used for the MinValue test in Execute.
            /// </summary>
            internal static bool AreDatesEqual(DateTime first, DateTime second)
            {
                return first == second;
            }

            internal static long CheckLong(object value)
            {
                return CheckData.Check_Long(value);
            }

            internal static long GetOperatorId(object operatorItem)
            {
                return ((SimpleOperatorItem)operatorItem).operatorid;
            }

            internal static object GetOperatorName(object operatorItem)
            {
                return ((SimpleOperatorItem)operatorItem).operatorname;
            }

            internal static object GetRowEnumerator(object collection)
            {
                // Row enumeration for the group lookup; MoveNextRow and GetCurrent drive it and
                // DisposeObject ends it.
                return ((InternalDataCollectionBase)collection).GetEnumerator();
            }

            internal static object GetCurrent(object enumerator)
            {
                return ((IEnumerator)enumerator).Current;
            }

            internal static bool MoveNextRow(object enumerator)
            {
                return ((IEnumerator)enumerator).MoveNext();
            }

            internal static void DisposeObject(object disposable)
            {
                ((IDisposable)disposable).Dispose();
            }

            /// <summary>
            /// Supplies the value sent in the completion script, only after a successful save.
            /// </summary>
            internal static object GetRandomKey()
            {
                return AppSession.AppDataProvider.GetRandomKey();
            }
        }
    }
}
