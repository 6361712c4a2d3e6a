/*
 * Builds a PDF report, plus an HTML copy, from a report parameter XML file named on the command
 * line. Main parses the arguments and then calls Init, ReportProcess, GenerateResult and
 * CreateHTML in that order. Init must come first because it sets up the temp folder, the parsing
 * culture, the shared PDF document and the ReportTemplate that the later steps use. ReportProcess
 * asks ReportTemplate for HTML for each requested report ID and passes it to PDFTransform, which
 * renders it with ABCpdf, adds bookmarks, and appends the pages to m_docAll and the HTML to
 * m_sAllHtml. CreatePDFFile then renders a table of contents ahead of m_docAll, rebuilds the
 * bookmarks into one tree under the main title, and saves the file.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Globalization;

namespace PDFReportAgent
{
    /// <summary>
    /// Holds the state of one report run. Main creates a single instance and drives it step by
    /// step; most members depend on fields that Init fills in.
    /// </summary>
    internal class ReportAgent
    {
        /// <summary>
        /// Path of the parameter XML. Init, CreatePDFFile, ReportProcess and GenerateResult each
        /// reload this file rather than keeping one parsed copy.
        /// </summary>
        string m_sReportParam = "";		//include report path
        /// <summary>
        /// Placeholder only: Init overwrites it twice, and the value that remains is the OutputPath
        /// text followed by "\temp\".
        /// </summary>
        string m_sTempFolder = @"C:\temp\";
        /// <summary>
        /// Everything after "Data Source=" in the DataSource element's Connection attribute. In
        /// this class it is only written to the log.
        /// </summary>
        string m_sDataFile = "";	//the csm report xml file with path
        /// <summary>
        /// Full path of the PDF to produce. CreateHTML also derives the HTML file name from it and
        /// GenerateResult writes it into the result XML.
        /// </summary>
        string m_sOutputFile = "";	//the pdf file with path that will be created
        /// <summary>
        /// HTML of every section appended to m_docAll, in the same order. CreatePDFFile puts the
        /// table-of-contents HTML in front, and CreateHTML writes the result to disk.
        /// </summary>
        string m_sAllHtml = "";
        /// <summary>
        /// Produces the HTML for each report section. It is created and initialised at the end of
        /// Init, so ReportProcess and CreateDummyReport need Init to have succeeded.
        /// </summary>
        ReportTemplate m_rt;
        /// <summary>
        /// Collects the pages and bookmarks of every section rendered with bAppend true.
        /// CreatePDFFile appends it after the table-of-contents page.
        /// </summary>
        WebSupergoo.ABCpdf8.Doc m_docAll;
        DebugLog m_debug;
        /// <summary>
        /// Fixed en-US culture used for the inset values in the resources, so that their decimal
        /// separator does not depend on the machine's regional settings. It is set in Init.
        /// </summary>
        CultureInfo m_Culture = null;
        /// <summary>
        /// Bound to m_debug.Write in the constructor so that every method can log with a plain
        /// call.
        /// </summary>
        DebugDelegate LOG;

        /// <summary>
        /// Only stores its arguments and does no file work. dl must be non-null, because its Write
        /// method is bound to LOG here.
        /// </summary>
        public ReportAgent(string sReportParam, DebugLog dl)
        {
            m_sReportParam = sReportParam;
            m_debug = dl;
            LOG = new DebugDelegate(m_debug.Write);
        }

        /// <summary>
        /// Prepares the run and returns false at the first failure. A failure in the XML or folder
        /// steps is logged from the exception. A missing DLL, or a ReportTemplate that fails to
        /// initialise, returns false without building the later state.
        /// </summary>
        public bool Init()
        {
            LOG(string.Format("[ReportAgent][Init]>>>"));
            try
            {
                m_sTempFolder = System.Windows.Forms.Application.StartupPath + @"\temp\";
                if (!Directory.Exists(m_sTempFolder))
                {
                    Directory.CreateDirectory(m_sTempFolder);
                }

                XmlDocument xd = new XmlDocument();
                // Throws if the file is missing or malformed. The catch below turns that into a
                // false return.
                xd.Load(m_sReportParam);

                // A missing DataSource, OutputPath or Report node, or a missing attribute, causes
                // a NullReferenceException in the lines below, which the catch also handles.
                string sData = "Data Source=";
                string sConnection = "";
                sConnection = xd.SelectSingleNode(@"descendant::DataSource").Attributes.GetNamedItem("Connection").InnerText;
                int nIndex = sConnection.IndexOf(sData);
                // Takes all the text after the first "Data Source=". For example, "Data
                // Source=D:\rpt\data.xml" gives "D:\rpt\data.xml"; any text that follows it in the
                // attribute is kept as well.
                m_sDataFile = sConnection.Substring(nIndex + sData.Length);
                //ReportID
                m_sOutputFile = xd.SelectSingleNode(@"descendant::OutputPath").InnerText;
                // No separator is inserted, so the OutputPath text must end with one. For example,
                // "D:\out\" with Report ID "42" gives "D:\out\42.pdf".
                m_sOutputFile += xd.SelectSingleNode(@"descendant::Report").Attributes.GetNamedItem("ID").InnerText + ".pdf";

                // Final temp folder, under the output path. CreateHTML copies the images here and
                // rewrites references to this folder as the relative "temp/".
                m_sTempFolder = xd.SelectSingleNode(@"descendant::OutputPath").InnerText + "\\temp\\";
                LOG(string.Format("[ReportAgent][Init] input data={0}, output path={1}, and temFolder={2}.",
                    m_sDataFile, m_sOutputFile, m_sTempFolder));
                if (!Directory.Exists(m_sTempFolder))
                {
                    Directory.CreateDirectory(m_sTempFolder);
                }
               

                // The false argument ignores any user overrides of the en-US settings, so the
                // number parsing stays fixed.
                m_Culture = new CultureInfo("en-US", false);
            }
            catch (Exception ex)
            {
                LOG(string.Format("[ReportAgent][Init][Error]Exception={0}", ex.Message));
                return false;
            }

            // Runs after the XML has been read, so the log already shows the input and output
            // paths when a required DLL turns out to be missing.
            if (!CheckRelatedTools())
            {
                return false;
            }
            
            // The page rectangle is given as "left bottom right top" from four resource strings
            // joined by spaces. Inset then shrinks it by the X amount on the left and right and by
            // the Y amount on the top and bottom. doc1 and doc2 are set up the same way, so all
            // pages share one layout.
            m_docAll = new WebSupergoo.ABCpdf8.Doc();
            m_docAll.Rect.String =
                Resource.GetString("PDFRectLeft") + " " +
                Resource.GetString("PDFRectBottom") + " " +
                Resource.GetString("PDFRectRight") + " " +
                Resource.GetString("PDFRectTop");
            m_docAll.Rect.Inset(
                Double.Parse(Resource.GetString("PDFRectInsetX"), m_Culture),
                Double.Parse(Resource.GetString("PDFRectInsetY"), m_Culture));



            // Reads the same parameter file. If it fails to initialise, the whole run stops before
            // any section is rendered.
            m_rt = new ReportTemplate(m_sReportParam, m_debug);
            if(!m_rt.Init())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the final PDF. html is the table-of-contents markup, and strRptTitles are the
        /// section titles in the same order as the bookmarks that PDFTransform added to m_docAll.
        /// It returns false only when saving fails.
        /// </summary>
        public bool CreatePDFFile(string html, string[] strRptTitles)
        {
            // Puts the table of contents in front of the accumulated section HTML, so the file
            // written by CreateHTML starts with it, just as the PDF does.
            m_sAllHtml = html + m_sAllHtml;
            LOG(string.Format("[CreatePDFFile][Info]Enter"));
            string strMainTitle = "";

            try
            {
                XmlDocument xd = new XmlDocument();
                xd.Load(m_sReportParam);
                // If the title cannot be read, the error is only logged and strMainTitle stays
                // empty, so the PDF is still built with an empty root bookmark.
                strMainTitle = xd.SelectSingleNode(@"descendant::ReportTitle").InnerText;

            }
            catch (Exception ex)
            {
                LOG(string.Format("[CreatePDFFile][Error]Failed to read report title, ex={0}", ex.Message));
            }

            

            string strTableOfContentsTitle = Resource.GetString("LabelTableOfContents");

            // Fresh document that renders the table of contents first, so its page comes before
            // all the appended section pages.
            WebSupergoo.ABCpdf8.Doc doc2 = new WebSupergoo.ABCpdf8.Doc();
            doc2.SetInfo(0, "License", "YOUR-ABCPDF-LICENSE-KEY");
            doc2.Rect.String =
                Resource.GetString("PDFRectLeft") + " " +
                Resource.GetString("PDFRectBottom") + " " +
                Resource.GetString("PDFRectRight") + " " +
                Resource.GetString("PDFRectTop");
            doc2.Rect.Inset(
                Double.Parse(Resource.GetString("PDFRectInsetX"), m_Culture),
                Double.Parse(Resource.GetString("PDFRectInsetY"), m_Culture));
            
            LOG(string.Format("[CreatePDFFile][Info]add image to pdf document"));
            try
            {
                // A rendering error is logged and processing continues, so the PDF may have an
                // empty contents page but still gets the sections.
                doc2.AddImageHtml(html);
            }
            catch (Exception ex)
            {
                LOG(string.Format("[CreatePDFFile][Error]AddImageHtml, ex={0}", ex.Message));
            }
            // This contents bookmark becomes entry 0 of the flat list. Append then adds the
            // section bookmarks carried by m_docAll after it.
            doc2.AddBookmark(strTableOfContentsTitle, false);
            doc2.Append(m_docAll);

            LOG(string.Format("[CreatePDFFile][Info]Process Bookmark"));

            // Records the page of every flat bookmark in order: index 0 is the contents page and
            // the rest are the section pages in the order they were appended. For example, with
            // sections A and B, pgid is [contents page, A page, B page].
            int[] pgid = new int[doc2.Bookmark.Count];
            int i = 0;
            for (i = 0; i < doc2.Bookmark.Count; i++)
            {
                pgid[i] = doc2.Bookmark[i].PageID;
            }
            // Adds a new top-level node for the main title. The backslash paths below create its
            // children: one for the contents and one for each title.
            doc2.AddBookmark(strMainTitle, false);
            doc2.AddBookmark(strMainTitle + @"\" + strTableOfContentsTitle, false);
            
            foreach (string title in strRptTitles)
            {
                doc2.AddBookmark(strMainTitle + @"\" + title, false);
            }
            // Takes the last top-level bookmark to be the main-title node just added. Its children
            // are, in order, the contents and each title, so child i takes pgid[i]. For this to
            // work, strRptTitles must match, one for one and in order, the section bookmarks
            // recorded in pgid.
            int nCountSecondLevel = doc2.Bookmark.Count;
            int nCountFirstLevel = doc2.Bookmark[nCountSecondLevel - 1].Count;
            for (i = 0; i < nCountFirstLevel; i++)
            {
                doc2.Bookmark[nCountSecondLevel - 1][i].PageID = pgid[i];
            }
            // The nested node is kept and the flat list is cleared, so the saved PDF has a single
            // bookmark tree under the main title, whose children point at the recorded pages.
            WebSupergoo.ABCpdf8.Objects.Bookmark bm = doc2.Bookmark[nCountSecondLevel - 1];
            doc2.Bookmark.Clear();
            LOG(string.Format("[CreatePDFFile][Info]Add bookmark"));
            doc2.Bookmark.Add(bm);
            try
            {
                // Overwrites any existing file at the output path. On failure the method returns
                // false, so Main skips GenerateResult and CreateHTML.
                doc2.Save(m_sOutputFile);
            }
            catch (Exception ex)
            {
                LOG(string.Format("[CreatePDFFile][Error]Failed to save pdf file, ex={0}", ex.Message));
                return false;
            }
            doc2.Clear();
            return true;

        }

        /// <summary>
        /// Writes m_sAllHtml as an .html file next to the PDF, with image paths rewritten so the
        /// file can be opened from that folder. Each failure is logged rather than thrown, except
        /// the &lt;BODY&gt; insert.
        /// </summary>
        public void CreateHTML()
        {
            // Turns absolute references into relative ones. For example, with temp folder
            // "D:\out\temp\", "D:\out\temp\c1.png" becomes "temp/c1.png". The HTML file sits in
            // the folder that holds temp, so the relative path resolves.
            m_sAllHtml = m_sAllHtml.Replace(m_sTempFolder, @"temp/");
            // References to files beside the executable, such as the gif images, also become
            // "temp/", because the copies below place those images in the temp folder.
            m_sAllHtml = m_sAllHtml.Replace(System.Windows.Forms.Application.StartupPath + @"\", @"temp/");

            string strAdd = @"<META http-equiv=""Content-Type"" content=""text/html; charset=UTF-8"" />";
            // Declares UTF-8, matching the default encoding of the StreamWriter below. IndexOf is
            // case-sensitive; if "<BODY>" is absent it returns -1 and Insert throws, which ends up
            // in Main's catch.
            m_sAllHtml = m_sAllHtml.Insert(m_sAllHtml.IndexOf(@"<BODY>"), strAdd);
            try
            {
                // Each image is copied with overwrite and then set to Normal attributes, clearing
                // a read-only flag so the next run can overwrite it. The first copy that fails
                // skips the rest.
                File.Copy(System.Windows.Forms.Application.StartupPath + @"\icon_bullet_csm-report.gif", m_sTempFolder + @"icon_bullet_csm-report.gif", true);
                File.SetAttributes(m_sTempFolder + @"icon_bullet_csm-report.gif", FileAttributes.Normal);
                File.Copy(System.Windows.Forms.Application.StartupPath + @"\banner_csm-report.gif", m_sTempFolder + @"banner_csm-report.gif", true);
                File.SetAttributes(m_sTempFolder + @"banner_csm-report.gif", FileAttributes.Normal);
                File.Copy(System.Windows.Forms.Application.StartupPath + @"\icon_alert_yellow.gif", m_sTempFolder + @"icon_alert_yellow.gif", true);
                File.SetAttributes(m_sTempFolder + @"icon_alert_yellow.gif", FileAttributes.Normal);
                File.Copy(System.Windows.Forms.Application.StartupPath + @"\icon_alert_red.gif", m_sTempFolder + @"icon_alert_red.gif", true);
                File.SetAttributes(m_sTempFolder + @"icon_alert_red.gif", FileAttributes.Normal);
            } 
            catch(Exception ex)
            {
                LOG(string.Format("[CreateHTML][Error]Exception of copying gif files, ex={0}", ex.Message));
            }

            try
            {
                // Replace changes every ".pdf" in the path, not only the extension. For example,
                // "D:\out\42.pdf" gives "D:\out\42.html".
                StreamWriter writer = new StreamWriter(m_sOutputFile.Replace(".pdf", ".html"));
                writer.Write(m_sAllHtml);
                writer.Close();
            }
            catch (Exception ex)
            {
                LOG(string.Format("[CreateHTML][Error]Exception of generating html file, ex={0}", ex.Message));
            }
            
        }

        /// <summary>
        /// Renders one block of section HTML with ABCpdf and bookmarks every given title on the
        /// current page. When bAppend is true, the pages go into m_docAll and the HTML into
        /// m_sAllHtml. It returns false only for empty HTML or an empty title list; a rendering
        /// error is logged and still returns true.
        /// </summary>
        public bool PDFTransform(string sHtml, string[] sArrayRptTitles, bool bAppend)
        {
            // ReportProcess stops its loop on this false result, which is how an empty section
            // ends further processing.
            if (sHtml.Length == 0 || sArrayRptTitles.Length == 0)
            {
                return false;
            }

            WebSupergoo.ABCpdf8.Doc doc1 = new WebSupergoo.ABCpdf8.Doc();
            doc1.SetInfo(0, "License", "YOUR-ABCPDF-LICENSE-KEY");
            doc1.Rect.String =
                Resource.GetString("PDFRectLeft") + " " +
                Resource.GetString("PDFRectBottom") + " " +
                Resource.GetString("PDFRectRight") + " " + 
                Resource.GetString("PDFRectTop");
            doc1.Rect.Inset(
                Double.Parse(Resource.GetString("PDFRectInsetX"), m_Culture), 
                Double.Parse(Resource.GetString("PDFRectInsetY"),m_Culture));

            try
            {
                // Renders the HTML into the rectangle set above. If this throws, the bookmarks
                // below are still added.
                doc1.AddImageHtml(sHtml);
                
            }
            catch (Exception ex)
            {
                LOG(string.Format("[PDFTransform][Error]Failed to AddImageHtml, ex={0}", ex.Message));
            }


            // All titles land on the same page, so a block of three grouped sections gives three
            // bookmarks pointing at one page.
            for (int i = 0; i < sArrayRptTitles.Length; i++)
            {   
                doc1.AddBookmark(sArrayRptTitles[i], false);
            }

            // When bAppend is false, the rendered document is discarded, and neither m_docAll nor
            // m_sAllHtml changes.
            if (bAppend)
            {
                m_docAll.Append(doc1);
                m_sAllHtml += sHtml;
            }
            // Releases the temporary document's content once it has been appended or skipped.
            doc1.Clear();

            return true;
        }

        /// <summary>
        /// Default form used by ReportProcess: every section rendered here is kept in the final PDF
        /// and HTML.
        /// </summary>
        public bool PDFTransform(string sHtml, string[] sArrayRptTitles)
        {
            return PDFTransform(sHtml, sArrayRptTitles, true);
        }

        /// <summary>
        /// Stable reorder: IDs 100, 600, 150 and 300 come first in their input order, followed by
        /// all other IDs in their input order. For example, ["401","300","100","900"] becomes
        /// ["300","100","401","900"]. Duplicates are kept, and the caller's variable is replaced by
        /// the new array.
        /// </summary>
        public void SortReportList(ref string[] sArrayReportList)
        {
            string[] outputArrayReportList = new string[sArrayReportList.Length];
            int i = 0;
            foreach (string sReportID in sArrayReportList)
            {
                // These four are the IDs that ReportProcess renders at once. Putting them first
                // means they reach m_docAll before any pending group of three, so the bookmark
                // order matches the order of the titles.
                if (sReportID == "100" || sReportID == "600" || sReportID == "150" || sReportID == "300")
                {
                    outputArrayReportList[i++] = sReportID;
                }
            }
            foreach (string sReportID in sArrayReportList)
            {
                if (sReportID != "100" && sReportID != "600" && sReportID != "150" && sReportID != "300")
                {
                    outputArrayReportList[i++] = sReportID;
                }
            }
            // Both passes together fill exactly Length slots, because every ID matches one test or
            // the other.
            sArrayReportList = outputArrayReportList;
        }

        /// <summary>
        /// Builds the virus summary HTML and renders it with bAppend false, so nothing reaches
        /// m_docAll or m_sAllHtml. Fields are set directly on the array elements, so TableItem must
        /// be a value type for these writes to land in the array.
        /// </summary>
        private void CreateDummyReport()
        {
            // Each entry pairs a column heading from resources (sName) with a data key (sData)
            // that is passed to ReportTemplate.
            TableItem[] table = new TableItem[3];
            table[0].sName = Resource.GetString("LabelActivities");
            table[0].sData = "activities";
            table[1].sName = Resource.GetString("LabelFrequency");
            table[1].sData = "frequency";
            table[2].sName = Resource.GetString("LabelPercentage");
            table[2].sData = "percentage";

            string sHtml = m_rt.SummaryX(@"tb_virusSummary", Resource.GetString("VirusRptTitle"), table);
            string[] sTitle = new string[1];
            sTitle[0] = Resource.GetString("VirusRptTitle");
            PDFTransform(sHtml, sTitle, false);
        }

        /// <summary>
        /// Turns the ContentList of report IDs into PDF sections and then the final file. It
        /// returns false if the list cannot be read; otherwise it returns CreatePDFFile's result.
        /// </summary>
        private bool ReportProcess()
        {
            string strContent = "";
            string[] strOriginalIDArray;
            string[] sTitleArray;
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.Load(m_sReportParam);
                strContent = xd.SelectSingleNode(@"descendant::ContentList").InnerText;
                // IDs are compared exactly in the switch, so an entry with surrounding spaces,
                // such as " 600", falls to default and adds no section.
                strOriginalIDArray = strContent.Split(',');
                SortReportList(ref strOriginalIDArray);

                // One title slot per ID, plus one more for each of 750, 790 and 900, because those
                // cases add two sections. For example, "100,750,401" gives 3 + 1 = 4 slots. The
                // check is a plain substring search on the raw list.
                int nAttachment = strOriginalIDArray.Length;
                if (strContent.IndexOf("750") != -1)           //750 & 800 combined
                {
                    nAttachment++;
                }
                if (strContent.IndexOf("790") != -1)            //790 & 801 combined
                {
                    nAttachment++;
                }
                if (strContent.IndexOf("900") != -1)            //900 & 901 combined
                {
                    nAttachment++;
                }
                sTitleArray = new string[nAttachment];
            }
            catch (Exception ex)
            {
                LOG(string.Format("[ReportProcess][Error]Exception={0}", ex.Message));
                return false;
            }
            LOG(string.Format("[ReportProcess][Info]ContentList={0}", strContent));
            
            string strHTML = "";
            string strHTMLAggregation = "";
            // Holds the titles of the group of sections waiting to be rendered together; three at
            // most, matching the flush size below.
            string[] sAggregationTitleArray = new string[3];
            // Reused for every one-section page. PDFTransform adds its bookmarks before returning,
            // so overwriting the element afterwards is harmless.
            string[] singleArray = new string[1];
            int nTitleIndex = 0;
            int nOutputCount = 0;
            // Reset to true for each ID, so only a PDFTransform that fails on the current ID stops
            // the loop.
            bool bLastRet = false;

            
             // Renders a virus summary that is not kept, once before the real sections.
             CreateDummyReport();
            foreach (string strReportID in strOriginalIDArray)
            {

                //add attachment=page bookmark(level 2)  as a sub level for table of contents & Main title
                bLastRet = true;
                // Each case records its title(s) in sTitleArray in processing order. The IDs 100,
                // 150, 300 and 600 render their own page at once; all other cases add HTML to a
                // group and render it as one block whenever three sections have built up.
                switch (strReportID)
                {
                    //Preview of Page Header, scan virus
                    case "100":
                        // Virus summary, followed by the top virus names table, rendered as one
                        // section with one bookmark.
                        sTitleArray.SetValue(Resource.GetString("VirusRptTitle"), nTitleIndex++);

                        TableItem[] table100 = new TableItem[3];
                        table100[0].sName = Resource.GetString("LabelActivities");
                        table100[0].sData = "activities";
                        table100[1].sName = Resource.GetString("LabelFrequency");
                        table100[1].sData = "frequency";
                        table100[2].sName = Resource.GetString("LabelPercentage");
                        table100[2].sData = "percentage";

                        strHTML = m_rt.SummaryX(@"tb_virusSummary", Resource.GetString("VirusRptTitle"), table100);

                        TableItem[] table101 = new TableItem[3];
                        table101[0].sName = Resource.GetString("LabelTopVirusNames");
                        table101[0].sData = "topVirusName";
                        table101[1].sName = Resource.GetString("LabelFrequency");
                        table101[1].sData = "frequency";
                        table101[2].sName = Resource.GetString("LabelPercentage");
                        table101[2].sData = "percentage";
                        strHTML += m_rt.TopThreatName(@"tb_topVirusNames", table101);
                        singleArray[0] = Resource.GetString("VirusRptTitle");
                        bLastRet = PDFTransform(strHTML, singleArray);
                       
  
                        break;

                    //Top 5 Attacked Desktops, scan virus
                    case "101":
                        sTitleArray.SetValue(Resource.GetString("DesktopsVirusRptTitle"), nTitleIndex++);
                        // Grouped section: its title takes the next group slot and its HTML is
                        // added to the pending block.
                        sAggregationTitleArray.SetValue(Resource.GetString("DesktopsVirusRptTitle"), nOutputCount++);

                        TableItem[] table102 = new TableItem[3];
                        table102[0].sName = Resource.GetString("LabelMachineName");
                        table102[0].sData = "machineName";
                        table102[1].sName = Resource.GetString("LabelNumOfDetections");
                        table102[1].sData = "numOfDetections";
                        table102[2].sName = Resource.GetString("LabelPercentage");
                        table102[2].sData = "percentageOfDetectedViruses";

                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("DesktopsVirusRptTitle"), @"tb_top5DesktopsWithVirusDetections", table102);
                        // The third section in a group renders the block with all three titles,
                        // then resets the group. Any leftover group is rendered after the loop.
                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                           
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }

                        break;

                    //Top 5 Attacked Servers, scan virus 
                    case "102":
                        sTitleArray.SetValue(Resource.GetString("ServersVirusRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("ServersVirusRptTitle"), nOutputCount++);

                        TableItem[] table103 = new TableItem[3];
                        table103[0].sName = Resource.GetString("LabelMachineName");
                        table103[0].sData = "machineName";
                        table103[1].sName = Resource.GetString("LabelNumOfDetections");
                        table103[1].sData = "numOfDetections";
                        table103[2].sName = Resource.GetString("LabelPercentage");
                        table103[2].sData = "percentageOfDetectedViruses";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("ServersVirusRptTitle"), @"tb_top5ServersWithVirusDetections", table103);
                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                           
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }

                        break;


                    //Preview of Page Header, message virus
                    case "150":
                        // Same shape as case 100, but built from the message-virus tables.
                        sTitleArray.SetValue(Resource.GetString("MsgVirusRptTitle"),nTitleIndex++);

                        TableItem[] table104 = new TableItem[3];
                        table104[0].sName = Resource.GetString("LabelActivities");
                        table104[0].sData = "activities";
                        table104[1].sName = Resource.GetString("LabelFrequency");
                        table104[1].sData = "frequency";
                        table104[2].sName = Resource.GetString("LabelPercentage");
                        table104[2].sData = "percentage";

                        strHTML = m_rt.SummaryX(@"tb_msgVirusSummary", Resource.GetString("MsgVirusRptTitle"), table104);

                        TableItem[] table105 = new TableItem[3];
                        table105[0].sName = Resource.GetString("LabelTopVirusNames");
                        table105[0].sData = "topVirusName";
                        table105[1].sName = Resource.GetString("LabelFrequency");
                        table105[1].sData = "frequency";
                        table105[2].sName = Resource.GetString("LabelPercentage");
                        table105[2].sData = "percentage";
                        strHTML += m_rt.TopThreatName(@"tb_topMsgVirusNames", table105);
                        singleArray[0] = Resource.GetString("MsgVirusRptTitle");
                        bLastRet = PDFTransform(strHTML, singleArray);
                       

                        break;

                    //Recent LAST_15_DAYS 10 Outbreak Alerts
                    case "200":
                        // Group member whose HTML comes from OPP using only the title, with no
                        // column table.
                        sTitleArray.SetValue(Resource.GetString("OutbreakRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("OutbreakRptTitle"), nOutputCount++);

                        strHTMLAggregation += m_rt.OPP(Resource.GetString("OutbreakRptTitle"));

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                            
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }

                        break;

                    //Preview of Page Header, spam
                    case "300":
                        // Spam section with only the summary table and no top-names table.
                        sTitleArray.SetValue(Resource.GetString("SpamRptTitle"), nTitleIndex++);

                        TableItem[] table106 = new TableItem[3];
                        table106[0].sName = Resource.GetString("LabelActivities");
                        table106[0].sData = "activities";
                        table106[1].sName = Resource.GetString("LabelFrequency");
                        table106[1].sData = "frequency";
                        table106[2].sName = Resource.GetString("LabelPercentage");
                        table106[2].sData = "percentage";

                        strHTML = m_rt.SummaryX(@"tb_antiSpamSummary", Resource.GetString("SpamRptTitle"), table106);

                        singleArray[0] = Resource.GetString("SpamRptTitle");
                        bLastRet = PDFTransform(strHTML, singleArray);
                        

                        break;
                    //Top 5 Policy Violated By Date Range- Content Filtering
                    case "400":
                        // Grouped section for content filtering, using the same three activity
                        // columns as the summaries.
                        sTitleArray.SetValue(Resource.GetString("ContentFilteringRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("ContentFilteringRptTitle"), nOutputCount++);

                        TableItem[] table107 = new TableItem[3];
                        table107[0].sName = Resource.GetString("LabelActivities");
                        table107[0].sData = "activities";
                        table107[1].sName = Resource.GetString("LabelFrequency");
                        table107[1].sData = "frequency";
                        table107[2].sName = Resource.GetString("LabelPercentage");
                        table107[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("ContentFilteringRptTitle"), @"tb_contentFilteringSummary", table107);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                            
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;

                    //Top 10 Content Filtering Rules Violated BY “MOST RECENT 10 DAYS" 
                    case "401":
                        // Rule names take the first column; otherwise the pattern is the same as
                        // the other grouped sections.
                        sTitleArray.SetValue(Resource.GetString("ContentFilteringRulesViolatedRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("ContentFilteringRulesViolatedRptTitle"), nOutputCount++);

                        TableItem[] table108 = new TableItem[3];
                        table108[0].sName = Resource.GetString("LabelRuleName");
                        table108[0].sData = "ruleName";
                        table108[1].sName = Resource.GetString("LabelFrequency");
                        table108[1].sData = "frequency";
                        table108[2].sName = Resource.GetString("LabelPercentage");
                        table108[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("ContentFilteringRulesViolatedRptTitle"), @"tb_top10ContentFilteringRulesViolated", table108);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                            
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;


                    //Top 10 Network Virus Detections based on Top Virus Name, SVA
                    case "500":
                        // Virus names grouped section; it follows the same append-and-flush steps.
                        sTitleArray.SetValue(Resource.GetString("NetworkVirusRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("NetworkVirusRptTitle"), nOutputCount++);

                        TableItem[] table109 = new TableItem[3];
                        table109[0].sName = Resource.GetString("LabelVirusName");
                        table109[0].sData = "virusName";
                        table109[1].sName = Resource.GetString("LabelFrequency");
                        table109[1].sData = "frequency";
                        table109[2].sName = Resource.GetString("LabelPercentage");
                        table109[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("NetworkVirusRptTitle"), @"tb_top10NetworkVirusesDetected", table109);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                           
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;

                    //Top 10 Computer Attacked, SVA
                    case "501":
                        // Machines grouped section, with frequency and percentage columns.
                        sTitleArray.SetValue(Resource.GetString("ComputerAttackedRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("ComputerAttackedRptTitle"), nOutputCount++);

                        TableItem[] table110 = new TableItem[3];
                        table110[0].sName = Resource.GetString("LabelMachineName");
                        table110[0].sData = "machineName";
                        table110[1].sName = Resource.GetString("LabelFrequency");
                        table110[1].sData = "frequency";
                        table110[2].sName = Resource.GetString("LabelPercentage");
                        table110[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("ComputerAttackedRptTitle"), @"tb_top10MachinesAttacked", table110);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                           
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;


                    //Preview of Page Header, spyware
                    case "600":
                        // Spyware summary plus the top spyware names table, rendered at once as
                        // one section.
                        sTitleArray.SetValue(Resource.GetString("SpywareRptTitle"), nTitleIndex++);

                        TableItem[] table111 = new TableItem[3];
                        table111[0].sName = Resource.GetString("LabelActivities");
                        table111[0].sData = "activities";
                        table111[1].sName = Resource.GetString("LabelFrequency");
                        table111[1].sData = "frequency";
                        table111[2].sName = Resource.GetString("LabelPercentage");
                        table111[2].sData = "percentage";

                        strHTML = m_rt.SummaryX(@"tb_spywareSummary", Resource.GetString("SpywareRptTitle"), table111);

                        TableItem[] table112 = new TableItem[3];
                        table112[0].sName = Resource.GetString("LabelTopSpywareNames");
                        table112[0].sData = "topSpywareName";
                        table112[1].sName = Resource.GetString("LabelFrequency");
                        table112[1].sData = "frequency";
                        table112[2].sName = Resource.GetString("LabelPercentage");
                        table112[2].sData = "percentage";
                        strHTML += m_rt.TopThreatName(@"tb_topSpywareNames", table112);

                        singleArray[0] = Resource.GetString("SpywareRptTitle");
                        bLastRet = PDFTransform(strHTML, singleArray);
                        

                        break;

                    //Top 5 Desktops with spyware detections
                    case "601":
                        // Same as case 101, except that the percentage column uses the spyware
                        // data key.
                        sTitleArray.SetValue(Resource.GetString("DesktopsSpywareRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("DesktopsSpywareRptTitle"),nOutputCount++);

                        TableItem[] table113 = new TableItem[3];
                        table113[0].sName = Resource.GetString("LabelMachineName");
                        table113[0].sData = "machineName";
                        table113[1].sName = Resource.GetString("LabelNumOfDetections");
                        table113[1].sData = "numOfDetections";
                        table113[2].sName = Resource.GetString("LabelPercentage");
                        table113[2].sData = "percentageOfDetectedSpywares";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("DesktopsSpywareRptTitle"), @"tb_topNDesktopsWithSpywareDetections", table113);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                            
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;

                    //Top 5 Servers with spyware detections
                    case "602":
                        // Servers counterpart of case 601.
                        sTitleArray.SetValue(Resource.GetString("ServersSpywareRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("ServersSpywareRptTitle"), nOutputCount++);

                        TableItem[] table114 = new TableItem[3];
                        table114[0].sName = Resource.GetString("LabelMachineName");
                        table114[0].sData = "machineName";
                        table114[1].sName = Resource.GetString("LabelNumOfDetections");
                        table114[1].sData = "numOfDetections";
                        table114[2].sName = Resource.GetString("LabelPercentage");
                        table114[2].sData = "percentageOfDetectedSpywares";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("ServersSpywareRptTitle"), @"tb_topNServersWithSpywareDetections", table114);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                        
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;

                    //Top 10 Computer URL Violated
                    case "700":
                        // Machines with URL violations, added to the pending group.
                        sTitleArray.SetValue(Resource.GetString("ComputerURLViolatedRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("ComputerURLViolatedRptTitle"), nOutputCount++);

                        TableItem[] table115 = new TableItem[3];
                        table115[0].sName = Resource.GetString("LabelMachineName");
                        table115[0].sData = "machineName";
                        table115[1].sName = Resource.GetString("LabelFrequency");
                        table115[1].sData = "frequency";
                        table115[2].sName = Resource.GetString("LabelPercentage");
                        table115[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("ComputerURLViolatedRptTitle"), @"tb_topNMachinesWithURLViolations", table115);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                           
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;

                    // Top 10 URL Categories Violated
                    case "800":
                        // Categories take the first column; the rest follows the usual grouped
                        // pattern.
                        sTitleArray.SetValue(Resource.GetString("CategoryURLCategoryRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("CategoryURLCategoryRptTitle"), nOutputCount++);

                        TableItem[] table116 = new TableItem[3];
                        table116[0].sName = Resource.GetString("LabelCategory");
                        table116[0].sData = "category";
                        table116[1].sName = Resource.GetString("LabelFrequency");
                        table116[1].sData = "frequency";
                        table116[2].sName = Resource.GetString("LabelPercentage");
                        table116[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("CategoryURLCategoryRptTitle"), @"tb_topNURLCategoryViolated", table116);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                            
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;

                    //Top 10 Computer URL Category Defined
                    case "801":
                        // Machines by URL category, added to the pending group.
                        sTitleArray.SetValue(Resource.GetString("ComputerURLCategoryRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("ComputerURLCategoryRptTitle"), nOutputCount++);

                        TableItem[] table117 = new TableItem[3];
                        table117[0].sName = Resource.GetString("LabelMachineName");
                        table117[0].sData = "machineName";
                        table117[1].sName = Resource.GetString("LabelFrequency");
                        table117[1].sData = "frequency";
                        table117[2].sName = Resource.GetString("LabelPercentage");
                        table117[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("ComputerURLCategoryRptTitle"), @"tb_topNMachinesViolateURLCategory", table117);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                            
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;

                    //HIPS Recommended Policy Violated By “Most Recent 10 days"
                    //Top 10 Computer With HIPS Violations
                    case "750":
                        //add total title
                        sTitleArray.SetValue(Resource.GetString("AEGISViolatedRptTitle"), nTitleIndex++);
                        // Adds two grouped sections for one ID. The flush check between them keeps
                        // the group at three at most. For example, a count of 2 on entry becomes
                        // 3, the group is flushed and reset to 0, and the second section then
                        // makes it 1.
                        sAggregationTitleArray.SetValue(Resource.GetString("AEGISViolatedRptTitle"), nOutputCount++);

                        TableItem[] table118 = new TableItem[3];
                        table118[0].sName = Resource.GetString("LabelSubjectName");
                        table118[0].sData = "subjectName";
                        table118[1].sName = Resource.GetString("LabelFrequency");
                        table118[1].sData = "frequency";
                        table118[2].sName = Resource.GetString("LabelPercentage");
                        table118[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("AEGISViolatedRptTitle"), @"tb_topNPolicyAEGISViolations", table118);

                        //no limit in single item query, to avoid missing output for all accumulated list
                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);

                            strHTMLAggregation = "";
                            nOutputCount = 0;
                            
                        }
                        
                        //add total title
                        sTitleArray.SetValue(Resource.GetString("ComputerAEGISViolatedRptTitle"), nTitleIndex++);
                        // Second section for 750; this is the extra title counted when the title
                        // array was sized.
                        sAggregationTitleArray.SetValue(Resource.GetString("ComputerAEGISViolatedRptTitle"),nOutputCount++);

                        TableItem[] table119 = new TableItem[3];
                        table119[0].sName = Resource.GetString("LabelMachineName");
                        table119[0].sData = "machineName";
                        table119[1].sName = Resource.GetString("LabelFrequency");
                        table119[1].sData = "frequency";
                        table119[2].sName = Resource.GetString("LabelPercentage");
                        table119[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("ComputerAEGISViolatedRptTitle"), @"tb_topNMachinesWithAEGISViolations", table119);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                           
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;
    
                    //DAC Recommended Policy Violated By MostR10
                    //Top 10 Computer With DAC Violations
                    case "790":
                        //add total title
                        sTitleArray.SetValue(Resource.GetString("DACViolatedRptTitle"), nTitleIndex++);
                        // Same two-section pattern as case 750, using the DAC tables.
                        sAggregationTitleArray.SetValue(Resource.GetString("DACViolatedRptTitle"), nOutputCount++);

                        TableItem[] table120 = new TableItem[3];
                        table120[0].sName = Resource.GetString("LabelSubjectName");
                        table120[0].sData = "subjectName";
                        table120[1].sName = Resource.GetString("LabelFrequency");
                        table120[1].sData = "frequency";
                        table120[2].sName = Resource.GetString("LabelPercentage");
                        table120[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("DACViolatedRptTitle"), @"tb_topNPolicyDACViolations", table120);

                        //no limit in single item query, to avoid missing output for all accumulated list
                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);

                            strHTMLAggregation = "";
                            nOutputCount = 0;

                        }

                //add total title
                        sTitleArray.SetValue(Resource.GetString("ComputerDACViolatedRptTitle"), nTitleIndex++);
                        // Second section for 790, matching the extra title slot counted earlier.
                        sAggregationTitleArray.SetValue(Resource.GetString("ComputerDACViolatedRptTitle"), nOutputCount++);

                        TableItem[] table121 = new TableItem[3];
                        table121[0].sName = Resource.GetString("LabelMachineName");
                        table121[0].sData = "machineName";
                        table121[1].sName = Resource.GetString("LabelFrequency");
                        table121[1].sData = "frequency";
                        table121[2].sName = Resource.GetString("LabelPercentage");
                        table121[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("ComputerDACViolatedRptTitle"), @"tb_topNMachinesWithDACViolations", table121);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                            
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;

                    //Top 10 TrendX violated
                    case "900": 
                        // Same two-section pattern again, using the TrendX tables.
                        sTitleArray.SetValue(Resource.GetString("TrendXViolatedRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("TrendXViolatedRptTitle"), nOutputCount++);

                        TableItem[] table122 = new TableItem[3];
                        table122[0].sName = Resource.GetString("LabelSubjectName");
                        table122[0].sData = "subjectName";
                        table122[1].sName = Resource.GetString("LabelFrequency");
                        table122[1].sData = "frequency";
                        table122[2].sName = Resource.GetString("LabelPercentage");
                        table122[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("TrendXViolatedRptTitle"), @"tb_topNPolicyTrendXViolations", table122);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                            
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }

                        // Second section for 900, taking its extra title slot.
                        sTitleArray.SetValue(Resource.GetString("ComputerTrendXViolatedRptTitle"), nTitleIndex++);
                        sAggregationTitleArray.SetValue(Resource.GetString("ComputerTrendXViolatedRptTitle"), nOutputCount++);

                        TableItem[] table123 = new TableItem[3];
                        table123[0].sName = Resource.GetString("LabelMachineName");
                        table123[0].sData = "machineName";
                        table123[1].sName = Resource.GetString("LabelFrequency");
                        table123[1].sData = "frequency";
                        table123[2].sName = Resource.GetString("LabelPercentage");
                        table123[2].sData = "percentage";
                        strHTMLAggregation += m_rt.TopXStatistics(Resource.GetString("ComputerTrendXViolatedRptTitle"), @"tb_topNMachinesWithTrendXViolations", table123);

                        if (nOutputCount == 3)
                        {
                            bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);
                            
                            strHTMLAggregation = "";
                            nOutputCount = 0;
                        }
                        break;
                    // IDs not listed here add no title and no section.
                    default :
                        break;
                }

                // Stops at the first failed render, but the leftover group and the final file are
                // still produced from whatever has been appended.
                if (bLastRet == false)
                {
                    break;
                }
            }

            // Renders the remaining group. Resizing drops stale titles left from the last full
            // group. For example, after four grouped sections, slots 1 and 2 still hold older
            // titles, and only slot 0 belongs to the pending section.
            if (nOutputCount != 0)
            {
                Array.Resize(ref sAggregationTitleArray, nOutputCount);
                bLastRet = PDFTransform(strHTMLAggregation, sAggregationTitleArray);

                strHTMLAggregation = "";
                nOutputCount = 0;
            }

            //Table of contents
            strHTML = m_rt.TableOfContents(Resource.GetString("LabelTableOfContents"), sTitleArray);

            // The table of contents is built from the same ordered titles that CreatePDFFile maps
            // onto the recorded bookmark pages.
            return CreatePDFFile(strHTML, sTitleArray);

           }

        /// <summary>
        /// Writes the result XML: a copy of the parameter file with State set to DONE and
        /// OutputPath set to the full PDF path. Any failure, including an empty or missing output
        /// path, is only logged.
        /// </summary>
        private void GenerateResult(string sOutXmlFile)
        {
            try
            {
                File.Copy(m_sReportParam, sOutXmlFile, true);
                XmlDocument xd = new XmlDocument();
                xd.Load(sOutXmlFile);
                // Throws if either node is missing, which the catch logs. The copy made above
                // stays unchanged in that case.
                XmlNode xNode = xd.SelectSingleNode(@"descendant::State");
                xNode.InnerText = "DONE";
                xNode = xd.SelectSingleNode(@"descendant::OutputPath");
                xNode.InnerText = m_sOutputFile;
                xd.Save(sOutXmlFile);
            }
            catch (Exception ex)
            {
                LOG(string.Format("[GenerateResult][Error]Failed to write result xml, ex={0}", ex.Message));
            }            
        }

        /// <summary>
        /// Returns false, and logs the name, for the first listed file that is not in the
        /// executable's folder. All three must be present.
        /// </summary>
        private bool CheckRelatedTools()
        {
            string[] required = { "netchartdir.dll", "ABCpdf.dll", "ABCpdf8-32.dll" };
            foreach (string filename in required) 
            {
                if (!File.Exists(Path.Combine(System.Windows.Forms.Application.StartupPath, filename)))
                {
                    LOG(string.Format("[CheckRelatedTools][Error] Can not find {1} at {0}", 
                        System.Windows.Forms.Application.StartupPath,filename));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the /input and /outxml arguments, runs the report, and writes start and end
        /// markers to the debug log. Nothing is returned to the caller; outcomes appear only in the
        /// log and in the files written.
        /// </summary>
        static void Main(string[] args)
        {
            DebugLog dl = new DebugLog();
            dl.Init();
            dl.Write(string.Format(@"=== ReportAgent Start ==="));
            //sReportParam report path include file name
            string sReportParam = "";
            string sOutXmlFile = "";
            if (args.Length == 0)
            {
                dl.Write("No any arguments.");
                Console.WriteLine("Please input arguments. ex. /input:c:\\\"data.xml\" /outxml:c:\\\"output.xml\"");
                return;
            }
            else
            {
                try
                {
                    // The whole argument is lowercased, so the paths used later are lowercase too.
                    string thisParam = args[0].ToLower();
                    string mark = " \"/>";

                    string param1 = "/input:";
                    string param2 = "/outxml:";

                    if (thisParam.StartsWith(param1))
                    {
                        sReportParam = thisParam.Substring(param1.Length);
                        // Strips spaces, double quotes, slashes and '>' from both ends. For
                        // example, "d:\rpt\p.xml" with surrounding quotes becomes d:\rpt\p.xml.
                        sReportParam = sReportParam.Trim(mark.ToCharArray());
                    }
                    else
                    {
                        // Only a message is printed; the run goes on with an empty input path,
                        // which makes Init fail when it loads the XML.
                        Console.WriteLine("Please input arguments. ex. /input:c:\\\"data.xml\" /outxml:c:\\\"output.xml\"");
                    }
                    if (args.Length > 1)
                    {
                        thisParam = args[1].ToLower();
                        if (thisParam.StartsWith(param2))
                        {
                            // Takes the rest of the argument as it stands, with no trimming, so
                            // any quotes stay in the result path.
                            sOutXmlFile = thisParam.Substring(param2.Length, thisParam.Length - param2.Length);
                        }
                        else
                        {
                            Console.WriteLine("Please input arguments. ex. /input:c:\\\"data.xml\" /outxml:c:\\\"output.xml\"");
                        }
                    }
                    dl.Write(String.Format(@"[Main][Info]sReportParam={0}, sOutXmlFile={1}", sReportParam, sOutXmlFile));
                }
                catch (Exception ex)
                {
                    dl.Write(string.Format("[Main][Error]StackTrace=\r\n{0}", ex.StackTrace));
                    return;
                }
            }
            try
            {
                ReportAgent ra = new ReportAgent(sReportParam, dl);
                // Short-circuit order: ReportProcess runs only after a successful Init, and the
                // result XML and HTML are written only when the PDF was saved.
                if (ra.Init() && ra.ReportProcess())
                {
                    ra.GenerateResult(sOutXmlFile);
                    ra.CreateHTML();
                }
            }
            catch (Exception ex)
            {
                dl.Write(string.Format("[Main][Error]StackTrace=\r\n{0}", ex.StackTrace));
            }
            
            dl.Write(string.Format(@"=== ReportAgent End ==="));
            // Closes the debug log after the end marker has been written.
            dl.DeInit();
        }
    }
}
