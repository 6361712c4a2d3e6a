using System.Windows.Forms;

namespace PDFReportAgent
{
    delegate void DebugDelegate(string sMessage);

    struct TableItem
    {
        public string sName;    // Table Name
        public string sData;    // Table Title
    }
}
