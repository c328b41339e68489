namespace LANDETRO.DorneNix.ArchiveViewer
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The archive viewer's start.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Runs the main form until it is closed.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
