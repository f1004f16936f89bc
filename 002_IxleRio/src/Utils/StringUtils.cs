using System;

namespace IxleRio.Utils
{
    /// <summary>
    /// String helpers shared by the issue types.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Hash of a title code that ignores case, so codes that IssueInfo.Equals finds equal hash alike; a null code hashes to 0.
        /// </summary>
        public static int GetHashForCID(string cid)
        {
            return cid == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(cid);
        }
    }
}
