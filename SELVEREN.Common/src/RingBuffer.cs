/*
 * Fixed-capacity FIFO over an array. Add writes at _head and Remove reads at _tail; both indices
 * wrap to 0 at the end of the array, so each copy takes at most two chunks. Count tracks how many
 * elements are stored, which tells a full buffer from an empty one when head equals tail. The
 * behavior when Add would exceed Capacity is fixed at construction: throw, keep only what fits, or
 * drop the oldest elements. Peek reads like Remove but works on a copy of _tail, and the class
 * does no locking.
 */
using System;

namespace SELVEREN.Common
{
    /// <summary>
    /// Circular array buffer.
    /// </summary>
    /// <typeparam name="T">Type of the data stored in the buffer.</typeparam>
    public class RingBuffer<T>
    {
        /// <summary>
        /// Determines how the buffer handles data overflow.
        /// </summary>
        public enum OverflowBehavior
        {
            /// <summary>
            /// Discards data that would cause buffer overflow.
            /// </summary>
            Discard,

            /// <summary>
            /// Overwrites existing data that would cause buffer overflow.
            /// </summary>
            Overwrite,

            /// <summary>
            /// Throws an exception when adding data that would cause buffer overflow.
            /// </summary>
            Throw
        }

        /// <summary>
        /// The underlying buffer.
        /// </summary>
        private readonly T[] _buffer;

        /// <summary>
        /// Specifies how the buffer handles data overflow.
        /// </summary>
        private readonly OverflowBehavior _overflowBehavior;

        /// <summary>
        /// The current write index.
        /// </summary>
        private int _head;

        /// <summary>
        /// The current read index.
        /// </summary>
        private int _tail;

        /// <summary>
        /// Creates a new circular buffer of type <see cref="T"/> with the specified capacity and overflow mode.
        /// </summary>
        /// <param name="capacity">Buffer capacity</param>
        /// <param name="overflowBehavior">Behavior when buffer overflows</param>
        public RingBuffer(int capacity, OverflowBehavior overflowBehavior = OverflowBehavior.Throw)
        {
            _overflowBehavior = overflowBehavior;
            // Capacity sizes the array and is the modulus for all index wrapping.
            Capacity = capacity;

            // Create the underlying buffer
            _buffer = new T[capacity];
        }

        /// <summary>
        /// Gets the number of elements the buffer can contain.
        /// </summary>
        public int Capacity { get; }

