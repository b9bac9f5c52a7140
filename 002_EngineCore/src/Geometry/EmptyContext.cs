/*
 * Declares a sealed class with no fields or members of its own.
 */
using System.Xml.Serialization;

namespace Geometry
{
    public sealed class EmptyContext
    {
    }
}
