/*
 * Turns on visual styles and GDI-based text rendering, then runs the message loop on a new
 * MainForm until it closes.
 */
using System;
using System.Windows.Forms;

namespace LS_Configurator
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
