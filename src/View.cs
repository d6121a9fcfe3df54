namespace Alleza.PDFViewer
{
	//
	// Summary:
	//     Describes the possible layout of the document pages.
	public enum View
	{
		//
		// Summary:
		//     The pages are layed out sequentially.
		SinglePage = 0,
		//
		// Summary:
		//     The pages are layed out sequentially from left to right.
		Facing = 1,
		//
		// Summary:
		//     The pages are layed out in a book view.
		BookView = 2
	}
}
