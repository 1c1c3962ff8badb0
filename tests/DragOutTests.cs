#region using
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xenon.ImgDrgTxtLstLib;
#endregion


namespace Xenon.ImgDrgTxtLstLib.Tests {
	/// <summary>
	/// 	A real drag out of a shown list box onto a panel of the same form, with the pointer
	/// driven by xdotool on the X display the tests run under.
	/// </summary>
	public class DragOutTests {
		#region Instance Variable
		private string[] paths = { Path.Combine(Path.GetTempPath(), "a.png"), Path.Combine(Path.GetTempPath(), "b.png"), Path.Combine(Path.GetTempPath(), "c.png") };
		private string[] dropped;
		private ManualResetEvent shown = new ManualResetEvent(false);
		private ManualResetEvent dragReturned = new ManualResetEvent(false);
		private ManualResetEvent dropArrived = new ManualResetEvent(false);
		#endregion

		[Fact]
		public void SelectedPathsArriveAsFileDropAndLeaveTheListOnlyWhenMoved() {
			Assert.Equal(new string[] { paths[1] }, DragOut(DragDropEffects.Move, "1", 0, true));
			Assert.Equal(new string[] { paths[0], paths[2] }, dropped);

			Assert.Equal(paths, DragOut(DragDropEffects.Copy, "1", 0, true));
			Assert.Equal(new string[] { paths[0], paths[2] }, dropped);
		}

		[Fact]
		public void RightPressOrPressOffTheItemsStartsNoDrag() {
			Assert.Equal(paths, DragOut(DragDropEffects.Move, "3", 0, false));
			Assert.Null(dropped);
			Assert.Equal(paths, DragOut(DragDropEffects.Move, "1", 150, false));
			Assert.Null(dropped);
		}

		/// <summary>
		/// 	Selects the last item, presses the button with Control at the given height below the
		/// first item, moves onto the target that takes the given effect, and releases. Returns the
		/// items left in the list.
		/// </summary>
		private string[] DragOut(DragDropEffects takes, string button, int belowFirstItem, bool dragExpected) {
			dropped = null;
			shown.Reset();
			dragReturned.Reset();
			dropArrived.Reset();
			bool dragging = false;
			Form form = new Form();
			ListBox listBox = new ListBox();
			Thread thread = new Thread(delegate() {
				form.StartPosition = FormStartPosition.Manual;
				form.Location = new Point(0, 0);
				form.ClientSize = new Size(400, 300);
				listBox.SelectionMode = SelectionMode.MultiExtended;
				listBox.Dock = DockStyle.Left;
				listBox.Items.AddRange(paths);
				Panel target = new Panel();
				target.AllowDrop = true;
				target.Dock = DockStyle.Fill;
				form.Controls.Add(target);
				form.Controls.Add(listBox);

				ImgDrgTxtLstSystem system = new ImgDrgTxtLstSystem(listBox);
				listBox.GiveFeedback += system.OnListBox_GiveFeedback;
				listBox.GiveFeedback += delegate(object sender, GiveFeedbackEventArgs e) { dragging = true; };
				listBox.QueryContinueDrag += system.OnListBox_QueryContinueDrag;
				listBox.MouseDown += system.OnListBox_MouseDown;
				listBox.MouseUp += system.OnListBox_MouseUp;
				listBox.MouseMove += system.OnListBox_MouseMove;
				// Runs after the system's MouseMove, so after its DoDragDrop has returned.
				listBox.MouseMove += delegate(object sender, MouseEventArgs e) {
					if (dragging) {
						dragReturned.Set();
					}
				};
				target.DragEnter += delegate(object sender, DragEventArgs e) { e.Effect = takes; };
				target.DragOver += delegate(object sender, DragEventArgs e) { e.Effect = takes; };
				target.DragDrop += delegate(object sender, DragEventArgs e) {
					dropped = (string[])e.Data.GetData(DataFormats.FileDrop);
					dropArrived.Set();
				};
				form.Shown += delegate(object sender, EventArgs e) {
					listBox.SetSelected(2, true);
					shown.Set();
				};
				Application.Run(form);
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			try{
				Assert.True(shown.WaitOne(10000));
				Point from = Point.Empty, to = Point.Empty;
				form.Invoke((MethodInvoker)delegate() {
					Rectangle item = listBox.GetItemRectangle(0);
					from = listBox.PointToScreen(new Point(item.X + 20, item.Y + item.Height / 2 + belowFirstItem));
					to = form.PointToScreen(new Point(300, 150));
				});
				Xdotool("mousemove " + from.X + " " + from.Y);
				// Control adds the pressed item to the selection, and is held until the drag starts.
				Xdotool("keydown ctrl");
				Xdotool("mousedown " + button);
				// Sideways first, so the list box's own drag selection takes in no other item.
				for (int x = from.X + 20; x < to.X; x += 60) {
					Xdotool("mousemove " + x + " " + from.Y);
				}
				Xdotool("keyup ctrl");
				Xdotool("mousemove " + to.X + " " + to.Y);
				Thread.Sleep(500);
				Xdotool("mouseup " + button);
				// Mono may deliver the drop just after DoDragDrop has returned, so both are awaited.
				Assert.Equal(dragExpected, dragReturned.WaitOne(dragExpected ? 10000 : 2000));
				Assert.Equal(dragExpected, dropArrived.WaitOne(dragExpected ? 10000 : 0));
			}finally{
				form.BeginInvoke((MethodInvoker)form.Close);
				thread.Join(10000);
			}
			return listBox.Items.Cast<string>().ToArray();
		}

		private static void Xdotool(string arguments) {
			using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false })) {
				process.WaitForExit(5000);
			}
			Thread.Sleep(100);
		}
	}
}
