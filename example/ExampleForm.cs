namespace SyveNor
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Example host: a text box, filled from the file named on the command line, whose lines one
    /// PrintMaster prints through the File menu's page setup, print preview and print dialogs.
    /// </summary>
    public class ExampleForm : Form
    {
        // Data Members
        private TextBox m_textBox;
        private PrintMaster m_printMaster;
        private string m_documentName;
        private string[] m_lines;

        // Constructor
        public ExampleForm(string fileName)
        {
            m_textBox = new TextBox();
            m_textBox.Multiline = true;
            m_textBox.ScrollBars = ScrollBars.Both;
            m_textBox.WordWrap = false;
            m_textBox.Dock = DockStyle.Fill;
            m_documentName = "Untitled";
            if (fileName != null)
            {
                m_textBox.Text = File.ReadAllText(fileName);
                m_documentName = Path.GetFileName(fileName);
            }

            // One PrintMaster serves all three dialogs, so settings chosen in one hold in the others.
            m_printMaster = new PrintMaster(new Font(FontFamily.GenericMonospace, 10));
            m_printMaster.RequestFormattedLine += new RequestFormattedLineHandler(OnRequestFormattedLine);
            m_printMaster.BeginPrint += (o, e) => m_lines = null;

            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("Page Set&up...", null,
                (o, e) => m_printMaster.ShowPageSetup(m_textBox.SelectionLength > 0, m_documentName));
            file.DropDownItems.Add("Print Pre&view...", null,
                (o, e) => m_printMaster.ShowPrintPreview(m_textBox.SelectionLength > 0, m_documentName));
            file.DropDownItems.Add("&Print...", null,
                (o, e) => m_printMaster.ShowPrinterSettings(m_textBox.SelectionLength > 0, m_documentName));
            MenuStrip menu = new MenuStrip();
            menu.Items.Add(file);

            Controls.Add(m_textBox);
            Controls.Add(menu);
            MainMenuStrip = menu;
            Text = m_documentName;
            ClientSize = new Size(600, 400);
        }

        private void OnRequestFormattedLine(object o, RequestFormattedLineEventArgs e)
        {
            // The text is split once a job, at its first request.
            if (m_lines == null)
            {
                string text = e.SelectionOnly ? m_textBox.SelectedText : m_textBox.Text;
                m_lines = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            }
            e.Line = e.LineNumber < m_lines.Length ? m_lines[e.LineNumber] : null;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(new ExampleForm(args.Length > 0 ? args[0] : null));
        }
    }
}
