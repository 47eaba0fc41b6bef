/*
 * Starts the simulator's main window and adds logging for uncaught exceptions before the form is
 * created. UI-thread exceptions arrive through Application.ThreadException, and exceptions from
 * other threads arrive through AppDomain.UnhandledException. Each path writes a block with time,
 * message, source, stack and target to the same error log in the start-up folder.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SimulatedConcentrator;

namespace SimulatedConcentrator
{
  static class Program
  {
    /// <summary>
    /// 应用程序的主入口点。
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      // CatchException sends UI-thread exceptions to the ThreadException handler, so WinForms does
      // not show its default error dialog. It has to be set before any form is created.
      Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);//线程1
      Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

      // Exceptions on other threads only reach this handler, which logs them; it does not keep the
      // process alive.
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);  //线程2	

      // Command-line arguments are passed to the form only when there are some; otherwise the
      // parameterless constructor is used.
      if (args.Length != 0)
      {
        Application.Run(new mainShowForm(args));
      }
      else
      {
        Application.Run(new mainShowForm());
      }
    }

    /// <summary>
    /// UI线程捕获异常。
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Threading.ThreadExceptionEventArgs"/> instance
    ///     containing the event data.</param>
    private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
      CreatSystemRunLog(e);
    }

    /// <summary>
    /// 非UI线程捕获异常。
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.UnhandledExceptionEventArgs"/> instance containing
    ///     the event data.</param>
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      CreatSystemRunLog(e);
    }

    #region 异常日志文件

    /// <summary>
    /// UI线程的异常=日志。
    /// </summary>
    /// <param name="e">The <see cref="System.Threading.ThreadExceptionEventArgs"/> instance
    ///     containing the event data.</param>
    private static void CreatSystemRunLog(ThreadExceptionEventArgs e)
    {
      // The file is opened in append mode, so entries from both handlers add up across runs.
      // Encoding.Default writes in the system's ANSI code page.
      using (StreamWriter sw = new StreamWriter(Application.StartupPath + "\\模拟集中器Error.log", true, Encoding.Default))
      {
        sw.AutoFlush = true;
        sw.WriteLine("---------------------UI_Thread-------------------------");
        sw.WriteLine("Time:" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        sw.WriteLine("Msg :" + e.Exception.Message);
        sw.WriteLine("Src :" + e.Exception.Source);
        sw.WriteLine("Stck:" + e.Exception.StackTrace);
        sw.WriteLine("Tgt :" + e.Exception.TargetSite);
        sw.WriteLine("--------------------------------------------------------");
        sw.WriteLine();
        sw.Close();
      }
    }

    /// <summary>
    /// 非UI线程的日志。
    /// </summary>
    /// <param name="e">The <see cref="System.UnhandledExceptionEventArgs"/> instance containing
    ///     the event data.</param>
    private static void CreatSystemRunLog(UnhandledExceptionEventArgs e)
    {
      using (StreamWriter sw = new StreamWriter(Application.StartupPath + "\\模拟集中器Error.log", true, Encoding.Default))
      {
        // ExceptionObject is typed as object, and this cast expects it to be an Exception.
        Exception ex = (Exception)e.ExceptionObject;
        sw.AutoFlush = true;
        sw.WriteLine("---------------------Other_Thread-----------------------");
        sw.WriteLine("Time:" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        sw.WriteLine("Msg :" + ex.Message);
        sw.WriteLine("Src :" + ex.Source);
        sw.WriteLine("Stck:" + ex.StackTrace);
        sw.WriteLine("Tgt :" + ex.TargetSite);
        sw.WriteLine("--------------------------------------------------------");
        sw.WriteLine();
        sw.Close();
      }
    }
    #endregion
  }
}
