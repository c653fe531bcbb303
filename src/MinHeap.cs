using System;
using System.Collections.Generic;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// Array-based binary min-heap: the children of i sit at 2i+1 and 2i+2, and nilIndex counts the
    /// elements.
    /// </summary>
    public class MinHeap<T>
    {
        protected T[] heap;
        protected int nilIndex;
        protected IComparer<T> mComparer;

        // The size of the currently allocated heap.
        private uint size = 1024;

        public MinHeap()
        {
            heap = new T[size];
            mComparer = Comparer<T>.Default;
        }

        public MinHeap(uint heapSize)
        {
            size = heapSize;
            heap = new T[size];
            mComparer = Comparer<T>.Default;
        }

        public MinHeap(IComparer<T> comparer)
        {
            heap = new T[size];
            mComparer = comparer;
        }

        public MinHeap(IComparer<T> comparer, uint heapSize)
        {
            size = heapSize;
            heap = new T[size];
            mComparer = comparer;
        }

        public bool IsEmpty()
        {
            return nilIndex <= 0;
        }

        public void Insert(T val)
        {
            // Doubles capacity when full; a heap built with size 0 grows to 1.
            if(nilIndex >= size)    // Resize if we need to.
            {
                heap = CreateNewHeapCopy(Math.Max(size * 2, 1));
            }

            // The value is placed at nilIndex before BubbleUp, which reads nilIndex as the new
            // child's slot.
            heap[nilIndex] = val;
            BubbleUp();
            nilIndex++;
        }

        public T Remove()
        {
            // Remove on an empty heap is not guarded.
            T returnVal = heap[0];
            nilIndex--;
            heap[0] = heap[nilIndex];
            BubbleDown();
            

            return returnVal;
        }

        public void Clear()
        {
            // Slots are not cleared, so removed references are still held by the array.
            this.nilIndex = 0;
        }

        /// <summary>
        /// Prints every item in ascending order, which empties the heap.
        /// </summary>
        public void Print()
        {
            while(nilIndex > 0)
            {
                Console.WriteLine(Remove());
            }
        }

        protected bool IsLessThan(T a, T b)
        {
            return mComparer.Compare(a, b) < 0;
        }

        /// <summary>
        /// Helper function to switch tree element levels to maintain minheap structure. 
        /// </summary>
        protected void BubbleUp()
        {
            int child = nilIndex;
            int parent = (int) Math.Floor((double)(child - 1) / 2);

            while(child > 0)
            {
                if (IsLessThan(heap[child], heap[parent]))
                {
                    Swap(ref heap[child], ref heap[parent]);
                }
                else 
                    break;  // We have found an element that belongs in this spot.
                
                child = parent; // If the child was smaller, we need to bump him up a level, and check again.
                parent = (int)Math.Floor((double)(child - 1) / 2);
            }
        }

        protected void BubbleDown()
        {
            int parent = 0;
            int left = 1;
            int right = 2;

            // Only runs while both children exist; a lone left child is handled after the loop.
            while (right < nilIndex)
            {
                if (IsLessThan(heap[left], heap[right]))
                {
                    if (IsLessThan(heap[left], heap[parent]))
                    {
                        Swap(ref heap[left], ref heap[parent]);
                        parent = left;
                    }
                    else 
                        break;
                }
                else if (IsLessThan(heap[right], heap[parent]))
                {
                    Swap(ref heap[right], ref heap[parent]);
                    parent = right;
                }
                else 
                    break;
               
                left = (2 * parent) + 1;
                right = left + 1;
            }
            // We've run out of right child trajectory, but there is still have one more left child to consider.
            if (left < nilIndex && IsLessThan(heap[left], heap[parent]))
            {
                Swap(ref heap[left], ref heap[parent]);
            }
        }

        protected void Swap(ref T a, ref T b)
        {
            T temp = a;
            a = b;
            b = temp;
        }

        private T[] CreateNewHeapCopy(uint newSize)
        {
            size = newSize;
            T[] newHeap = new T[size];
            heap.CopyTo(newHeap, 0);
            return newHeap;
        }
    }
}
