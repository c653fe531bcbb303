/*
 * A linked list whose Add appends to the end through AddLast.
 */
using System.Collections.Generic;

namespace Windows_Game_2010_01_23
{
    public class UnorderedList<T> : LinkedList<T>
    {
        public void Add(T value)
        {
            AddLast(value);
        }
    }
}
