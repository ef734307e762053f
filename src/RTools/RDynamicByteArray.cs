/*
 * A circular byte queue guarded by lock(this). insert copies bytes in at tail and remove copies
 * them out from head, both wrapping at capacity. One slot always stays empty so that head == tail
 * means empty, which caps the content at capacity - 1 bytes.
 */
using System;

namespace RTools
{
    public class RDynamicByteArray
    {
        private byte[] internalBuffer;
        private int head;
        private int tail;
        private int capacity;

        public RDynamicByteArray(int capacity)
        {
            this.internalBuffer = new byte[capacity];
            this.head = 0;
            this.tail = 0;
            this.capacity = capacity;
        }

        public bool insert(byte[] buffer, int offset, int length)
        {
            lock (this)
            {
                // Free space is capacity-1-Count. For example, capacity 8, head 2 and tail 5 gives
                // 2-1+8-5 = 4 = 7-3; a full wrapped buffer, head 3 and tail 2, gives 8, less 8.
                int left = this.head - 1 + this.capacity - this.tail;

                if (left >= this.capacity)
                {
                    left -= this.capacity;
                }

                // All or nothing: a write that doesn't fit returns false and copies nothing.
                if (left < length)
                {
                    return false;
                }

                for (int i = 0; i < length; ++i)
                {
                    this.internalBuffer[this.tail++] = buffer[offset + i];

                    if (this.tail == this.capacity)
                    {
                        this.tail = 0;
                    }
                }

                return true;
            }
        }
        public bool remove(byte[] buffer, int offset, int length)
        {
            lock (this)
            {
                // A read also takes exactly length bytes or nothing. Count takes the same lock
                // again, which Monitor allows on the thread already holding it.
                if (this.Count < length)
                {
                    return false;
                }

                for (int i = 0; i < length; ++i)
                {
                    buffer[offset + i] = this.internalBuffer[this.head++];

                    if (this.head == this.capacity)
                    {
                        this.head = 0;
                    }
                }

                return true;
            }
        }
        public int Count
        {
            get
            {
                lock (this)
                {
                    int count = this.tail - this.head;

                    // Wrapped case: capacity 8, head 6 and tail 2 give 2 - 6 + 8 = 4 bytes, at
                    // indexes 6, 7, 0 and 1.
                    if (count < 0)
                    {
                        count += this.capacity;
                    }

                    return count;
                }
            }
        }
    }
}
