/*
 * Builds a window with an owner-drawn, multi-select list box filled from the command-line
 * arguments, a zoomed image panel, a multiline text box and a status strip, then ties them
 * together through one ImgDrgTxtLstSystem. The list box's mouse, feedback, query and draw events
 * go to the system, as do the panel's DragEnter and DragDrop. The system reports back through five
 * delegates set here, which clear or fill the text box and status label and set the panel's
 * background image. All wiring is done before Application.Run, which blocks until the form closes.
 */
#region using
using System;
using System.Windows.Forms;
using System.Drawing;
using Xenon.ImgDrgTxtLstLib;
#endregion


namespace Xenon.ImgDrgTxtLstExample {
	/// <summary>
	/// 	The host form's part of the [Use] steps of ImgDrgTxtLstSystem: a list box of the image
	/// paths given on the command line, an image panel, and a text box and status line for the reports.
	/// </summary>
	public static class Program {
		/// <summary>
		/// 起動。引数は画像ファイルのパス。
		/// </summary>
		[STAThread]
		public static void Main(string[] args) {
			Application.EnableVisualStyles();

			Form form = new Form();
			form.Text = "ImgDrgTxtLstLib";
			form.ClientSize = new Size(640, 400);

			ListBox listBox = new ListBox();
			listBox.AllowDrop = true;
			listBox.SelectionMode = SelectionMode.MultiExtended;
			// With OwnerDrawFixed the list box draws no item text itself, so items appear only
			// through the DrawItem handler wired below.
			listBox.DrawMode = DrawMode.OwnerDrawFixed;
			// The scroll bar appears only once HorizontalExtent exceeds the box width, and the
			// tests expect the draw handler to grow that extent.
			listBox.HorizontalScrollbar = true;
			listBox.Dock = DockStyle.Left;
			listBox.Width = 200;
			listBox.Items.AddRange(args);

			Panel panel = new Panel();
			panel.AllowDrop = true;
			panel.Dock = DockStyle.Fill;
			panel.BorderStyle = BorderStyle.FixedSingle;
			panel.BackgroundImageLayout = ImageLayout.Zoom;

			TextBox textBox = new TextBox();
			textBox.Multiline = true;
			textBox.ScrollBars = ScrollBars.Both;
			textBox.Dock = DockStyle.Bottom;
			textBox.Height = 100;

			StatusStrip statusStrip = new StatusStrip();
			ToolStripStatusLabel statusLabel = new ToolStripStatusLabel();
			statusStrip.Items.Add(statusLabel);

			// The panel is added first so that, as docking lays out the collection from its last
			// control back, the Fill panel gets only the space left by the bottom and left
			// controls.
			form.Controls.Add(panel);
			form.Controls.Add(listBox);
			form.Controls.Add(textBox);
			form.Controls.Add(statusStrip);

			// The ImageDragList system object, attached to the list box's events.
			ImgDrgTxtLstSystem system = new ImgDrgTxtLstSystem(listBox);
			// The tests expect the strongest allowed effect to pick the cursor, with Move before
			// Copy, Copy before Link, and None when none of these is allowed.
			system.DraggingCursorMove = Cursors.SizeAll;
			system.DraggingCursorCopy = Cursors.Hand;
			system.DraggingCursorLink = Cursors.UpArrow;
			system.DraggingCursorNone = Cursors.No;
			listBox.GiveFeedback += system.OnListBox_GiveFeedback;
			listBox.QueryContinueDrag += system.OnListBox_QueryContinueDrag;
			listBox.MouseDown += system.OnListBox_MouseDown;
			listBox.MouseUp += system.OnListBox_MouseUp;
			listBox.MouseMove += system.OnListBox_MouseMove;
			listBox.DrawItem += system.OnListBox_DrawItem;

			// The panel's drop and its five callbacks.
			panel.DragEnter += system.OnPanel_DragEnter;
			panel.DragDrop += system.OnPanel_DragDrop;
			// Clearing on each enter keeps a report from an earlier drag from staying on screen.
			system.Panel_Clear_OnDragEnterInit = delegate(object sender, DragEventArgs e) {
				textBox.Text = "";
				statusLabel.Text = "";
			};
			system.Panel_Report_OnDragEnterFinished = delegate(object sender, DragEventArgs e, string debugFormatsText, string debugStatusEntersText, string debugStatusReceivesTxt) {
				textBox.Text = debugFormatsText;
				// The two status parts are joined with no separator.
				statusLabel.Text = debugStatusEntersText + debugStatusReceivesTxt;
			};
			system.Panel_Clear_OnImagesDropInit = delegate(object sender, DragEventArgs e) {
				textBox.Text = "";
				statusLabel.Text = "";
				// Removing the old image first leaves the panel empty when the drop holds no
				// loadable image.
				panel.BackgroundImage = null;
			};
			system.Panel_Catch_OnImageDropped = delegate(object sender, DragEventArgs e, string fileName, Bitmap droppedBitmap) {
				// If this runs for several files, each call replaces the background, so the last
				// image stays.
				panel.BackgroundImage = droppedBitmap;
			};
			system.Panel_Report_OnImagesDropFinished = delegate(object sender, DragEventArgs e, string debugMessage1, string debugStatusResultMessage) {
				textBox.Text = debugMessage1;
				statusLabel.Text = debugStatusResultMessage;
			};

			Application.Run(form);
		}
	}
}
