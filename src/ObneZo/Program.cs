/*
 * Runs the main window on the UI thread, and clears runing only after Application.Run returns,
 * which happens once the main form has closed.
 */
using System;
using System.Windows.Forms;

namespace ObneZo
{
    static class Program
    {
        //同步线程是否继续运行，主窗口关闭后为 false
        public static bool runing = true;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain());
            runing = false;
        }
    }
}
