/*
 * Shows the given text to the user in a standard modal message box.
 */
using System.Windows.Forms;

namespace Alleza.PDFViewer
{
    public static class ShowInfo
    {
        public static void ShowMessage(string msg)
        {
            MessageBox.Show(msg);
        }
    }
}
