/*
 * Prints plain text as a document that pulls each line from subscribers of the
 * RequestFormattedLine event instead of holding the text itself. The constructor ties page setup,
 * preview and print dialogs to this document, and the Show methods set the document name and the
 * selection flag before opening one of them. OnBeginPrint resets the running line count.
 * OnPrintPage then runs once per page and asks for lines until the page is full, the handler
 * returns null, or the chosen page range is used up.
 */
namespace SyveNor
{
    using System;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Windows.Forms;

    public class PrintMaster : PrintDocument
    {
        // Data Members
        private PageSetupDialog m_pageSetupDialog;
        private PrintPreviewDialog m_printPreview;
        private PrintDialog m_printDialog;
        private Font m_Font;
        private float m_linesPerPage;
        /// <summary>
        /// Running count of lines drawn since OnBeginPrint; it carries over from page to page, so
        /// each page asks for the lines after the previous page's.
        /// </summary>
        private int m_TotalprintedLines;
        private int m_CurrentPage;
        private bool m_AllowSelection;
        // Events
        public event RequestFormattedLineHandler RequestFormattedLine;

        // Constructor
        public PrintMaster(Font font)
        {
            m_Font = font;
            // Margins are in hundredths of an inch, so 50 gives half an inch on each side.
            DefaultPageSettings.Margins.Left = 50;
            DefaultPageSettings.Margins.Top = 50;
            DefaultPageSettings.Margins.Right = 50;
            DefaultPageSettings.Margins.Bottom = 50;

            m_pageSetupDialog = new PageSetupDialog();
            // Each dialog gets this document so the settings chosen there land in its
            // PrinterSettings and DefaultPageSettings.
            m_pageSetupDialog.Document = this;
            m_pageSetupDialog.ShowNetwork = false;
            m_pageSetupDialog.AllowOrientation = true;
            m_pageSetupDialog.AllowMargins = true;
            m_pageSetupDialog.AllowPaper = true;
            m_pageSetupDialog.AllowPrinter = true;
            m_pageSetupDialog.EnableMetric = true;

            m_printPreview = new PrintPreviewDialog();
            m_printPreview.AutoScrollMargin = new System.Drawing.Size(0, 0);
            m_printPreview.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            m_printPreview.ClientSize = new System.Drawing.Size(400, 300);
            m_printPreview.Enabled = true;
            m_printPreview.Name = "m_printPreview";
            m_printPreview.Visible = false;
            m_printPreview.Document = this;

            m_printDialog = new PrintDialog();
            m_printDialog.UseEXDialog = true;
            m_printDialog.AllowSomePages = true;
            m_printDialog.AllowSelection = true;
            m_printDialog.ShowHelp = true;
            m_printDialog.Document = this;

            m_printDialog.AllowPrintToFile = false;
        }

        // Properties
        public Font Font
        {
            get
            {
                return m_Font;
            }

            set
            {
                m_Font = value;
            }
        }

        public bool AllowSelection
        {
            get
            {
                return m_AllowSelection;
            }

            set
            {
                m_AllowSelection = value;
            }
        }

        // Event Hookup Methods
        protected override void OnBeginPrint(PrintEventArgs ev)
        {
            // Without this reset a print after a preview would start asking from where the preview
            // stopped, not from the first line.
            m_TotalprintedLines = 0;
            base.OnBeginPrint(ev);
        }

