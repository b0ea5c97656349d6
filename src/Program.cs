/*
 * Starts the Windows Forms application, records its startup folder in Geral.DirAtu, then runs
 * FrmPrincipal until it closes. It also declares a struct that holds a size and a position.
 */
using System;
using System.Windows.Forms;

namespace PedEletronico
{
    static class Program
    {
        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created, or it throws InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);
            // This is set before FrmPrincipal is constructed, so that form's code can already read
            // the startup folder.
            Geral.DirAtu = Application.StartupPath;
            Application.Run(new FrmPrincipal());

        }


    }

    public class Strutura
    {
        public struct SizePoint
        {
            public int Height;
            public int Width;
            public int Left;
            public int Top;
        }
    }
}
