/*
 * Builds small HTML pages for a report from an XML report definition and an XML data file. Init
 * must succeed first: it reads the report title, takes the data file path from the DataSource
 * connection string and loads that file into a DataSet. Each public page method wraps a heading,
 * list or table in an HTML body. CreateTable fills rows from the named DataTable, HTML-encoding
 * every text value, and Image points at GIF files in the application's startup folder.
 */
using System;
using System.Text;
using System.Xml;
using System.Data;
using System.Net;

namespace PDFReportAgent
{
    internal class ReportTemplate
    {
        string m_sReportParam = "";     //include report path
        string m_sReportTitle = "";
        string m_sDataFile = "";        //the csm report xml file with path
        /// <summary>
        /// Null until Init creates it; the table-building methods read it without a check.
        /// </summary>
        DataSet m_dsData = null;
        DebugLog m_debug;
        DebugDelegate LOG;

        public ReportTemplate(string sReportParam, DebugLog dl)
        {
            m_sReportParam = sReportParam;
            m_debug = dl;
            LOG = new DebugDelegate(m_debug.Write);
        }

        public bool Init()
        {
            LOG(string.Format("[ReportTemplate][Init]>>>"));
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.Load(m_sReportParam);
                // If the definition has no ReportTitle element, SelectSingleNode returns null and
                // InnerText throws; the catch below then logs it and Init returns false.
                m_sReportTitle = xd.SelectSingleNode(@"descendant::ReportTitle").InnerText;

                string sData = "Data Source=";
                string sConnection = xd.SelectSingleNode(@"descendant::DataSource").Attributes.GetNamedItem("Connection").InnerText;
                // Takes everything after the first "Data Source=", e.g. "Data
                // Source=C:\r\data.xml" gives IndexOf 0 + 12, so "C:\r\data.xml". If the marker is
                // missing, IndexOf is -1 and the path starts at index 11 of the whole string.
                m_sDataFile = sConnection.Substring(sConnection.IndexOf(sData) + sData.Length);

                m_dsData = new DataSet();
                m_dsData.ReadXml(m_sDataFile);
                LOG(string.Format("[ReportTemplate][Init] input data={0}, tables={1}.", m_sDataFile, m_dsData.Tables.Count));
            }
            catch (Exception ex)
            {
                LOG(string.Format("[ReportTemplate][Init][Error]Exception={0}", ex.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only SummaryX and TableOfContents carry the banner and report title from PageHeader; the
        /// other pages start directly with their heading or table.
        /// </summary>
        public string SummaryX(string sTableName, string sTitle, TableItem[] table)
        {
            return "<HTML><BODY>" + PageHeader() + "<H2>" + WebUtility.HtmlEncode(sTitle) + "</H2>" +
                CreateTable(sTableName, table, false) + "</BODY></HTML>";
        }

        public string TopThreatName(string sTableName, TableItem[] table)
        {
            return "<HTML><BODY>" + CreateTable(sTableName, table, false) + "</BODY></HTML>";
        }

        public string TopXStatistics(string sTitle, string sTableName, TableItem[] table)
        {
            return "<HTML><BODY><H2>" + Image("icon_bullet_csm-report.gif") + WebUtility.HtmlEncode(sTitle) + "</H2>" +
                CreateTable(sTableName, table, false) + "</BODY></HTML>";
        }

        //Outbreak alerts, an alert icon by risk level before each row
        public string OPP(string sTitle)
        {
            TableItem[] tableOPP = new TableItem[3];
            tableOPP[0].sName = Resource.GetString("LabelTime");
            tableOPP[0].sData = "time";
            tableOPP[1].sName = Resource.GetString("LabelVirusName");
            tableOPP[1].sData = "virusName";
            tableOPP[2].sName = Resource.GetString("LabelRiskLevel");
            tableOPP[2].sData = "riskLevel";

            // Passing true puts an alert icon in the first cell of each row, here the time column.
            return "<HTML><BODY><H2>" + Image("icon_bullet_csm-report.gif") + WebUtility.HtmlEncode(sTitle) + "</H2>" +
                CreateTable(@"tb_outbreakAlerts", tableOPP, true) + "</BODY></HTML>";
        }

        public string TableOfContents(string sTitle, string[] sTitles)
        {
            StringBuilder sb = new StringBuilder("<HTML><BODY>" + PageHeader());
            sb.Append("<H2>" + WebUtility.HtmlEncode(sTitle) + "</H2>");
            foreach (string sRptTitle in sTitles)
            {
                // A null title still emits an empty paragraph, without a bullet.
                sb.Append("<P>" + (sRptTitle == null ? "" : Image("icon_bullet_csm-report.gif") + WebUtility.HtmlEncode(sRptTitle)) + "</P>");
            }
            sb.Append("</BODY></HTML>");
            return sb.ToString();
        }

        private string PageHeader()
        {
            return Image("banner_csm-report.gif") + "<H1>" + WebUtility.HtmlEncode(m_sReportTitle) + "</H1>";
        }

        private string Image(string sName)
        {
            // The path is inserted without encoding, joined with a backslash.
            return @"<IMG SRC=""" + System.Windows.Forms.Application.StartupPath + @"\" + sName + @""">";
        }

        private string CreateTable(string sTableName, TableItem[] table, bool bAlertIcon)
        {
            StringBuilder sb = new StringBuilder(@"<TABLE BORDER=""1""><TR>");
            foreach (TableItem item in table)
            {
                sb.Append("<TH>" + WebUtility.HtmlEncode(item.sName) + "</TH>");
            }
            sb.Append("</TR>");

            // A missing table is logged as information and yields a header-only table rather than
            // an error.
            if (!m_dsData.Tables.Contains(sTableName))
            {
                LOG(string.Format("[ReportTemplate][CreateTable][Info]No table {0} in {1}", sTableName, m_sDataFile));
                return sb.Append("</TABLE>").ToString();
            }
            DataTable dt = m_dsData.Tables[sTableName];
            foreach (DataRow row in dt.Rows)
            {
                sb.Append("<TR>");
                for (int i = 0; i < table.Length; i++)
                {
                    sb.Append("<TD>");
                    if (bAlertIcon && i == 0)
                    {
                        // A row whose riskLevel is exactly "High" gets the red icon; "Medium",
                        // "high", an empty value or a table without that column gets the yellow
                        // one.
                        bool bHigh = dt.Columns.Contains("riskLevel") && row["riskLevel"].ToString() == "High";
                        sb.Append(Image(bHigh ? "icon_alert_red.gif" : "icon_alert_yellow.gif"));
                    }
                    // A column absent from the data leaves an empty cell, so each row still lines
                    // up with the headers.
                    if (dt.Columns.Contains(table[i].sData))
                    {
                        sb.Append(WebUtility.HtmlEncode(row[table[i].sData].ToString()));
                    }
                    sb.Append("</TD>");
                }
                sb.Append("</TR>");
            }
            return sb.Append("</TABLE>").ToString();
        }
    }
}
