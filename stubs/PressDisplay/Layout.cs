/*
 * Stand-in for the outside PressDisplay layout model (IxleRio.PressDisplay.Text.Layout): only the
 * members that the publisher reads and that PressReaderAdapter fills from an export folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxleRio.PressDisplay.Text.Layout
{
    public enum RegionRole
    {
        Unknown = 0,
        ItemOfInterest,
        Story,
        Ad,
        Image,
        Matrixed,
        Caption
    }

    /// <summary>
    /// A rectangle in page units, which may be fractional.
    /// </summary>
    public class LayoutRectangle
    {
        public LayoutRectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }

        public bool IsEmpty
        {
            get { return Width == 0 || Height == 0; }
        }

        public bool IsInvalid
        {
            get { return double.IsNaN(X + Y + Width + Height) || X < 0 || Y < 0 || Width < 0 || Height < 0; }
        }
    }

    /// <summary>
    /// An item of a page's layout tree.
    /// </summary>
    public abstract class LayoutItem
    {
        private readonly List<LayoutItem> _children = new List<LayoutItem>();

        public LayoutRectangle Rect { get; set; }

        public void AddChild(LayoutItem child)
        {
            _children.Add(child);
        }

        /// <summary>
        /// Every descendant, depth first.
        /// </summary>
        public IEnumerator EnumChildrenHierarchy()
        {
            foreach (LayoutItem child in _children)
            {
                yield return child;
                IEnumerator descendants = child.EnumChildrenHierarchy();
                while (descendants.MoveNext())
                {
                    yield return descendants.Current;
                }
            }
        }
    }

    public class PageInfo : LayoutItem
    {
        public int PageNumber { get; set; }
        public string PageName { get; set; }
        public string SectionName { get; set; }
    }

    public class RegionInfo : LayoutItem
    {
        public RegionRole Role { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Byline { get; set; }
        public string Copyright { get; set; }
        public string Annotation { get; set; }
        public string Text { get; set; }
        public Guid PermanentGuid { get; set; }
        public Guid RegionGuid { get; set; }
        public long RegionId { get; set; }
        public LayoutItem ContinuedFrom { get; set; }
        public LayoutItem ContinuedOn { get; set; }
        public int ContinuedFromPage { get; set; }
        public int ContinuedOnPage { get; set; }
    }

    public class LayoutInfo
    {
        private readonly List<PageInfo> _pages = new List<PageInfo>();

        public string CID { get; set; }
        public DateTime IssueDate { get; set; }
        public byte IssueVersion { get; set; }
        public string Title { get; set; }

        public int PagesCount
        {
            get { return _pages.Count; }
        }

        public PageInfo GetPage(int index)
        {
            return _pages[index];
        }

        public void AddPage(PageInfo pageInfo)
        {
            _pages.Add(pageInfo);
        }
    }
}
