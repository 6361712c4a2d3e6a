/*
 * Runs ReportAgent.exe under mono as a separate process, each time in a fresh temp folder built
 * from the data.xml and param.xml that sit beside the test binaries. The tests then check the PDF,
 * the HTML copy, result.xml and the log that the run leaves. ExampleRun is an xUnit class fixture:
 * it runs the full example once, and the tests that read out/1001.pdf, out/1001.html and
 * result.xml share its folder. The other tests build their own folders through NewFolder, with a
 * narrowed ContentList, altered files or a copied exe. Outline reads the written PDF back into one
 * row per outline item, and SectionOnItsPage checks those rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace PDFReportAgent.Tests
{
    //the README's example, run once for the tests of the report it writes
    public class ExampleRun
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the folder exists before the
        /// agent is started in it. Passing null keeps param.xml's ContentList as it is.
        /// </summary>
        public string m_sFolder = ReportAgentTests.NewFolder(null);

        public ExampleRun()
        {
            // The console output is discarded. The working directory is the folder, so param.xml
            // and result.xml resolve inside it.
            ReportAgentTests.RunAgent(ReportAgentTests.s_sExe, m_sFolder, "/input:param.xml /outxml:result.xml");
        }
    }

    public class ReportAgentTests : IClassFixture<ExampleRun>
    {
        /// <summary>
        /// The test assembly's folder must also hold ReportAgent.exe, its dlls, data.xml and
        /// param.xml. The agent's log is read from here too.
        /// </summary>
        internal static string s_sBin = AppDomain.CurrentDomain.BaseDirectory;
        internal static string s_sExe = Path.Combine(s_sBin, "ReportAgent.exe");
        const string REPORT_TITLE = "Weekly Security Report";
        const string TOC_TITLE = "Table of Contents";
        ExampleRun m_example;

        public ReportAgentTests(ExampleRun example)
        {
            m_example = example;
        }

        //a new folder with the example's data.xml, its param.xml for sContentList (all when null), and out/temp
        internal static string NewFolder(string sContentList)
        {
            // The "N" format gives 32 hex digits with no hyphens, so every call gets a folder of
            // its own and runs never see each other's files.
            string sFolder = Path.Combine(Path.GetTempPath(), "reportagent-" + Guid.NewGuid().ToString("N"));
            // One call creates out and out/temp together.
            Directory.CreateDirectory(Path.Combine(sFolder, "out", "temp"));
            File.Copy(Path.Combine(s_sBin, "data.xml"), Path.Combine(sFolder, "data.xml"));
            string sParam = File.ReadAllText(Path.Combine(s_sBin, "param.xml"));
            if (sContentList != null)
            {
                // Without RegexOptions.Singleline, "." stops at a newline, so this replaces the
                // list only when both ContentList tags are on one line. For example, "100,101"
                // gives <ContentList>100,101</ContentList>. If there is no match, param.xml is
                // copied unchanged.
                sParam = Regex.Replace(sParam, "<ContentList>.*</ContentList>", "<ContentList>" + sContentList + "</ContentList>");
            }
            File.WriteAllText(Path.Combine(sFolder, "param.xml"), sParam);
            return sFolder;
        }

        internal static string RunAgent(string sExe, string sFolder, string sArgs)
        {
            // The tests need mono on the PATH; the exe path is quoted. MONO_IOMAP=all makes Mono
            // ignore case in file names and accept backslashes as separators.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + sExe + "\" " + sArgs);
            psi.WorkingDirectory = sFolder;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                // Standard output is read to its end before WaitForExit, so the child cannot block
                // on a full pipe while the test waits for it to exit.
                string sOutput = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return sOutput;
            }
        }

        //the outline items of the PDF in object order: object, title, parent object, page object, text of that page
        static List<string[]> Outline(string sPdf)
        {
            // Singleline lets the lazy .*? cross newlines, so each body, content streams included,
            // runs up to its first "\nendobj". The object numbers become keys into body.
            MatchCollection objects = Regex.Matches(File.ReadAllText(sPdf), @"(\d+) 0 obj\n(.*?)\nendobj", RegexOptions.Singleline);
            Dictionary<string, string> body = objects.Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            List<string[]> items = new List<string[]>();
            foreach (Match obj in objects)
            {
                // Only outline items with a /Dest match, because Doc.OutlineItems writes /Title
                // and /Parent first and /Dest after /Prev and /Next. The /Outlines root does not
                // start with /Title, so it is skipped.
                Match m = Regex.Match(obj.Groups[2].Value, @"^<< /Title \((.*?)\) /Parent (\d+) 0 R.*/Dest \[(\d+) 0 R");
                if (m.Success)
                {
                    // The /Dest page object leads to its /Contents stream. The string of each Tj
                    // line is joined with newlines, still in its PDF-escaped form.
                    string sContents = Regex.Match(body[m.Groups[3].Value], @"/Contents (\d+) 0 R").Groups[1].Value;
                    string sText = string.Join("\n", Regex.Matches(body[sContents], @"\((.*)\) Tj").Cast<Match>().Select(t => t.Groups[1].Value));
                    items.Add(new string[] { obj.Groups[1].Value, m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, sText });
                }
            }
            return items;
        }

        //a section's bookmark opens a page after the table of contents that holds its title
        static void SectionOnItsPage(List<string[]> outline, string[] item)
        {
            // outline[1] is the table of contents item. This only checks that the section's page
            // object differs from the contents page, not that it comes later.
            Assert.NotEqual(outline[1][3], item[3]);
            Assert.Contains(item[1], item[4]);
        }

        [Fact]
        public void PdfReport_OutlineFollowsTableOfContents_AndEachPageHoldsItsSections()
        {
            List<string[]> outline = Outline(Path.Combine(m_example.m_sFolder, "out", "1001.pdf"));

            Assert.Equal(REPORT_TITLE, outline[0][1]);
            // Only items that have a page are checked: each of them must hang directly under the
            // report title.
            Assert.All(outline.Skip(1), item => Assert.Equal(outline[0][0], item[2]));
            Assert.Equal(TOC_TITLE, outline[1][1]);
            List<string[]> sections = outline.Skip(2).ToList();
            // After its first two lines, the contents page must list exactly the section titles,
            // in outline order.
            Assert.Equal(outline[1][4].Split('\n').Skip(2), sections.Select(item => item[1]));
            Assert.Equal(new[] { "Virus Summary", "Message Virus Summary", "Spam Summary", "Spyware Summary" },
                sections.Take(4).Select(item => item[1]));
            // Of the 22 sections, the check at 409 groups the last 18 by page object and expects
            // three on each page, which gives six pages.
            Assert.Equal(22, sections.Count);
            Assert.All(sections, item => SectionOnItsPage(outline, item));
            // The four spaces come from Doc.PageContent, which turns each TD or TH tag into four
            // spaces. So "WORM_NETSKY.P    90    56%" is one table row of three cells.
            Assert.Contains("WORM_NETSKY.P    90    56%", sections[0][4]);
            Assert.All(sections.Skip(4).GroupBy(item => item[3]), page => Assert.Equal(3, page.Count()));

            string sPages = string.Join("\n", sections.Select(item => item[4]).Distinct());
            // Every leaf element of data.xml must have its text on some section page; the pages
            // are joined once each, through Distinct.
            foreach (XElement xe in XDocument.Load(Path.Combine(s_sBin, "data.xml")).Root.Descendants().Where(xe => !xe.HasElements))
            {
                Assert.Contains(xe.Value, sPages);
            }
        }

        [Fact]
        public void ResultXml_IsTheParamMarkedDoneWithThePdfPath()
        {
            XmlDocument xd = new XmlDocument();
            xd.Load(Path.Combine(m_example.m_sFolder, "result.xml"));

            // "//" takes the first matching node anywhere in the document.
            Assert.Equal("DONE", xd.SelectSingleNode("//State").InnerText);
            // The backslash in the path is kept exactly as the agent writes it, even under mono.
            Assert.Equal(@"out\1001.pdf", xd.SelectSingleNode("//OutputPath").InnerText);
            Assert.Equal(REPORT_TITLE, xd.SelectSingleNode("//ReportTitle").InnerText);
        }

        [Fact]
        public void HtmlCopy_HasUtf8MetaAndItsImagesUnderTemp()
        {
            string sHtml = File.ReadAllText(Path.Combine(m_example.m_sFolder, "out", "1001.html"));

            Assert.StartsWith(@"<HTML><META http-equiv=""Content-Type"" content=""text/html; charset=UTF-8"" /><BODY>", sHtml);
            Assert.Contains(@"<IMG SRC=""temp/banner_csm-report.gif""><H1>" + REPORT_TITLE, sHtml);
            Assert.Contains("TX-PC62", sHtml);
            // Every IMG tag must point to a lowercase gif under temp/, because the count of all
            // IMG tags must equal the count of those that do.
            Assert.Equal(Regex.Matches(sHtml, "<IMG").Count, Regex.Matches(sHtml, @"<IMG SRC=""temp/[a-z_-]+\.gif"">").Count);
            foreach (string sGif in new[] { "icon_bullet_csm-report.gif", "banner_csm-report.gif", "icon_alert_yellow.gif", "icon_alert_red.gif" })
            {
                Assert.True(File.Exists(Path.Combine(m_example.m_sFolder, "out", "temp", sGif)), sGif);
            }
        }

        [Fact]
        public void OutbreakAlerts_RedIconForHighRiskElseYellow()
        {
            string sHtml = File.ReadAllText(Path.Combine(m_example.m_sFolder, "out", "1001.html"));

            // The icon sits in the same cell, just before the time it marks.
            Assert.Contains(@"<TD><IMG SRC=""temp/icon_alert_red.gif"">2026-12-01 09:30</TD>", sHtml);
            Assert.Contains(@"<TD><IMG SRC=""temp/icon_alert_yellow.gif"">2026-12-03 14:10</TD>", sHtml);
        }

        [Fact]
        public void NoArguments_PrintsUsageAndWritesNothing()
        {
            // NewFolder is not used here, so the folder starts empty. The check at 462 then shows
            // that the run wrote nothing into its working folder.
            string sFolder = Path.Combine(Path.GetTempPath(), "reportagent-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);

            string sOutput = RunAgent(s_sExe, sFolder, "");

            Assert.Contains("Please input arguments. ex. /input:", sOutput);
            Assert.Empty(Directory.GetFileSystemEntries(sFolder));
        }

        [Fact]
        public void MissingTool_NoPdfAndTheLogNamesIt()
        {
            string sFolder = NewFolder(null);
            string sBin = Path.Combine(sFolder, "bin");
            Directory.CreateDirectory(sBin);
            // netchartdir.dll is left out of the copy, so the agent's tool check fails. The log is
            // then read from this bin folder, beside the copied exe.
            foreach (string sName in new[] { "ReportAgent.exe", "ABCpdf.dll", "ABCpdf8-32.dll" })
            {
                File.Copy(Path.Combine(s_sBin, sName), Path.Combine(sBin, sName));
            }

            RunAgent(Path.Combine(sBin, "ReportAgent.exe"), sFolder, "/input:param.xml /outxml:result.xml");

            Assert.False(File.Exists(Path.Combine(sFolder, "out", "1001.pdf")));
            Assert.False(File.Exists(Path.Combine(sFolder, "result.xml")));
            Assert.Contains("[CheckRelatedTools][Error] Can not find netchartdir.dll", File.ReadAllText(Path.Combine(sBin, "ReportAgent.log")));
        }

        [Fact]
        public void ResultXml_NotMarkedDoneWithoutAPdf_AndAFailureToWriteItIsLogged()
        {
            string sFolder = NewFolder("100");
            // With out deleted, the PDF cannot be written, and result.xml must then not appear.
            Directory.Delete(Path.Combine(sFolder, "out"), true);

            RunAgent(s_sExe, sFolder, "/input:param.xml /outxml:result.xml");

            Assert.False(File.Exists(Path.Combine(sFolder, "result.xml")));

            sFolder = NewFolder("100");
            string sLog = Path.Combine(s_sBin, "ReportAgent.log");
            // The log beside s_sExe already exists because the class fixture ran the example
            // before this test. Measuring its length first lets the check at 500 search only the
            // text this run adds.
            long nLogLength = new FileInfo(sLog).Length;

            // Without /outxml the result cannot be written, yet the PDF must still appear and the
            // failure must be logged.
            RunAgent(s_sExe, sFolder, "/input:param.xml");

            Assert.True(File.Exists(Path.Combine(sFolder, "out", "1001.pdf")));
            Assert.Contains("[GenerateResult][Error]", File.ReadAllText(sLog).Substring((int)nLogLength));
        }

        /// <summary>
        /// Each case gives the content ids and the section titles expected after the report title
        /// and the contents item. The cases hold 1, 2 and 4 titles, none of them a multiple of
        /// three.
        /// </summary>
        [Theory]
        [InlineData("101", new[] { "Top 5 Desktops with Virus Detections" })]
        [InlineData("750", new[] { "HIPS Recommended Policies Violated - Most Recent 10 Days", "Top 10 Computers with HIPS Violations" })]
        [InlineData("400,401,500,501", new[] { "Top 5 Policies Violated - Content Filtering",
            "Top 10 Content Filtering Rules Violated - Most Recent 10 Days", "Top 10 Network Virus Detections", "Top 10 Computers Attacked" })]
        public void LastPageThatThreeSectionsDoNotFill_StillGetsARightOutline(string sContentList, string[] sTitles)
        {
            string sFolder = NewFolder(sContentList);

            RunAgent(s_sExe, sFolder, "/input:param.xml /outxml:result.xml");

            List<string[]> outline = Outline(Path.Combine(sFolder, "out", "1001.pdf"));
            // The whole title sequence is compared, so an extra, missing or reordered item fails
            // the test.
            Assert.Equal(new[] { REPORT_TITLE, TOC_TITLE }.Concat(sTitles), outline.Select(item => item[1]));
            Assert.All(outline.Skip(2), item => SectionOnItsPage(outline, item));
        }

        [Fact]
        public void TableTheDataFileLacks_GivesItsHeaderRowAndTheReportGoesOn()
        {
            string sFolder = NewFolder("100,101");
            // The data file keeps only one field of one table, so the other table of section 100
            // and all of section 101 have no rows.
            File.WriteAllText(Path.Combine(sFolder, "data.xml"),
                "<ReportData><tb_virusSummary><activities>Cleaned</activities></tb_virusSummary></ReportData>");

            RunAgent(s_sExe, sFolder, "/input:param.xml /outxml:result.xml");

            List<string[]> outline = Outline(Path.Combine(sFolder, "out", "1001.pdf"));
            Assert.Equal(new[] { REPORT_TITLE, TOC_TITLE, "Virus Summary", "Top 5 Desktops with Virus Detections" }, outline.Select(item => item[1]));
            Assert.Contains("Cleaned", outline[2][4]);
            // With no rows, each of these pages ends with its table's header row.
            Assert.EndsWith("Top Virus Names    Frequency    Percentage", outline[2][4]);
            Assert.EndsWith("Machine Name    Number of Detections    Percentage", outline[3][4]);
            // The missing data must not stop the run: result.xml is still marked DONE.
            Assert.Contains("<State>DONE</State>", File.ReadAllText(Path.Combine(sFolder, "result.xml")));
        }
    }
}
