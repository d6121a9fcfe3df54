// Part of the stand-in for the native AllezaPDFCore (see README): a position in a page's text.
// It keeps the letter's index, so a Selection taken from one PageWrapper of a page works on
// another wrapper of the same page.
namespace AllezaPDFCore
{
    public class Selection
    {
        internal Selection(Box box, int index)
        {
            this.box = box;
            this.index = index;
        }

        /// <summary>
        /// The letter's box at the scale the selection was asked at.
        /// </summary>
        public Box box;

        internal int index;
    }
}
