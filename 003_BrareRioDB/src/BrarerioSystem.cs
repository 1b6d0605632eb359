using System;
using BrareRio.Common.Geometry;

namespace BrareRio.DB
{
    /// <summary>
    /// Converter to convert the native BrareRio.DB.System to other .NET types.
    /// </summary>
    public sealed class SystemConverter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SystemConverter(BrarerioSystem system)
        {
            m_system = system;
        }

        BrarerioSystem m_system;
    }

    /// <summary>
    ///   This class provides access to the coordinate system defined in the NOD.
    /// </summary>
    public unsafe sealed class BrarerioSystem
    {
        /// <summary>
        /// Get a converter to convert this BrareRio.DB.System to other .NET types.
        /// The converter is created if it does not exists.
        /// </summary>
        public SystemConverter getConverter()
        {
            // Lazily created once and then reused, so every call returns the same converter
            // instance.
            if (m_converter == null)
            {
                m_converter = new SystemConverter(this);
            }
            return m_converter;
        }

        /// <summary>
        /// Returns the stored pointer as is; the caller gets no copy of the matrix.
        /// </summary>
        public Matrix3d* xform()
        {
            return m_xform;
        }

        int m_iachs;
        Matrix3d* m_xform;
        SystemConverter m_converter;
    }

}
