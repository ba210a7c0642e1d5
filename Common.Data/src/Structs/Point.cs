/*
 * Mutable pair of integer coordinates; the constructor chains to this() before assigning both.
 */
namespace Common.Data.Structs
{
    internal struct Point
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Point(int x, int y)
            : this()
        {
            X = x;
            Y = y;
        }
    }
}
