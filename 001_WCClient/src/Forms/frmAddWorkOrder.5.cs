/*
 * Drives one reused HTML window, hosted through Formium, that creates a work order for a selected
 * key. CreateWorkOrder shows the form, stores the key, kind, content and title, and passes content
 * and title to the page. After the main frame loads, InitPageData gathers config values and cached
 * lists off the UI thread and hands them to the page's InitData. Handlers taking V8 execute
 * arguments serve page calls: OpenPic uploads a picture, and SendMessage adds visitor and channel
 * fields to the page's form data before AddWorkOrder posts it in the background. Results come back
 * to the UI thread through BeginInvoke, and a user close only hides the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Chromium.Event;
using Chromium.Remote.Event;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Forms
{
	public partial class frmAddWorkOrder : Formium
	{
		/// <summary>
		/// Holds the single instance that Instance creates on first use; WindowClosing keeps it
		/// alive by hiding instead of closing.
		/// </summary>
		private static frmAddWorkOrder fForm = null;
		private IContainer components = null;
		private string selectedKey;
		/// <summary>
		/// selectedKind and the fields below are set by CreateWorkOrder and read later by
		/// InitPageData and SendMessage.
		/// </summary>
		private EnumSelectedKind selectedKind;
		private string Title;
		private string Content;
		/// <summary>
		/// SendMessage fills this field, and AddWorkOrder reads it afterwards on a background
		/// thread.
		/// </summary>
		private JObject JWorkOrder;

		public static frmAddWorkOrder Instance {
			get {
				if (fForm == null) {
					fForm = new frmAddWorkOrder();
				}
				return fForm;
			}
		}

		public void CreateWorkOrder(string selected, int kind, string content = null, string title = null)
		{
			try {
				// A repeat call for the key already shown while visible returns early, so the
				// page's unsaved input is not overwritten.
				if (string.IsNullOrEmpty(selected) || (this.Visible && string.Compare(selected, selectedKey) == 0))
					return;

				this.Visible = true;
				this.BringToFront();

				this.selectedKey = selected;
				this.selectedKind = (EnumSelectedKind)kind;
				this.Content = content;
				this.Title = title;
				JObject item = new JObject();
				item.Add("content", Content);
				item.Add("title", Title);

				// The object is serialized straight into the call as a JavaScript literal, so a
				// null content or title reaches the page as null.
				this.ExecuteJavascript("SetContent(" + JsonConvert.SerializeObject(item, Formatting.None) + ");");
			} catch (Exception ex) {
				LogHelper.Log("CreateWorkOrder: " + ex.ToString());
			}
		}

		private void OpenPic(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try {
				// The first argument is the page's JSON, which must name a successCallBack
				// function to receive the upload result.
				JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (data == null || data["successCallBack"] == null)
					return;

				string successCallBack = string.Empty;
				successCallBack = CheckData.Check_String(data["successCallBack"]);
				if (string.IsNullOrEmpty(successCallBack))
					return;

				OpenFileDialog openFile = new OpenFileDialog();
				openFile.Filter = Language.PictureFilter();
				if (openFile.ShowDialog() != DialogResult.OK)
					return;

				string filename = openFile.FileName;
				FileInfo fi = new FileInfo(filename);
				// Files over Pic_Size_Max are refused before any upload is attempted.
				if (fi.Length > Config.Pic_Size_Max) {
					this.ExecuteJavascript("DisplayTip('" + Language.PictureTooLarge() + "');");
					return;
				}

				// The delegate's BeginInvoke runs the upload on a thread-pool thread, keeping the
				// UI responsive, while the dialog above stays on the UI thread.
				new Action(() => {
					try {
						bool success = false;
						System.Drawing.Size size = new System.Drawing.Size(0, 0);
						size = CImageLibrary.GetImageSize(filename);
						string url = Config.ServerURL + "/Upload/Picture?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
						string PicData = string.Empty;
						bool fileSizeFlag = fi.Length > Config.Pic_Normal_Size_Max;

						// Files between Pic_Normal_Size_Max and Pic_Size_Max are re-encoded with
						// quality 50 and sent as bytes; smaller files go up unchanged.
						if (fileSizeFlag) {
							byte[] picBytes = CImageLibrary.CompressToBytes(filename, 50);
							PicData = RequestCommon.HttpGetData(url, "file", picBytes, filename, (Dictionary<string, string>)null);
						} else {
							PicData = RequestCommon.HttpGetData(url, "file", filename, (Dictionary<string, string>)null);
						}

						if (PicData.CompareTo("") != 0) {
							JObject FromServer = JsonConvert.DeserializeObject(PicData) as JObject;
							// A false "result" means success here: a reply of
							// {"result":false,"data":{"realpath":"a.png"}} adds filename "a.png"
							// and url UploadURL+"a.png" to the data.
							if (!CheckData.Check_Bool(FromServer["result"])) {
								success = true;
								data.Add("filename", FromServer["data"]["realpath"]);
								data.Add("url", Config.UploadURL + FromServer["data"]["realpath"]);
								data.Add("picWidth", size.Width.ToString());
								data.Add("picHeight", size.Height.ToString());
							}
						}

						// The form can be disposed while the upload runs, and BeginInvoke needs a
						// live handle.
						if (!IsHandleCreated || IsDisposed)
							return;

						this.BeginInvoke(new Action(() => {
							if (success)
								this.ExecuteJavascript(successCallBack + "(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
							else
								this.ExecuteJavascript("DisplayTip('" + Language.OperateFailed() + "');");
						}));
					} catch (Exception ex) {
						LogHelper.Log("OpenPic: " + ex.ToString());
					}
				}).BeginInvoke(null, null);
			} catch (Exception ex) {
				LogHelper.Log("OpenPic: " + ex.ToString());
			}
		}

		private void HideWindow(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			Hide();
		}

		private void SendMessage(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try {
				if (e.Arguments == null || e.Arguments.Length == 0)
					return;

				// Replaces any earlier order data; AddWorkOrder flattens whatever is stored here.
				JWorkOrder = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				string visitorid = string.Empty;

				bool isWeChat = selectedKind == EnumSelectedKind.wchat;
				if (isWeChat) {
					// For this kind the key is "selected|user_guid". For example, "abc|g1" with a
					// contact whose Seq is 5 gives visitorid "abc_5". With no chat context or
					// contact, no visitorid is added, but channel 3 still is.
					string[] parameter = selectedKey.Split('|');
					string selected = parameter[0];
					string user_guid = parameter[1];
					ChatContext chatContext = GlobalContext.GetChatContext(selected);

					if (chatContext != null) {
						WXUser contact = chatContext.GetContactInAll(user_guid) as WXUser;
						if (contact != null) {
							visitorid = selected + "_" + contact.Seq;
							JWorkOrder.Add("visitorid", visitorid);
						}
					}
					JWorkOrder.Add("channel", 3);
				} else {
					SessionItem session;
					// Other kinds read the session cached under the key plus "_session" and take
					// the session id, visitor id and channel from it.
					session = SessionCacheManager.GetCacheModel<SessionItem>(selectedKey + "_session", "");
					visitorid = session.visitorid;
					JWorkOrder.Add("sessionid", session.sessionid);
					JWorkOrder.Add("visitorid", visitorid);
					JWorkOrder.Add("channel", AppGlobal.AccesswayToChannel(session.accessway));
				}

				// The form is hidden at once, and the result appears later as a tip.
				this.Visible = false;
				new Action(() => AddWorkOrder(visitorid)).BeginInvoke(null, null);
			} catch (Exception ex) {
				LogHelper.Log("SendMessage: " + ex.ToString());
			}
		}

		private void AddWorkOrder(string visitorid)
		{
			try {
				Dictionary<string, string> data = new Dictionary<string, string>();
				// Each top-level property becomes a string form field, so nested objects are sent
				// as their JSON text.
				foreach (var item in JWorkOrder.Properties()) {
					data.Add(item.Name, item.Value.ToString());
				}

				string url = Config.ServerURL + "/WorkOrder/Add?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
				string dcHttpPostData;
				dcHttpPostData = RequestCommon.HttpGetData(url, "Data", data);

				bool success = false;
				JObject FromServer = null;
				WorkOrderItem infoItem = null;

				if (dcHttpPostData.CompareTo("") != 0) {
					FromServer = JsonConvert.DeserializeObject(dcHttpPostData) as JObject;
					// The same reply convention as the picture upload applies: a false result with
					// a data object that deserializes counts as success, and the item is saved
					// through WorkOrderData.
					if (!CheckData.Check_Bool(FromServer["result"])) {
						infoItem = JsonConvert.DeserializeObject<WorkOrderItem>(FromServer["data"].ToString());
						success = infoItem != null;
						if (success) {
							WorkOrderData Data = new WorkOrderData();
							Data.AddWorkOrderItem(infoItem);
						}
					}
				}

				if (!IsHandleCreated || IsDisposed)
					return;

				this.BeginInvoke(new Action(() => {
					if (success) {
						AppGlobal.DisplayTip(Language.WorkOrderCreated(), true);
						int m = 0;
						// Every open form named "frmMain" is told to refresh the work orders for
						// this visitor.
						while (m < (Application.OpenForms.Count)) {
							Form f = Application.OpenForms[m];
							if (f.Name == "frmMain") {
								(f as frmMain).UpdateWorkOrders(visitorid);
							}
							m = m + 1;
						}
					} else {
						AppGlobal.DisplayTip(Language.OperateFailed(), false);
					}
				}));
			} catch (Exception ex) {
				LogHelper.Log("SendMessage: " + ex.ToString());
				// A failure also shows the failed tip, provided the form can still be invoked.
				if (IsHandleCreated && !IsDisposed)
					this.BeginInvoke(new Action(() => AppGlobal.DisplayTip(Language.OperateFailed(), false)));
			}
		}

		private void WindowLoaded(object sender, System.EventArgs e)
		{
			if (AppGlobal.DevToolsEnabled())
				SystemMenuHelper.AppendDevToolsMenu(this);
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// The base handler runs first; only the DevTools system-menu item added in
			// WindowLoaded opens Chromium's developer tools.
			if (m.Msg == SystemMenuHelper.WM_SYSCOMMAND && (int)m.WParam == SystemMenuHelper.DevToolsMenuId)
				this.Chromium.ShowDevTools(null);
		}

		private void LoadEnd(object sender, CfxOnLoadEndEventArgs e)
		{
			try {
				// Loads of subframes are ignored, so the page data is sent once per main-frame
				// load.
				if (!e.Frame.IsMain)
					return;

				new Action(InitPageData).BeginInvoke(null, null);
			} catch (Exception ex) {
				LogHelper.Log("LoadEnd: " + ex.ToString());
			}
		}

		private void DragEnterHandler(object sender, CfxOnDragEnterEventArgs args)
		{
			// In CEF, returning true from OnDragEnter cancels the drag, so nothing can be dropped
			// onto the page.
			args.SetReturnValue(true);
		}

		private void InitPageData()
		{
			try {
				JObject data = new JObject();
				data.Add("operatorid", Config.OperatorID);
				data.Add("operatorname", Config.OperatorName);
				data.Add("groupid", Config.GroupID);
				data.Add("serverurl", Config.ServerURL);
				data.Add("uploadurl", Config.UploadURL);
				data.Add("faceurl", Config.FaceURL);
				data.Add("avatarurl", Config.AvatarURL);
				data.Add("avatar", Config.Avatar);

				// Dictionaries are read from the cache key "dictionary_3"; a missing list is sent
				// to the page as null.
				List<DictionaryItem> dictionaries = SettingCacheManager.GetCacheList<DictionaryItem>("dictionary_" + 3, "");
				data.Add("dictionaries", dictionaries == null ? null : JToken.FromObject(dictionaries));
				List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
				data.Add("operators", operators == null ? null : JToken.FromObject(operators));
				List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
				data.Add("groups", groups == null ? null : JToken.FromObject(groups));
				// The defaults are the content and title from the latest CreateWorkOrder call.
				data.Add("defaultContent", Content);
				data.Add("defaultTitle", Title);

				if (!IsHandleCreated || IsDisposed)
					return;

				this.BeginInvoke(new Action(() => {
					this.ExecuteJavascript("InitData(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
				}));
			} catch (Exception ex) {
				LogHelper.Log("LoadEnd: " + ex.ToString());
			}
		}

		private void WindowClosing(object sender, FormClosingEventArgs e)
		{
			// While visible, a user close only hides the form, so Instance keeps reusing it. Once
			// hidden, or for any other reason, a close goes ahead.
			if (!this.Visible || e.CloseReason != CloseReason.UserClosing)
				return;

			// Cancelling the close keeps the form and its loaded page alive for the next use
			// through Instance.
			this.Visible = false;
			e.Cancel = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets the form size and centered start position, and wires the closing and load handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(586, 682);
			this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.Name = "frmAddWorkOrder";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "frmAddWorkOrder";

			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WindowClosing);
			this.Load += new System.EventHandler(this.WindowLoaded);
			this.ResumeLayout(false);
		}
	}
}
