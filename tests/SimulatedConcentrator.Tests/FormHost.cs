/*
 * Runs the real main window for form tests. Start calls the program's non-public static Main on a
 * new STA background thread and waits until a mainShowForm that was not open before appears and
 * its recordLog field is set. Later calls are marshalled onto that form's UI thread with Invoke or
 * BeginInvoke, so the test thread never touches controls directly. Private fields and non-public
 * WinForms internals are reached through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace SimulatedConcentrator.Tests
{
    /// <summary>
    /// 在独立的 STA 线程上经 Program.Main 运行主窗体，供测试按名称查找和操作控件
    /// </summary>
    internal sealed class FormHost
    {
        public mainShowForm Form { get; private set; }

        /// <summary>
        /// 经 Program.Main 创建并显示主窗体，等待其 Shown 事件（载入配置）完成
        /// </summary>
        public static FormHost Start(params string[] _args)
        {
            FormHost _host = new FormHost();
            // Forms left open by earlier Start calls in the same process are captured here and
            // excluded below, so the wait only matches this call's new window.
            mainShowForm[] _before = Application.OpenForms.OfType<mainShowForm>().ToArray();
            Thread _ui = new Thread(() => typeof(mainShowForm).Assembly.GetType("SimulatedConcentrator.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { _args }));
            // WinForms needs a single-threaded apartment on the thread that runs the message loop.
            _ui.SetApartmentState(ApartmentState.STA);
            // As a background thread, the UI loop does not keep the test process alive after the
            // tests end.
            _ui.IsBackground = true;
            _ui.Start();
            if (!WaitFor(() => (_host.Form = Application.OpenForms.OfType<mainShowForm>().Except(_before).FirstOrDefault()) != null
                && _host.Field<object>("recordLog") != null, 30000))
            {
                throw new TimeoutException("主窗体未显示");
            }
            // Invoke only runs once the UI thread is back in its message loop, so this no-op waits
            // for the handler that is running now to finish.
            _host.Do(() => { });
            return _host;
        }

        /// <summary>
        /// 在界面线程上执行
        /// </summary>
        public void Do(Action _action)
        {
            Form.Invoke(_action);
        }

        public T Get<T>(Func<T> _func)
        {
            return (T)Form.Invoke(_func);
        }

        /// <summary>
        /// 按名称查找控件（含子控件）
        /// </summary>
        public T Find<T>(string _name) where T : Control
        {
            // The search goes recursively into child controls; indexing [0] throws when no control
            // has the name.
            return Get(() => (T)Form.Controls.Find(_name, true)[0]);
        }

        /// <summary>
        /// 读取窗体的私有字段（如状态栏标签）
        /// </summary>
        public T Field<T>(string _name)
        {
            // This reads through reflection on the calling thread, with no Invoke; Start relies on
            // that while the UI thread may still be busy.
            return (T)typeof(mainShowForm).GetField(_name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>
        /// 点击按钮；按钮打开模态对话框时用 _async，不等待
        /// </summary>
        public void Click(string _name, bool _async = false)
        {
            Button _button = Find<Button>(_name);
            if (_async)
            {
                // BeginInvoke returns at once, so the test thread stays free to find and answer a
                // modal dialog; Do would block until that dialog closed.
                Form.BeginInvoke(new Action(_button.PerformClick));
            }
            else
            {
                Do(_button.PerformClick);
            }
        }

        /// <summary>
        /// 像鼠标一样点击（经消息循环投递按下/抬起消息），处理中逃出的异常如实际点击一样交给 Application.ThreadException
        /// </summary>
        public void MouseClick(string _name)
        {
            Control _control = Find<Control>(_name);
            Type _xplatUI = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
            Type _msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
            // PostMessage is looked up on the WinForms assembly's internal XplatUI class, with the
            // internal Msg enum as the message type.
            MethodInfo _post = _xplatUI.GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(IntPtr), _msg, typeof(IntPtr), typeof(IntPtr) }, null);
            // The handle is read on the UI thread, so it is created there if it does not exist
            // yet.
            IntPtr _handle = Get(() => _control.Handle);
            // 0x0201 and 0x0202 are the Win32 left-button down and up messages; wParam 1 marks the
            // left button as held, and lParam packs the point (5,5) with x in the low word.
            _post.Invoke(null, new object[] { _handle, Enum.ToObject(_msg, 0x0201), (IntPtr)1, (IntPtr)0x00050005 });
            _post.Invoke(null, new object[] { _handle, Enum.ToObject(_msg, 0x0202), IntPtr.Zero, (IntPtr)0x00050005 });
        }

        /// <summary>
        /// 等待条件成立
        /// </summary>
        public static bool WaitFor(Func<bool> _condition, int _timeoutMs)
        {
            // Polls every 100 ms until the deadline passes.
            DateTime _end = DateTime.Now.AddMilliseconds(_timeoutMs);
            while (DateTime.Now < _end)
            {
                if (_condition())
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            // One last check after the deadline, so a condition that became true during the final
            // sleep still counts.
            return _condition();
        }
    }
}
