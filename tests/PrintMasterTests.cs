/*
 * xUnit tests that play host to PrintMaster: NewDocument wires handlers that log each line request
 * and the request count at each page end into instance fields, and the assertions compare those
 * logs with page geometry. Dialog tests run the modal dialogs for real, answering them through
 * Answer's timer. Parallel runs are turned off for the assembly, since these tests share
 * Application.OpenForms.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyveNor.Tests
{
    /// <summary>
    /// Each test plays the host: its handler supplies lines 0 to lineCount - 1, then null.
    /// </summary>
    public class PrintMasterTests
    {
        // Every request the host saw, and the request count at the end of each page.
        private readonly List<RequestFormattedLineEventArgs> m_requests = new List<RequestFormattedLineEventArgs>();
        private readonly List<int> m_pageEnds = new List<int>();
        // The number of lines the font fits between the margins of the last page, and the margins.
        private int m_linesFit;
        private Rectangle m_margins;

        private PrintMaster NewDocument(int lineCount)
        {
            PrintMaster doc = new PrintMaster(new Font("DejaVu Sans Mono", 10));
            // The preview controller renders pages to images instead of a printer, so
            // GetPreviewPageInfo can hand them back afterwards.
            doc.PrintController = new PreviewPrintController();
            doc.RequestFormattedLine += (o, e) =>
            {
                m_requests.Add(e);
                // The null past the last line ends the document, so a job makes lineCount + 1
                // requests: 150 lines give requests 0 to 150.
                e.Line = e.LineNumber < lineCount ? "Line " + e.LineNumber : null;
            };
            doc.PrintPage += (o, e) =>
            {
                // The tests expect this count to equal the requests consumed through this page,
                // including the final null on the last page.
                m_pageEnds.Add(m_requests.Count);
                // Truncates to whole lines: a margin height of 900 over a line height of 15.5
                // gives 58.
                m_linesFit = (int)(e.MarginBounds.Height / doc.Font.GetHeight(e.Graphics));
                m_margins = e.MarginBounds;
            };
            return doc;
        }

        private List<int> Requested()
        {
            return m_requests.Select(r => r.LineNumber).ToList();
        }

        // The left, top and bottom edges of the dark pixels of a page image.
        private static Rectangle Ink(Image image)
        {
            // Image has no GetPixel, so the page is drawn into a Bitmap first.
            Bitmap page = new Bitmap(image);
            // Edges start at the opposite extreme so the first dark pixel sets them; on a blank
            // page they stay inverted.
            int left = page.Width, top = page.Height, bottom = 0;
            for (int y = 0; y < page.Height; y++)
            {
                for (int x = 0; x < page.Width; x++)
                {
                    if (page.GetPixel(x, y).GetBrightness() < 0.5f)
                    {
                        left = System.Math.Min(left, x);
                        top = System.Math.Min(top, y);
                        // Rows are scanned top-down, so the last dark row found is the lowest.
                        bottom = y;
                    }
                }
            }
            // Right is set equal to left; only Left, Top and Bottom are read.
            return Rectangle.FromLTRB(left, top, left, bottom);
        }

        // Answers the open modal dialog from a timer on its message loop, at every tick until the
        // caller disposes the timer.
        private static Timer Answer(System.Action<Form> act)
        {
            // A Windows Forms timer ticks on the UI thread, so it still fires inside the modal
            // loop of ShowDialog.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += (o, e) =>
            {
                // Mono leaves a hidden "Printing" form open after a print from a dialog.
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Visible)
                    {
                        act(form);
                        // Acts on the first visible form only, once per tick.
                        return;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        private static void Click(Control parent, string text)
        {
            Control control = Find(parent, text);
            if (control is RadioButton)
            {
                ((RadioButton)control).Checked = true;
            }
            else
            {
                ((Button)control).PerformClick();
            }
        }

        private static Control Find(Control parent, string text)
        {
            foreach (Control child in parent.Controls)
            {
                // Depth-first search on exact Text, mnemonic ampersands included, so callers pass
                // "L&andscape" as labelled; null if nothing matches.
                Control found = child.Text == text ? child : Find(child, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        [Fact]
        public void PrintsAllPagesThenRestartsForTheNextJob()
        {
            PrintMaster doc = NewDocument(150);
            doc.Print();

            Assert.Equal(Enumerable.Range(0, 151), Requested());
            // For 150 lines the pages end after m_linesFit, 2 * m_linesFit and all 151 requests.
            Assert.Equal(new[] { m_linesFit, 2 * m_linesFit, 151 }, m_pageEnds);
            // A full page's lines run from the top margin down to the bottom one.
            Rectangle ink = Ink(((PreviewPrintController)doc.PrintController).GetPreviewPageInfo()[0].Image);
            // Integer division, so lineHeight is slightly under the true height, which keeps the
            // bounds below tight.
            int lineHeight = m_margins.Height / m_linesFit;
            Assert.InRange(ink.Left, m_margins.Left, m_margins.Left + lineHeight);
            Assert.InRange(ink.Top, m_margins.Top, m_margins.Top + lineHeight);
            // Ink may stop up to two lines above the bottom margin, since the last line's glyphs
            // sit above its cell bottom.
            Assert.InRange(ink.Bottom, m_margins.Bottom - 2 * lineHeight, m_margins.Bottom);

            // The second job prints to the PDF queue.
            m_requests.Clear();
            doc.PrintController = new StandardPrintController();
            doc.Print();
            // Requests restart at 0, so nothing from the first job carries into the second.
            Assert.Equal(Enumerable.Range(0, 151), Requested());
        }

        [Fact]
        public void PrintsAPageRangeByDocumentLineNumber()
        {
            PrintMaster doc = NewDocument(300);
            doc.PrinterSettings.PrintRange = PrintRange.SomePages;
            doc.PrinterSettings.FromPage = 2;
            doc.PrinterSettings.ToPage = 3;
            doc.Print();
            // Pages 2 and 3 and no blank page after them.
            Assert.Equal(2, m_pageEnds.Count);
            Assert.Equal(Enumerable.Range(m_linesFit, 2 * m_linesFit), Requested());

            // A FromPage of 0 or less counts as page 1.
            m_requests.Clear();
            m_pageEnds.Clear();
            doc.PrinterSettings.FromPage = 0;
            doc.PrinterSettings.ToPage = 1;
            doc.Print();
            Assert.Single(m_pageEnds);
            Assert.Equal(Enumerable.Range(0, m_linesFit), Requested());
        }

        [Fact]
        public void PrintsTheSelection()
        {
            PrintMaster doc = NewDocument(10);
            doc.PrinterSettings.PrintRange = PrintRange.Selection;
            doc.Print();

            Assert.Equal(Enumerable.Range(0, 11), Requested());
            Assert.All(m_requests, r => Assert.True(r.SelectionOnly));
        }

        [Fact]
        public void WithNoSubscriberPrintsOneEmptyPage()
        {
            // No RequestFormattedLine subscriber, so no lines are ever supplied.
            PrintMaster doc = new PrintMaster(new Font("DejaVu Sans Mono", 10));
            doc.PrintController = new PreviewPrintController();
            doc.Print();

            Assert.Single(((PreviewPrintController)doc.PrintController).GetPreviewPageInfo());
        }

        [Fact]
        public void ShowPrintPreviewAsksTheHostForTheDocument()
        {
            PrintMaster doc = NewDocument(10);
            // The preview asks for the lines when it first paints.
            using (Answer(form => { if (m_requests.Count > 0) form.Close(); }))
            {
                doc.ShowPrintPreview(false, "Preview");
            }

            Assert.Equal(Enumerable.Range(0, 11), Requested());
        }

        [Fact]
        public void ShowPageSetupSetsThePagesThatArePrinted()
        {
            PrintMaster doc = NewDocument(100);
            doc.Print();
            // Portrait's first-page line count, the baseline for landscape.
            int portraitLines = m_pageEnds[0];

            using (Answer(form => { Click(form, "L&andscape"); Click(form, "OK"); }))
            {
                doc.ShowPageSetup(false, "Setup");
            }
            m_requests.Clear();
            m_pageEnds.Clear();
            doc.Print();
            // Landscape's shorter page fits fewer lines, so the first page ends sooner.
            Assert.True(m_pageEnds[0] < portraitLines);
        }

        [Fact]
        public void ShowPrinterSettingsPrintsTheChosenRangeOnOkOnly()
        {
            PrintMaster doc = NewDocument(10);
            using (Answer(form => Click(form, "Cancel")))
            {
                doc.ShowPrinterSettings(true, "Cancelled");
            }
            // Cancel must not start a job, so no lines are requested.
            Assert.Empty(m_requests);

            using (Answer(form => { Click(form, "&Selection"); Click(form, "OK"); }))
            {
                doc.ShowPrinterSettings(true, "Selection");
            }
            Assert.Equal(Enumerable.Range(0, 11), Requested());
            // Choosing Selection in the dialog must flag every request SelectionOnly.
            Assert.All(m_requests, r => Assert.True(r.SelectionOnly));
        }
    }
}
