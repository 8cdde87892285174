/*
 * Runs the CastBoard form as a single instance through a mutex named after the product. WaitOne
 * with a zero timeout tests ownership without blocking, and a second launch only shows an
 * already-running message.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace CastConsole
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Mutex _mutex = null;
            try
            {
                _mutex = new Mutex(false, Application.ProductName);
                if (_mutex.WaitOne(0, false))
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new CastBoard());
                    // Released only after the form's message loop ends, so the mutex is held for
                    // the whole session.
                    _mutex.ReleaseMutex();
                }
                else
                {
                    MessageBox.Show("すでに起動しています。", Application.ProductName);
                }
            }
            finally
            {
                _mutex.Close();
            }
        }
    }
}
