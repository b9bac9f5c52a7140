/*
 * Component queries are built from plain integer bitmasks. An ArchetypeMask holds an entity's
 * bits, and the Include and Exclude masks decide whether it matches. QueryFilter combines all
 * three masks and tests two filters against each other in both directions. PartialFilter carries
 * only the include and exclude masks and tests them against one archetype mask. The generic
 * parameter only keeps masks of different kinds apart at compile time and is never read.
 */
namespace Geometry {
public struct Bits
	{
		/// <summary>
		/// The raw bit pattern, which every mask type compares with bitwise AND.
		/// </summary>
		public int Value;
		public Bits( int value)
		{
			Value=value;
		}
		
		public Bits(Bits other)
		{
			Value=other.Value;			
		}
		}

    public struct QueryFilter<T>
    {
    public readonly ArchetypeMask<T> All;
    public readonly IncludeMask<T> Include;
    public readonly ExcludeMask<T> Exclude;

    /// <summary>
    /// Each integer becomes the bit pattern of one mask, in the order all, include, exclude.
    /// </summary>
    public QueryFilter(int all, int include, int exclude)
    {
     All = new ArchetypeMask<T>(all);
     Include=new IncludeMask<T>(include);
     Exclude= new ExcludeMask<T>(exclude);
    }
   

    /// <summary>
    /// Checks both directions, this filter's All against the other's include and exclude and then
    /// the other's All against this one's, so a match requires both checks to pass.
    /// </summary>
    public bool Matches(QueryFilter<T> other)
    {
        ArchetypeMask<T> mask = this.All;
        if (mask.Matches(other.Include, other.Exclude))
        {
          
          var otherMask=other.All;
            return otherMask.Matches(Include, Exclude);
        }
        return false;
    }
    
}
public struct PartialFilter<T> {
    public IncludeMask<T> Include;
    public ExcludeMask<T> Exclude;

    public bool Matches(ArchetypeMask<T> mask)
    {
        return mask.Matches(Include, Exclude);
    }
    
     
}

public struct ArchetypeMask<T>
{
    public readonly Bits Bits;
    public ArchetypeMask(int value)
    {
     Bits=new Bits(value);
    }
    public ArchetypeMask(ArchetypeMask<T> other)
    {
     Bits=new Bits(other.Bits);
    }
	
    /// <summary>
    /// The include mask needs at least one shared bit and the exclude mask needs none, so an
    /// include of 0 never matches; e.g. mask 0b0110, include 0b0010, exclude 0b1000 gives 0b0010 !=
    /// 0 and 0 == 0, so it matches.
    /// </summary>
    public bool Matches(IncludeMask<T> include,ExcludeMask<T> exclude)
    {
        return ((include.Bits.Value & this.Bits.Value) != 0) && ((exclude.Bits.Value & this.Bits.Value) == 0);
    }
}
public struct IncludeMask<T>
{
    public readonly Bits Bits;
    public IncludeMask(int value)
    {
     Bits=new Bits(value);
    }
    public IncludeMask(IncludeMask<T> other)
    {
     Bits=new Bits(other.Bits);
    }
}
public struct ExcludeMask<T>
{
    public readonly Bits Bits;
    public ExcludeMask(int value)
    {
     Bits=new Bits(value);
    }
    public ExcludeMask(ExcludeMask<T> other)
    {
     Bits=new Bits(other.Bits);
    }
}
}
