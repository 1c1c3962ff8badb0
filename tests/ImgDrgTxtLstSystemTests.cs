/*
 * Drives each handler of the system directly with hand-built event args, without showing a form.
 * The constructor writes a 7x5 PNG and a plain text file into a fresh temp folder and sets all
 * five callbacks to record into caught, debugText and statusText, and Dispose deletes the folder.
 * xUnit makes a new instance for each test, so every test starts with empty records and new files.
 */
#region using
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;
using Xenon.ImgDrgTxtLstLib;
#endregion

// The drag-out test drives the one pointer of the display, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Xenon.ImgDrgTxtLstLib.Tests {
	/// <summary>
	/// 	One test for each handler that the host attaches, on real controls and files.
	/// </summary>
	public class ImgDrgTxtLstSystemTests : IDisposable {
		#region Instance Variable
		/// <summary>
		/// A random folder name keeps files from another run from clashing with these.
		/// </summary>
		private string directory;
		private string imagePath;
		private string textPath;
		/// <summary>
		/// This list box is never shown; the tests here use it only for the panel, feedback and
		/// query handlers.
		/// </summary>
		private ImgDrgTxtLstSystem system = new ImgDrgTxtLstSystem(new ListBox());
		/// <summary>
		/// Both clear callbacks add "clear", so the order of entries shows that clearing came
		/// before any catch.
		/// </summary>
		private List<string> caught = new List<string>();
		/// <summary>
		/// Both report callbacks overwrite these, so only the latest report is kept.
		/// </summary>
		private string debugText, statusText;
		#endregion

		/// <summary>
		/// 	A 7x5 PNG and a text file that is no image, and a system whose five callbacks record what they get.
		/// </summary>
		public ImgDrgTxtLstSystemTests() {
			directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(directory);
			imagePath = Path.Combine(directory, "image.png");
			textPath = Path.Combine(directory, "text.txt");
			// The odd 7x5 size lets the drop test check that the bitmap it gets is this file
			// decoded.
			using (Bitmap bitmap = new Bitmap(7, 5)) {
				bitmap.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
			}
			File.WriteAllText(textPath, "no image");

			system.Panel_Clear_OnImagesDropInit = delegate(object sender, DragEventArgs e) { caught.Add("clear"); };
			system.Panel_Catch_OnImageDropped = delegate(object sender, DragEventArgs e, string fileName, Bitmap droppedBitmap) {
				caught.Add(fileName + " " + droppedBitmap.Size);
			};
			system.Panel_Report_OnImagesDropFinished = delegate(object sender, DragEventArgs e, string debugMessage1, string debugStatusResultMessage) {
				debugText = debugMessage1;
				statusText = debugStatusResultMessage;
			};
			system.Panel_Clear_OnDragEnterInit = delegate(object sender, DragEventArgs e) { caught.Add("clear"); };
			system.Panel_Report_OnDragEnterFinished = delegate(object sender, DragEventArgs e, string debugFormatsText, string debugStatusEntersText, string debugStatusReceivesTxt) {
				debugText = debugFormatsText;
				statusText = debugStatusEntersText + debugStatusReceivesTxt;
			};
		}

		public void Dispose() {
			Directory.Delete(directory, true);
		}

		private static DragEventArgs Drag(IDataObject data) {
			// The arguments are data, key state 0, point (0,0), allowed effects All and current
			// effect Link; starting at Link shows that the handler itself set Copy or None.
			return new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.Link);
		}

		[Fact]
		public void PanelDropHandsOnOnlyTheImagesAndLogsEveryPath() {
			system.OnPanel_DragDrop(null, Drag(new DataObject(DataFormats.FileDrop, new string[] { imagePath, textPath })));
			// One clear, then one catch for the image only, even though the text file was dropped
			// too.
			Assert.Equal(new string[] { "clear", imagePath + " " + new Size(7, 5) }, caught);
			// Both paths are still expected in the log, after a count of 2, each on its own CRLF
			// line.
			Assert.Equal("ドロップされたファイル数=[2]\r\n" + imagePath + "\r\n" + textPath + "\r\n", debugText);

			// Data with no file list is expected to report an empty debug text and a status saying
			// it could not be read.
			system.OnPanel_DragDrop(null, Drag(new DataObject(DataFormats.Text, "text")));
			Assert.Equal("", debugText);
			Assert.Contains("読み取れませんでした", statusText);
		}

		[Fact]
		public void PanelDragEnterCopiesOnlyWhenAFileLoadsAsAnImage() {
			// The text file comes first, so a failing file ahead of an image must not stop the
			// Copy.
			DragEventArgs withImage = Drag(new DataObject(DataFormats.FileDrop, new string[] { textPath, imagePath }));
			system.OnPanel_DragEnter(null, withImage);
			Assert.Equal(DragDropEffects.Copy, withImage.Effect);
			Assert.Equal("ドラッグされてきたデータの形式の個数=[1]\r\n" + DataFormats.FileDrop + "\r\n", debugText);

			DragEventArgs withoutImage = Drag(new DataObject(DataFormats.FileDrop, new string[] { textPath }));
			system.OnPanel_DragEnter(null, withoutImage);
			Assert.Equal(DragDropEffects.None, withoutImage.Effect);

			DataObject text = new DataObject(DataFormats.Text, "text");
			DragEventArgs notFiles = Drag(text);
			system.OnPanel_DragEnter(null, notFiles);
			Assert.Equal(DragDropEffects.None, notFiles.Effect);
			// A text DataObject can expose several formats, so the expected count comes from
			// GetFormats rather than a fixed number.
			Assert.StartsWith("ドラッグされてきたデータの形式の個数=[" + text.GetFormats().Length + "]\r\n", debugText);
			foreach (string format in text.GetFormats()) {
				// The leading "\n" makes each format match only as a whole line.
				Assert.Contains("\n" + format + "\r\n", debugText);
			}
		}

		[Fact]
		public void DrawItemShowsTheFileNameAndGrowsTheExtentToIt() {
			ListBox listBox = new ListBox();
			ImgDrgTxtLstSystem listSystem = new ImgDrgTxtLstSystem(listBox);
			// A short name, the same name under a long folder, and a longer name.
			listBox.Items.AddRange(new object[] { "a.png", Path.Combine(directory, "a_long_folder_name", "a.png"), "a_longer_name.png" });
			using (Bitmap bitmap = new Bitmap(400, 20))
			using (Graphics graphics = Graphics.FromImage(bitmap)) {
				Action<int> draw = delegate(int index) {
					listSystem.OnListBox_DrawItem(listBox, new DrawItemEventArgs(graphics, listBox.Font, new Rectangle(0, 0, 400, 20), index, DrawItemState.None, Color.Black, Color.White));
				};
				draw(0);
				// After item 0 the extent is taken as the width of "a.png".
				int nameWidth = listBox.HorizontalExtent;
				Assert.True(0 < nameWidth);
				int inked = 0;
				for (int x = 0; x < nameWidth; x++) {
					for (int y = 0; y < 20; y++) {
						// Counts non-white pixels within that width to show the name was drawn.
						inked += bitmap.GetPixel(x, y).ToArgb() == Color.White.ToArgb() ? 0 : 1;
					}
				}
				Assert.True(0 < inked);

				draw(1);
				// Same file name on a longer path leaves the extent unchanged, so width follows
				// the file name, not the full path.
				Assert.Equal(nameWidth, listBox.HorizontalExtent);
				draw(2);
				int longerWidth = listBox.HorizontalExtent;
				Assert.True(nameWidth < longerWidth);
				draw(0);
				// Drawing a shorter name again does not shrink the extent.
				Assert.Equal(longerWidth, listBox.HorizontalExtent);
				draw(-1);
				// Index -1 is expected to bring the extent below even the shortest name's width.
				Assert.True(listBox.HorizontalExtent < nameWidth);
			}
		}

		[Fact]
		public void GiveFeedbackShowsTheCursorOfTheStrongestEffect() {
			system.DraggingCursorMove = Cursors.SizeAll;
			system.DraggingCursorCopy = Cursors.Hand;
			system.DraggingCursorLink = Cursors.UpArrow;
			system.DraggingCursorNone = Cursors.No;
			// All holds Move, Copy|Link has Copy as its strongest effect, Link stands alone, and
			// Scroll has none of the three, so it maps to the None cursor.
			DragDropEffects[] effects = { DragDropEffects.All, DragDropEffects.Copy | DragDropEffects.Link, DragDropEffects.Link, DragDropEffects.Scroll };
			Cursor[] cursors = { Cursors.SizeAll, Cursors.Hand, Cursors.UpArrow, Cursors.No };
			for (int index = 0; index < effects.Length; index++) {
				GiveFeedbackEventArgs e = new GiveFeedbackEventArgs(effects[index], true);
				system.OnListBox_GiveFeedback(null, e);
				// Default cursors must be off, or the system would draw over the Cursor.Current
				// set by the handler.
				Assert.False(e.UseDefaultCursors);
				Assert.Same(cursors[index], Cursor.Current);
			}
		}

		[Fact]
		public void RightButtonCancelsTheDrag() {
			// Key state bit 1 is the left button and bit 2 the right, so a right press cancels
			// even while the left is held.
			QueryContinueDragEventArgs right = new QueryContinueDragEventArgs(1 | 2, false, DragAction.Continue);
			system.OnListBox_QueryContinueDrag(null, right);
			Assert.Equal(DragAction.Cancel, right.Action);

			// Bit 4 is Shift; with only the left button down, a Drop is left as it is.
			QueryContinueDragEventArgs left = new QueryContinueDragEventArgs(1 | 4, false, DragAction.Drop);
			system.OnListBox_QueryContinueDrag(null, left);
			Assert.Equal(DragAction.Drop, left.Action);
		}
	}
}
