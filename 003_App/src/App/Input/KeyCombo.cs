/*
 * KeyCombo is a value type holding up to four InputKey slots, with default(InputKey) used as
 * filler for slots the caller doesn't supply. Slots are filled through the constructors,
 * Initialize, TryAdd or the indexer, and the queries IsValid, CountFilled, IsUnique, Overlaps and
 * IsSubsetOf are all built from InputKey.IsSet and InputKey.Matches. Because it is a struct, each
 * copy is independent, so a mutating call such as TryAdd or Reset changes only the variable it is
 * called through.
 */
using Microsoft.Xna.Framework.Input;
using System;
using System.Text;

namespace App.Input
{
	public struct KeyCombo
	{
		public const int SlotCount = 4;

		private InputKey firstKey;
		private InputKey secondKey;
		private InputKey thirdKey;
		private InputKey fourthKey;

		public KeyCombo(InputKey k)
		{
			firstKey = k;
			thirdKey = secondKey = fourthKey = default(InputKey);
		}

		public KeyCombo(InputKey k, InputKey l)
		{
			firstKey = k;
			secondKey = l;
			fourthKey = thirdKey = default(InputKey);
		}

		public KeyCombo(InputKey k, InputKey l, InputKey m)
		{
			firstKey = k;
			secondKey = l;
			thirdKey = m;
			fourthKey = default(InputKey);
		}

		public KeyCombo(InputKey k, InputKey l, InputKey m, InputKey n)
		{
			firstKey = k;
			secondKey = l;
			thirdKey = m;
			fourthKey = n;
		}
		
		public KeyCombo(KeyCombo combo)
		{
			firstKey = combo.firstKey;
			secondKey = combo.secondKey;
			thirdKey = combo.thirdKey;
			fourthKey = combo.fourthKey;
		}
		
		/// <summary>
		/// Adds a key to the first open spot,
		/// arranged first to last
		/// </summary>
		/// <returns>True if successful, false if the key is already in the combo.</returns>
		public bool TryAdd(InputKey k)
		{
			// Duplicates are checked across all four slots before any slot is filled, so a key
			// already present returns false even when free slots remain; with {A, B}, TryAdd(A) is
			// false and TryAdd(C) puts C in the third slot.
			if (firstKey.Matches(k)) { return false; }
			if (secondKey.Matches(k)) { return false; }
			if (thirdKey.Matches(k)) { return false; }
			if (fourthKey.Matches(k)) { return false; }

			// Slots are tried first to last, so a gap left through the indexer (slot 0 unset, slot
			// 1 set) is filled at slot 0.
			if (!firstKey.IsSet())
			{
				firstKey = k;
				return true;
			}
			if (!secondKey.IsSet())
			{
				secondKey = k;
				return true;
			}
			if (!thirdKey.IsSet())
			{
				thirdKey = k;
				return true;
			}
			if (!fourthKey.IsSet())
			{
				fourthKey = k;
				return true;
			}
			// Reached only when all four slots are set and none matches k, so a full combo throws
			// instead of returning false.
			throw new InvalidOperationException();
		}
		
		public void CopyFrom(KeyCombo combo)
		{
			firstKey = combo.firstKey;
			secondKey = combo.secondKey;
			thirdKey = combo.thirdKey;
			fourthKey = combo.fourthKey;
		}
		
		public InputKey this[int i]
		{
			get 
			{ 
				switch (i) 
				{
					case 0: return firstKey;
					case 1: return secondKey;
					case 2: return thirdKey;
					case 3: return fourthKey;
					// Valid indices are 0 to SlotCount - 1.
					default: throw new ArgumentOutOfRangeException("InputKey combo index must be between 0 and 3");
				}
			}
			set
			{
				switch (i)
				{
					case 0: firstKey = value; break;
					case 1: secondKey = value; break;
					case 2: thirdKey = value; break;
					case 3: fourthKey = value; break;
					default: throw new ArgumentOutOfRangeException("InputKey combo index must be between 0 and 3");
				}
			}
		}

		public InputKey First { get { return firstKey; } }
		public InputKey Second { get { return secondKey; } }
		public InputKey Third { get { return thirdKey; } }
		public InputKey Fourth { get { return fourthKey; } }
		
