using System.Collections.Generic;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// A thin List subclass that adds no ordering logic of its own, so element order is simply
    /// insertion order plus whatever List operations the caller applies.
    /// </summary>
    public class OrderedList<T> : List<T>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public OrderedList() : base() {}

        /// <summary>
        /// Initializes a new instance of the list class that is empty and has the specified initial capacity.
        /// </summary>
        /// <param name="capacity">The number of elements that the new list can initially store.</param>
        public OrderedList(int capacity) : base(capacity) {}
    }
}
