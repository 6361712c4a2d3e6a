using System.Windows.Forms;

namespace PDFReportAgent
{
    delegate void DebugDelegate(string sMessage);

    /// <summary>
    /// Value type: assigning or passing a TableItem copies both fields.
    /// </summary>
    struct TableItem
    {
        public string sName;    // Column heading
        public string sData;    // Column name in the data table
    }
}
