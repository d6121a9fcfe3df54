// Part of the stand-in for the native AllezaPDFCore (see README): a rectangle on a page, top-down
// (top < bottom), in points times the scale it was asked at.
namespace AllezaPDFCore
{
    public class Box
    {
        public float left;
        public float top;
        public float right;
        public float bottom;
    }
}
