using System;

namespace BrareRio.DB
{
    /// <summary>
    /// Full description of a CDB action.
    /// </summary>
    public struct ActionInfo
    {
        /// <summary>
        /// Id, Title and Category are unset by default, as with any struct.
        /// </summary>
        public String Id;

        public String Title;

        public char Category;
    }
}
