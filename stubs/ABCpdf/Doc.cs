// Stand-in for WebSupergoo ABCpdf 8, which no registry serves (see README.md):
// a PDF document with the members that ReportAgent calls. It renders plainly:
// the text of each page's HTML in Helvetica, not its layout or images.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using WebSupergoo.ABCpdf8.Objects;

namespace WebSupergoo.ABCpdf8
{
    public class XRect
    {
        internal double m_dLeft, m_dBottom, m_dRight, m_dTop;

        //"left bottom right top" in points
        public string String
        {
            // The rectangle can only be set here; in ABCpdf, String can also be read back.
            set
            {
                string[] sSides = value.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                m_dLeft = double.Parse(sSides[0], CultureInfo.InvariantCulture);
                m_dBottom = double.Parse(sSides[1], CultureInfo.InvariantCulture);
                m_dRight = double.Parse(sSides[2], CultureInfo.InvariantCulture);
                m_dTop = double.Parse(sSides[3], CultureInfo.InvariantCulture);
            }
        }

        public void Inset(double x, double y)
        {
            m_dLeft += x;
            m_dRight -= x;
            m_dBottom += y;
            m_dTop -= y;
        }
    }

    public class Doc
    {
        const double FONT_SIZE = 10;
        const double LINE_HEIGHT = 14;
        static int s_nLastPageID = 0;   //page ids are unique across all Docs

        XRect m_rect = new XRect();
        Bookmark m_bookmark = new Bookmark(null, 0, true);
        List<KeyValuePair<int, string>> m_pages = new List<KeyValuePair<int, string>>();   //page id, html
        Dictionary<string, string> m_info = new Dictionary<string, string>();
        int m_nPageID = 0;              //the current page

        public XRect Rect
        {
            get { return m_rect; }
        }

        public Bookmark Bookmark
        {
            get { return m_bookmark; }
        }

        /// <summary>
        /// The id and type only build a key into m_info, which nothing here reads or saves into the
        /// file, so the call has no effect on the PDF. In ABCpdf, SetInfo sets the named property
        /// of the object with that id.
        /// </summary>
        public void SetInfo(int id, string type, string value)
        {
            m_info[id + " " + type] = value;
        }

        public void AddImageHtml(string html)
        {
            // Each call starts a new page, and the bookmarks added after it point to that page.
            // This stub returns nothing, unlike ABCpdf, where AddImageHtml draws into the current
            // page within Rect and returns the new object's ID.
            m_nPageID = ++s_nLastPageID;
            m_pages.Add(new KeyValuePair<int, string>(m_nPageID, html));
        }

        //"A\B" adds B under the last top-level bookmark titled A
        public void AddBookmark(string path, bool open)
        {
            // This stub returns nothing, unlike ABCpdf, where AddBookmark returns the ID of the
            // new bookmark.
            string[] sTitles = path.Split('\\');
            Bookmark bmParent = m_bookmark;
            for (int i = 0; i < sTitles.Length - 1; i++)
            {
                Bookmark bm = bmParent.FindLast(sTitles[i]);
                if (bm == null)
                {
                    bm = new Bookmark(sTitles[i], m_nPageID, open);
                    bmParent.Add(bm);
                }
                bmParent = bm;
            }
            bmParent.Add(new Bookmark(sTitles[sTitles.Length - 1], m_nPageID, open));
        }

        public void Append(Doc doc)
        {
            m_pages.AddRange(doc.m_pages);
            for (int i = 0; i < doc.m_bookmark.Count; i++)
            {
                m_bookmark.Add(doc.m_bookmark[i].Copy());
            }
        }

        public void Clear()
        {
            m_pages.Clear();
            m_bookmark.Clear();
            m_nPageID = 0;
        }

