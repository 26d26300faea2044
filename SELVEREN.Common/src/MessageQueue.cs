/*
 * Thread-safe FIFO queue where senders never block and a receiver blocks until a message arrives.
 * _lock guards the queue together with the manual-reset event, which stays set exactly while the
 * queue is non-empty. _waitLock lets only one receiver wait at a time, and AwaitMessage wraps the
 * blocking receive in a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.Common
{
    public class MessageQueue<T> : IDisposable
    {
        private readonly object _lock = new object();

        private readonly ManualResetEvent _messageAvailable = new ManualResetEvent(false);

        private readonly Queue<T> _messages = new Queue<T>();

        /// <summary>
        /// Held for the whole of WaitMessage, so concurrent receivers line up here instead of all
        /// waiting on the event.
        /// </summary>
        private readonly object _waitLock = new object();

        ~MessageQueue()
        {
            Dispose(false);
        }

        public async Task<T> AwaitMessage()
        {
            // Blocks a thread-pool thread until a message is available.
            return await Task.Run(() => WaitMessage());
        }

        public void Clear()
        {
            Lock(
                () =>
                {
                    _messages.Clear();
                    // Reset together with the clear, so receivers do not wake for messages that
                    // are gone.
                    _messageAvailable.Reset();
                });
        }

        public void Send(T message)
        {
            Lock(
                () =>
                {
                    _messages.Enqueue(message);
                    // Setting the event releases a receiver blocked in WaitMessage.
                    _messageAvailable.Set();
                });
        }

        public T WaitMessage()
        {
            return WaitLock<T>(
                () =>
                {
                    // Early out if a message is already queued
                    lock (_lock)
                    {
                        // Monitor locks are reentrant, so Take can take _lock again while it is
                        // held here.
                        if (_messages.Count > 0)
                        {
                            return Take();
                        }
                    }

                    // Wait for message available
                    _messageAvailable.WaitOne();

                    // Return message; starting over checks the queue under _lock again, since a
                    // Clear after the wake may have emptied it
                    return WaitMessage();
                });
        }

        private void Lock(Action proc)
        {
            lock (_lock)
            {
                proc();
            }
        }

        private TOut Lock<TOut>(Func<TOut> proc)
        {
            lock (_lock)
            {
                return proc();
            }
        }

        /// <summary>
        /// Dequeues under _lock and resets the event when the queue becomes empty, keeping the
        /// event in step with the count.
        /// </summary>
        private T Take()
        {
            return Lock<T>(
                () =>
                {
                    var message = _messages.Dequeue();
                    if (_messages.Count == 0)
                    {
                        _messageAvailable.Reset();
                    }

                    return message;
                });
        }

        private TOut WaitLock<TOut>(Func<TOut> proc)
        {
            lock (_waitLock)
            {
                return proc();
            }
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Only the event is released; the finalizer path (disposing false) does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _messageAvailable.Dispose();
            }
        }
    }
}
