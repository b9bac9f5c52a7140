/*
 * Holds parameterless callbacks in buckets indexed by priority and runs them all in one pass. The
 * buckets must be created before any other call, and every call locks the bucket array.
 */
using System.Collections.Generic;

namespace Geometry {
    public sealed class PriorityActionQueue {
        public PriorityActionQueue() {
        }
        public PriorityActionQueue(int count) {
            InitializeBuckets(count);
        }

        private List<Callback>[] buckets;

        /// <summary>
        /// Replaces the array and drops any earlier subscriptions; with count 3 it fills buckets 2,
        /// 1 and 0 in that order.
        /// </summary>
        public void InitializeBuckets(int count) {
            buckets = new List<Callback>[count];
            while (count-- > 0) {
                buckets[count] = new List<Callback>();
            }
        }
        
        /// <summary>
        /// Bucket 0 runs first, and each bucket is emptied once its callbacks have run, so a
        /// callback fires once per subscription.
        /// </summary>
        public void InvokeAll() {
            lock (buckets) {
                for (var index = 0; index < buckets.Length;index++) {
                    var bucket = buckets[index];
                    for (var i = 0; i < bucket.Count;i++)
                        bucket[i].Invoke();
                    bucket.Clear();
                }
            }
        }
        public void Subscribe(int priority, Callback callback) {
            lock (buckets) {
                // An index outside 0 to count-1 throws, and a callback added twice runs twice.
                buckets[priority].Add(callback);
            }
        }
        public void Unsubscribe(int priority, Callback callback) {
            lock (buckets) {
                // Remove drops only the first matching entry.
                buckets[priority].Remove(callback);
            }
        }

        public delegate void Callback();
    }
}
