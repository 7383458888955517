/*
 * Starts the Windows Forms app with one NetworkGUI window, but first creates a named system mutex,
 * so a second launch finds the mutex already exists and exits.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace ZendeZo
{
    static class Program
    {
        private static Mutex mutex;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Check for another Instance.
            bool createdNew = false;
            String mutexId = "BeldeVik Network Configurator";
            // createdNew is false when another process already holds this name; Main then returns
            // before any window is shown.
            mutex = new Mutex(true, mutexId, out createdNew);

            if (!createdNew)
            {
                return;
            }
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new NetworkGUI());
        }
    }
}
