/*
 * Checks stepping through hits in the view and the core's search on one page. The view's PDF has
 * two hits on page 1, none on page 2 and one on page 3. Forward search visits hit 0 and hit 1 on
 * page 1, then hit 0 on page 3, then wraps to page 1; a backward step wraps back to page 3.
 */
using System.Collections.Generic;
using System.Drawing;
using AllezaPDFCore;
using Xunit;

namespace Alleza.PDFViewer.Tests
{
    public class SearchTests
    {
        [Fact]
        public void SearchStepsThroughEveryHitBothWaysAndTellsWhenThereIsNone()
        {
            using (Host host = new Host())
            {
                host.Open("Find me\nand find me again", "Nothing here", "Last one: find me");
                host.WaitFor(0);
                Assert.True(host.View.search("find me", SearchDirection.SearchForward));
                Assert.True(highlighted(host, 1, 0) && !highlighted(host, 1, 1));
                Assert.True(host.View.search("find me", SearchDirection.SearchForward));
                Assert.True(highlighted(host, 1, 1) && !highlighted(host, 1, 0));
                Assert.True(host.View.search("find me", SearchDirection.SearchForward));
                Assert.True(highlighted(host, 3, 0));
                Assert.True(host.View.search("find me", SearchDirection.SearchForward));
                Assert.True(highlighted(host, 1, 0));
                Assert.True(host.View.search("find me", SearchDirection.SearchBackward));
                Assert.True(highlighted(host, 3, 0));

                bool found = true;
                // A search with no hit shows a message, returns false and keeps the last
                // highlight.
                Assert.True(host.ClosingMessage(() => found = host.View.search("absent", SearchDirection.SearchForward)));
                Assert.False(found);
                Assert.True(highlighted(host, 3, 0));
            }
        }

        [Fact]
        public void CoreSearchIsCaseInsensitiveAndBoxesEachHitWhereItsLettersStand()
        {
            // "World" matches both "world" and "WORLD", giving two boxes, while an empty string
            // finds nothing.
            PageWrapper page = Host.CorePage("Hello world, WORLD");
            Assert.False(page.searchText(""));
            Assert.True(page.searchText("World"));
            List<Box> hits = new List<Box>();
            page.getSearchHits(hits, 1.0f);
            Assert.Equal(2, hits.Count);
            // Helvetica 12 pt from x 72 on the baseline y 700 of a 792 pt page: "Hello " is
            // 30.67 pt wide and "world" 28.67 pt; the box is one point size high around the line.
            Assert.Equal(102.67, hits[0].left, 1);
            // 131.34 is 102.67 plus the 28.67 pt width of "world".
            Assert.Equal(131.34, hits[0].right, 1);
            // Counted from the top, the baseline lies at 792 - 700 = 92. The box runs from 9 pt
            // above it (83) to 3 pt below it (95).
            Assert.Equal(83, hits[0].top, 1);
            Assert.Equal(95, hits[0].bottom, 1);
            Assert.True(hits[1].left > hits[0].right);
        }

        /// <summary>
        /// Whether the page's search hit (its index) is drawn in the highlight colour in the view,
        /// once the hit's page is shown.
        /// </summary>
        static bool highlighted(Host host, int pageNumber, int index)
        {
            Assert.Equal(pageNumber, host.View.PageNumber);
            Bitmap bitmap = host.WaitFor(pageNumber - 1);
            PDFPage page = host.View.findPage(pageNumber);
            // The page is searched again so its hit list can be indexed. transform turns the hit
            // box into bitmap pixels, and the top-left pixel is compared with the highlight
            // colour.
            page.search("find me");
            Box box = page.transform(page.SearchHits[index]);
            return bitmap.GetPixel((int)box.left, (int)box.top).ToArgb() == host.View.HighlightColor.ToArgb();
        }
    }
}