        public void Save(string path)
        {
            List<string> objects = new List<string>();     //object n is objects[n - 1]
            objects.Add("<< /Type /Catalog /Pages 2 0 R /Outlines 3 0 R >>");
            objects.Add(null);
            objects.Add(null);
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");

            Dictionary<int, int> pageObjects = new Dictionary<int, int>();
            StringBuilder sbKids = new StringBuilder();
            foreach (KeyValuePair<int, string> page in m_pages)
            {
                pageObjects[page.Key] = objects.Count + 1;
                sbKids.Append(" " + (objects.Count + 1) + " 0 R");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents " +
                    (objects.Count + 2) + " 0 R >>");
                string sContent = PageContent(page.Value);
                objects.Add("<< /Length " + sContent.Length + " >>\nstream\n" + sContent + "endstream");
            }
            objects[1] = "<< /Type /Pages /Kids [" + sbKids + " ] /Count " + m_pages.Count + " >>";
            objects[2] = "<< /Type /Outlines" + OutlineItems(m_bookmark, 3, objects, pageObjects) + " >>";

            StringBuilder sbPdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(sbPdf.Length);
                sbPdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int nXref = sbPdf.Length;
            sbPdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int nOffset in offsets)
            {
                sbPdf.Append(nOffset.ToString("D10") + " 00000 n \n");
            }
            sbPdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + nXref + "\n%%EOF\n");
            File.WriteAllText(path, sbPdf.ToString(), Encoding.ASCII);
        }

        //the text of the html, one line a row, heading, paragraph or break, top-down inside Rect
        private string PageContent(string sHtml)
        {
            string sText = Regex.Replace(sHtml, @"\s+", " ");
            sText = Regex.Replace(sText, @"<(/?(TR|H[1-6]|P)|BR)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            sText = Regex.Replace(sText, @"<(TD|TH)\b[^>]*>", "    ", RegexOptions.IgnoreCase);
            sText = WebUtility.HtmlDecode(Regex.Replace(sText, @"<[^>]*>", ""));

            StringBuilder sb = new StringBuilder();
            double dY = m_rect.m_dTop - FONT_SIZE;
            foreach (string sLine in sText.Split('\n'))
            {
                if (sLine.Trim().Length == 0)
                {
                    continue;
                }
                if (dY < m_rect.m_dBottom)
                {
                    break;
                }
                sb.Append(string.Format(CultureInfo.InvariantCulture, "BT /F1 {0} Tf {1} {2} Td ({3}) Tj ET\n",
                    FONT_SIZE, m_rect.m_dLeft, dY, Escape(sLine.Trim())));
                dY -= LINE_HEIGHT;
            }
            return sb.ToString();
        }

        //the children of bmParent as outline items, returns the parent's /First /Last /Count
        private string OutlineItems(Bookmark bmParent, int nParent, List<string> objects, Dictionary<int, int> pageObjects)
        {
            if (bmParent.Count == 0)
            {
                return "";
            }
            int nFirst = objects.Count + 1;
            for (int i = 0; i < bmParent.Count; i++)
            {
                objects.Add(null);
            }
            for (int i = 0; i < bmParent.Count; i++)
            {
                Bookmark bm = bmParent[i];
                StringBuilder sb = new StringBuilder("<< /Title (" + Escape(bm.m_sTitle) + ") /Parent " + nParent + " 0 R");
                if (i > 0)
                {
                    sb.Append(" /Prev " + (nFirst + i - 1) + " 0 R");
                }
                if (i < bmParent.Count - 1)
                {
                    sb.Append(" /Next " + (nFirst + i + 1) + " 0 R");
                }
                if (pageObjects.ContainsKey(bm.PageID))
                {
                    sb.Append(" /Dest [" + pageObjects[bm.PageID] + " 0 R /Fit]");
                }
                sb.Append(OutlineItems(bm, nFirst + i, objects, pageObjects) + " >>");
                objects[nFirst + i - 1] = sb.ToString();
            }
            return " /First " + nFirst + " 0 R /Last " + (nFirst + bmParent.Count - 1) + " 0 R /Count " +
                (bmParent.m_bOpen ? bmParent.Visible() : -bmParent.Visible());
        }

        //a PDF string in WinAnsi, which matches Latin-1 from 160 on
        private static string Escape(string sText)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in sText ?? "")
            {
                if (c == '(' || c == ')' || c == '\\')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c >= 160 && c <= 255)
                {
                    sb.Append("\\" + System.Convert.ToString(c, 8));
                }
                else
                {
                    sb.Append(c >= 32 && c < 127 ? c : '?');
                }
            }
            return sb.ToString();
        }
    }
}
