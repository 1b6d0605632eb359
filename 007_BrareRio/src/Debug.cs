namespace BrareRio
{
    /// <summary>
    /// Both asserts do nothing, so the conditions passed to them are never checked at run time.
    /// </summary>
    public static class Debug
    {
        // we need this for now just to be able to compile this with the C++ version.
        public static void rvt_assert(bool condition)
        {
        }

        // we need this for now just to be able to compile this with the C++ version.
        public static void rvt_assert(bool condition, string message)
        {
        }
    }
}
