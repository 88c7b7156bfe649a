/*
 * Bounded FIFO of values tagged with caller-given byte sizes, guarded by a lock on the queue.
 * Enqueue waits while the items exceed the byte budget or 256 entries, and wakes when TryDequeue
 * or Clear pulses. Clear bumps a generation counter, so writers that were waiting from before it
 * return false.
 */
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>Thread-safe, byte-budgeted packet queue.</summary>
internal sealed class MobilePacketQueue<T>
{
    private readonly int maximum;
    private readonly Queue<KeyValuePair<T, int>> items = new Queue<KeyValuePair<T, int>>();
    private int bytes, generation;
    internal MobilePacketQueue(int maximumBytes) { maximum = maximumBytes; }

    internal bool Enqueue(T value, int size, Func<bool> connected)
    {
        lock (items)
        {
            int owner = generation; size = Math.Max(0, size);
            // An empty queue always accepts, even an item above the budget.
            while (items.Count > 0 && (bytes + (long)size > maximum || items.Count >= 256))
            {
                if (owner != generation || !connected()) return false;
                // The wait is timed, so connected() is rechecked every 100 ms even without a
                // pulse.
                Monitor.Wait(items, 100);
            }
            if (owner != generation || !connected()) return false;
            items.Enqueue(new KeyValuePair<T, int>(value, size)); bytes += size;
            return true;
        }
    }
    internal bool TryDequeue(out T value)
    {
        lock (items)
        {
            if (items.Count == 0) { value = default(T); return false; }
            var next = items.Dequeue(); bytes -= next.Value; value = next.Key;
            Monitor.PulseAll(items);
            return true;
        }
    }
    internal void Clear()
    {
        lock (items) { generation++; items.Clear(); bytes = 0; Monitor.PulseAll(items); }
    }
    internal int BufferedBytes { get { lock (items) return bytes; } }
}
