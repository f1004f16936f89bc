/*
 * Holds one article's sanitized text, layout box and continuation links, and finds related
 * articles through the owning MobilePageInfo and MobileLayoutInfo. MobilePageInfo and NumberOnPage
 * must be set before ID, the thumbnail info, the navigation properties or the continuation
 * properties are read, since each of them dereferences or uses those values. Images are stored by
 * Guid and numbered in the order they are added. Continuations are resolved on each read from the
 * 1-based page numbers and region Guids given to the constructor.
 */
using System;
using System.Collections.Generic;

namespace IxleRio.Publishing.Mobile
{
	internal sealed class MobileArticleInfo
	{
		private Dictionary<Guid, MobileArticleImageInfo> _imagesById;
		private MobileImageInfo _articleThumbnailInfo;

		public MobileArticleInfo(Guid guid, string title, string subtitle, string byline, string copyright, string annotation, string text, int continuedFromPage, Guid continuedFromRegion, int continuedOnPage, Guid continuedOnRegion, int x, int y, int width, int height)
		{
			// Negative page numbers are clamped to 0, which the continuation getters treat as
			// meaning no continuation.
			if (continuedFromPage < 0)
			{
				continuedFromPage = 0;
			}
			if (continuedOnPage < 0)
			{
				continuedOnPage = 0;
			}

			Guid = guid;
			// Only the title has its line breaks replaced by spaces; the other fields are just
			// turned from null into empty strings.
			Title = TextUtility.SanitizeText(title, " ");
			Subtitle = TextUtility.SanitizeText(subtitle);
			Byline = TextUtility.SanitizeText(byline);
			Copyright = TextUtility.SanitizeText(copyright);
			Annotation = TextUtility.SanitizeText(annotation);
			Text = TextUtility.SanitizeText(text);
			ContinuedFromPage = continuedFromPage;
			ContinuedFromRegion = continuedFromRegion;
			ContinuedOnPage = continuedOnPage;
			ContinuedOnRegion = continuedOnRegion;
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public MobilePageInfo MobilePageInfo
		{
			get;
			internal set;
		}

		/// <summary>
		/// NumberOnPage is 1-based: PreviousArticle subtracts 2 from it, and NextArticle uses it
		/// directly as the 0-based index of the following article.
		/// </summary>
		public int NumberOnPage
		{
			get;
			internal set;
		}

		public Guid Guid
		{
			get;
			private set;
		}

		public string Title
		{
			get;
			private set;
		}

		public string Subtitle
		{
			get;
			private set;
		}

		public string Byline
		{
			get;
			private set;
		}

		public string Copyright
		{
			get;
			private set;
		}

		public string Annotation
		{
			get;
			private set;
		}

		public string Text
		{
			get;
			private set;
		}

		public int ContinuedFromPage
		{
			get;
			private set;
		}

		public Guid ContinuedFromRegion
		{
			get;
			private set;
		}

		public int ContinuedOnPage
		{
			get;
			private set;
		}

		public Guid ContinuedOnRegion
		{
			get;
			private set;
		}

		public int X
		{
			get;
			private set;
		}

		public int Y
		{
			get;
			private set;
		}

		public int Width
		{
			get;
			private set;
		}

		public int Height
		{
			get;
			private set;
		}

		public string ID
		{
			get
			{
				return string.Format("art-{0}-{1}", MobilePageInfo.PageNumber, NumberOnPage);
			}
		}

		public string Anchor
		{
			get
			{
				return "art-" + NumberOnPage;
			}
		}

		public int ImageCount
		{
			get
			{
				if (_imagesById == null)
				{
					return 0;
				}
				return _imagesById.Count;
			}
		}

		/// <summary>
		/// Returns null, not an empty collection, until the first image is added.
		/// </summary>
		public ICollection<MobileArticleImageInfo> Images
		{
			get
			{
				if (_imagesById != null)
				{
					return _imagesById.Values;
				}
				return null;
			}
		}

		/// <summary>
		/// An image whose Guid is already present is ignored, and the earlier image keeps its
		/// number. Otherwise the image is linked back to this article and numbered from 1 in order
		/// of addition.
		/// </summary>
		internal void AddImage(MobileArticleImageInfo mobileArticleImageInfo)
		{
			if (_imagesById == null)
			{
				_imagesById = new Dictionary<Guid, MobileArticleImageInfo>();
			}
			else if (_imagesById.ContainsKey(mobileArticleImageInfo.Guid))
			{
				return;
			}
			_imagesById.Add(mobileArticleImageInfo.Guid, mobileArticleImageInfo);
			mobileArticleImageInfo.MobileArticleInfo = this;
			mobileArticleImageInfo.NumberInArticle = _imagesById.Count;
		}

		public MobileArticleImageInfo GetImage(Guid imageId)
		{
			if (_imagesById != null && _imagesById.ContainsKey(imageId))
			{
				return _imagesById[imageId];
			}
			return null;
		}

		internal ExternalImage ArticleThumbnail
		{
			private get;
			set;
		}

		/// <summary>
		/// Built once, on the first read. For page 3, article 2 and extension jpg, the id is
		/// thumb_3_2 and the path is the page file name followed by /thumb_3_2.jpg.
		/// ArticleThumbnail must be set before that first read; later changes to it are not picked
		/// up.
		/// </summary>
		public MobileImageInfo ArticleThumbnailInfo
		{
			get
			{
				if (_articleThumbnailInfo == null)
				{
					string imageID = string.Format("thumb_{0}_{1}", MobilePageInfo.PageNumber, NumberOnPage);
					string path = string.Format("{0}/{1}.{2}", MobilePageInfo.PageFileName, imageID, ArticleThumbnail.Extension);
					_articleThumbnailInfo = new MobileImageInfo(ArticleThumbnail, imageID, path);
				}
				return _articleThumbnailInfo;
			}
		}

		/// <summary>
		/// For the first article the index becomes -1, so the getter steps back to the last article
		/// of the previous page, skipping pages with no articles. It returns null before the first
		/// page.
		/// </summary>
		public MobileArticleInfo PreviousArticle
		{
			get
			{
				int articleIndex = NumberOnPage - 2;
				MobilePageInfo page = MobilePageInfo;
				while (articleIndex < 0)
				{
					page = page.PreviousPage;
					if (page == null)
					{
						return null;
					}
					articleIndex = page.Articles.Count - 1;
				}
				return page.GetArticle(articleIndex);
			}
		}

		/// <summary>
		/// When the index runs past the end of the page, the getter moves to index 0 of the
		/// following pages, skipping empty ones. It returns null after the last page.
		/// </summary>
		public MobileArticleInfo NextArticle
		{
			get
			{
				int articleIndex = NumberOnPage;
				MobilePageInfo page = MobilePageInfo;
				while (articleIndex >= page.Articles.Count)
				{
					page = page.NextPage;
					if (page == null)
					{
						return null;
					}
					articleIndex = 0;
				}
				return page.GetArticle(articleIndex);
			}
		}

		public MobileArticleInfo ContinuedFrom
		{
			get { return GetContinuedFrom(MobilePageInfo.MobileLayoutInfo); }
		}

		/// <summary>
		/// ContinuedFromPage is 1-based, hence the -1 for GetPage. A value above PageCount throws
		/// and 0 yields null; finding the region on that page is left to GetArticle.
		/// </summary>
		private MobileArticleInfo GetContinuedFrom(MobileLayoutInfo mobileLayoutInfo)
		{
			if (ContinuedFromPage > 0)
			{
				if (ContinuedFromPage > mobileLayoutInfo.PageCount)
				{
					throw new ApplicationException(string.Format(
							"'ContinuedFromPage' value ({0}) is greater than the number of pages ({1}) in article '{2}' on page {3}.",
							ContinuedFromPage, mobileLayoutInfo.PageCount, Title, MobilePageInfo.PageNumber));
				}
				MobilePageInfo previousPage = mobileLayoutInfo.GetPage(ContinuedFromPage - 1);
				return previousPage.GetArticle(ContinuedFromRegion);
			}
			return null;
		}

		public MobileArticleInfo ContinuedOn
		{
			get { return GetContinuedOn(MobilePageInfo.MobileLayoutInfo); }
		}

		/// <summary>
		/// Follows the forward link with the same 1-based page rule and range check as
		/// GetContinuedFrom.
		/// </summary>
		private MobileArticleInfo GetContinuedOn(MobileLayoutInfo mobileLayoutInfo)
		{
			if (ContinuedOnPage > 0)
			{
				if (ContinuedOnPage > mobileLayoutInfo.PageCount)
				{
					throw new ApplicationException(String.Format(
							"'ContinuedOnPage' value ({0}) is greater than the number of pages ({1}) in article '{2}' on page {3}.",
							ContinuedOnPage, mobileLayoutInfo.PageCount, Title, MobilePageInfo.PageNumber));
				}
				MobilePageInfo nextPage = mobileLayoutInfo.GetPage(ContinuedOnPage - 1);
				return nextPage.GetArticle(ContinuedOnRegion);
			}
			return null;
		}

		public bool HasContinuations
		{
			get
			{
				return ContinuedFrom != null || ContinuedOn != null;
			}
		}

		/// <summary>
		/// Appends the ContinuedOn links forward, then inserts the ContinuedFrom links at the
		/// front. The list therefore runs from the earliest part to the latest, with this article
		/// in its place.
		/// </summary>
		public List<MobileArticleInfo> GetContinuationChain()
		{
			List<MobileArticleInfo> chain = new List<MobileArticleInfo>();
			chain.Add(this);

			MobileArticleInfo futureArticle = ContinuedOn;
			while (futureArticle != null)
			{
				chain.Add(futureArticle);
				futureArticle = futureArticle.ContinuedOn;
			}
			MobileArticleInfo pastArticle = ContinuedFrom;
			while (pastArticle != null)
			{
				chain.Insert(0, pastArticle);
				pastArticle = pastArticle.ContinuedFrom;
			}

			return chain;
		}
	}
}
