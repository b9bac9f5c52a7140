/*
 * Tick wraps an unsigned 64-bit tick count and pairs with the signed TickInterval: adding or
 * subtracting an interval gives a Tick, and subtracting two Ticks gives an interval. Comparisons
 * run through static helpers and the IComparable/IEquatable members, all on the raw count.
 */
namespace Geometry {
public struct Tick : System.IComparable<Tick>, System.IEquatable<Tick>
    {
        ulong ticks;
        
public Tick (ulong value)
        {
            ticks = value;
        }
        
public static readonly Tick Zero=new Tick(0);
        
        
public ulong GetTicks()
        {
            return ticks;
        }
        
        
public void SetTicks(ulong value)
        {
            ticks = value;
        }
        
        
/// <summary>
/// The interval is cast to ulong, so a negative interval becomes a huge value, and unchecked
/// arithmetic wraps the result around; e.g. 10 - (ulong)(-3) wraps to 13.
/// </summary>
public static Tick Subtract(Tick tick, TickInterval interval)
        {
            return new Tick(tick.GetTicks() - (ulong) interval.GetTicks());
        }
        
public static Tick Add(Tick tick, TickInterval interval)
        {
            return new Tick( (ulong) (tick.GetTicks()+ (ulong) interval.GetTicks()));
        }
        
public static Tick Add(TickInterval interval, Tick tick)
        {
            return new Tick( (ulong) ((ulong) interval.GetTicks()+tick.GetTicks()));
        }
        
public static Tick Increment(Tick tick)
        {
            return new Tick( (ulong) (tick.ticks+ (ulong) 1));
        }
        
/// <summary>
/// The difference is taken in ulong and then reinterpreted as long, so an earlier left gives a
/// negative interval; e.g. 5 - 7 wraps to 2^64-2, which casts to -2.
/// </summary>
public static TickInterval Subtract(Tick left, Tick right)
        {
            return new TickInterval((long) (left.GetTicks()-right.GetTicks()));
        }
   
        
public static bool IsEqual(Tick left, Tick right)
        {
            return left.ticks==right.ticks;
        }
        
public static bool NotEqual(Tick left, Tick right)
        {
            return left.ticks!=right.ticks;
        }   
        
public static bool LessOrEqual(Tick left, Tick right)
        {
            return left.ticks<=right.ticks;
        }
        
public static bool GreaterOrEqual(Tick left, Tick right)
        {
            return left.ticks>=right.ticks;
        }  
        
public static bool Less(Tick left, Tick right)
        {
            return left.ticks<right.ticks;
        }
        
public static bool Greater(Tick left, Tick right)
        {
            return left.ticks>right.ticks;
        }   
        
/// <summary>
/// A zero interval makes the ulong remainder throw DivideByZeroException, and the remainder is
/// truncated to uint before it is wrapped.
/// </summary>
public static TickInterval Modulo(Tick tick, TickInterval interval)
        {
            return TickInterval.FromUInt32((uint)(tick.GetTicks() % (ulong) interval.GetTicks()));
        }

        /// <summary>
        /// The result is true when the remainder is zero; e.g. tick 30 with interval 10 leaves 0,
        /// so it is a multiple.
        /// </summary>
        public bool IsMultipleOf(TickInterval interval)
        {
            return TickInterval.IsEqual(Tick.Modulo(this, interval), TickInterval.FromUInt32(0));
        }

      
        
        public bool Equals(Tick other)
        {
            return ticks == other.ticks;
        }
        
        /// <summary>
        /// Orders by the unsigned count, matching the Less and Greater helpers.
        /// </summary>
        public int CompareTo(Tick other)
        {
            if (ticks<other.ticks)
                return -1;
            if (ticks > other.ticks)
                return 1;
            return 0;
        }
        
        public override bool Equals(object obj)
        {
            if (!(obj is Tick))
                return false;
            return Equals((Tick) obj);
        }
        
        /// <summary>
        /// Keeps only the low 32 bits, so ticks that differ only in their high bits share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (int) ticks;
        }
        
        public override string ToString()
        {
            System.Text.StringBuilder builder=new System.Text.StringBuilder();
            builder.AppendFormat("Tick={0}",ticks);
            return builder.ToString();
        }
        
public static ulong ToUInt64(Tick tick)
        {
            return tick.ticks;
        }

       
    }
}
