/*
 * Exposes a set of native functions to the CRM page's JavaScript and carries out what they ask for
 * against the host form, local data, cached settings and the server. Each handler reads the first
 * call argument, usually a JSON string, and either calls the form directly or fills a small
 * context object and runs that object's work method on a thread-pool thread through
 * Action.BeginInvoke. The work method fetches or stores data, then passes a result context to
 * crmForm.BeginInvoke so the reply runs on the form's UI thread and reaches the page through
 * ExecuteJavascript. Result contexts reach the form through an Owner or Page chain back to this
 * instance. Every function name, JSON key, message and script fragment comes from the resource
 * table through GetText.
 */
using Chromium;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Forms;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
	public partial class JsCrmObject : JSObject
	{
		/// <summary>
		/// Registers each page-callable function under a name looked up by resource id and wires
		/// its Execute event to the matching handler. The form must be stored first, because every
		/// handler and background context reaches the browser and form through crmForm.
		/// </summary>
		internal JsCrmObject(frmCRM frm)
		{
			this.crmForm = frm;
			base.AddFunction(GetText(13656)).Execute += this.OnShowDevTools;
			base.AddFunction(GetText(117776)).Execute += this.OnSearch;
			base.AddFunction(GetText(117802)).Execute += this.OnPageChange;
			base.AddFunction(GetText(117826)).Execute += this.OnLoadHistory;
			base.AddFunction(GetText(117850)).Execute += this.OnLoadCustomer;
			base.AddFunction(GetText(117882)).Execute += this.OnGetData;
			base.AddFunction(GetText(117900)).Execute += this.OnSaveCardData;
			base.AddFunction(GetText(117922)).Execute += this.OnShowSearchForm;
			base.AddFunction(GetText(117944)).Execute += this.OnExportReport;
			base.AddFunction(GetText(117972)).Execute += this.OnDownload;
			base.AddFunction(GetText(31192)).Execute += this.OnPrepareAudio;
			base.AddFunction(GetText(50236)).Execute += this.OnOpenUrl;
			base.AddFunction(GetText(50262)).Execute += this.OnShowPicture;
		}

		/// <summary>
		/// Resolves a numeric id to text through the shared resource table. The file uses it for
		/// all literals, so a wrong id changes a function name, JSON key or script fragment without
		/// a compile error.
		/// </summary>
		private static string GetText(int id)
		{
			return StringTable.ResourceLookup.GetString(id);
		}

		private void OnShowPicture(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				// An empty argument list is ignored without logging. The argument is URL-decoded
				// before it is passed to the viewer.
				if (args.Arguments != null && args.Arguments.Length != 0)
				{
					string data = HttpUtility.UrlDecode(args.Arguments[0].ToString());
					frmPictureViewer.Instance.ShowPicture(data);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(117992) + ex.ToString());
			}
		}

		private void OnOpenUrl(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				// Only the first argument is used. After URL decoding, an empty string returns
				// without opening anything.
				if (args.Arguments != null && args.Arguments.Length != 0)
				{
					string text = args.Arguments[0].ToString();
					text = HttpUtility.UrlDecode(text);
					if (string.IsNullOrEmpty(text))
					{
						return;
					}
					CheckData.OpenBrowser(text);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(118044) + ex.ToString());
			}
		}

		private void OnPrepareAudio(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (args.Arguments != null && args.Arguments.Length != 0)
				{
					// The context carries the parsed request and a back reference to this object,
					// so the background encoder can reach the form when it finishes.
					JsCrmObject.AudioRecordContext context = new JsCrmObject.AudioRecordContext();
					context.Owner = this;
					context.data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
					// JSON text such as "null" deserializes to null, and that case stops here
					// before any work is queued.
					if (context.data == null)
					{
						return;
					}
					// The encode runs on a thread-pool thread so that downloading and transcoding
					// do not block the caller. Errors inside it are caught by EncodeAudio itself,
					// not by this try block.
					new Action(context.EncodeAudio).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(118096) + ex.ToString());
			}
		}

		private void OnDownload(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			if (args.Arguments == null || args.Arguments.Length == 0)
			{
				return;
			}
			// This parse runs outside the try below, so malformed JSON throws to the caller
			// instead of being logged.
			JObject jobject = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
			if (jobject == null)
			{
				return;
			}
			string text = CheckData.Check_String(jobject[GetText(50440)]);
			string filename = CheckData.Check_String(jobject[GetText(158)]);
			try
			{
				// A value that already starts with either of the two prefixes (case-insensitive)
				// is opened as it is. Any other value is treated as a file reference and wrapped
				// into a full download URL that carries the file name, account, session id and
				// operator id from Config.
				if (!text.StartsWith(GetText(24854), StringComparison.OrdinalIgnoreCase) && !text.StartsWith(GetText(9738), StringComparison.OrdinalIgnoreCase))
				{
					text = string.Concat(new object[]
					{
						Config.DownloadURL,
						GetText(24874),
						text,
						GetText(24928),
						filename,
						GetText(24940),
						Config.AccountID,
						GetText(24966),
						Config.SID,
						GetText(16674),
						Config.OperatorID
					});
				}
				CheckData.OpenBrowser(text);
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(118144) + ex.ToString());
			}
		}

		/// <summary>
		/// Returns the name of the first item whose dictid equals id. A null or empty list, an id
		/// of 0, or no match all give an empty string, so callers can write the result straight
		/// into a cell.
		/// </summary>
		private string GetDictionaryName(List<DictionaryItem> datas, long id)
		{
			JsCrmObject.DictionaryIdFilter filter = new JsCrmObject.DictionaryIdFilter();
			filter.Id = id;
			if (datas != null && datas.Count != 0 && filter.Id != 0L)
			{
				DictionaryItem dictionaryItem = datas.Find(new Predicate<DictionaryItem>(filter.MatchesId));
				if (dictionaryItem != null)
				{
					return dictionaryItem.name;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Turns a '|'-separated list of ids into a joined list of names, keeping first-seen order
		/// and dropping repeated names. For example, "3|5|3" where 3 maps to "A" and 5 to "B" gives
		/// "A", "B", "A"; the second "A" is skipped by the IndexOf check, so the output is "A" and
		/// "B" joined by the resource separator. Ids with no matching item are left out.
		/// </summary>
		private string GetDictionaryNames(List<DictionaryItem> datas, string ids)
		{
			if (datas == null || datas.Count == 0 || string.IsNullOrEmpty(ids))
			{
				return string.Empty;
			}
			// RemoveEmptyEntries means inputs such as "|3||" yield just "3", and a string of only
			// separators yields an empty array.
			string[] array = ids.Split(new char[]
			{
				'|'
			}, StringSplitOptions.RemoveEmptyEntries);
			if (array == null || array.Length == 0)
			{
				return string.Empty;
			}
			List<string> list = new List<string>();
			string[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				JsCrmObject.DictionaryTagFilter filter = new JsCrmObject.DictionaryTagFilter();
				filter.Tag = array2[i];
				DictionaryItem dictionaryItem = datas.Find(new Predicate<DictionaryItem>(filter.MatchesTag));
				if (dictionaryItem != null && list.IndexOf(dictionaryItem.name) == -1)
				{
					list.Add(dictionaryItem.name);
				}
			}
			return string.Join(GetText(444), list);
		}

		private void OnExportReport(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				JsCrmObject.ExportContext context = new JsCrmObject.ExportContext();
				context.Page = this;
				// Exporting needs the Bit7 operator permission. Without it, the page gets a denied
				// message and no dialog opens.
				if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit7))
				{
					this.crmForm.Chromium.ExecuteJavascript(GetText(118190) + (string)DialogProvider.AccountService.GetPermissionDeniedText() + GetText(7358));
					return;
				}
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = (string)DialogProvider.AccountService.GetExportFilter();
				// The suggested file name is the configured export name plus an extension suffix
				// from the resource table.
				saveFileDialog.FileName = (string)ConfigStore.ConfigAccess.GetExportFileName() + GetText(35810);
				if (saveFileDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				context.filename = saveFileDialog.FileName;
				// The form's current query and sort order are copied now, so changes made on the
				// page while the export runs in the background do not affect it.
				context.sql = this.crmForm.sql;
				context.order = this.crmForm.order;
				new Action(context.ExportToXls).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(118234) + ex.ToString());
			}
		}

		private void OnShowSearchForm(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				JObject jobject = new JObject();
				// The cache key is the resource text with the digit 2 appended by string
				// concatenation. The same list under the same key is also sent by LoadHistory.
				List<DictionaryItem> list = SettingCacheManager.GetCacheList<DictionaryItem>(GetText(7942) + 2, "");
				// A missing cache list is sent to the edit form as a JSON null rather than being
				// left out, so the key is always present.
				jobject.Add(GetText(27444), (list == null) ? null : JToken.FromObject(list));
				jobject.Add(GetText(10184), Config.CustomerFieldsName);
				jobject.Add(GetText(12352), Config.CustomerVisibleFields);
				frmEditForm frmEditForm = new frmEditForm(AppContextProvider.RuntimeHelper.GetEditFormUrl(), GetText(118288), 680, 620);
				frmEditForm.JSource = jobject;
				// The edit form is modal over the CRM form. Anything other than OK cancels the
				// search.
				if (frmEditForm.ShowDialog(this.crmForm) != DialogResult.OK)
				{
					return;
				}
				JsCrmObject.SearchContext context = new JsCrmObject.SearchContext();
				context.Page = this;
				context.result = frmEditForm.JResult;
				// An OK with no filled fields is treated as nothing to search.
				if (context.result == null || context.result.Count == 0)
				{
					return;
				}
				new Action(context.RunSearch).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(118396) + ex.ToString());
			}
		}

		private void OnSaveCardData(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (args.Arguments != null && args.Arguments.Length != 0)
				{
					JsCrmObject.CardDataContext context = new JsCrmObject.CardDataContext();
					context.Page = this;
					// The argument is expected to be a JSON array of customer ids. An empty array
					// or null stops before the confirmation prompt.
					context.data = JsonConvert.DeserializeObject<JArray>(args.Arguments[0].ToString());
					if (context.data == null || context.data.Count == 0)
					{
						return;
					}
					// The user must confirm in a modal box before the server update is queued.
					// Declining leaves the page untouched.
					DialogResult dialogResult = new frmConfirmBox((string)DialogProvider.AccountService.GetConfirmTitle(), AppContextProvider.RuntimeHelper.GetConfirmMessage(), 180, 400).ShowDialog(this.crmForm);
					if (dialogResult != DialogResult.OK)
					{
						return;
					}
					new Action(context.SaveCardData).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(118444) + ex.ToString());
			}
		}

		private void OnGetData(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (args.Arguments != null && args.Arguments.Length != 0)
				{
					JObject jobject = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
					if (jobject != null)
					{
						// Parsing happens here, and the form does the rest synchronously on the
						// calling thread.
						this.crmForm.GetData(jobject);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(118492) + ex.ToString());
			}
		}

		private void OnLoadCustomer(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (args.Arguments != null && args.Arguments.Length != 0)
				{
					JsCrmObject.CustomerDataContext context = new JsCrmObject.CustomerDataContext();
					context.Owner = this;
					context.data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
					if (context.data == null)
					{
						return;
					}
					// The customer id is read before the background work starts and is passed
					// separately from the full request object.
					context.customid = CheckData.Check_String(context.data[GetText(24662)]);
					new Action(context.LoadCustomer).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(118536) + ex.ToString());
			}
		}

		private void OnLoadHistory(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (args.Arguments != null && args.Arguments.Length != 0)
				{
					JsCrmObject.HistoryContext context = new JsCrmObject.HistoryContext();
					context.Page = this;
					// The argument is converted straight to a string without JSON parsing. An
					// empty id is ignored, which guarantees that LoadHistory sees a non-empty
					// customid.
					context.customid = CheckData.Check_String(args.Arguments[0]);
					if (string.IsNullOrEmpty(context.customid))
					{
						return;
					}
					new Action(context.LoadHistory).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(118594) + ex.ToString());
			}
		}

		private void OnSearch(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (args.Arguments != null && args.Arguments.Length != 0)
				{
					JObject jobject = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
					if (jobject == null)
					{
						return;
					}
					this.crmForm.BeginSearch(jobject);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(118644) + ex.ToString());
			}
		}

		private void OnPageChange(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (args.Arguments != null && args.Arguments.Length != 0)
				{
					// The first argument is read as an integer page index and handed to the form.
					this.crmForm.PageChange(args.Arguments[0].IntValue);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetText(118696) + ex.ToString());
			}
		}

		private void OnShowDevTools(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			// Passes no explicit window handle, leaving the form to choose where the tools appear.
			this.crmForm.ShowDevTools(default(IntPtr?));
		}

		/// <summary>
		/// Holds one audio request from the page and does the download and transcode for it on a
		/// background thread. The data object is updated in place, and the same object is
		/// serialized back to the page.
		/// </summary>
		private sealed class AudioRecordContext
		{
			/// <summary>
			/// Output is cached under Config.CacheVoiceDir as name plus the encoded extension, so a
			/// second request for the same name skips the download and the encode. Only URLs whose
			/// extension equals the resource value are converted. All others are returned to the
			/// page unchanged in the result field.
			/// </summary>
			internal void EncodeAudio()
			{
				try
				{
					JsCrmObject.EncodeResultContext result = new JsCrmObject.EncodeResultContext();
					result.AudioContext = this;
					result.success = false;
					string name = string.Empty;
					string encodedPath = string.Empty;
					name = CheckData.Check_String(this.data[GetText(95594)]);
					string url = CheckData.Check_String(this.data[GetText(24230)]);
					encodedPath = Path.Combine(Config.CacheVoiceDir, name + GetText(150786));
					// Path.GetExtension includes the leading dot and == is case-sensitive, so a
					// URL with an upper-case extension takes the pass-through branch.
					if (Path.GetExtension(url) == GetText(413574))
					{
						if (!File.Exists(encodedPath))
						{
							string sourcePath = Path.Combine(Config.CacheVoiceDir, name + GetText(413574));
							// An existing source file is reused. Otherwise it is downloaded to the
							// cache path. A failed download logs and returns without posting
							// anything to the page.
							if (!File.Exists(sourcePath) && !DownLoadFile.DownloadFile(sourcePath, url))
							{
								LogHelper.Log(GetText(418222));
								return;
							}
							VAEncoder encoder = new VAEncoder();
							encoder.FFmpegPath = GetText(413658);
							VAFile file = new VAFile(sourcePath);
							// Transcodes the cached source to 128 kbps MP3 at encodedPath. An
							// unsuccessful result logs and returns, leaving no reply for the page.
							if (!encoder.EncodeVA(file, QuickAudioEncodingCommands.MP3128Kbps, encodedPath).Success)
							{
								LogHelper.Log(GetText(418288));
								return;
							}
						}
						// The page receives a prefixed path to the encoded file rather than the
						// original URL.
						this.data[GetText(406254)] = GetText(13908) + name + GetText(150786);
					}
					else
					{
						this.data[GetText(406254)] = url;
					}
					result.success = true;
					// The reply is marshalled to the form's UI thread, because ExecuteJavascript
					// is called from SendEncodeResult.
					this.Owner.crmForm.BeginInvoke(new Action(result.SendEncodeResult));
				}
				catch (Exception ex)
				{
					LogHelper.Log(GetText(118096) + ex.ToString());
				}
			}

			public JObject data;

			public JsCrmObject Owner;
		}

		private sealed class EncodeResultContext
		{
			/// <summary>
			/// Runs on the UI thread. On success it sends the updated request object back as
			/// compact JSON wrapped in the resource script fragments. Otherwise it shows a
			/// localized message.
			/// </summary>
			internal void SendEncodeResult()
			{
				if (!this.success)
				{
					this.AudioContext.Owner.crmForm.Chromium.ExecuteJavascript(GetText(418404) + Localization.StringResources.LocalizedText26() + GetText(7358));
					return;
				}
				this.AudioContext.Owner.crmForm.Chromium.ExecuteJavascript(GetText(418358) + JsonConvert.SerializeObject(this.AudioContext.data, Formatting.None) + GetText(413792));
			}

			public bool success;

			public JsCrmObject.AudioRecordContext AudioContext;
		}

		/// <summary>
		/// Supplies the predicate for List.Find, matching items by a fixed numeric id.
		/// </summary>
		private sealed class DictionaryIdFilter
		{
			internal bool MatchesId(DictionaryItem item)
			{
				return item.dictid == this.Id;
			}

			public long Id;
		}

		/// <summary>
		/// Supplies the predicate for List.Find, matching items by an id held as text. Tag is
		/// converted with Check_Long on every comparison.
		/// </summary>
		private sealed class DictionaryTagFilter
		{
			internal bool MatchesTag(DictionaryItem item)
			{
				return item.dictid == CheckData.Check_Long(this.Tag);
			}

			public string Tag;
		}

		private sealed class ExportContext
		{
			/// <summary>
			/// Loads the rows for the captured query and order, adds three text columns that
			/// resolve tag ids, a group id and a numeric status to display names, builds a map from
			/// column keys to header captions, and writes the workbook. The success flag and the
			/// table are both passed to SendExportResult, which picks the message from them.
			/// </summary>
			internal void ExportToXls()
			{
				try
				{
					JsCrmObject.ExportResultContext result = new JsCrmObject.ExportResultContext();
					result.Owner = this;
					result.success = false;
					result.data = null;
					result.data = new CRMData().GetData(this.sql, this.order);
					if (result.data != null && result.data.Rows.Count > 0)
					{
						// The three derived columns are added only when rows exist, so an empty
						// result never gets them.
						result.data.Columns.Add(GetText(418452), typeof(string));
						result.data.Columns.Add(GetText(418470), typeof(string));
						result.data.Columns.Add(GetText(418490), typeof(string));
						// The group and tag list is read once per export and reused for every row.
						List<DictionaryItem> groupTagList = new DictionaryData().GetGroupTagList();
						int num = 0;
						foreach (object obj in result.data.Rows)
						{
							DataRow dataRow = (DataRow)obj;
							dataRow[GetText(418470)] = this.Page.GetDictionaryName(groupTagList, CheckData.Check_Long(dataRow[GetText(41170)]));
							dataRow[GetText(418452)] = this.Page.GetDictionaryNames(groupTagList, CheckData.Check_String(dataRow[GetText(61118)]));
							// Status mapping: 1 and 2 get their own resource labels. 0 and any
							// other value, for example 7, give an empty cell.
							num = CheckData.Check_Int(dataRow[GetText(60918)]);
							object value;
							switch (num)
							{
							case 0:
								value = "";
								break;
							case 1:
								value = GetText(418512);
								break;
							case 2:
								value = GetText(418506);
								break;
							default:
								value = "";
								break;
							}
							dataRow[GetText(418490)] = value;
						}
					}
					// Header captions: for fields the customer can rename,
					// Config.GetCustomerFieldName wins when it is not empty, and otherwise the
					// resource default is used. Dictionary.Add throws on a repeated key, which the
					// catch logs, and then no reply is sent.
					Dictionary<string, string> dictionary = new Dictionary<string, string>();
					string text = Config.GetCustomerFieldName(GetText(158));
					dictionary.Add(GetText(158), string.IsNullOrEmpty(text) ? GetText(418518) : text);
					text = Config.GetCustomerFieldName(GetText(60928));
					dictionary.Add(GetText(60928), string.IsNullOrEmpty(text) ? GetText(418526) : text);
					text = Config.GetCustomerFieldName(GetText(60994));
					dictionary.Add(GetText(60994), string.IsNullOrEmpty(text) ? GetText(418534) : text);
					dictionary.Add(GetText(418470), GetText(112976));
					dictionary.Add(GetText(418452), GetText(112994));
					dictionary.Add(GetText(418490), GetText(193166));
					dictionary.Add(GetText(60908), GetText(418542));
					text = Config.GetCustomerFieldName(GetText(60938));
					dictionary.Add(GetText(60938), string.IsNullOrEmpty(text) ? GetText(418550) : text);
					text = Config.GetCustomerFieldName(GetText(60946));
					dictionary.Add(GetText(60946), string.IsNullOrEmpty(text) ? GetText(418558) : text);
					text = Config.GetCustomerFieldName(GetText(60962));
					dictionary.Add(GetText(60962), string.IsNullOrEmpty(text) ? GetText(418566) : text);
					text = Config.GetCustomerFieldName(GetText(60976));
					dictionary.Add(GetText(60976), string.IsNullOrEmpty(text) ? GetText(418574) : text);
					dictionary.Add(GetText(61008), GetText(418582));
					text = Config.GetCustomerFieldName(GetText(61130));
					dictionary.Add(GetText(61130), string.IsNullOrEmpty(text) ? GetText(93570) : text);
					dictionary.Add(GetText(61086), GetText(193182));
					dictionary.Add(GetText(61106), GetText(193190));
					text = Config.GetCustomerFieldName(GetText(197688));
					dictionary.Add(GetText(197688), string.IsNullOrEmpty(text) ? GetText(418590) : text);
					text = Config.GetCustomerFieldName(GetText(197704));
					dictionary.Add(GetText(197704), string.IsNullOrEmpty(text) ? GetText(418602) : text);
					text = Config.GetCustomerFieldName(GetText(197720));
					dictionary.Add(GetText(197720), string.IsNullOrEmpty(text) ? GetText(418614) : text);
					text = Config.GetCustomerFieldName(GetText(197736));
					dictionary.Add(GetText(197736), string.IsNullOrEmpty(text) ? GetText(418626) : text);
					text = Config.GetCustomerFieldName(GetText(197752));
					dictionary.Add(GetText(197752), string.IsNullOrEmpty(text) ? GetText(418638) : text);
					text = Config.GetCustomerFieldName(GetText(197768));
					dictionary.Add(GetText(197768), string.IsNullOrEmpty(text) ? GetText(418650) : text);
					dictionary.Add(GetText(197590), GetText(418662));
					dictionary.Add(GetText(197614), GetText(418674));
					// Called even when data is null or empty. The success flag reflects only the
					// file write, and the empty case is reported separately.
					result.success = NPOIHelper.PageSaveToXls(this.filename, result.data, dictionary);
					// BeginInvoke needs a live window handle. If the form was closed while the
					// export ran, the result is dropped silently.
					if (!this.Page.crmForm.IsHandleCreated || this.Page.crmForm.IsDisposed)
					{
						return;
					}
					this.Page.crmForm.BeginInvoke(new Action(result.SendExportResult));
				}
				catch (Exception ex)
				{
					LogHelper.Log(GetText(118234) + ex.ToString());
				}
			}

			public string sql;

			public string order;

			public string filename;

			public JsCrmObject Page;
		}

		private sealed class ExportResultContext
		{
			/// <summary>
			/// Order matters: a failed write is reported first, then an empty export as a no-data
			/// notice, and only then success.
			/// </summary>
			internal void SendExportResult()
			{
				if (!this.success)
				{
					this.Owner.Page.crmForm.Chromium.ExecuteJavascript(GetText(118190) + AppContextProvider.RuntimeHelper.GetExportFailedText() + GetText(7358));
					return;
				}
				if (this.data == null || this.data.Rows.Count == 0)
				{
					this.Owner.Page.crmForm.Chromium.ExecuteJavascript(GetText(418404) + AppContextProvider.RuntimeHelper.GetNoDataText() + GetText(7358));
					return;
				}
				this.Owner.Page.crmForm.Chromium.ExecuteJavascript(GetText(418404) + AppContextProvider.RuntimeHelper.GetExportSuccessText() + GetText(7358));
			}

			public bool success;

			public DataTable data;

			public JsCrmObject.ExportContext Owner;
		}

		private sealed class SearchContext
		{
			internal void RunSearch()
			{
				try
				{
					JsCrmObject.SearchResultContext context = new JsCrmObject.SearchResultContext();
					context.Owner = this;
					Dictionary<string, string> param = new Dictionary<string, string>();
					// Each field from the edit form becomes a request parameter, with the value
					// sent as its JSON string form.
					foreach (JProperty property in this.result.Properties())
					{
						param.Add(property.Name, property.Value.ToString());
					}
					// Appending the current tick count makes each request URL unique.
					string url = string.Concat(new object[]
					{
						Config.ServerURL,
						GetText(68532),
						Config.AccountID,
						GetText(9726),
						DateTime.Now.Ticks
					});
					string response = RequestCommon.HttpGetData(url, GetText(158636), param);
					context.success = false;
					JObject jobject = null;
					context.visitor = null;
					// A response equal to the resource sentinel counts as failure without parsing.
					// Any other text must be a JSON object whose flag field is false for the call
					// to succeed.
					if (string.Compare(GetText(25788), response) != 0)
					{
						jobject = JsonConvert.DeserializeObject(response) as JObject;
						if (!CheckData.Check_Bool(jobject[GetText(25814)]))
						{
							context.success = true;
							// The returned record is saved locally before the UI is told, so the
							// local copy already matches when the page is updated.
							context.visitor = JsonConvert.DeserializeObject<CustomItem>(jobject[GetText(25868)].ToString());
							if (context.visitor != null)
							{
								CRMData crmData = new CRMData();
								crmData.UpdateCustomItem(context.visitor);
							}
						}
					}
					if (!this.Page.crmForm.IsHandleCreated || this.Page.crmForm.IsDisposed)
					{
						return;
					}
					this.Page.crmForm.BeginInvoke(new Action(context.SendSearchResult));
				}
				catch (Exception ex)
				{
					LogHelper.Log(GetText(118396) + ex.ToString());
				}
			}

			public JObject result;

			public JsCrmObject Page;
		}

		private sealed class SearchResultContext
		{
			internal void SendSearchResult()
			{
				// Success needs both a parsed reply and a record. The record is pushed to the card
				// view, sent to the page as JSON, and then a save-success message is shown.
				if (this.success && this.visitor != null)
				{
					CustomDataAccess.PushCardData(this.visitor);
					this.Owner.Page.crmForm.Chromium.ExecuteJavascript(GetText(418686) + JsonConvert.SerializeObject(this.visitor, Formatting.None) + GetText(500));
					this.Owner.Page.crmForm.Chromium.ExecuteJavascript(GetText(418404) + (string)ConfigStore.ConfigAccess.GetSaveSuccessText() + GetText(7358));
					return;
				}
				string message = AppContextProvider.RuntimeHelper.GetSaveFailedText();
				this.Owner.Page.crmForm.Chromium.ExecuteJavascript(GetText(118190) + message + GetText(7358));
			}

			public bool success;

			public CustomItem visitor;

			public JsCrmObject.SearchContext Owner;
		}

		private sealed class CardDataContext
		{
			internal void SaveCardData()
			{
				try
				{
					JsCrmObject.CardDataResultContext context = new JsCrmObject.CardDataResultContext();
					context.Owner = this;
					Dictionary<string, string> param = new Dictionary<string, string>();
					// The whole id array is sent as one compact JSON parameter.
					param.Add(GetText(9636), JsonConvert.SerializeObject(this.data, Formatting.None));
					string url = string.Concat(new object[]
					{
						Config.ServerURL,
						GetText(68532),
						Config.AccountID,
						GetText(9726),
						DateTime.Now.Ticks
					});
					string response = RequestCommon.HttpGetData(url, GetText(158686), param);
					context.success = false;
					JObject jobject = null;
					if (string.Compare(GetText(25788), response) != 0)
					{
						jobject = JsonConvert.DeserializeObject(response) as JObject;
						if (!CheckData.Check_Bool(jobject[GetText(25814)]))
						{
							context.success = true;
							CRMData crmData = new CRMData();
							Dictionary<string, object> columns = new Dictionary<string, object>();
							// After the server accepts the change, each id's local row gets one
							// column set to 1 and another set to the current operator id.
							columns.Add(GetText(197674), 1);
							columns.Add(GetText(197638), Config.OperatorID);
							foreach (JToken jtoken in this.data)
							{
								// Each array element must be a scalar. An object or array element
								// fails the cast, and the catch then logs the error and no reply
								// is sent.
								JValue jvalue = (JValue)jtoken;
								crmData.UpdateCustomColumns(jvalue.ToString(), columns);
							}
						}
					}
					if (!this.Page.crmForm.IsHandleCreated || this.Page.crmForm.IsDisposed)
					{
						return;
					}
					this.Page.crmForm.BeginInvoke(new Action(context.SendCardResult));
				}
				catch (Exception ex)
				{
					LogHelper.Log(GetText(118444) + ex.ToString());
				}
			}

			public JArray data;

			public JsCrmObject Page;
		}

		private sealed class CardDataResultContext
		{
			internal void SendCardResult()
			{
				if (!this.success)
				{
					string message = AppContextProvider.RuntimeHelper.GetSaveFailedText();
					this.Owner.Page.crmForm.Chromium.ExecuteJavascript(GetText(118190) + message + GetText(7358));
					return;
				}
				// On success the original id array is echoed back to the page, so it can update
				// the affected cards before the update-success message appears.
				this.Owner.Page.crmForm.Chromium.ExecuteJavascript(GetText(418724) + JsonConvert.SerializeObject(this.Owner.data, Formatting.None) + GetText(500));
				this.Owner.Page.crmForm.Chromium.ExecuteJavascript(GetText(418404) + (string)ConfigStore.ConfigAccess.GetUpdateSuccessText() + GetText(7358));
			}

			public bool success;

			public JsCrmObject.CardDataContext Owner;
		}

		private sealed class CustomerDataContext
		{
			internal void LoadCustomer()
			{
				try
				{
					JsCrmObject.CustomerResultContext context = new JsCrmObject.CustomerResultContext();
					context.Owner = this;
					// One value is URL-decoded here and re-encoded for the request parameter, so
					// the server always receives a single level of encoding whatever the page
					// sent.
					string value = CheckData.Check_String(this.data[GetText(24682)]);
					string text = HttpUtility.UrlDecode(CheckData.Check_String(this.data[GetText(24698)]));
					string extra = string.Empty;
					long extraId = 0L;
					// The optional pair is read only when its first key is present, and it is sent
					// only when that value is non-empty. Its numeric partner defaults to 0.
					if (this.data[GetText(24712)] != null)
					{
						extra = CheckData.Check_String(this.data[GetText(24712)]);
						extraId = CheckData.Check_Long(this.data[GetText(24728)]);
					}
					Dictionary<string, string> param = new Dictionary<string, string>();
					param.Add(GetText(24662), this.customid);
					param.Add(GetText(24682), value);
					param.Add(GetText(24698), HttpUtility.UrlEncode(text));
					if (!string.IsNullOrEmpty(extra))
					{
						param.Add(GetText(24712), extra);
						param.Add(GetText(24728), extraId.ToString());
					}
					string url = string.Concat(new object[]
					{
						Config.ServerURL,
						GetText(68532),
						Config.AccountID,
						GetText(9726),
						DateTime.Now.Ticks
					});
					string response = RequestCommon.HttpGetData(url, GetText(418762), param);
					context.success = false;
					JObject jobject = null;
					context.visitor = null;
					if (string.Compare(GetText(25788), response) != 0)
					{
						jobject = JsonConvert.DeserializeObject(response) as JObject;
						if (!CheckData.Check_Bool(jobject[GetText(25814)]))
						{
							context.success = true;
							// The reply nests the customer payload as a JSON string, which is
							// parsed a second time. This instance's data and customid are replaced
							// with the server's values before the record is saved locally.
							if (jobject[GetText(25868)][GetText(24230)] != null)
							{
								string json = jobject[GetText(25868)][GetText(24230)].ToString();
								this.data = JsonConvert.DeserializeObject<JObject>(json);
								if (this.data != null)
								{
									this.customid = CheckData.Check_String(this.data[GetText(24662)]);
									context.visitor = JsonConvert.DeserializeObject<CustomItem>(this.data[GetText(23564)].ToString());
									if (context.visitor != null)
									{
										CRMData crmData = new CRMData();
										crmData.UpdateCustomItem(context.visitor);
									}
								}
							}
						}
					}
					if (!this.Owner.crmForm.IsHandleCreated || this.Owner.crmForm.IsDisposed)
					{
						return;
					}
					this.Owner.crmForm.BeginInvoke(new Action(context.SendCustomerResult));
				}
				catch (Exception ex)
				{
					LogHelper.Log(GetText(118536) + ex.ToString());
				}
			}

			public JObject data;

			public string customid;

			public JsCrmObject Owner;
		}

		private sealed class CustomerResultContext
		{
			internal void SendCustomerResult()
			{
				// A missing record after a successful call still counts as success. In that case
				// only the load-success message is shown and no card data is pushed.
				if (!this.success)
				{
					this.Owner.Owner.crmForm.Chromium.ExecuteJavascript(GetText(118190) + (string)ConfigStore.ConfigAccess.GetLoadFailedText() + GetText(7358));
					return;
				}
				if (this.visitor != null)
				{
					CustomDataAccess.PushCardData(this.visitor);
				}
				this.Owner.Owner.crmForm.Chromium.ExecuteJavascript(GetText(418404) + SessionServices.SessionProvider.GetLoadSuccessText() + GetText(7358));
			}

			public bool success;

			public CustomItem visitor;

			public JsCrmObject.CustomerDataContext Owner;
		}

		private sealed class HistoryContext
		{
			internal void LoadHistory()
			{
				try
				{
					JsCrmObject.HistoryResultContext context = new JsCrmObject.HistoryResultContext();
					context.Owner = this;
					CRMData crmData = new CRMData();
					// The lookup condition is built by joining the resource prefix, the raw id and
					// the resource suffix. An unknown customer returns here without any reply to
					// the page.
					CustomItem customItem = crmData.GetCustomItem(GetText(27466) + this.customid + GetText(382), true);
					if (customItem == null)
					{
						return;
					}
					string id = this.customid;
					context.data = new JObject();
					Dictionary<TmpSessionItem, List<TmpMessageItem>> records = null;
					JArray array = null;
					// OnLoadHistory already rejects empty ids, so this check only matters if
					// LoadHistory is reached some other way.
					if (!string.IsNullOrEmpty(id))
					{
						records = HistoryData.GetHistoryRecord(id, 0L, 0L);
						if (records != null && records.Count > 0)
						{
							array = new JArray();
							// Each session becomes one object holding the session and its message
							// list. Dictionary enumeration order decides the array order.
							foreach (KeyValuePair<TmpSessionItem, List<TmpMessageItem>> pair in records)
							{
								JObject item = new JObject();
								item.Add(GetText(50928), JToken.FromObject(pair.Key));
								item.Add(GetText(27368), JToken.FromObject(pair.Value));
								array.Add(item);
							}
						}
					}
					// With no history, the key is still added with a null value, so the page
					// always receives the same set of keys.
					context.data.Add(GetText(1962), array);
					// Dictionary lists are read from the settings cache under the resource key
					// with 1 or 2 appended. A missing list is sent as null.
					List<DictionaryItem> list = SettingCacheManager.GetCacheList<DictionaryItem>(GetText(7942) + 1, "");
					context.data.Add(GetText(27426), (list == null) ? null : JToken.FromObject(list));
					List<DictionaryItem> list2 = SettingCacheManager.GetCacheList<DictionaryItem>(GetText(7942) + 2, "");
					context.data.Add(GetText(27444), (list2 == null) ? null : JToken.FromObject(list2));
					context.data.Add(GetText(27490), JToken.FromObject(customItem));
					if (!this.Page.crmForm.IsHandleCreated || this.Page.crmForm.IsDisposed)
					{
						return;
					}
					this.Page.crmForm.BeginInvoke(new Action(context.SendHistoryResult));
				}
				catch (Exception ex)
				{
					LogHelper.Log(GetText(118594) + ex.ToString());
				}
			}

			public string customid;

			public JsCrmObject Page;
		}

		private sealed class HistoryResultContext
		{
			internal void SendHistoryResult()
			{
				// Serializes with the shared date converter so that session and message times
				// reach the page in the format its script expects.
				this.Owner.Page.crmForm.Chromium.ExecuteJavascript(GetText(418788) + JsonConvert.SerializeObject(this.data, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + GetText(500));
			}

			public JObject data;

			public JsCrmObject.HistoryContext Owner;
		}
	}
}
