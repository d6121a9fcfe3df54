namespace Alleza.PDFViewer
{
	//
	// Summary:
	//     Describes zoom modes.
	public enum Zoom
	{
		//
		// Summary:
		//     Fits the whole page within the zoom canvas.
		FitPage = 0,
		//
		// Summary:
		//     Shows the page at its actual size.
		ActualSize = 1,
		//
		// Summary:
		//     Fits the page's width to the zoom canvas.
		FitWidth = 2,
		//
		// Summary:
		//     Fits the content of the page to the zoom canvas.
		FitContent = 3,
		//
		// Summary:
		//     Zoom at 25%.
		Percent25 = 4,
		//
		// Summary:
		//     Zoom at 50%.
		Percent50 = 5,
		//
		// Summary:
		//     Zoom at 75%.
		Percent75 = 6,
		//
		// Summary:
		//     Zoom at 100%.
		Percent100 = 7,
		//
		// Summary:
		//     Zoom at 125%.
		Percent125 = 8,
		//
		// Summary:
		//     Zoom at 150%.
		Percent150 = 9,
		//
		// Summary:
		//     Zoom at 200%.
		Percent200 = 10,
		//
		// Summary:
		//     Zoom at 250%.
		Percent250 = 11,
		//
		// Summary:
		//     Zoom at 300%.
		Percent300 = 12,
		//
		// Summary:
		//     Zoom at 400%.
		Percent400 = 13
	}
}
