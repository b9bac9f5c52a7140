/*
 * Empty base attribute from which the Marker attributes in Geometry derive.
 */
using System;

namespace Geometry
{
    public class BaseMarkerAttribute : Attribute
    {
        public BaseMarkerAttribute()
        {
        }
    }
}
