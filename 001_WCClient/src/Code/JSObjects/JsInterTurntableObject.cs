/*
 * Exposes named functions to page script running in a Chromium browser, each backed by an Execute
 * handler on this object. The handlers shown follow one path: check that the script passed an
 * argument, parse the first argument as a JSON object, and copy selected fields into a new nested
 * state object along with a reference to this instance. A method of that state object is then
 * wrapped in an Action and passed to pFQ2eQJKXj8VR07NjYOt. Exceptions are caught inside each
 * handler, joined to a message and given to geOVjRJdMYNhrhsq5TdL, so none escape back to the
 * script call. ExportToFile also shows a save dialog before handing off its work.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
	public partial class JsInterTurntableObject : global::Chromium.WebBrowser.JSObject
	{
		/// <summary>
		/// Receives the interactive form and registers twenty script functions. Each name comes
		/// from Mi5q9hJKh4umuABoBNwv with a numeric key, and each Execute event is wired to one
		/// handler method.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal JsInterTurntableObject(global::WCClient.Forms.frmInteractive frm)
		{
			// The form reference is stored before any function is registered, so the field is
			// already set when the handlers are attached.
			DAMZqFOoYso = frm;
			AddFunction(Mi5q9hJKh4umuABoBNwv(111932)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(N2fZqvkXRuD);
			AddFunction(Mi5q9hJKh4umuABoBNwv(111956)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(yEwZqYdfKVw);
			AddFunction(Mi5q9hJKh4umuABoBNwv(112966)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(D0eZqw2Uwuk);
			AddFunction(Mi5q9hJKh4umuABoBNwv(7998)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(ut1Zq6OYEed);
			AddFunction(Mi5q9hJKh4umuABoBNwv(112996)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(DIeZqMHqRnr);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113026)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(pNcZqlU4Jt6);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113062)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(unTZqfQ1XoD);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113090)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(fbXZq36goGq);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113118)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(B6XZqBHv9N9);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113150)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(StartInitialize);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113166)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(fFGZqIjUbk8);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113202)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(KcuZqebhQk1);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113242)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(NSUZqjk14m9);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113270)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(iadZqDs38hg);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113296)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(SelectTurntable);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113338)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(SetBlackIp);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113376)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(UpdatePrizeRecord);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113408)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(LoadRecordPage);
			AddFunction(Mi5q9hJKh4umuABoBNwv(113458)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(ShowUserInfo);
			AddFunction(Mi5q9hJKh4umuABoBNwv(37446)).Execute += new global::Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(ExportToFile);
		}

		/// <summary>
		/// Takes no input from the script, and any arguments are ignored.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StartInitialize(object sender, global::Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				// W1GZq7lS1gk is wrapped in an Action and passed with two null arguments, the same
				// call pattern every handler below uses to hand off its work.
				pFQ2eQJKXj8VR07NjYOt(new Action(W1GZq7lS1gk), null, null);
			}
			catch (Exception ex)
			{
				// The full exception text, including the stack trace, follows the message string.
				geOVjRJdMYNhrhsq5TdL(string.Concat(Mi5q9hJKh4umuABoBNwv(113486), ex.ToString()));
			}
		}

		/// <summary>
		/// Expects one JSON object argument holding the data to export and a file type. It returns
		/// silently when either is unusable or when the dialog is not confirmed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ExportToFile(object sender, global::Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				// A missing or empty argument array ends the call without an error.
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				// Each call gets a new state object, so the values of overlapping calls stay
				// apart. The object carries this instance in cuv.
				JsInterTurntableObject.ls state = new JsInterTurntableObject.ls();
				state.cuv = this;
				// Malformed JSON throws here and is reported by the catch block, while the JSON
				// text null yields a null JObject.
				JObject jObject = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				// The null test comes first, so the indexers below never run on a null object. The
				// export value is tested with O86iN4JdvowylEDli7jj against a second string. The
				// file type key must also exist, because the JObject indexer returns null for
				// absent keys.
				if (jObject == null
					|| O86iN4JdvowylEDli7jj(jObject[Mi5q9hJKh4umuABoBNwv(37500)].ToString(), Mi5q9hJKh4umuABoBNwv(113550))
					|| jObject[Mi5q9hJKh4umuABoBNwv(360)] == null)
				{
					return;
				}
				// The export value is stored only after all three checks pass, so cuw never
				// receives a value rejected above.
				state.json = jObject[Mi5q9hJKh4umuABoBNwv(37500)].ToString();
				string fileType = jObject[Mi5q9hJKh4umuABoBNwv(360)].ToString();
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				p1H42QJdahN0OoPVcsn6(saveFileDialog, rjHur2Jd3UHKCGeX4oO2());
				// The file type is joined to a fixed suffix string before it is applied to the
				// dialog.
				JdJSrrJdwB8L9NdP4mVc(saveFileDialog, string.Concat(fileType, Mi5q9hJKh4umuABoBNwv(37514)));
				// Any result other than OK, such as Cancel, ends the call before the state is
				// handed off.
				if (aJSlWDJdLqlDGMMHSFKT(saveFileDialog) != DialogResult.OK)
				{
					return;
				}
				// The filename is taken from the dialog before the Action is created, so the state
				// is complete when cuw is bound to it.
				state.filename = (string)Vo0vV6JdAweGcLmi8LIU(saveFileDialog);
				pFQ2eQJKXj8VR07NjYOt(new Action(state.cuw), null, null);
			}
			catch (Exception ex)
			{
				geOVjRJdMYNhrhsq5TdL(string.Concat(Mi5q9hJKh4umuABoBNwv(113558), ex.ToString()));
			}
		}

		/// <summary>
		/// Expects a JSON object with two fields. Both are read through RhgqVFJdVjZINJGVEd5F and
		/// cast to string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowUserInfo(object sender, global::Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsInterTurntableObject.lu state = new JsInterTurntableObject.lu();
				state.cuz = this;
				JObject jObject = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (jObject == null)
				{
					return;
				}
				// Every handler below that reads tid takes it from this same key, 113630, so the
				// script side uses one field name for all of them.
				state.tid = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(113630)]);
				state.openid = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(67202)]);
				pFQ2eQJKXj8VR07NjYOt(new Action(state.cva), null, null);
			}
			catch (Exception ex)
			{
				geOVjRJdMYNhrhsq5TdL(string.Concat(Mi5q9hJKh4umuABoBNwv(113640), ex.ToString()));
			}
		}

		/// <summary>
		/// Reads five fields for a record page request. num and page go through
		/// bBfxd9JdsL6mK1QlQMjn, while the other three use the string cast seen in ShowUserInfo.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadRecordPage(object sender, global::Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsInterTurntableObject.lw state = new JsInterTurntableObject.lw();
				state.cvd = this;
				JObject jObject = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (jObject == null)
				{
					return;
				}
				// An absent key reaches bBfxd9JdsL6mK1QlQMjn as null, because the JObject indexer
				// returns null for it.
				state.num = bBfxd9JdsL6mK1QlQMjn(jObject[Mi5q9hJKh4umuABoBNwv(113730)]);
				state.page = bBfxd9JdsL6mK1QlQMjn(jObject[Mi5q9hJKh4umuABoBNwv(113740)]);
				state.sort = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(113752)]);
				state.username = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(113764)]);
				state.tid = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(113630)]);
				pFQ2eQJKXj8VR07NjYOt(new Action(state.cve), null, null);
			}
			catch (Exception ex)
			{
				geOVjRJdMYNhrhsq5TdL(string.Concat(Mi5q9hJKh4umuABoBNwv(113784), ex.ToString()));
			}
		}

		/// <summary>
		/// Copies five fields into the ma state (tid, id, codestate, prizecode and ttpid) and then
		/// hands off cvl. Each field is read the same way as in ShowUserInfo.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdatePrizeRecord(object sender, global::Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsInterTurntableObject.ma state = new JsInterTurntableObject.ma();
				state.cvk = this;
				JObject jObject = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (jObject == null)
				{
					return;
				}
				state.tid = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(113630)]);
				state.id = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(32200)]);
				state.codestate = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(113882)]);
				state.prizecode = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(113904)]);
				state.ttpid = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(113926)]);
				pFQ2eQJKXj8VR07NjYOt(new Action(state.cvl), null, null);
			}
			catch (Exception ex)
			{
				geOVjRJdMYNhrhsq5TdL(string.Concat(Mi5q9hJKh4umuABoBNwv(113940), ex.ToString()));
			}
		}

		/// <summary>
		/// Copies tid, isblackip and ip into the mc state. isblackip is kept as the string the cast
		/// produces and is not turned into a flag here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetBlackIp(object sender, global::Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsInterTurntableObject.mc state = new JsInterTurntableObject.mc();
				state.cvo = this;
				JObject jObject = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (jObject == null)
				{
					return;
				}
				state.tid = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(113630)]);
				state.isblackip = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(114020)]);
				state.ip = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(16086)]);
				pFQ2eQJKXj8VR07NjYOt(new Action(state.cvp), null, null);
			}
			catch (Exception ex)
			{
				geOVjRJdMYNhrhsq5TdL(string.Concat(Mi5q9hJKh4umuABoBNwv(114042), ex.ToString()));
			}
		}

		/// <summary>
		/// Reads only tid before handing off cvt.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SelectTurntable(object sender, global::Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsInterTurntableObject.mf state = new JsInterTurntableObject.mf();
				state.cvs = this;
				JObject jObject = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (jObject == null)
				{
					return;
				}
				state.tid = (string)RhgqVFJdVjZINJGVEd5F(jObject[Mi5q9hJKh4umuABoBNwv(113630)]);
				pFQ2eQJKXj8VR07NjYOt(new Action(state.cvt), null, null);
			}
			catch (Exception ex)
			{
				geOVjRJdMYNhrhsq5TdL(string.Concat(Mi5q9hJKh4umuABoBNwv(113640), ex.ToString()));
			}
		}
	}
}
