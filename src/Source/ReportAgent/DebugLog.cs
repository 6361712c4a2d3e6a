/*
 * Appends timestamped lines to ReportAgent.log in the startup folder; Init opens it for appending,
 * Write adds a line, DeInit closes it.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace PDFReportAgent
{
    class DebugLog
    {
        StreamWriter m_writer = null;

        public void Init()
        {
            m_writer = new StreamWriter(Path.Combine(Application.StartupPath, "ReportAgent.log"), true);
        }

        public void Write(string sMessage)
        {
            m_writer.WriteLine(string.Format("{0} {1}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), sMessage));
            // Flushing each line keeps the log complete if the process ends without DeInit.
            m_writer.Flush();
        }

        public void DeInit()
        {
            m_writer.Close();
        }
    }
}
