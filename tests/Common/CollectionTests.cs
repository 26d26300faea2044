/*
 * Exercises collection types from SELVEREN.Common. The LRU caches are built with counting
 * factories, so the tests can see how often values are created and which keys are evicted.
 * RingBuffer is checked under each of its three overflow behaviors. MessageQueue is checked for
 * in-order delivery, for waiting on an empty queue and for a blocked receiver while Clear runs
 * alongside it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SELVEREN.Common;
using SELVEREN.Common.Caching;
using Xunit;

namespace Tests.Common
{
    public class CollectionTests
    {
        [Fact]
        public void LruCacheEvictsLeastRecentlyUsed()
        {
            int created = 0;
            // Capacity 2; the factory counts its calls.
            var cache = new LruCache<string, string>(k => { created++; return k.ToUpper(); }, 2);
            cache.Get("a");
            cache.Get("b");
            // Reading "a" makes "b" the least recently used, so adding "c" evicts "b"; the factory
            // ran for a, b and c, which gives 3.
            Assert.Equal("A", cache.Get("a"));
            cache.Get("c");
            Assert.Equal(3, created);
            Assert.False(cache.TryGetValue("b", out _));
            Assert.True(cache.TryGetValue("a", out var a) && a == "A");
        }

        [Fact]
        public void ConcurrentLruCacheCreatesEachKeyOnceAcrossThreads()
        {
            int created = 0;
            var cache = new ConcurrentLruCache<int, int>(k => { Interlocked.Increment(ref created); return k * 10; }, 4);
            // 1000 parallel gets over keys 0 to 3; a count of 4 shows each key was created once
            // despite the concurrency.
            Parallel.For(0, 1000, i => Assert.Equal(i % 4 * 10, cache.Get(i % 4)));
            Assert.Equal(4, created);
            cache.Get(4);
            // The cache is full with keys 0 to 3, so adding 4 evicts one of them; which one
            // depends on the parallel access order, so only the count of 3 survivors is checked.
            Assert.Equal(3, Enumerable.Range(0, 4).Count(k => cache.TryGetValue(k, out _)));
            Assert.True(cache.TryGetValue(4, out var four) && four == 40);
        }

        [Fact]
        public void RingBufferThrowsDiscardsOrOverwritesOnOverflow()
        {
            var throwing = new RingBuffer<int>(3);
            throwing.Add(new[] { 1, 2 });
            // Two items in a capacity of 3 leave room for one; adding two throws, and Remove(2)
            // shows that neither item was stored.
            Assert.Throws<InvalidOperationException>(() => throwing.Add(new[] { 3, 4 }));
            Assert.Equal(new[] { 1, 2 }, throwing.Remove(2));

            var discarding = new RingBuffer<int>(3, RingBuffer<int>.OverflowBehavior.Discard);
            discarding.Add(new[] { 1, 2 });
            // Discard stores only what fits, so 3 goes in, 4 and 5 are dropped, and the return
            // value of 1 is the number stored.
            Assert.Equal(1, discarding.Add(new[] { 3, 4, 5 }));
            Assert.Equal(new[] { 1, 2, 3 }, discarding.Remove(3));

            var overwriting = new RingBuffer<int>(4, RingBuffer<int>.OverflowBehavior.Overwrite);
            overwriting.Add(new[] { 1, 2, 3 });
            // Five items in a capacity of 4: Overwrite drops the oldest item, 1.
            overwriting.Add(new[] { 4, 5 });
            Assert.Equal(new[] { 2, 3, 4, 5 }, overwriting.Peek(4));
            // Six items exceed the capacity of 4, so only the last four, 3 to 6, remain.
            overwriting.Add(new[] { 1, 2, 3, 4, 5, 6 });
            Assert.Equal(4, overwriting.Count);
            Assert.Equal(new[] { 3, 4, 5, 6 }, overwriting.Remove(4));
        }

        [Fact]
        public async Task MessageQueueDeliversInOrderAndWaitsForSend()
        {
            using var queue = new MessageQueue<int>();
            queue.Send(1);
            queue.Send(2);
            Assert.Equal(1, queue.WaitMessage());
            Assert.Equal(2, queue.WaitMessage());
            // The queue is empty here, so this task stays pending until the Send below.
            var pending = queue.AwaitMessage();
            await Task.Delay(100);
            Assert.False(pending.IsCompleted);
            queue.Send(3);
            Assert.Equal(3, await pending.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task MessageQueueReceiverSurvivesClear()
        {
            using var queue = new MessageQueue<int>();
            // The receiver blocks in WaitMessage while this thread sends and clears in a loop.
            // Clear may drop an item before it is received, so sending continues until 2000 items
            // arrive or 10 seconds pass; the final WaitAsync throws if the receiver is stuck or
            // faulted.
            var receiver = Task.Run(() => { for (int i = 0; i < 2000; i++) queue.WaitMessage(); });
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!receiver.IsCompleted && DateTime.UtcNow < until)
            {
                queue.Send(1);
                queue.Clear();
            }
            await receiver.WaitAsync(TimeSpan.FromSeconds(1));
        }
    }
}
