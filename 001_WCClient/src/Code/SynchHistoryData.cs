using System;
using System.Text;
using WCClient.Code.Common;
using System.ComponentModel;
using System.IO;
using WCClient.Code.Data;
using WCClient.Code.Models;
using System.Threading;

namespace WCClient.Code
{
	/// <summary>
	/// Downloads one account's history month by month on a BackgroundWorker. Each run of DoWork
	/// handles the single month in BeginTime. The completed handler then moves BeginTime forward
	/// one month, or repeats the same month on a retry, and starts the worker again until EndTime
	/// is passed.
	/// </summary>
	public class SynchHistoryData
	{
		/// <summary>
		/// Created on first read of Instance; Start and the event handlers all work on this one
		/// object.
		/// </summary>
		private static SynchHistoryData instance;

		/// <summary>
		/// Created by DoWork with a name equal to the account ID and closed by the completed
		/// handler, so a second holder of the same name makes the run stop early.
		/// </summary>
		private Mutex mutex;

		private string mutexName;

		private BackgroundWorker worker;

		public DateTime BeginTime;

		public DateTime EndTime;

		private DateTime currentMonth;

		public string DataMonthStr;

		/// <summary>
		/// Counts runs in a row that ended with the failure marker; the success and cancel outcomes
		/// set it back to zero, and once it passes 5 the chain reports failure instead of retrying.
		/// </summary>
		private int retryCount;

		public string CallForm;

		public string NewCallForm;

		/// <summary>
		/// Polled by DoWork before each request, so a cancel takes effect between requests, not in
		/// the middle of a transfer.
		/// </summary>
		public bool Cancel;

		/// <summary>
		/// Cleared by Stop so that the completed handler does not start another run after the
		/// current one ends.
		/// </summary>
		private bool isRunning;

		/// <summary>
		/// With the fields below, progress counters that DoWork resets to zero at the start of
		/// every run.
		/// </summary>
		public int ServerMaxFileNumber;

		public int CurrentFileNumber;

		public int BeginFileNumber;

		public int BeginFileReadLine;

		private HistoryData historyData;

