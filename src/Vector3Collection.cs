using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// A named List of Vector3 with no extra behaviour, so all List semantics apply unchanged.
    /// </summary>
    public class Vector3Collection : List<Vector3>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Vector3Collection() : base() { }

        /// <summary>
        /// Initializes a new instance of the list class that is empty and has the specified initial capacity.
        /// </summary>
        /// <param name="capacity">The number of elements that the new list can initially store.</param>
        public Vector3Collection(int capacity) : base(capacity) { }
    }
}
