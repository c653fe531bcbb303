/*
 * A list of rectangles that takes its starting capacity at construction.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    public class RectangleCollection : List<Rectangle>
    {
        public RectangleCollection(int capacity) : base(capacity) { }
    }
}
