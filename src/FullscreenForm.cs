using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alleza.PDFViewer
{
	/// <summary>
	/// Borrows the view's canvas control rather than copying it, so the canvas lives here until
	/// the form closes and returns it.
	/// </summary>
	public class FullscreenForm : Form
	{
		#region fields
		private PDFView _mainView;
		private Control _oldParent;
		private Size _oldSize;
		private Point _oldLocation;
		#endregion
		public FullscreenForm(PDFView view)
		{
			this._mainView = view;

			// Must run after _mainView is set, because it saves and reparents the canvas.
			this.InitializeComponent();
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			WindowState = FormWindowState.Maximized;
			ShowInTaskbar = false;

			this.Resize += new EventHandler(FullscreenForm_Resize);
			KeyDown += new KeyEventHandler(FullscreenForm_KeyDown);
			FormClosing += new FormClosingEventHandler(FullscreenForm_FormClosing);
		}
		public static void show(PDFView view)
		{
			FullscreenForm form = new FullscreenForm(view);
			form.Show();
		}
		#region events
		private void FullscreenForm_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Escape)
			{
				// FormClosing gives the canvas back before the form disposes it.
				this.Close();
			}
		}
		private void FullscreenForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// However the form is closed, the canvas goes back before the form disposes it.
			this.restoreState(this._mainView.Canvas);
		}
		private void FullscreenForm_Resize(object sender, EventArgs e)
		{
			// Keeps the canvas filling the client area after maximising.
			this._mainView.Canvas.Size = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height);
		}
		#endregion

		private void InitializeComponent()
		{
			this.saveState(this._mainView.Canvas);

			this._mainView.Canvas.Parent = this;
			this._mainView.Canvas.Location = new Point(0, 0);
		}

		private void saveState(Control control)
		{
			this._oldParent = control.Parent;
			this._oldSize = control.Size;
			this._oldLocation = control.Location;
		}
		private void restoreState(Control control)
		{
			control.Parent = this._oldParent;
			control.Size = this._oldSize;
			control.Location = this._oldLocation;
		}
	}
}