        /// <summary>
        /// Gets the number of elements currently stored in the buffer.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Adds the specified number of elements to the circular buffer.
        /// </summary>
        /// <param name="data">Data to add</param>
        /// <returns>The number of elements added</returns>
        /// <exception cref="InvalidOperationException">Thrown when <see cref="_overflowBehavior"/> == <see cref="OverflowBehavior.Throw"/> and buffer would overflow.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <see cref="OverflowBehavior"/> is unknown</exception>
        public int Add(T[] data)
        {
            // sourceIndex counts the elements copied so far and ends as the number added.
            int sourceIndex = 0;
            int remainingCount = data.Length;

            // If we are attempting to add data to the circular buffer that it cannot contain (buffer overflow)
            if (remainingCount + Count > Capacity)
            {
                switch (_overflowBehavior)
                {
                    // Throws before anything changes, so the buffer keeps its contents.
                    case OverflowBehavior.Throw:
                        {
                            throw new InvalidOperationException(
                                "Cannot add data to ring buffer. Added data would exceed buffer capacity.");
                        }

                    // Example: Capacity 8 and Count 6, adding 5 keeps only the first 2 and returns
                    // 2.
                    case OverflowBehavior.Discard:
                        {
                            // Cause Add to just add as much data as it can
                            remainingCount = Capacity - Count;
                        }

                        break;

                    // Example: Capacity 4, Count 3, _tail 1 and _head 0, adding 3 gives overflow
                    // 2, so _tail moves to 3 and Count drops to 1. The write below then fills
                    // slots 0-2, leaving _head at 3 and Count at 4.
                    case OverflowBehavior.Overwrite:
                        {
                            // Adjust the read location to overwrite old values that are being replaced

                            // Calculate how much data is being overflowed
                            int overflow = remainingCount + Count - Capacity;

                            // We cannot overwrite more data then we currently have
                            if (overflow > Count)
                            {
                                data = data[(remainingCount - Capacity)..];
                                remainingCount = Capacity;
                                overflow = Count;
                            }

                            // Move the tail forward by the overflow count
                            _tail += overflow;

                            // Decrement the count because the entries are not actually there
                            // until they are added below
                            Count -= overflow;

                            // Handle the tail wrap if needed
                            if (_tail > Capacity)
                            {
                                // Wrap around the read index to the beginning of the buffer
                                _tail %= Capacity;
                            }
                        }

                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Example: Capacity 8, _head 6, adding 5 puts 2 items in slots 6-7, wraps _head to 0,
            // puts 3 items in slots 0-2 and leaves _head at 3.
            while (remainingCount > 0)
            {
                // Determine copy count
                var bufferCount = Capacity - _head;
                if (bufferCount > remainingCount)
                {
                    bufferCount = remainingCount;
                }

                // Copy the data to the circular buffer.
                Array.Copy(data, sourceIndex, _buffer, _head, bufferCount);

                sourceIndex += bufferCount;
                remainingCount -= bufferCount;
                _head += bufferCount;

                // If we are at the end of the circular buffer, wrap around to the beginning.
                if (_head >= Capacity)
                {
                    _head %= Capacity;
                }
            }

            // Adds what was actually copied, which in Discard mode can be less than data.Length.
            Count += sourceIndex;

            return sourceIndex;
        }

        /// <summary>
        /// Resets the buffer to contain no elements.
        /// </summary>
        public void Clear()
        {
            // Only the indices and the count are reset; the slots keep their old references until
            // they are overwritten.
            _head = 0;
            _tail = 0;
            Count = 0;
        }

        /// <summary>
        /// Returns the specified number of elements from the circular buffer without removing them.
        /// </summary>
        /// <returns>The array of elements peeked at</returns>
        public T[] Peek(int count)
        {
            // Asking for more than Count throws before anything is copied, and asking for 0
            // returns an empty array.
            if (count > Count)
            {
                throw new ArgumentException(
                    "Count must be less than or equal to the " + "number of items in the ring buffer.");
            }

            // Works on a copy of _tail, so Peek leaves the buffer unchanged.
            int currentTail = _tail;

            // Create an array to hold the copied data
            var items = new T[count];
            var itemsIndex = 0;

            // Copy the data to the result
            while (count > 0)
            {
                // Determine copy count
                var bufferCount = Capacity - currentTail;
                // A chunk ends at the array's end or when count is reached.
                if (bufferCount > count)
                {
                    bufferCount = count;
                }

                // Copy the data from the circular buffer
                Array.Copy(_buffer, currentTail, items, itemsIndex, bufferCount);

                itemsIndex += bufferCount;
                currentTail += bufferCount;
                count -= bufferCount;

                // If we are at the end of the circular buffer, wrap around to the beginning.
                if (currentTail >= Capacity)
                {
                    currentTail %= Capacity;
                }
            }

            return items;
        }

        /// <summary>
        /// Removes the specified number of elements from the circular buffer.
        /// </summary>
        /// <param name="count">Number of elements to remove</param>
        /// <returns>The array of elements removed</returns>
        public T[] Remove(int count)
        {
            // Same bound as Peek: removing more than Count throws before any state changes.
            if (count > Count)
            {
                throw new ArgumentException(
                    "Count must be less than or equal to the " + "number of items in the ring buffer.");
            }

            // Create an array to hold the copied data
            var items = new T[count];
            var itemsIndex = 0;

            // Copy the data to the result
            while (count > 0)
            {
                // Determine copy count
                var bufferCount = Capacity - _tail;
                // If the Overwrite path left _tail equal to Capacity, this chunk is zero long and
                // the wrap below moves _tail to 0.
                if (bufferCount > count)
                {
                    bufferCount = count;
                }

                // Copy the data from the circular buffer
                Array.Copy(_buffer, _tail, items, itemsIndex, bufferCount);

                itemsIndex += bufferCount;
                _tail += bufferCount;
                count -= bufferCount;

                // If we are at the end of the circular buffer, wrap around to the beginning.
                if (_tail >= Capacity)
                {
                    _tail %= Capacity;
                }
            }

            // itemsIndex equals the requested count here, so Count drops by exactly that; the
            // removed slots are not cleared.
            Count -= itemsIndex;

            return items;
        }
    }
}