		public void Initialize(InputKey k, InputKey l, InputKey m, InputKey n)
		{
			firstKey = k;
			secondKey = l;
			thirdKey = m;
			fourthKey = n;
			
			// The keys are stored before the check, so when it throws the duplicate keys stay in
			// place; an all-unset set of keys also throws, since IsUnique treats an empty combo as
			// not unique.
			if (!IsUnique()) { throw new ArgumentException("InputKey must be unique."); }
		}
		
		public void Initialize(InputKey k, InputKey l, InputKey m)
		{
			// The shorter overloads pad the remaining slots with default(InputKey) and share the
			// same uniqueness check.
			Initialize(k, l, m, default(InputKey));
		}
		
		public void Initialize(InputKey k, InputKey l)
		{
			Initialize(k, l, default(InputKey), default(InputKey));
		}

		public void Initialize(InputKey k)
		{
			Initialize(k, default(InputKey), default(InputKey), default(InputKey));
		}

		/// <summary>
		/// resets all the keys so we can reuse the keys
		/// </summary>
		public void Reset()
		{
			firstKey.Reset();
			secondKey.Reset();
			thirdKey.Reset();
			fourthKey.Reset();
		}

		/// <summary>
		/// True as soon as any one slot is set.
		/// </summary>
		public bool IsValid()
		{
			if (firstKey.IsSet()) { return true; }
			if (secondKey.IsSet()) { return true; }
			if (thirdKey.IsSet()) { return true; }
			if (fourthKey.IsSet()) { return true; }
			return false;
		}
		
		public int CountFilled
		{
			get
			{
				int count = 0;
				if (firstKey.IsSet()) { count++; }
				if (secondKey.IsSet()) { count++; }
				if (thirdKey.IsSet()) { count++; }
				if (fourthKey.IsSet()) { count++; }
				return count;
			}
		}
		
		public bool IsUnique()
		{
			// An all-empty combo counts as not unique.
			if (!firstKey.IsSet() &&
				!secondKey.IsSet() &&
				!thirdKey.IsSet() &&
				!fourthKey.IsSet())
			{ return false; }

			// Each set slot is compared only with the slots after it, so the six possible pairs
			// are each checked once.
			if (firstKey.IsSet()) // if there's a key here
			{
				if (firstKey.Matches(secondKey)) { return false; }
				if (firstKey.Matches(thirdKey)) { return false; }
				if (firstKey.Matches(fourthKey)) { return false; }
			}
			if (secondKey.IsSet())
			{
				if (secondKey.Matches(thirdKey)) { return false; }
				if (secondKey.Matches(fourthKey)) { return false;  }
			}
			if (thirdKey.IsSet())
			{
				if (thirdKey.Matches(fourthKey)) { return false;  }
			}

			return true;
		}

		/// <summary>
		/// True if the given key matches any key of this combo
		/// </summary>
		public bool Overlaps(InputKey k)
		{
			// No IsSet check is made here, so how an unset k or an empty slot compares is left to
			// InputKey.Matches.
			if (k.Matches(firstKey) ||
				k.Matches(secondKey) ||
				k.Matches(thirdKey) ||
				k.Matches(fourthKey))
			{ return true; }

			return false;
		}

		public bool IsSubsetOf( KeyCombo compareToThis )
		{
			// Only set slots must appear somewhere in the other combo, and order is ignored: {A,
			// B} is a subset of {B, C, A}, and an empty combo is a subset of any combo.
			if (firstKey.IsSet() && !compareToThis.Overlaps(firstKey)) { return false;  }
			if (secondKey.IsSet() && !compareToThis.Overlaps(secondKey)) { return false;  }
			if (thirdKey.IsSet() && !compareToThis.Overlaps(thirdKey)) { return false;  }
			if (fourthKey.IsSet() && !compareToThis.Overlaps(fourthKey)) { return false; }
			
			return true;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// All four slots are written, empty ones included, separated by ", ".
			sb.AppendFormat("{0}, ", firstKey.ToString());
			sb.AppendFormat("{0}, ", secondKey.ToString());
			sb.AppendFormat("{0}, ", thirdKey.ToString());
			sb.AppendFormat("{0}", fourthKey.ToString());
			return sb.ToString();
		}

		public static implicit operator KeyCombo(InputKey a)
		{
			return new KeyCombo(a);
		}

		/// <summary>
		/// The XNA key is cast to InputKey and placed in the first slot, so a single Keys value can
		/// be passed wherever a KeyCombo is expected.
		/// </summary>
		public static implicit operator KeyCombo(Keys a)
		{
			return new KeyCombo((InputKey)a);
		}
	}
}
