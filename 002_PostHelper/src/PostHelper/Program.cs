/*
 * Starts the application. A first command-line argument beginning with "-" switches to command
 * mode, where "-Release" runs the release generator and the process then exits without showing a
 * window; otherwise the main WinForms frame is shown.
 */
using PostHelper.Helper;
using System;
using System.Windows.Forms;

namespace PostHelper
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
         
            string[] _args = Environment.GetCommandLineArgs();
            // Element 0 is the program path, so the test looks at index 1, yet the loop still
            // scans every element, that path included.
            if (_args.Length > 1 && _args[1].StartsWith("-"))
            {
                foreach (var element in _args)
                {
                    if (element == "-Release")
                    {
                        var rel = new CreateRelease();
                        rel.GenerateRelease();
                    }
                    
                }
                Environment.Exit(0);
            }

            

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainFrame());
        }
        
    }
}
