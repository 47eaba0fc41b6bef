using System;
using System.Threading;
using System.Windows.Forms;

namespace SimulatedConcentrator.Tests
{
    /// <summary>
    /// 在独立的 STA 线程上按 Program.Main 的方式运行主窗体，供测试按名称查找和操作控件
    /// </summary>
    internal sealed class FormHost
    {
        public mainShowForm Form { get; private set; }

        /// <summary>
        /// 创建并显示主窗体，等待其 Shown 事件（载入配置）完成
        /// </summary>
        public static FormHost Start(params string[] _args)
        {
            FormHost _host = new FormHost();
            ManualResetEventSlim _shown = new ManualResetEventSlim();
            Thread _ui = new Thread(() =>
            {
                _host.Form = _args.Length != 0 ? new mainShowForm(_args) : new mainShowForm();
                _host.Form.Shown += (s, e) => _shown.Set();
                Application.Run(_host.Form);
            });
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.IsBackground = true;
            _ui.Start();
            if (!_shown.Wait(30000))
            {
                throw new TimeoutException("主窗体未显示");
            }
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
            return Get(() => (T)Form.Controls.Find(_name, true)[0]);
        }

        /// <summary>
        /// 读取窗体的私有字段（如状态栏标签）
        /// </summary>
        public T Field<T>(string _name)
        {
            return (T)typeof(mainShowForm).GetField(_name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>
        /// 点击按钮；按钮打开模态对话框时用 _async，不等待
        /// </summary>
        public void Click(string _name, bool _async = false)
        {
            Button _button = Find<Button>(_name);
            if (_async)
            {
                Form.BeginInvoke(new Action(_button.PerformClick));
            }
            else
            {
                Do(_button.PerformClick);
            }
        }

        /// <summary>
        /// 等待条件成立
        /// </summary>
        public static bool WaitFor(Func<bool> _condition, int _timeoutMs)
        {
            DateTime _end = DateTime.Now.AddMilliseconds(_timeoutMs);
            while (DateTime.Now < _end)
            {
                if (_condition())
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return _condition();
        }
    }
}
