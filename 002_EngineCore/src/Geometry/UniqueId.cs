/*
 * Wraps a Guid in a type that is generic over a class, so ids for different classes are distinct
 * types at compile time. Equality, hashing, ordering and text all delegate to the Guid.
 */
namespace Geometry
{
    using System;
    using System.Runtime.CompilerServices;

    public sealed class UniqueId<T> : IEquatable<UniqueId<T>>, IComparable<UniqueId<T>>, IComparable where T: class
    {
        private Guid value;

        public UniqueId()
        {
            this.value = Guid.NewGuid();
        }

        public UniqueId(Guid value)
        {
            this.value = value;
        }

        /// <summary>
        /// Parses with the Guid string constructor, which throws FormatException on badly formed
        /// text.
        /// </summary>
        public UniqueId(string value)
        {
            this.value = new Guid(value);
        }

        [SpecialName]
        public static Guid ToGuid(UniqueId<T> id)
        {
            return id.value;
        }

        [SpecialName]
        public static UniqueId<T> CreateNew()
        {
            return new UniqueId<T>();
        }

        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }

        public override string ToString()
        {
            return this.value.ToString();
        }

        /// <summary>
        /// Casts the argument, so a non-null object of another type throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.value.CompareTo(((UniqueId<T>) obj).value);
        }

        public int CompareTo(UniqueId<T> other)
        {
            return this.value.CompareTo(other.value);
        }

        /// <summary>
        /// Compares only the wrapped Guids; a null argument throws NullReferenceException.
        /// </summary>
        public bool Equals(UniqueId<T> other)
        {
            return this.value.Equals(other.value);
        }

        [SpecialName]
        public bool IsNotEmpty()
        {
            // Returns false only when the id equals Guid.Empty; ThrowIfEmpty turns that case into
            // an InvalidOperationException.
            return !this.value.Equals(Guid.Empty);
        }

        public void ThrowIfEmpty()
        {
            if (!this.IsNotEmpty())
            {
                throw new InvalidOperationException();
            }
        }

        [SpecialName]
        public static UniqueId<T> FromGuid(Guid value)
        {
            return new UniqueId<T>(value);
        }
    }
}
