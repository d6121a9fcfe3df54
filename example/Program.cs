using System;
using System.Drawing;
using System.Windows.Forms;
using Alleza.PDFViewer;

namespace Example
{
    /// <summary>
    /// A form hosting a PDFView that opens the PDF file named by the first argument.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form();
            form.Text = "Alleza.PDFViewer";
            form.Size = new Size(800, 1000);
            PDFView view = new PDFView();
            view.Dock = DockStyle.Fill;
            form.Controls.Add(view);
            form.Shown += delegate
            {
                if (args.Length > 0)
                    view.open(args[0]);
            };
            Application.Run(form);
        }
    }
}
