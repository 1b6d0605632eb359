namespace BrareRio.Common.Geometry
{
    /// <summary>
    /// The native transformation matrix that BrarerioSystem points to.
    /// </summary>
    public struct Matrix3d
    {
    }
}
