/*
 * Batches values for one consumer callback: the first Push into an empty buffer registers Drain
 * with the DeferredActionQueue. Drain snapshots the buffer, clears it, unregisters itself, then
 * passes each value to Consumer while holding the buffer lock. Dispose asserts the buffer is
 * empty, then drops the buffer, queue and consumer.
 */
using System;
using System.Linq;
using Geometry;

namespace App.Input
{
    public sealed class BatchDispatcher<T> : IDisposable
    {

        protected Action<T> Consumer;
        DeferredActionQueue queue;
        ObjectSet<T> buffer = new ObjectSet<T>();

        public BatchDispatcher( DeferredActionQueue e,  Action<T> f)
        {
            Guard.NotNull( e );
            Guard.NotNull( f );
            Consumer = f;
            queue = e;
        }

        public void Dispose()
        {
            Guard.NotNull( buffer );
            lock( buffer ) {
                Guard.Assert( buffer.Count( ) == 0);
                buffer = null;
            }
            queue.RemoveHandler(Drain);
            queue = null;
            Consumer = null;
        }

        public void Push( T e )
        {
            lock( buffer ) {
                // Checked before Add, so only the push into an empty buffer registers Drain.
                if ( buffer.Count() == 0 ) {
                    queue.AddHandler(Drain);
                }
                buffer.Add( e );
            }
        }

        internal void Drain()
        {
            lock( buffer ) {
                Guard.Assert(buffer.Count() > 0);
                // Snapshotting lets Consumer run over a fixed set even if it pushes new values.
                T[] actions = buffer.ToArray();
                buffer.Clear();
                queue.RemoveHandler(Drain);
                for ( int i = 0; i < actions.Length; ++i ) {
                    Consumer( actions[ i ] );
                }
            }
        }
    }
}