        protected override void OnPrintPage(PrintPageEventArgs ev)
        {
            float linesPerPage = 0;
            float yPos = 0;
            int i = 0;
            float x = ev.MarginBounds.Left;
            float y = ev.MarginBounds.Top;
            string line = null;

            // Height of the margin box divided by one line's height, e.g. 1000 / 20 = 50 lines;
            // later casts drop any partial line.
            linesPerPage = ev.MarginBounds.Height / m_Font.GetHeight(ev.Graphics);

            bool IsSelection = false;
            int StartLine = 0;
            int EndLine = int.MaxValue;

            switch (this.PrinterSettings.PrintRange)
            {
                case PrintRange.Selection: IsSelection = true; break;
                case PrintRange.SomePages:
                    // A FromPage of zero or below is raised to 1 so StartLine cannot go negative.
                    if (PrinterSettings.FromPage <= 0) PrinterSettings.FromPage = 1;
                    // With 50 lines per page and pages 3 to 4, StartLine is 100 and EndLine is
                    // 100. EndLine counts lines to print, since it is compared with
                    // m_TotalprintedLines rather than with an index.
                    StartLine = (int)linesPerPage * (PrinterSettings.FromPage - 1);
                    EndLine = (int)linesPerPage * (PrinterSettings.ToPage - PrinterSettings.FromPage + 1);
                    break;
                case PrintRange.AllPages:
                    break;
            }

            bool printingCanceled = false;
            for (; i < (int)linesPerPage; i++)
            {
                // Once the range's line count is reached the page stops and, through
                // printingCanceled, so does the job.
                if (m_TotalprintedLines >= EndLine)
                {
                    printingCanceled = true;
                    break;
                }
                // With no subscriber nothing is drawn and line stays null, so the job ends after
                // this page.
                if (RequestFormattedLine == null)
                {
                    break;
                }
                // The index asked for is the range offset plus the lines already printed, starting
                // at 0 when all pages print.
                RequestFormattedLineEventArgs requestEvArgs = new
                  RequestFormattedLineEventArgs(m_TotalprintedLines + StartLine, IsSelection);
                RequestFormattedLine(this, requestEvArgs);
                line = requestEvArgs.Line;

                // A null line from the handler marks the end of the text.
                if (line == null)
                {
                    break;
                }

                // Position comes from the index on this page, not the total, so each page starts
                // again at the top margin.
                yPos = y + i * m_Font.GetHeight(ev.Graphics);
                using (StringFormat strFormat = new StringFormat())
                {
                    ev.Graphics.DrawString(line, m_Font, Brushes.Black, x, yPos, strFormat);
                }
                m_TotalprintedLines++;
            }
            // Another page is asked for only when the last request still returned text and the
            // range is not used up.
            if (line != null && !printingCanceled && m_TotalprintedLines < EndLine)
            {
                ev.HasMorePages = true;
            }
            else
            {
                ev.HasMorePages = false;
            }
            base.OnPrintPage(ev);
        }

        // The dialogs are this document's own, so they go with it.
        protected override void Dispose(bool disposing)
        {
            // The dialogs are released only on an explicit Dispose, not from a finalizer.
            if (disposing)
            {
                m_pageSetupDialog.Dispose();
                m_printPreview.Dispose();
                m_printDialog.Dispose();
            }
            base.Dispose(disposing);
        }

        public void ShowPageSetup(bool allowSelection, string documentName)
        {
            m_AllowSelection = allowSelection;
            m_printDialog.AllowSelection = allowSelection;
            this.DocumentName = documentName;
            m_pageSetupDialog.ShowDialog();
        }

        public void ShowPrintPreview(bool allowSelection, string documentName)
        {
            m_AllowSelection = allowSelection;
            m_printDialog.AllowSelection = allowSelection;
            this.DocumentName = documentName;
            m_printPreview.ShowDialog();
        }

        public void ShowPrinterSettings(bool allowSelection, string documentName)
        {
            m_AllowSelection = allowSelection;
            m_printDialog.AllowSelection = allowSelection;
            this.DocumentName = documentName;
            // Printing starts only if the user confirms with OK, and Print then drives
            // OnBeginPrint and OnPrintPage.
            if (m_printDialog.ShowDialog() == DialogResult.OK)
            {
                m_printDialog.Document.Print();
            }
        }
    }

    /// <summary>
    /// Carries one line request to the handler and brings its answer back in Line.
    /// </summary>
    public class RequestFormattedLineEventArgs : EventArgs
    {
        // Fields
        public readonly int LineNumber;
        public readonly bool SelectionOnly;
        /// <summary>
        /// Set by the handler; leaving it null ends printing.
        /// </summary>
        public string Line;

        // Constructor
        public RequestFormattedLineEventArgs(int lineNumber, bool selectionOnly)
        {
            LineNumber = lineNumber;
            SelectionOnly = selectionOnly;
        }
    }
    /// <summary>
    /// Signature for handlers of RequestFormattedLine.
    /// </summary>
    public delegate void RequestFormattedLineHandler(Object o, RequestFormattedLineEventArgs e);
}