		public static SynchHistoryData Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SynchHistoryData();
				}
				return instance;
			}
		}

		public bool IsBusy
		{
			get
			{
				return worker.IsBusy;
			}
		}

		/// <summary>
		/// The worker is created once here and reused for every run, so its handlers are attached
		/// only once.
		/// </summary>
		public SynchHistoryData()
		{
			mutex = null;
			mutexName = string.Empty;
			worker = null;
			BeginTime = DateTime.MinValue;
			EndTime = DateTime.MinValue;
			retryCount = 0;
			CallForm = string.Empty;
			NewCallForm = string.Empty;
			Cancel = false;
			isRunning = false;
			ServerMaxFileNumber = 0;
			CurrentFileNumber = 0;
			BeginFileNumber = 0;
			BeginFileReadLine = 0;
			historyData = null;
			worker = new BackgroundWorker();
			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += Worker_DoWork;
			worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
			worker.ProgressChanged += Worker_ProgressChanged;
		}

		private static string GetResourceString(int id)
		{
			return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
		}

		/// <summary>
		/// Returns false without starting when the worker is busy or the account ID is not
		/// positive. The mutex name is taken from the account ID current at each start.
		/// </summary>
		private bool TryStart()
		{
			if (!worker.IsBusy)
			{
				if (Config.AccountID <= 0L)
				{
					LogHelper.Log(GetResourceString(70952));
					return false;
				}
				mutexName = Config.AccountID.ToString();
				Cancel = false;
				isRunning = true;
				worker.RunWorkerAsync();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets the month range and the caller tag only when idle, so a call made during a run
		/// leaves that run's range unchanged.
		/// </summary>
		public static bool Start(DateTime begin, DateTime end, string callform)
		{
			if (!Instance.IsBusy)
			{
				Instance.BeginTime = begin;
				Instance.EndTime = end;
				Instance.CallForm = callform;
				return Instance.TryStart();
			}
			return false;
		}

		/// <summary>
		/// Only the caller that started the download can cancel it; the flag is read by DoWork at
		/// its next check.
		/// </summary>
		public void CancelDownload(string callform)
		{
			if (string.Compare(callform, CallForm) == 0)
			{
				Instance.Cancel = true;
			}
		}

		/// <summary>
		/// Sets both flags before asking the worker to cancel. This makes a run that is already
		/// finishing end the chain too.
		/// </summary>
		public void Stop()
		{
			Cancel = true;
			isRunning = false;
			if (worker.IsBusy)
			{
				worker.CancelAsync();
			}
		}

		/// <summary>
		/// Reports without a message are dropped; only the text form of UserState is forwarded.
		/// </summary>
		private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (e.UserState != null)
			{
				AppGlobal.HistoryDownProgress(e.ProgressPercentage, e.UserState as string);
			}
		}

		/// <summary>
		/// e.Result is an object array. Element 0 holds an outcome marker and element 1, when
		/// present, holds a detail. The marker decides between retry, stop, or moving to the next
		/// month.
		/// </summary>
		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				// The handle from DoWork is released before any outcome is handled, so the next
				// run can create the mutex afresh.
				if (mutex != null)
				{
					mutex.Close();
					mutex = null;
				}
				if (e.Cancelled)
				{
					return;
				}
				if (e.Error != null)
				{
					AppGlobal.HistoryDownFail(e.Error.ToString());
					LogHelper.Log(GetResourceString(71018) + e.Error.ToString());
					return;
				}
				object[] result = (object[])e.Result;
				if (result[0].ToString().StartsWith(GetResourceString(67210)))
				{
					// A retry keeps BeginTime unchanged, so the same month is requested again.
					// Only failures whose marker also matches the request-error marker are
					// retried.
					retryCount++;
					if (!result[0].ToString().StartsWith(GetResourceString(71102)) || retryCount > 5)
					{
						AppGlobal.HistoryDownFail(result[1].ToString());
						LogHelper.Log(GetResourceString(71018) + result[1].ToString());
						return;
					}
					if (isRunning)
					{
						TryStart();
					}
					return;
				}
				else if (string.Compare(result[0].ToString(), GetResourceString(67286)) == 0)
				{
					retryCount = 0;
					// One of these details is the one DoWork sets when the mutex already exists,
					// so the chain ends here without moving to the next month.
					if (string.Compare(result[1].ToString(), GetResourceString(71120)) == 0 || string.Compare(result[1].ToString(), GetResourceString(71134)) == 0)
					{
						return;
					}
				}
				else if (string.Compare(result[0].ToString(), GetResourceString(67294)) == 0)
				{
					// The cancel outcome ends the chain and clears the flag, so a later Start is
					// not cancelled at once.
					retryCount = 0;
					Cancel = false;
					return;
				}
				if (BeginTime != DateTime.MinValue && EndTime != DateTime.MinValue)
				{
					// Example: with BeginTime in month 11 of year Y and EndTime in month 1 of year
					// Y+1, months 11, 12 and 1 each get a run. The step after month 1 gives month
					// 2 of Y+1, which is past the end and reports completion.
					BeginTime = BeginTime.AddMonths(1);
					if (BeginTime.Year > EndTime.Year || (BeginTime.Year == EndTime.Year && BeginTime.Month > EndTime.Month))
					{
						AppGlobal.HistoryDownCompleted();
						return;
					}
				}
				if (isRunning)
				{
					TryStart();
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(GetResourceString(71018) + ex.ToString());
			}
		}

		/// <summary>
		/// Sends one POST per step for the month. The first up to 256 bytes of each reply form a
		/// '|' separated header whose status picks the next step. The history files come first,
		/// then the three log streams, until the terminal step is reached.
		/// </summary>
		private void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker backgroundWorker = sender as BackgroundWorker;
			StreamReader reader = null;
			HttpHelper http = null;
			try
			{
				try
				{
					// A missing bound marks the run as cancelled, which the completed handler
					// ignores, so the chain stops quietly.
					if (BeginTime == DateTime.MinValue || EndTime == DateTime.MinValue)
					{
						e.Cancel = true;
						return;
					}
					if (backgroundWorker.CancellationPending)
					{
						e.Cancel = true;
						return;
					}
					// A cancel that arrived before this run began gives the cancel outcome and
					// clears the flag.
					if (Cancel)
					{
						Cancel = false;
						e.Result = new object[] { GetResourceString(67294) };
						return;
					}
					bool createdNew = false;
					if (mutex != null)
					{
						mutex.Close();
						mutex = null;
					}
					// The calling thread owns the new mutex at once; createdNew is false when a
					// mutex with this name already exists.
					mutex = new Mutex(true, mutexName, out createdNew);
					if (!createdNew)
					{
						e.Result = new object[] { GetResourceString(67286), GetResourceString(71120) };
						return;
					}
					currentMonth = BeginTime;
					if (currentMonth == DateTime.MinValue)
					{
						currentMonth = EndTime;
					}
					// Cut to the first day of the month, so the ticks sent to the server and the
					// mark item lookup match for any day in that month.
					currentMonth = new DateTime(currentMonth.Year, currentMonth.Month, 1);
					DataMonthStr = string.Empty;
					ServerMaxFileNumber = 0;
					CurrentFileNumber = 0;
					BeginFileNumber = 0;
					BeginFileReadLine = 0;
					string step = GetResourceString(71152);
					historyData = new HistoryData();
					while (string.Compare(step, GetResourceString(71548)) != 0)
					{
						if (Cancel)
						{
							e.Result = new object[] { GetResourceString(67294) };
							return;
						}
						// The client is built on the first pass and reused on later passes, which
						// first add a key with an empty value.
						if (http == null)
						{
							http = new HttpHelper();
							http.PostMode = 2;
							http.HandleCookies = false;
							http.KeepAlive = true;
							http.Timeout = 60;
						}
						else
						{
							http.AddPostKey(GetResourceString(63452), "");
						}
						if (reader != null)
						{
							reader.Close();
							reader = null;
						}
						http.AddPostKey(GetResourceString(1952), step);
						http.AddPostKey(GetResourceString(71174), Config.AccountID.ToString());
						http.AddPostKey(GetResourceString(26562), Config.OperatorID.ToString());
						http.AddPostKey(GetResourceString(63288), Config.SID.ToString());
						http.AddPostKey(GetResourceString(1980), currentMonth.Ticks.ToString());
						// The mark item holds this month's saved resume positions (read line,
						// ticks, file number) for each stream; without one the run fails.
						HistorySynMarkItem markItem = historyData.GetHistorySynMarkItem(currentMonth);
						if (markItem == null)
						{
							e.Result = new object[] { GetResourceString(67210), GetResourceString(71190) };
							return;
						}
						// History steps send the stored line, ticks and file number so the server
						// can continue from where the last save stopped.
						if (step.StartsWith(GetResourceString(31316)))
						{
							BeginFileNumber = markItem.historynumber;
							BeginFileReadLine = markItem.historyreadline;
							http.AddPostKey(GetResourceString(71222), markItem.historyreadline.ToString());
							http.AddPostKey(GetResourceString(71260), markItem.historyticks.ToString());
							http.AddPostKey(GetResourceString(71292), markItem.historynumber.ToString());
						}
						else if (string.Compare(step, GetResourceString(71326)) == 0)
						{
							http.AddPostKey(GetResourceString(71222), markItem.editlogreadline.ToString());
							http.AddPostKey(GetResourceString(71260), markItem.editlogticks.ToString());
						}
						else if (string.Compare(step, GetResourceString(71344)) == 0)
						{
							http.AddPostKey(GetResourceString(71222), markItem.operatorlogreadline.ToString());
							http.AddPostKey(GetResourceString(71260), markItem.operatorlogticks.ToString());
						}
						else if (string.Compare(step, GetResourceString(71370)) == 0)
						{
							http.AddPostKey(GetResourceString(71222), markItem.replylogreadline.ToString());
							http.AddPostKey(GetResourceString(71260), markItem.replylogticks.ToString());
						}
						string url = Config.ServerURL + GetResourceString(71390) + Config.AccountID;
						reader = (StreamReader)http.GetUrlStream(url);
						// This detail marker is the one the completed handler checks before it
						// retries.
						if (http.Error)
						{
							e.Result = new object[] { GetResourceString(71102), http.ErrorMsg };
							return;
						}
						string status = string.Empty;
						if (reader == null)
						{
							e.Result = new object[] { GetResourceString(67210), GetResourceString(71592) };
							return;
						}
						byte[] headerBytes = new byte[256];
						int headerRead = 0;
						int headerChunk;
						// Read may return fewer bytes than asked for, so the loop goes on until
						// 256 bytes are read or the stream ends. The rest of the stream is the
						// body.
						while (headerRead < 256 && (headerChunk = reader.BaseStream.Read(headerBytes, headerRead, 256 - headerRead)) > 0)
						{
							headerRead += headerChunk;
						}
						string header = Encoding.UTF8.GetString(headerBytes).Replace(GetResourceString(1810), "");
						if (string.IsNullOrEmpty(header))
						{
							e.Result = new object[] { GetResourceString(67210), GetResourceString(71470) };
							return;
						}
						string[] parts = header.Split(new char[] { '|' });
						if (parts.Length < 1)
						{
							e.Result = new object[] { GetResourceString(67210), GetResourceString(71494) };
							return;
						}
						status = parts[0];
						if (string.Compare(status, GetResourceString(71516)) == 0)
						{
							step = GetResourceString(71326);
						}
						else if (string.Compare(status, GetResourceString(71524)) == 0)
						{
							CurrentFileNumber++;
							step = GetResourceString(71344);
						}
						else if (string.Compare(status, GetResourceString(71532)) == 0)
						{
							CurrentFileNumber++;
							step = GetResourceString(71370);
						}
						else if (string.Compare(status, GetResourceString(71540)) == 0)
						{
							step = GetResourceString(71548);
						}
						else if (string.Compare(status, GetResourceString(71560)) == 0)
						{
							if (!step.StartsWith(GetResourceString(31316)))
							{
								e.Result = new object[] { GetResourceString(67210), GetResourceString(71568) };
								return;
							}
							CurrentFileNumber = CheckData.Check_Int(parts[3]);
							if (string.Compare(step, GetResourceString(71152)) == 0)
							{
								ServerMaxFileNumber = CheckData.Check_Int(parts[4]);
							}
							if (CurrentFileNumber < ServerMaxFileNumber)
							{
								markItem.historynumber = CurrentFileNumber;
								markItem.historyreadline = 0;
								markItem.historyticks = 0L;
								historyData.UpdateHistorySynMarkItem(markItem);
								step = GetResourceString(31316);
								continue;
							}
							step = GetResourceString(71326);
						}
						else if (string.Compare(status, GetResourceString(67286)) == 0)
						{
							// parts[1] equal to 1 selects unzip over plain decompression, and
							// parts[2] gives the ticks stored as the new resume point.
							bool isZip = CheckData.Check_Int(parts[1]) == 1;
							bool saved = false;
							long ticks = CheckData.Check_Long(parts[2]);
							if (step.StartsWith(GetResourceString(31316)))
							{
								CurrentFileNumber = CheckData.Check_Int(parts[3]);
								if (string.Compare(step, GetResourceString(71152)) == 0)
								{
									ServerMaxFileNumber = CheckData.Check_Int(parts[4]);
								}
							}
							MemoryStream data = new MemoryStream();
							MemoryStream raw = new MemoryStream();
							try
							{
								long bufferSize = 1024L;
								byte[] buffer = new byte[bufferSize];
								long read = 0L;
								// The whole body is buffered in 1024-byte chunks before decoding,
								// because the decoders read from position zero of a complete
								// stream.
								do
								{
									read = reader.BaseStream.Read(buffer, 0, (int)bufferSize);
									if (read > 0L)
									{
										raw.Write(buffer, 0, (int)read);
									}
								}
								while (read > 0L);
								raw.Position = 0L;
								if (isZip)
								{
									ZipHelper.UnZip(raw, data);
								}
								else
								{
									ZipHelper.Decompress(raw, data);
								}
								raw.Close();
							}
							finally
							{
								if (raw != null)
								{
									raw.Dispose();
								}
							}
							data.Position = 0L;
							if (step.StartsWith(GetResourceString(31316)))
							{
								// The total shown is the history file count plus the three log
								// steps. For example, 4 history files gives 7, with
								// CurrentFileNumber counting up toward it.
								backgroundWorker.ReportProgress(0, string.Format(SessionServices.SessionProvider.dyxi9gJwS6(), DataMonthStr, (ServerMaxFileNumber + 3).ToString(), CurrentFileNumber.ToString()));
								// Moving to another file resets the read line, so saving starts
								// from that file's first line.
								if (markItem.historynumber != CurrentFileNumber)
								{
									markItem.historyreadline = 0;
								}
								markItem.historynumber = CurrentFileNumber;
								markItem.historyticks = ticks;
								saved = historyData.SaveHistoryData((Stream)data, markItem, isZip);
								data.Close();
								if (saved)
								{
									// The step stays on history while files remain; with no count
									// from the server, or once the last file is reached, it moves
									// to the first log stream.
									if (ServerMaxFileNumber == 0 || !(CurrentFileNumber < ServerMaxFileNumber))
									{
										step = GetResourceString(71326);
									}
									else
									{
										step = GetResourceString(31316);
									}
								}
								else
								{
									// A failed save ends the run as a failure, as the other failure
									// paths do, so the chain stops instead of moving to the next month.
									e.Result = new object[] { GetResourceString(67210), step };
									return;
								}
							}
							else if (string.Compare(step, GetResourceString(71326)) == 0)
							{
								// Each log step adds one to the counter so the progress text keeps
								// rising past the history files.
								CurrentFileNumber++;
								backgroundWorker.ReportProgress(0, string.Format(SessionServices.SessionProvider.dyxi9gJwS6(), DataMonthStr, (ServerMaxFileNumber + 3).ToString(), CurrentFileNumber.ToString()));
								markItem.editlogticks = ticks;
								saved = historyData.SaveEditLogData(data, markItem);
								data.Close();
								if (!saved)
								{
									e.Result = new object[] { GetResourceString(67210), step };
									return;
								}
								step = GetResourceString(71344);
							}
							else if (string.Compare(step, GetResourceString(71344)) == 0)
							{
								CurrentFileNumber++;
								backgroundWorker.ReportProgress(0, string.Format(SessionServices.SessionProvider.dyxi9gJwS6(), DataMonthStr, (ServerMaxFileNumber + 3).ToString(), CurrentFileNumber.ToString()));
								markItem.operatorlogticks = ticks;
								saved = historyData.SaveOperatorLogData(data, markItem);
								data.Close();
								if (!saved)
								{
									e.Result = new object[] { GetResourceString(67210), step };
									return;
								}
								step = GetResourceString(71370);
							}
							else if (string.Compare(step, GetResourceString(71370)) == 0)
							{
								CurrentFileNumber++;
								backgroundWorker.ReportProgress(0, string.Format(SessionServices.SessionProvider.dyxi9gJwS6(), DataMonthStr, (ServerMaxFileNumber + 3).ToString(), CurrentFileNumber.ToString()));
								markItem.replylogticks = ticks;
								saved = historyData.SaveReplyLogData(data, markItem);
								data.Close();
								if (!saved)
								{
									e.Result = new object[] { GetResourceString(67210), step };
									return;
								}
								step = GetResourceString(71548);
							}
						}
						else
						{
							// Any other status ends the run as a failure, with the status text as
							// its detail.
							e.Result = new object[] { GetResourceString(67210), status };
							return;
						}
					}
					// Reaching the terminal step gives success with an empty detail, which the
					// completed handler takes as the signal to move to the next month.
					e.Result = new object[] { GetResourceString(67286), "" };
				}
				catch (Exception ex)
				{
					// Exceptions become failure results instead of e.Error, so they go through the
					// retry count in the completed handler.
					e.Result = new object[] { GetResourceString(67210), ex.Message };
				}
			}
			finally
			{
				// Runs on every exit path, including early returns, so the reply stream, the
				// response and the request are closed or aborted after each run.
				if (reader != null)
				{
					reader.Close();
					reader = null;
				}
				if (http != null)
				{
					if (http.WebResponse != null)
					{
						http.WebResponse.Close();
					}
					if (http.WebRequest != null)
					{
						http.WebRequest.Abort();
					}
				}
			}
		}
	}
}
