/*
 * Sets up the full-screen capture overlay and handles its toolbar and annotation events.
 * InitializeControls hides the toolbar, color selector and text box, covers the screen with a
 * frozen screenshot, and wires the toolbar events to the handlers in this file. Changing the tool
 * restyles and repositions the color selector and clears any handle selection. Undo pops the
 * newest stroke, or resets the selection when no strokes remain. Text is committed when the text
 * box loses focus, and both saving and exit end the whole process.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using Microsoft.Win32;

namespace ScreenShot.CaptureImage
{
	public partial class CaptureImageTool : System.Windows.Forms.Form
	{

		#region 保存图像为文件
		private void OnSaveImageClick(System.Object e,System.EventArgs g) 
		{
			if(!GetDrawingEnabled())
			{
				return;
			}
			if(saveDialog.ShowDialog()==DialogResult.OK) 
			{
				// CaptureScreenBitmap runs before Image.Save, which writes the Image property to
				// the chosen file.
				CaptureScreenBitmap();
				string fn=saveDialog.FileName;
				//枚举所有可选择的绘图格式
				int idx=fn.LastIndexOf('.');
				// For example, "shot.Jpeg" gives idx 4, so the suffix is "Jpeg", which is
				// uppercased to JPEG and saved as JPEG. With no dot, idx is -1 and the whole file
				// name is compared instead.
				string dialogFileExten=fn.Substring(idx+1,fn.Length-idx-1);				

                System.Drawing.Imaging.ImageFormat fmt;
				switch(dialogFileExten.ToUpper()) 
				{
					case "JPG":
					case "JPEG":
                        fmt = System.Drawing.Imaging.ImageFormat.Jpeg;
						break;
					case "BMP":
                        fmt = System.Drawing.Imaging.ImageFormat.Bmp;
						break;
					case "GIF":
                        fmt = System.Drawing.Imaging.ImageFormat.Gif;
						break;							
					// Any other suffix, including "png" or a name with no dot, is saved as PNG.
					default:
                        fmt = System.Drawing.Imaging.ImageFormat.Png;
						break;
				}
				Image.Save(this.saveDialog.FileName,fmt);
				// The process ends right after the file is written, so the overlay never returns
				// to capture mode.
				Process.GetCurrentProcess().Kill();
			}
		}
		#endregion

		private void OnColorSelectorChanged(object e, System.EventArgs g)
		{
			// Only the live text box is recolored. Committed text keeps the color stored on its
			// stroke by OnTextInputChanged.
			if(GetDrawStyle() == DrawStyle.Text && textInput.Visible)
			{
				textInput.ForeColor = GetSelectedColor();
			}
		}

		private void OnDrawStyleChanged(object e, System.EventArgs g)
		{
			DrawStyle drawStyle = GetDrawStyle();
			// Text and shape tools both restyle the selector and drop the current handle
			// selection, while None only refreshes the selector's visibility. DrawStyle values not
			// listed here do nothing.
			switch(drawStyle)
			{
				case DrawStyle.Text:
					colorSelector.ChangeToFontStyle();
					PositionColorSelector();
					if(GetSelectedObject() != CaptureHandles.DrawObject.None)
					{
						SetSelectedObject(CaptureHandles.DrawObject.None);
					}
					break;
				case DrawStyle.None:
					UpdateColorSelectorVisibility();
					break;
				case DrawStyle.Rectangle:
				case DrawStyle.Ellipse:
				case DrawStyle.Arrow:
				case DrawStyle.Line:
					colorSelector.ChangeToLineStyle();
					PositionColorSelector();
					if(GetSelectedObject() != CaptureHandles.DrawObject.None)
					{
						SetSelectedObject(CaptureHandles.DrawObject.None);
					}
					break;
			}
		}

		/// <summary>
		/// Wired to the toolbar's undo click. The newest stroke is removed first, and only when the
		/// list is empty is the selection reset, provided drawing is enabled.
		/// </summary>
		private void OnDrawToolsMouseUp(object e, System.EventArgs g)
		{
			if(GetObjectList().Count > 0)
			{
				GetObjectList().RemoveLast();
				this.Invalidate();
			}
			else if(GetDrawingEnabled())
			{
				ResetSelection();
				this.Invalidate();
			}
		}

		private void OnDrawToolsEnter(object e, System.EventArgs g)
		{
		}

		private void OnExitClick(object e, System.EventArgs g)
		{
			Process.GetCurrentProcess().Kill();
		}

		private void UpdateToolState(object e, System.EventArgs g)
		{
			if(GetDrawingEnabled())
			{
				ResetSelection();
			}
		}

		/// <summary>
		/// Runs when the text box loses focus.
		/// </summary>
		private void OnTextInputChanged(object e, System.EventArgs g)
		{
			if(!textInput.Visible)
			{
				return;
			}
			// Text, font and color are copied before ResetTextInput so the values are still
			// available afterwards.
			string text = textInput.Text;
			Font font = textInput.Font;
			Color color = textInput.ForeColor;
			ResetTextInput();
			if(GetObjectList().Count > 0)
			{
				// Only the newest stroke is examined. Indexing the array at Count - 1 picks the
				// last element of the list.
				StrokeStyles.StrokeStyle last = GetObjectList().ToArray()[GetObjectList().Count - 1];
				if(last.Operation == HitTestKind.DrawOperation.Text)
				{
					AnnotationModel.TextAnnotation annotation = last.Annotation as AnnotationModel.TextAnnotation;
					if(!annotation.IsCommitted)
					{
						// Empty text discards the pending text stroke. Otherwise the stroke is
						// filled in and marked committed, so a later Leave leaves it unchanged.
						if(string.IsNullOrEmpty(text))
						{
							GetObjectList().RemoveLast();
						}
						else
						{
							last.Color = color;
							annotation.Font = font;
							annotation.Text = text;
							annotation.IsCommitted = true;
						}
					}
				}
			}
			this.Invalidate();
		}

		private void InitializeControls()
		{
			// User painting with double buffering lets the overlay redraw without flicker.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			this.drawTools.Visible = false;
			this.colorSelector.Visible = false;
			this.textInput.Visible = false;
			this.TopMost = true;
			this.ShowInTaskbar = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			// The form covers the screen that contains it, with the screenshot as its background.
			this.Bounds = Screen.GetBounds(this);
			this.BackgroundImage = GetScreenImage();
			this.Cursor = SelectCursor;
			this.textInput.Leave += new System.EventHandler(OnTextInputChanged);
			this.colorSelector.ColorChanged += new System.EventHandler(OnColorSelectorChanged);
			this.drawTools.CancelClick += new System.EventHandler(OnExitClick);
			this.drawTools.OkClick += new System.EventHandler(OnSendCapture);
			this.drawTools.SaveClick += new System.EventHandler(OnSaveImageClick);
			this.drawTools.UndoClick += new System.EventHandler(OnDrawToolsMouseUp);
			this.drawTools.ToolChanged += new System.EventHandler(OnDrawStyleChanged);
			this.drawTools.Enter += new System.EventHandler(OnDrawToolsEnter);
		}

		/// <summary>
		/// Reads the DPI from the current user's registry. The second key is tried only when the
		/// first key is missing. If a key exists without its value, 96 is kept, and any exception,
		/// such as a value float.Parse rejects, also yields 96.
		/// </summary>
		private float GetSystemDpi()
		{
			float dpi = 96f;
			try
			{
				RegistryKey root = Registry.CurrentUser;
				RegistryKey key = root.OpenSubKey("PRIMARY_DPI_KEY");
				if(key != null)
				{
					object value = key.GetValue("PRIMARY_DPI_VALUE");
					if(value != null)
					{
						dpi = float.Parse(value.ToString());
					}
					key.Close();
				}
				else
				{
					key = root.OpenSubKey("FALLBACK_DPI_KEY");
					if(key != null)
					{
						object value = key.GetValue("FALLBACK_DPI_VALUE");
						if(value != null)
						{
							dpi = float.Parse(value.ToString());
						}
						key.Close();
					}
				}
			}
			catch
			{
				dpi = 96f;
			}
			return dpi;
		}

		private System.Drawing.Image RenderScaledImage()
		{
			float dpi = GetSystemDpi();
			// At 144 dpi the scale is 1.5, so 1920x1080 bounds give a 2880x1620 bitmap, copied
			// from the screen origin multiplied by 1.5.
			float scale = dpi / 96f;
			Rectangle bounds = Screen.GetBounds(this);
			Size size = new Size();
			size.Width = (int)(bounds.Size.Width * scale);
			size.Height = (int)(bounds.Size.Height * scale);
			Bitmap bitmap = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			bitmap.SetResolution(dpi, dpi);
			Graphics graphics = Graphics.FromImage(bitmap);
			// Copying starts at the scaled origin of the screen that holds this form. The size is
			// already scaled to match the physical pixels.
			graphics.CopyFromScreen((int)(bounds.X * scale), (int)(bounds.Y * scale), 0, 0, size);
			return bitmap;
		}
	}
}
