/*
 * TickInterval is a signed 64-bit span of ticks, built from long, ulong or uint values, with
 * arithmetic, comparison and conversion helpers. Random intervals come from one Random seeded with
 * 0 that every call shares, so within a process the same call sequence yields the same intervals.
 * Tick uses GetTicks and FromUInt32 to combine intervals with absolute ticks.
 */
namespace Geometry {
public struct TickInterval : System.IComparable<TickInterval>, System.IEquatable<TickInterval>
    {
        long ticks;
        
public TickInterval (long value)
        {
            ticks = value;
        }
        
        /// <summary>
        /// Asserts the value fits in a long before the cast, because anything above long.MaxValue
        /// would turn negative.
        /// </summary>
        public TickInterval ( ulong value)
        {
            Guard.Assert(value<=long.MaxValue);
            ticks = (long) value;
        }
        
        public static readonly TickInterval Zero=new TickInterval(0);
        
        public static readonly TickInterval One=new TickInterval(1);
        /// <summary>
        /// The fixed seed makes the random intervals repeatable from run to run, and every random
        /// call advances this one shared sequence.
        /// </summary>
        private static System.Random random=new System.Random(0);

        /// <summary>
        /// NextDouble is in [0,1), so for max &gt; min the result falls in [min, max) after
        /// truncation; e.g. min 10, max 20, r 0.55 gives 10 + (long)5.5 = 15.
        /// </summary>
        public static TickInterval RandomBetween(long min,long max)
        {
            double r = random.NextDouble();
            long mod = max - min;
            long modr = min + (long)(mod * r);
            return new TickInterval(modr);
        }

        /// <summary>
        /// The span is scaled and truncated toward zero, so a positive max gives [0, max); e.g. max
        /// 8, r 0.99 gives (long)7.92 = 7.
        /// </summary>
        public static TickInterval RandomUpTo(long max)
        {
            double r = random.NextDouble();
            long modr = (long)(max * r);
            return new TickInterval(modr);
        }

        internal long GetTicks()
        {
            return ticks;
        }

        internal void SetTicks(long value)
        {
            ticks = value;
        }

        public static TickInterval Subtract(TickInterval left, TickInterval right)
        {
            return new TickInterval(left.ticks - right.ticks);
        }
        
        public static TickInterval Add(TickInterval left, TickInterval right)
        {
            return new TickInterval(left.ticks + right.ticks);
        }
        

        public static bool IsEqual(TickInterval left, TickInterval right)
        {
            return left.ticks == right.ticks;
        }
        
        public static bool NotEqual(TickInterval left, TickInterval right)
        {
            return left.ticks != right.ticks;
        }   
        
        public static bool LessOrEqual(TickInterval left, TickInterval right)
        {
            return left.ticks <= right.ticks;
        }
        
        public static bool GreaterOrEqual(TickInterval left, TickInterval right)
        {
            return left.ticks >= right.ticks;
        }  
        
        public static bool Less(TickInterval left, TickInterval right)
        {
            return left.ticks < right.ticks;
        }
        
        public static bool Greater(TickInterval left, TickInterval right)
        {
            return left.ticks > right.ticks;
        }        

        public int CompareTo(TickInterval other)
        {
            if (ticks<other.ticks)
                return -1;
            if (ticks > other.ticks)
                return 1;
            return 0;
        }
        
        public bool Equals(TickInterval other)
        {
            return ticks == other.ticks;
        }
        
        public override bool Equals(object obj)
        {
            if (!(obj is TickInterval))
                return false;
            return Equals((TickInterval) obj);
        }
        
        /// <summary>
        /// Truncates to the low 32 bits, like Tick.
        /// </summary>
        public override int GetHashCode()
        {
            return (int) ticks;
        }
        
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendFormat("TickInterval={0}",ticks);
            return builder.ToString();
        }
        
        public static long ToInt64(TickInterval interval)
        {
            return  interval.ticks;
        }

        /// <summary>
        /// A long converts to float implicitly, but magnitudes above 2^24 can lose precision.
        /// </summary>
        public static float ToSingle(TickInterval interval)
        {
            return  interval.ticks;
        }

        public static double ToDouble(TickInterval interval)
        {
            return  interval.ticks;
        }

        /// <summary>
        /// A uint binds to the long constructor, so every value fits, the result is never negative
        /// and no assert runs.
        /// </summary>
        public static TickInterval FromUInt32(uint value)
        {
            return new TickInterval(value);
        }
    }
}
