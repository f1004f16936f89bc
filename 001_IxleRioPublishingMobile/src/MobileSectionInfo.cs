/*
 * Groups a publication's pages under a section name. AddPage links each page back to its section
 * and flags the first page added as the section start. Pages exposes a read-only view, and
 * Articles collects every page's articles in page order into a new list on each read.
 */
using System;
using System.Collections.Generic;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// Represents a mobile publication section.
    /// </summary>
	internal sealed class MobileSectionInfo
	{
		private List<MobilePageInfo> _pages;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        public MobileSectionInfo(string sectionName)
		{
			// A null name is rejected because IsNameEqual and callers rely on a set name.
			if (sectionName == null)
			{
				throw new ArgumentNullException("sectionName");
			}

            SectionName = sectionName;
			_pages = new List<MobilePageInfo>();
		}

		public MobileLayoutInfo MobileLayoutInfo { get; internal set; }
        
		public string SectionName { get; private set; }

		public ICollection<MobilePageInfo> Pages
		{
			get
			{
				// Read-only wrapper; pages can be added only through AddPage, which keeps the
				// back-reference and start flag consistent.
				return _pages.AsReadOnly();
			}
		}

		public MobilePageInfo GetPage(int index)
		{
			return _pages[index];
		}

		public ICollection<MobileArticleInfo> Articles
		{
			get
			{
				List<MobileArticleInfo> articles = new List<MobileArticleInfo>();

				foreach (MobilePageInfo pageInfo in _pages)
				{
					articles.AddRange(pageInfo.Articles);
				}

				return articles;
			}
		}

		public bool IsNameEqual(string sectionName)
		{
			// The comparison ignores case, so "Sports" and "sports" name the same section.
			return string.Compare(SectionName, sectionName, true) == 0;
		}

        internal void AddPage(MobilePageInfo mobilePageInfo)
        {
            _pages.Add(mobilePageInfo);
            mobilePageInfo.MobileSectionInfo = this;
            
            // Only the first page added to the section is flagged as its start.
            if (_pages.Count == 1)
            {
                mobilePageInfo.IsSectionStart = true;
            }
        }
	}
}
