#region using
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Text;
#endregion


namespace Xenon.ImgDrgTxtLstLib {
	#region Delegate
	/// <summary>
	/// 	Called when it is time to clear panel and status contents due to
	/// user having finishing dropping the selected images into a panel.
	/// </summary>
	public delegate void WithPanel_Clear_OnImagesDropInit(object sender, DragEventArgs e);

	/// <summary>
	/// 	Called when an image is dropped, returning the file name dropped, and
	/// the image mapped to the bitmap in an app defined bitmap.  The subroutine
	/// is not called if the system couldn't find the file name and couldn't map
	/// the file to a bitmap.
	/// </summary>
	public delegate void WithPanel_Catch_OnImageDropped(object sender, DragEventArgs e, string fileName, Bitmap droppedBitmap);

	/// <summary>
	/// 	Called when all images in a list were dropped onto a panel to show a debug message
	/// in a text display and status message.
	/// </summary>
	public delegate void WithPanel_Report_OnImagesDropFinished(object sender, DragEventArgs e, string debugMessage1, string debugStatusResultMessage);

	/// <summary>
	/// 	Called when draggable text enters a panel.
	/// </summary>
	public delegate void WithPanel_Clear_OnDragEnterInit(object sender, DragEventArgs e);

	/// <summary>
	/// 	Called when draggable text entered a panel to show status in
	/// a text display and status message.
	/// </summary>
	public delegate void WithPanel_Report_OnDragEnterFinished(object sender, DragEventArgs e, string debugFormatsText, string debugStatusEntersText, string debugStatusReceivesTxt);
	#endregion


	/// <summary>
	/// 	Method or subroutine that handles Image Drag from an External Source
	/// to a List Box and then a Drop onto one or more image panels. In other words,
	/// the walk-up position.  This is different from a drag from external
	/// then drop to the list box, the stand-up position.
	/// 
	/// [Use]
	/// 1. Create a WinForm file system.
	/// 2. Attach a ListBox to the form.  Set its AllowDrop property to true;
	/// then set its SelectionMode property to MultiExtended.
	/// 3. Attach to the ListBox object with GiveFeedback event, QueryContinueDrag event,
	/// MouseDown event, MouseUp event, MouseMove event and the DrawItem event.
	/// 4. Write one line that declares a ImageDragList system object.
	/// 5. Call the appropriate methods or subroutines.
	/// 
	/// [Note]
	/// This style supports both the dragging of and the dropping to at the same time.
	/// If the user were to drag and both drop to external folders and back to the source list box where
	/// the image items came from, the list box's element wouldn't disappear because they wouldn't move.
	/// It would simply be a copy.  (If not external drop involved, drop in the same list box, they
	/// would simply move.)
	/// </summary>
	public class ImgDrgTxtLstSystem {
		#region Instance Variable
		/// <summary>
		/// 	The list box control connected to the output of this system.
		/// </summary>
		private ListBox listBox;

		/// <summary>
		/// 	The cursor to show when the user has an item from its list box.
		/// </summary>
		private Cursor draggingCursorMove;

		/// <summary>
		/// 	The cursor to show when the user has an item from its list box.
		/// </summary>
		private Cursor draggingCursorCopy;

		/// <summary>
		/// 	The cursor to show when the user has an item from its list box.
		/// </summary>
		private Cursor draggingCursorLink;

		/// <summary>
		/// 	The cursor to show when the user has an item from its list box.
		/// </summary>
		private Cursor draggingCursorNone;

		/// <summary>
		/// 　マウスが押された座標を格納する。空であればマウスが押されていないか移動中ではない。
		/// </summary>
		private Point mouseDownLocation;

		/// <summary>
		/// 	This callback reponds to the finish of a drop in an image panel.
		/// </summary>
		protected WithPanel_Clear_OnImagesDropInit panel_Clear_OnImagesDropInit;

		/// <summary>
		/// 	This callback catches an image that has been dropped in the image panel.
		/// </summary>
		protected WithPanel_Catch_OnImageDropped panel_Catch_OnImageDropped;

