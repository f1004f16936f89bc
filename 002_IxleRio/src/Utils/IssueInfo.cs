/*
 * Models one edition as a lower-cased four-character title code, a date with no time part and a
 * one-byte version, and converts between that triple and a 26-character edition string. Text input
 * goes through initFromIssue, which reads fixed positions, fills the three fields and keeps the
 * input text as the cached string. Going the other way, the Issue getter rebuilds the string from
 * the fields when no cached copy exists. Every setter clears both the cached string and the cached
 * hash, so each is rebuilt on next use. Equality and the natural ordering compare code, date and
 * version, and the two static comparers order by date first.
 */
namespace IxleRio.Utils
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    /// <summary>
    /// Abstracts issue info parsing and re-packing.
    /// Immutable class, please use read-only properties and get/set methods only.
    /// </summary>
    [Serializable]
    public class IssueInfo : IComparable, IComparable<IssueInfo>, IEquatable<IssueInfo>
    {
        /// <summary>
        /// Issue date format string.
        /// </summary>
        private static readonly string IssueDateFormatString = "yyyyMMdd";

        /// <summary>
        /// Title code, always passed through NormalizeCID, so it is lower-cased and interned
        /// whenever it is not null.
        /// </summary>
        private string cid;

        /// <summary>
        /// Holds only the date part; every write strips the time of day, so two instances on the
        /// same day compare equal whatever clock time they were given.
        /// </summary>
        private DateTime issueDate;

        /// <summary>
        /// Version number, 0 to 255; the Issue getter writes it as one to three digits inside the
        /// edition string.
        /// </summary>
        private byte issueVer;

        /// <summary>
        /// Edition string built or parsed most recently; null means it must be rebuilt. It is not
        /// serialized, so after deserialization it starts as null and is rebuilt on first use.
        /// </summary>
        [NonSerialized]
        private string cachedIssue;

        /// <summary>
        /// Cached hash, where 0 means "not yet computed"; a combined hash that really is 0 is
        /// simply recomputed on each call.
        /// </summary>
        [NonSerialized]
        private int hashCode;

        /// <summary>
        /// Private constructor to expose serializers default constructor interface.
        /// </summary>
        private IssueInfo()
        {
        }

        /// <summary>
        /// Parses and populates issue info from Issue typed string.
        /// </summary>
        /// <param name="issue">Issue as string.</param>
        /// <exception cref="System.ArgumentException">If the given issue string couldn't be parsed into valid issue info.</exception>
        public IssueInfo(string issue)
        {
            // Passing true makes any malformed input raise ArgumentException rather than leave a
            // half-filled instance.
            this.initFromIssue(issue, true);
        }

        /// <summary>
        /// Populates the issue info from its constituent parts
        /// </summary>
        /// <param name="cid">The issue chain ID.</param>
        /// <param name="issueDate">The issue date.</param>
        public IssueInfo(string cid, DateTime issueDate)
            : this(cid, issueDate, 0)
        {
        }

        /// <summary>
        /// Copy-constructor.
        /// </summary>
        /// <param name="issue">IssueInfo issue.</param>
        public IssueInfo(IssueInfo issue)
            : this(issue.CID, issue.IssueDate, issue.IssueVer)
        {
        }

        /// <summary>
        /// Populates the issue info from its constituent parts
        /// </summary>
        /// <param name="cid">The issue chain ID.</param>
        /// <param name="issueDate">The issue date.</param>
        /// <param name="issueVer">The issue version.</param>
        public IssueInfo(string cid, DateTime issueDate, byte issueVer)
        {
            this.cid = NormalizeCID(cid);
            this.issueDate = issueDate.Date;
            this.issueVer = issueVer;
        }

        /// <summary>
        /// Populates the issue info from its constituent parts
        /// </summary>
        /// <param name="cid">The issue chain ID.</param>
        /// <param name="issueDate">The issue date.</param>
        /// <param name="issueVer">The issue version.</param>
        public IssueInfo(string cid, string issueDate, byte issueVer)
        {
            this.cid = NormalizeCID(cid);
            // ParseExact accepts exactly eight digits in year, month, day order and throws
            // FormatException for anything else.
            this.issueDate = DateTime.ParseExact(issueDate, IssueDateFormatString, CultureInfo.InvariantCulture).Date;
            this.issueVer = issueVer;
        }

        /// <summary>
        /// Initializes this instance from issue string.
        /// </summary>
        /// <param name="issue">Issue.</param>
        /// <param name="throwException">True if should throw exception on error, false otherwise</param>
        /// <returns>True if parse successfuly, false otherwise.</returns>
        private bool initFromIssue(string issue, bool throwException)
        {
            // The edition string has fixed positions: 0–3 code, 4–7 year, 8–9 month, 10–11 day,
            // 17–19 version. Positions 12–16 and 20–25 are never read, but the length must still
            // be exactly 26.
            if (issue == null || issue.Length != 26)
            {
                if (throwException)
                {
                    throw new ArgumentException("Invalid issue format '" + issue + "'.", "issue");
                }

                return false;
            }

            // The parts are parsed into locals and stored only once all of them are valid, so a
            // failed parse through the Issue setter leaves the instance as it was.
            string code = NormalizeCID(issue.Substring(0, 4));

            int issueYear;
            int issueMonth;
            int issueDay;
            DateTime date;
            byte version;

            // NumberStyles.None allows digits only, with no sign or spaces. The range checks
            // reject month 13 or day 0 up front, but a day such as 31 in a 30-day month passes
            // here and is caught by the DateTime constructor below.
            if (int.TryParse(issue.Substring(4, 4), NumberStyles.None, CultureInfo.InvariantCulture, out issueYear) &&
                int.TryParse(issue.Substring(8, 2), NumberStyles.None, CultureInfo.InvariantCulture, out issueMonth) &&
                int.TryParse(issue.Substring(10, 2), NumberStyles.None, CultureInfo.InvariantCulture, out issueDay) &&
                issueMonth > 0 && issueMonth <= 12 && issueDay > 0 && issueDay <= 31)
            {
                try
                {
                    // Throws ArgumentOutOfRangeException for a day past the end of its month, for
                    // example month 2 with day 30.
                    date = new DateTime(issueYear, issueMonth, issueDay);
                }
                catch (Exception exc)
                {
                    if (throwException)
                    {
                        throw new ArgumentException("Invalid issue format '" + issue + "' - unbale to parse issue date", "issue", exc);
                    }

                    return false;
                }
            }
            else
            {
				// In debug builds this shows an assertion dialog even when Parse calls with
				// throwException false. In release builds it does nothing.
				Debug.Fail("Unable to parse date part of issue '" + issue + "'.");

                if (throwException)
                {
                    throw new ArgumentException("Invalid issue format '" + issue + "' - unbale to parse issue date", "issue");
                }

                return false;
            }

            // A version written as 008 gives 8, while text with a non-digit, such as a space, or a
            // value over 255 fails.
            if (!byte.TryParse(issue.Substring(17, 3), NumberStyles.None, CultureInfo.InvariantCulture, out version))
            {
				Debug.Fail("Unable to parse version part of issue '" + issue + "'.");

                if (throwException)
                {
                    throw new ArgumentException("Invalid issue format '" + issue + "' - unbale to parse issue version", "issue");
                }

                return false;
            }

            this.cid = code;
            this.issueDate = date;
            this.issueVer = version;
            // Keeps the input exactly as given, so Issue returns it unchanged, including its
            // original letter case and the unread positions 12–16 and 20–25, even though cid was
            // lower-cased.
            this.cachedIssue = issue;
            // Forces GetHashCode to recompute from the new fields.
            this.hashCode = 0;

            return true;
        }

        /// <summary>
        /// Gets or sets the CID.
        /// </summary>
        /// <value>The CID.</value>
        /// <exception cref="ArgumentNullException">if the given value is NULL.</exception>
        /// <exception cref="IndexOutOfRangeException">if the given value has length different than four.</exception>
        public string CID
        {
            get
            {
                return this.cid;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("cid");
                }

                // Only this setter checks the length; the constructors accept a code of any length
                // and only normalize it.
                if (value.Length != 4)
                {
                    throw new IndexOutOfRangeException("cid has invalid length");
                }

                this.cid = NormalizeCID(value);
                // Clearing both caches after a change keeps Issue and GetHashCode in step with the
                // fields.
                this.cachedIssue = null;
                this.hashCode = 0;
            }
        }

        /// <summary>
        /// Gets or sets the issue.
        /// </summary>
        /// <value>The issue.</value>
        public string Issue
        {
            get
            {
                // Builds the string lazily and reuses it until a setter clears it.
                if (this.cachedIssue == null)
                {
                    // The padding keeps the version in positions 17–19. Version 5 gives 0000000
                    // plus 5, version 42 gives 000000 plus 42 and version 200 gives 00000 plus 200.
                    // In each case the zero run and version fill eight characters, which
                    // initFromIssue reads back through Substring(17, 3).
                    if (this.issueVer > 99)
                    {
                        this.cachedIssue = this.cid + this.IssueDateString + "00000" + this.issueVer.ToString(CultureInfo.InvariantCulture) + "001001";
                    }
                    else if (this.issueVer > 9)
                    {
                        this.cachedIssue = this.cid + this.IssueDateString + "000000" + this.issueVer.ToString(CultureInfo.InvariantCulture) + "001001";
                    }
                    else
                    {
                        this.cachedIssue = this.cid + this.IssueDateString + "0000000" + this.issueVer.ToString(CultureInfo.InvariantCulture) + "001001";
                    }
                }

                return this.cachedIssue;
            }
            set
            {
                // Reparses everything and replaces cachedIssue with the given text, but hashCode
                // is also reset there, so the cached hash stays consistent.
                this.initFromIssue(value, true);
            }
        }
        
        /// <summary>
        /// Gets or sets the issue date.
        /// </summary>
        /// <value>The issue date.</value>
        public DateTime IssueDate
        {
            get
            {
                return this.issueDate;
            }
            set
            {
                // Truncates to midnight, the same rule the constructors apply, so equality and
                // hashing never see a time of day.
                this.issueDate = value.Date;
                this.cachedIssue = null;
                this.hashCode = 0;
            }
        }

        /// <summary>
        /// Gets the issue date as string.
        /// </summary>
        /// <value>The issue date as string.</value>
        public string IssueDateString
        {
            get
            {
                int year = this.issueDate.Year;
                int month = this.issueDate.Month;
                int day = this.issueDate.Day;

                // Pads month and day to two digits, so month 3 and day 7 give 03 and 07; the year
                // is written as its plain digits.
                return year.ToString(CultureInfo.InvariantCulture) +
                    (month > 9 ? month.ToString(CultureInfo.InvariantCulture) : "0" + month.ToString(CultureInfo.InvariantCulture)) +
                    (day > 9 ? day.ToString(CultureInfo.InvariantCulture) : "0" + day.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Gets or sets the issue version.
        /// </summary>
        /// <value>The issue version.</value>
        public byte IssueVer
        {
            get
            {
                return this.issueVer;
            }
            set
            {
                this.issueVer = value;
                this.cachedIssue = null;
                this.hashCode = 0;
            }
        }

        /// <summary>
        /// Parses the specified issue.
        /// </summary>
        /// <param name="issue">The issue.</param>
        /// <returns><see cref="IssueInfo"/> class instance upon given issue string, if the issue parse fails, the return value is null.</returns>
        public static IssueInfo Parse(string issue)
        {
            // Rejects null or wrong-length text before creating an instance, so the common bad
            // cases cost no allocation.
            if (issue == null || issue.Length != 26)
            {
                return null;
            }

            // Uses the private parameterless constructor so that initFromIssue alone fills the
            // fields.
            var ii = new IssueInfo();

            if (ii.initFromIssue(issue, false))
            {
                return ii;
            }

            return null;
        }
        
        /// <summary>
        /// Typed string override.
        /// </summary>
        /// <returns>Textual representation of this IssueInfo instance.</returns>
        public override string ToString()
		{
			// Returns the cached string when one exists, so a parsed instance prints exactly the
			// text it was parsed from.
			return this.Issue;
		}
        
        /// <summary>
        /// Calculates the hash code of the current instance.
        /// </summary>
        /// <returns>Hash code for this object instance.</returns>
        public override int GetHashCode()
        {
            // Computes the hash lazily. The fields used here are the same ones the equality checks
            // use, so equal instances produce equal hashes.
            if (this.hashCode == 0)
            {
                this.hashCode = StringUtils.GetHashForCID(this.cid) ^ this.issueDate.GetHashCode() ^ this.issueVer.GetHashCode();
            }

            return this.hashCode;
		}
        
        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with this instance.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="T:System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
		{
            // The is test alone already yields false for null; the explicit null check only
            // returns earlier.
            if (obj == null || !(obj is IssueInfo))
            {
                return false;
            }

            var ii = (IssueInfo)obj;

            if (this.issueVer != ii.issueVer)
            {
                return false;
            }

            if (this.issueDate != ii.issueDate)
            {
                return false;
            }

            // Compares with the exact ordinal match also used by the typed Equals, == and CompareTo.
            if (!string.Equals(this.cid, ii.cid, StringComparison.Ordinal))
            {
                return false;
            }

            return true;
		}
        
        /// <summary>
        /// Indicates whether this IssueInfo instance and a specified object are equal.
        /// </summary>
        /// <param name="other">The issue info to be checked with.</param>
        /// <returns>True if <c>other</c> and this instance represent the same value, false otherwise.</returns>
        public bool Equals(IssueInfo other)
        {
            // ReferenceEquals is used so the null check does not call the overloaded == operator
            // on this type.
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }
            
            if (this.issueVer != other.issueVer)
            {
                return false;
            }

            if (this.issueDate != other.issueDate)
            {
                return false;
            }

            // Compares with the exact ordinal match also used by == and CompareTo.
            if (!string.Equals(this.cid, other.cid, StringComparison.Ordinal))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Indicates whether this instance and a specified IssueInfo are equal.
        /// </summary>
        /// <param name="a">The first IssueInfo.</param>
        /// <param name="b">The second IssueInfo.</param>

        /// <returns>
        /// <c>true</c> if issues are the same; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator ==(IssueInfo a, IssueInfo b)
        {
            // Also covers the case where both are null, which returns true.
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            // The casts to object make these null tests use reference comparison rather than
            // calling this operator again, which would recurse forever.
            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            if (a.issueVer != b.issueVer)
            {
                return false;
            }

            if (a.issueDate != b.issueDate)
            {
                return false;
            }

            if (!string.Equals(a.cid, b.cid, StringComparison.Ordinal))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Indicates whether this instance and a specified IssueInfo are different.
        /// </summary>
        /// <param name="a">The first IssueInfo.</param>
        /// <param name="b">The second IssueInfo.</param>
        /// <returns>
        /// <c>true</c> if issues are different; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(IssueInfo a, IssueInfo b)
        {
			return !(a == b);
		}
        
        /// <summary>
        /// Compares this instance to another ordered object.
        /// </summary>
        /// <param name="obj">Object to compare to this instance.</param>
        /// <exception cref="System.ArgumentException">if <c>obj</c> is NULL or not IssueInfo.</exception>
        public int CompareTo(object obj)
		{
            if (obj == null || !(obj is IssueInfo))
            {
                throw new ArgumentException("Invalid argument.");
            }

            var ii = (IssueInfo)obj;

            // The natural order is code first, then date, then version, so a sort groups all
            // editions of one title together in date order.
            int n = string.Compare(this.cid, ii.cid, StringComparison.Ordinal);
            if (n != 0)
            {
                return n;
            }

            n = this.issueDate.CompareTo(ii.issueDate);
            if (n != 0)
            {
                return n;
            }

            // Only reached when code and date match, so the version breaks the final tie, and
            // version 1 sorts before version 2.
            return this.issueVer.CompareTo(ii.issueVer);
        }

        /// <summary>
        /// Compares this instance to another IssueInfo instance.
        /// </summary>
        /// <param name="other">IssueInfo to compare to this instance.</param>
        /// <returns>
        /// Value: <list type="bullet">
        /// <item><term>0</term><description>This and other are equal</description></item>
        /// <item><term>&gt;0</term><description>This is larger than other</description></item>
        /// <item><term>&lt;0</term><description>This is smaller than other</description></item>
        /// </list>
        /// </returns>
        /// <exception cref="System.ArgumentException">if <c>other</c> is NULL.</exception>
        public int CompareTo(IssueInfo other)
        {
            // Unlike the comparers below, null is an error here rather than being sorted first.
            if (object.ReferenceEquals(other, null))
            {
                throw new ArgumentException("Invalid argument.");
            }
            
            int n = string.Compare(this.cid, other.cid, StringComparison.Ordinal);
            if (n != 0)
            {
                return n;
            }

            n = this.issueDate.CompareTo(other.issueDate);
            if (n != 0)
            {
                return n;
            }

            return this.issueVer.CompareTo(other.issueVer);
        }
        
        /// <summary>
        /// Compares two issues by their issue date.
        /// </summary>
        /// <param name="a">The first issue.</param>
        /// <param name="b">The second issue.</param>
        /// <returns>
        /// Value: <list type="bullet">
        /// <item><term>0</term><description>Both issues are equal</description></item>
        /// <item><term>&gt;0</term><description>The first issue is larger than the second</description></item>
        /// <item><term>&lt;0</term><description>The first issue is smaller than the second</description></item>
        /// </list>
        /// </returns>
        public static int CompareByIssueDate(IssueInfo a, IssueInfo b)
        {
            if (a != null && b != null)
            {
                // Date comes first here, so editions of different titles interleave by day. Code
                // and then version break ties, and the result is 0 only when all three match.
                int n = a.issueDate.CompareTo(b.issueDate);
                if (n != 0)
                {
                    return n;
                }

                n = string.Compare(a.cid, b.cid, StringComparison.Ordinal);
                if (n != 0)
                {
                    return n;
                }

                return a.IssueVer.CompareTo(b.IssueVer);
            }
            else if (a == null)
            {
                // Two nulls are equal, and a single null sorts before any instance in ascending
                // order.
                if (b == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                // Reached only when a is set and b is null, so the non-null value sorts after the
                // null.
                return 1;
            }
        }
        
        /// <summary>
        /// Compares two issues by their issue date in descending order.
        /// </summary>
        /// <param name="a">The first issue.</param>
        /// <param name="b">The second issue.</param>
        /// <returns>
        /// Value: <list type="bullet">
        /// <item><term>0</term><description>Both issues are equal</description></item>
        /// <item><term>&lt;0</term><description>The first issue is larger than the second</description></item>
        /// <item><term>&gt;0</term><description>The first issue is smaller than the second</description></item>
        /// </list>
        /// </returns>
        public static int CompareByIssueDateDesc(IssueInfo a, IssueInfo b)
        {
            // Swapping the arguments reverses every result, so the newest dates come first and
            // nulls move to the end.
            return CompareByIssueDate(b, a);
        }

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Fast normilize to lower for ASCII only.")]
		public static string NormalizeCID(string cid)
        {
			// Null passes through unchanged, so the constructors can store a null code; Equals and
			// CompareTo then depend on what string.Equals and string.Compare do with null.
			if (cid == null) return null;

			// For the usual four-character code, the character-by-character scan avoids allocating
			// a new string when the code is already lower-case.
			if (cid.Length == 4)
			{
				// Only A to Z are tested. A code whose only capital letter is outside ASCII is
				// returned unchanged in this branch, while other lengths are always lowered.
				if (IsAsciiUpper(cid[0]) || IsAsciiUpper(cid[1]) || IsAsciiUpper(cid[2]) || IsAsciiUpper(cid[3]))
				{
					cid = cid.ToLowerInvariant();
				}
			}
			else
			{
				cid = cid.ToLowerInvariant();
			}

			// Interning makes every equal code share one string instance, so many editions of one
			// title hold a single copy.
			return string.Intern(cid);
        }

		/// <summary>
		/// A plain range test on the character code, with no culture rules, so only the 26 Latin
		/// capitals count.
		/// </summary>
		private static bool IsAsciiUpper(char c)
		{
			// Fast naive implementation
			return c >= 'A' && c <= 'Z';
		}
	}
}
