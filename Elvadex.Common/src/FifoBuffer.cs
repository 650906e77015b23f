/*
 * Keeps the most recent items up to a fixed capacity, dropping the oldest as new ones arrive. Put
 * adds and trims, and Items returns a copy in oldest-first order.
 */
using System.Collections.Generic;

namespace Elvadex.Common
{
    [System.Serializable]
    public class FifoBuffer<T>
    {
        private readonly int _capacity;
        protected readonly Queue<T> _queue;

        public FifoBuffer(int capacity)
        {
            this._capacity = capacity;
            // The Queue constructor throws for a negative capacity.
            this._queue = new Queue<T>(capacity);
        }

        public T[] Items
        {
            get
            {
                return _queue.ToArray();
            }
        }

        public void Put(T item)
        {
            // Enqueue, then trim, keeps at most capacity items: with capacity 3, putting 1, 2, 3,
            // 4 leaves 2, 3, 4. With capacity 0 the buffer stays empty.
            this._queue.Enqueue(item);

            if (this._queue.Count > this._capacity)
                this._queue.Dequeue();
        }

        /// <summary>
        /// The maximum number of item's the buffer can hold
        /// </summary>
        public int Capacity
        {
            get
            {
                return this._capacity;
            }
        }
    }
}
