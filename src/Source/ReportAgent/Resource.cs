/*
 * Looks up strings by name in the assembly's embedded resource set through one shared static
 * manager.
 */
using System.Resources;

namespace PDFReportAgent
{
    class Resource
    {
        static ResourceManager m_rm = new ResourceManager("PDFReportAgent.Source.ReportAgent.Resource", typeof(Resource).Assembly);

        public static string GetString(string sName)
        {
            return m_rm.GetString(sName);
        }
    }
}
