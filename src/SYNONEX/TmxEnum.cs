using System;

namespace SYNONEX
{
    /// <summary>
    /// Layer type
    /// </summary>
    public enum LayerType : byte
    {
        /// <summary>
        /// Backed by byte, with members numbered from 0 in declaration order.
        /// </summary>
        tilelayer,
        objectgroup
    }

    /// <summary>
    /// Orientation Type
    /// </summary>
    public enum Orientation : byte
    {
        /// <summary>
        /// isometric and staggered follow as 1 and 2.
        /// </summary>
        orthogonal,
        isometric,
        staggered
    }

}
