using System;
using System.IO;
using System.Text;


namespace IxleRio.Utils
{
    /// <summary>
    /// Issue masks processing.
    /// </summary>
    public static class MaskProcessor
    {
        #region Constants
        private const string cidMask = "cid";
        private const string issueMask = "issue";
        private const string titleMask = "title";
        private const string layoutVerMask = "layoutVer";

        private static readonly string[] dateMasks =
            {
                "dddd", "ddd", "dd", "d",
                "MMMM", "MMM", "MM", "M",
                "yyyy", "yy", "y",
                "gg",
            };
        private static readonly string[] issueMasks =
            {
                    cidMask,
                    issueMask,
                    titleMask,
                    layoutVerMask
            };
        #endregion

        #region Private methods
        private static string GetNextMask(string maskString)
        {
            if (maskString == null)
                throw new ArgumentNullException("maskString");
            foreach (string mask in issueMasks)
                if (maskString.StartsWith(mask, StringComparison.OrdinalIgnoreCase))
                    return mask;
            // Date masks
            foreach (string mask in dateMasks)
                if (maskString.StartsWith(mask, StringComparison.OrdinalIgnoreCase))
                    return mask;

            return null;
        }
        #endregion

        #region Masks processing methods
        /// <summary>
        /// Issue file masks processing.
        /// </summary>
        /// <param name="maskString">mask string (supports cid, issue, date masks)</param>
        /// <param name="fileName">issue file name (any extension; only date info and issue no are required)</param>
        /// <returns>mask string processed as is (digit masks doesn't support left padding in this case)</returns>
        public static string ProcessMasks(string maskString, string fileName)
        {
            if (maskString == null)
                throw new ArgumentNullException("maskString");
            if (fileName == null)
                throw new ArgumentNullException("fileName");
            // Extension removal
            String fileBase = Path.GetFileNameWithoutExtension(fileName);
            // Issue code parsing
            var issueInfo = IssueInfo.Parse(fileBase);

            return ProcessMasks(maskString, issueInfo);
        }

        /// <summary>
        /// Issue file masks processing.
        /// </summary>
        /// <param name="maskString">mask string (supports cid, issue, date masks)</param>
        /// <param name="issueInfo">issue code parsing results</param>
        /// <returns>mask string processed as is (digit masks doesn't support left padding in this case)</returns>
        public static string ProcessMasks(string maskString, IssueInfo issueInfo)
        {
            return ProcessMasks(maskString, issueInfo, null, 0);
        }

        /// <summary>
        /// Issue file masks processing.
        /// </summary>
        /// <param name="maskString">mask string (supports cid, issue, date, title masks)</param>
        /// <param name="issueInfo">issue code parsing results</param>
        /// <param name="title">title for title mask (can be empty or null, in that case title mask will be ignored)</param>
        /// <returns>mask string processed as is (digit masks doesn't support left padding in this case)</returns>
        public static string ProcessMasks(string maskString, IssueInfo issueInfo, string title, byte layoutVer)
        {
            if (maskString == null)
                throw new ArgumentNullException("maskString");
            if (issueInfo == null)
                throw new ArgumentNullException("issueInfo");
            var res = new StringBuilder();
            int nextMaskStart = 0; // Masks start from "<"
            while (nextMaskStart < maskString.Length)
            {
                // Plain begin part
                int nextPlainPartEnd = maskString.IndexOf('<', nextMaskStart);
                if (nextPlainPartEnd == -1)
                {
                    res.Append(maskString, nextMaskStart, maskString.Length - nextMaskStart);
                    break;
                }
                else
                {
                    res.Append(maskString, nextMaskStart, nextPlainPartEnd - nextMaskStart);
                }

                // Mask
                int maskEnd = maskString.IndexOf('>', nextPlainPartEnd + 1);
                if (maskEnd == -1) maskEnd = maskString.Length;
                int nextMaskEnd = nextPlainPartEnd + 1;
                while (nextMaskEnd < maskEnd)
                {
                    string mask = GetNextMask(maskString.Substring(nextMaskEnd, maskEnd - nextMaskEnd));
                    if (mask != null)
                    {
                        if (string.Equals(mask, cidMask, StringComparison.OrdinalIgnoreCase))
                            res.Append(issueInfo.CID);
                        else if (string.Equals(mask, issueMask, StringComparison.OrdinalIgnoreCase))
                            res.Append(issueInfo.Issue);
                        else if (string.Equals(mask, titleMask, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!string.IsNullOrEmpty(title))
                                res.Append(title);
                        }
                        else if (string.Equals(mask, layoutVerMask, StringComparison.OrdinalIgnoreCase))
                        {
                            if (layoutVer > 0)
                                res.Append(layoutVer);
                        }
                        else
                            res.Append(issueInfo.IssueDate.ToString(mask.Length == 1 ? "%" + mask : mask));
                        nextMaskEnd += mask.Length;
                    }
                    else
                    {
                        res.Append(maskString[nextMaskEnd]);
                        nextMaskEnd++;
                    }
                }

                nextMaskStart = maskEnd + 1;
            }

            return res.ToString();
        }
        #endregion

    }
}
