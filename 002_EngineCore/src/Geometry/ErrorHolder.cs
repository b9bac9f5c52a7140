/*
 * Keeps one exception, supplied at construction, in a read-only field of the holder.
 */
using System;

namespace Geometry
{
    public sealed class ErrorHolder
    {
        private readonly Exception exception;

        public ErrorHolder(Exception exception)
        {
            this.exception = exception;
        }

        public void Report()
        {
        }
    }
}