		/// <summary>
		/// 	This callback reponds to the finish of a drop in an image panel.
		/// </summary>
		protected WithPanel_Report_OnImagesDropFinished panel_Report_OnImagesDropFinished;

		/// <summary>
		/// 	This callback reponds to the start of a drag in an image panel.
		/// </summary>
		protected WithPanel_Clear_OnDragEnterInit panel_Clear_OnDragEnterInit;

		/// <summary>
		/// 	This callback reponds to the finish of a drag in an image panel.
		/// </summary>
		protected WithPanel_Report_OnDragEnterFinished panel_Report_OnDragEnterFinished;
		#endregion


		/// <summary>
		/// 構成。
		/// 
		/// <param name="listBox">The list box this image drag mechanism sits upon.</param>
		/// </summary>
		public ImgDrgTxtLstSystem(ListBox listBox) {
			this.listBox = listBox;

			MouseDownLocation = Point.Empty;

			// All four cursors start as whatever cursor is current at construction, so set the
			// properties before the first drag.
			DraggingCursorMove = Cursor.Current;
			DraggingCursorCopy = Cursor.Current;
			DraggingCursorLink = Cursor.Current;
			DraggingCursorNone = Cursor.Current;
		}


		#region Property Function
		/// <summary>
		/// 	The cursor to show when the user has an item from its list box.
		/// </summary>
		public Cursor DraggingCursorMove {
			get{
				return draggingCursorMove;
			}
			set{
				draggingCursorMove = value;
			}
		}


		/// <summary>
		/// 	The cursor to show when the user has an item from its list box.
		/// </summary>
		public Cursor DraggingCursorCopy {
			get{
				return draggingCursorCopy;
			}
			set{
				draggingCursorCopy = value;
			}
		}


		/// <summary>
		/// 	The cursor to show when the user has an item from its list box.
		/// </summary>
		public Cursor DraggingCursorLink {
			get{
				return draggingCursorLink;
			}
			set{
				draggingCursorLink = value;
			}
		}


		/// <summary>
		/// 	The cursor to show when the user has an item from its list box.
		/// </summary>
		public Cursor DraggingCursorNone {
			get{
				return draggingCursorNone;
			}
			set{
				draggingCursorNone = value;
			}
		}

		/// <summary>
		/// マウスが押された座標。
		/// </summary>
		public Point MouseDownLocation {
			get{
				return mouseDownLocation;
			}
			set{
				mouseDownLocation = value;
			}
		}
		#endregion


		/// <summary>
		/// 	State while through the listbox.  USed for list box and panel type.
		/// </summary>
		public void OnListBox_GiveFeedback(Object sender, System.Windows.Forms.GiveFeedbackEventArgs e) {
			// Don't let the last time's cursor's effect use.
			e.UseDefaultCursors = false;

			// Move is tested first, so an effect carrying several flags shows the Move cursor.
			// None is used only when no Move, Copy or Link bit is set.
			if ((e.Effect & DragDropEffects.Move) == DragDropEffects.Move){
				Cursor.Current = DraggingCursorMove;
			} else if ((e.Effect & DragDropEffects.Copy) == DragDropEffects.Copy) {
				Cursor.Current = DraggingCursorCopy;
			} else if ((e.Effect & DragDropEffects.Link) == DragDropEffects.Link) {
				Cursor.Current = DraggingCursorLink;
			} else {
				Cursor.Current = DraggingCursorNone;
			}
		}


		/// <summary>
		/// 	Version of feedback.
		/// </summary>
		public void OnListBox_QueryContinueDrag(Object sender, System.Windows.Forms.QueryContinueDragEventArgs e) {
			// If the ESC key has been pressed, then cancel this entire operation.
			if ((e.KeyState & 2) == 2) {
				// In Windows Forms drag key state, bit 2 is the right mouse button, so pressing it
				// during the drag cancels it.
				e.Action = DragAction.Cancel;
			}
		}


