// Stand-in for WebSupergoo ABCpdf 8, which no registry serves (see README.md):
// a bookmark of the outline, with the members that ReportAgent calls.
using System.Collections.Generic;

namespace WebSupergoo.ABCpdf8.Objects
{
    public class Bookmark
    {
        internal string m_sTitle;
        internal bool m_bOpen;
        List<Bookmark> m_children = new List<Bookmark>();

        internal Bookmark(string sTitle, int nPageID, bool bOpen)
        {
            m_sTitle = sTitle;
            PageID = nPageID;
            m_bOpen = bOpen;
        }

        public int PageID { get; set; }

        public int Count
        {
            get { return m_children.Count; }
        }

        public Bookmark this[int nIndex]
        {
            get { return m_children[nIndex]; }
        }

        public void Add(Bookmark bm)
        {
            m_children.Add(bm);
        }

        public void Clear()
        {
            m_children.Clear();
        }

        internal Bookmark FindLast(string sTitle)
        {
            return m_children.FindLast(bm => bm.m_sTitle == sTitle);
        }

        internal Bookmark Copy()
        {
            Bookmark bmCopy = new Bookmark(m_sTitle, PageID, m_bOpen);
            foreach (Bookmark bm in m_children)
            {
                bmCopy.Add(bm.Copy());
            }
            return bmCopy;
        }

        //the number of descendants shown when this bookmark is open
        internal int Visible()
        {
            int nCount = 0;
            foreach (Bookmark bm in m_children)
            {
                nCount += 1 + (bm.m_bOpen ? bm.Visible() : 0);
            }
            return nCount;
        }
    }
}
