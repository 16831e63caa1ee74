using System;
using System.Windows.Forms;

namespace Updater
{
    public class Program
    {
        /// <summary>
        /// The only argument is the script's file name; without it the platform's policy finds
        /// the script.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ScriptLoader.Instance.ParseCommandLine(args);
            Application.Run(new MainForm());
        }
    }
}