		/// <summary>
		/// マウスが押されたときに動作。
		/// </summary>
		/// <param name="sender">送信者。</param>
		/// <param name="e">イベント時引数。</param>
		public void OnListBox_MouseDown(Object sender, System.Windows.Forms.MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				ListBox listBox = (ListBox)sender;
				int index = listBox.IndexFromPoint(e.X, e.Y);
				if (0 <= index) {
					// A drag can begin only from a left press on an item; IndexFromPoint returns a
					// negative index off the items.
					mouseDownLocation = new Point(e.X, e.Y);
				} else {
					return;
				}
			} else {
				// Other buttons clear the point, so MouseMove will not start a drag.
				mouseDownLocation = Point.Empty;
			}
		}


		/// <summary>
		/// マウスが上がったときに動作。
		/// </summary>
		/// <param name="sender">送信者。</param>
		/// <param name="e">イベント時引数。</param>
		public void OnListBox_MouseUp(Object sender, System.Windows.Forms.MouseEventArgs e) {
			MouseDownLocation = Point.Empty;
		}


		/// <summary>
		/// 	This is the only event that instigates dragging away from a list box.
		/// The panel has its own behavior.
		/// </summary>
		public void OnListBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			//are we moving far enough for it to be a drag operation?
			if (mouseDownLocation != Point.Empty) {
				// The box is centred on the press point and movement inside it counts as a click.
				// For example, a press at (100,50) with a 4x4 DragSize gives the rectangle
				// (98,48,4,4); Contains excludes the right edge, so a move to (102,50) starts the
				// drag.
				Rectangle dragBox = new Rectangle(mouseDownLocation.X - SystemInformation.DragSize.Width / 2, mouseDownLocation.Y - SystemInformation.DragSize.Height / 2, SystemInformation.DragSize.Width, SystemInformation.DragSize.Height);
				if (!dragBox.Contains(e.X, e.Y)) {

					// Get ListBox
					ListBox listBox = (ListBox)sender;

					// Get selection
					ListBox.SelectedObjectCollection selectedItems = listBox.SelectedItems;

					// Put at least one change item into DataObject.
					if (selectedItems.Count <= 0) {
						// With nothing selected no drag starts, and the press point is kept, so
						// each later move outside the box checks again.
						return;
					}

					// Make data object
					string [] selections = new String[selectedItems.Count];
					// Indexes are captured before DoDragDrop, so removal after a Move uses the
					// positions the items had when the drag began.
					int [] selectedIndexes = new int[selectedItems.Count];

					// Setup data object for dragging off. Remember all of the selected items,
					// and their index for the cases that the element in the list box should disappear
					// after it has crossed the application.
					for (int intMem = 0; intMem < selectedItems.Count; intMem++) {
						// Items must be strings holding paths, or this cast throws
						// InvalidCastException.
						selections[intMem] = (string)selectedItems[intMem];
						selectedIndexes[intMem] = listBox.SelectedIndices[intMem];
					}

					// object passed to DoDragDrop
					IDataObject ido = new DataObject(System.Windows.Forms.DataFormats.FileDrop, selections);

					// Cleared before DoDragDrop, so no second drag starts until the next left press,
					// not even from the moves that Mono's drag loop still hands to this list box.
					mouseDownLocation = Point.Empty;

					// Start the drag region where the data can be drug over.
					DragDropEffects dropEffect =
						listBox.DoDragDrop(ido,
											DragDropEffects.All | DragDropEffects.Link);

					// Control this applications handling of the elements dragged off
					// or things that should happen to elements left behind.
					if (dropEffect == DragDropEffects.Move) {
						// Walks the saved indexes from last to first, so each RemoveAt only shifts
						// items after positions still waiting to be removed. Only an exact Move
						// result removes anything; a Copy, a Link or a combined result leaves the
						// list as it was.
						for (int indexInIndexes = selectedIndexes.Length - 1; 0 <= indexInIndexes; indexInIndexes--){
							listBox.Items.RemoveAt(selectedIndexes[indexInIndexes]);
						}
					}
				}
			}
		}


		/// <summary>
		/// 	This method is called to put text at the point where the user has dragged
		/// an item over the list box.
		/// </summary>
		public void OnListBox_DrawItem(Object sender, DrawItemEventArgs e) {
			e.DrawBackground();

			// Set up variables
			ListBox listBox = (ListBox)sender;
			string drawnString;
			if (0 <= e.Index) {
				// Only the file name is drawn, while the item keeps its full path: "dir\a.png"
				// shows as "a.png".
				drawnString = System.IO.Path.GetFileName((string)listBox.Items[e.Index]);
			} else {
				drawnString = System.IO.Path.GetFileName(listBox.Text);
				// A negative index resets the extent of the list given to the constructor, not
				// sender, so it regrows from the widths drawn next.
				this.listBox.HorizontalExtent = 0;
			}
			Font font = new Font("ＭＳ ゴシック", listBox.Font.Size);
			Brush brush = new SolidBrush(e.ForeColor);

			//build position info
			float verticalOffset = (e.Bounds.Height - e.Graphics.MeasureString(drawnString, font).Height) / 2;

			e.Graphics.DrawString(drawnString,
									font,
									brush,
									e.Bounds.X,
									e.Bounds.Y + verticalOffset);

			float workWidth = e.Graphics.MeasureString(drawnString, font).Width;
			// The extent only grows, up to the widest name drawn, truncated to an int.
			if (this.listBox.HorizontalExtent < workWidth) {
				this.listBox.HorizontalExtent = (int)workWidth;
			}

			// The font and brush are created on every draw, so they are disposed here each time.
			font.Dispose();
			brush.Dispose();

			e.DrawFocusRectangle();
		}


		/// <summary>
		/// 	Receive the Drop DataObject.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">DragEventAggs class.</param>
		public void OnPanel_DragDrop(Object sender, System.Windows.Forms.DragEventArgs e) {
			// Completely clear image and status info in panel and information shown in panel.
			panel_Clear_OnImagesDropInit(sender, e);

			// Verify that this is an text.
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				// Extract the data from the DataObject.
				string[] streamNames = (string[])e.Data.GetData(DataFormats.FileDrop, false);

				// Make log info.
				StringBuilder work = new StringBuilder();
				work.Append("ドロップされたファイル数=[");
				// The log holds a count line first, then one path per line; two files give three
				// lines.
				work.Append(streamNames.Length);
				work.Append("]\r\n");

				foreach(string streamName in streamNames){
					try{
						// The Bitmap constructor throws for a file it cannot read as an image. The
						// catch skips the callback for that file, and also swallows anything the
						// callback throws, but the path is still logged and the loop carries on.
						Bitmap droppedBitmap = new Bitmap(streamName);
						panel_Catch_OnImageDropped(sender, e, streamName, droppedBitmap);
					}catch(Exception){
					}

					work.Append(streamName);
					work.Append("\r\n");
				}

				panel_Report_OnImagesDropFinished(sender,
												  e,
												  work.ToString(),
												  "ファイル・パスのようなものがパネルの上に落とされました。");
			} else {
				panel_Report_OnImagesDropFinished(sender,
												  e,
												  "",
												  "何かパネルの上に落とされましたが、文字列としても画像としても読み取れませんでした。");
			}
		}


		/// <summary>
		/// 	This callback reponds to the finish of a drop in an image panel.
		/// </summary>
		public WithPanel_Clear_OnImagesDropInit Panel_Clear_OnImagesDropInit {
			// Must be set before OnPanel_DragDrop runs, because that method invokes it directly
			// with no null check; the same holds for the other four callbacks.
			get{
				return panel_Clear_OnImagesDropInit;
			}
			set{
				panel_Clear_OnImagesDropInit = value;
			}
		}


		/// <summary>
		/// 	This callback catches an image that has been dropped in the image panel.
		/// </summary>
		public WithPanel_Catch_OnImageDropped Panel_Catch_OnImageDropped {
			get{
				return panel_Catch_OnImageDropped;
			}
			set{
				panel_Catch_OnImageDropped = value;
			}
		}


		/// <summary>
		/// 	This callback reponds to the finish of a drop in an image panel.
		/// </summary>
		public WithPanel_Report_OnImagesDropFinished Panel_Report_OnImagesDropFinished {
			get{
				return panel_Report_OnImagesDropFinished;
			}
			set{
				panel_Report_OnImagesDropFinished = value;
			}
		}


		/// <summary>
		/// Decides the panel's effect when data enters it. Copy is accepted only when a FileDrop
		/// holds at least one file that loads as a Bitmap. Panel_Clear_OnDragEnterInit and
		/// Panel_Report_OnDragEnterFinished must both be set before this is attached.
		/// </summary>
		public void OnPanel_DragEnter(Object sender, System.Windows.Forms.DragEventArgs e) {
			// Completely clear image and status info in panel and information shown in panel.
			panel_Clear_OnDragEnterInit(sender, e);

			// Make log info.
			StringBuilder work = new StringBuilder();
			work.Append("ドラッグされてきたデータの形式の個数=[");
			work.Append(e.Data.GetFormats().Length);
			work.Append("]\r\n");

			foreach(string dataForm in e.Data.GetFormats()){
				work.Append(dataForm);
				work.Append("\r\n");
			}

			string debugFormatsString = work.ToString();

			string debugStatusEntersText, debugStatusReceivesTxt;

			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				debugStatusEntersText = "ファイルのようなものがパネルの上にドラッグされてきました。";

				// Extract the data from the DataObject.
				Object fileDropData = e.Data.GetData(DataFormats.FileDrop, false);
				bool canReadImage = false;
				// When FileDrop data is not a string array, e.Effect is left unchanged and the
				// receive status is empty.
				if (fileDropData is string[]) {
					foreach(string streamName in (string[])fileDropData){
						try{
							// Each candidate file is fully loaded just to test it, and the loop
							// keeps going after the first success.
							Bitmap droppedBitmap = new Bitmap(streamName);
							droppedBitmap.Dispose();
							canReadImage = true;
						}catch(Exception){
						}
					}
					
					if (canReadImage) {
						// Copy is the only effect the panel accepts.
						e.Effect = DragDropEffects.Copy;
						debugStatusReceivesTxt = "コピーの受け入れ態勢をとります。画像として読み取れるファイルがありました。";
					} else {
						e.Effect = DragDropEffects.None;
						debugStatusReceivesTxt = "受け入れない態勢をとります。画像として読み取れるファイルがありませんでした。";
					}
				} else {
					debugStatusReceivesTxt = "";
				}
			} else {
				debugStatusEntersText = "何かパネルの上にドラッグされてきました。";
				e.Effect = DragDropEffects.None;
				debugStatusReceivesTxt = "受け入れない態勢をとります。ファイルとして読み取れません。";
			}

			panel_Report_OnDragEnterFinished(sender, e, debugFormatsString, debugStatusEntersText, debugStatusReceivesTxt);
		}


		/// <summary>
		/// 	This callback reponds to the start of a drag in an image panel.
		/// </summary>
		public WithPanel_Clear_OnDragEnterInit Panel_Clear_OnDragEnterInit {
			get{
				return panel_Clear_OnDragEnterInit;
			}
			set{
				panel_Clear_OnDragEnterInit = value;
			}
		}


		/// <summary>
		/// 	This callback reponds to the finish of a drag in an image panel.
		/// </summary>
		public WithPanel_Report_OnDragEnterFinished Panel_Report_OnDragEnterFinished {
			get{
				return panel_Report_OnDragEnterFinished;
			}
			set{
				panel_Report_OnDragEnterFinished = value;
			}
		}
	}
}
