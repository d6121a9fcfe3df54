/*
 * Names the two directions a search can run: forward or backward.
 */
namespace Alleza.PDFViewer
{
	public enum SearchDirection { SearchForward, SearchBackward }
}
