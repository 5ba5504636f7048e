using System.Collections.Generic;
using System.Drawing;

namespace LAYER
{
    /// <summary>
    /// A closed loop of 2D integer points, such as one room boundary.
    /// </summary>
    public class JtLoop : List<Point>
    {
        public JtLoop(int capacity) : base(capacity)
        {
        }
    }
}
