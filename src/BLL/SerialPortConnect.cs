/*
 * Opens a given serial port, runs one background thread that reads it with a 100 ms timeout, and
 * hands every batch of bytes to the ProtocolReceiveClass, or an empty batch after a timeout;
 * outgoing bytes are written to the same port. The readThread field is the shared stop signal: the
 * loop runs only while the field still points at that thread, so Close clears it before joining
 * and closing the port. Pause only changes the count passed on, so reading continues and bytes
 * received while paused are dropped.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace BLL
{
    /// <summary>
    /// 串口连接类：打开给定的串口，后台线程读取收到的字节交给 ProtocolReceiveClass 切分，并负责发送。
    /// （Mono 的 SerialPort 不触发 DataReceived 事件，故用线程带超时读取）
    /// </summary>
    public class SerialPortConnect
    {
        #region 字段
        /// <summary>
        /// 读取超时（毫秒），超时后也通知解析类检查残帧
        /// </summary>
        private const int readTimeoutMs = 100;
        private readonly ProtocolReceiveClass receiver;
        private SerialPort port;
        /// <summary>
        /// Volatile so the read loop sees Close set it to null without delay; a thread whose
        /// reference has been replaced or cleared leaves its loop on the next pass.
        /// </summary>
        private volatile Thread readThread;
        private volatile bool isPause;

        /// <summary>
        /// 串口对象
        /// </summary>
        public SerialPort Port
        {
            get { return port; }
        }

        /// <summary>
        /// 串口是否已打开
        /// </summary>
        public bool DevStatus
        {
            get { return port != null && port.IsOpen; }
        }
        #endregion

        #region 构造
        /// <param name="_receiver">接收数据的解析类</param>
        /// <param name="_showMessage">不使用（调用方均传 null）：打开失败时弹出消息框</param>
        public SerialPortConnect(ProtocolReceiveClass _receiver, Action<string> _showMessage = null)
        {
            receiver = _receiver;
        }
        #endregion

        #region 打开 关闭
        /// <summary>
        /// 保存并打开给定的串口，开启接收线程
        /// </summary>
        /// <returns>是否打开成功</returns>
        public bool Open(SerialPort _port)
        {
            // The port is stored before the null check, so after Open(null) the parameterless Open
            // also returns false.
            port = _port;
            if (port == null)
            {
                return false;
            }
            try
            {
                // The timeout makes Read throw TimeoutException after 100 ms without data, so the
                // loop can notice a stop request and still call the receiver with a count of 0.
                port.ReadTimeout = readTimeoutMs;
                if (!port.IsOpen)
                {
                    port.Open();
                }
                StartRead();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("串口" + port.PortName + "打开失败：" + ex.Message, "提示");
                return false;
            }
        }

        /// <summary>
        /// 重新打开已保存的串口
        /// </summary>
        public bool Open()
        {
            return Open(port);
        }

        /// <summary>
        /// 停止接收线程并关闭串口
        /// </summary>
        public void Close()
        {
            Thread _thread = readThread;
            // Cleared before joining so the read loop stops. The wait is capped at 500 ms (100 ×
            // 5) and is skipped when Close runs on the read thread itself.
            readThread = null;
            if (_thread != null && _thread != Thread.CurrentThread)
            {
                _thread.Join(readTimeoutMs * 5);
            }
            try
            {
                if (port != null && port.IsOpen)
                {
                    port.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 收发
        /// <summary>
        /// 暂停（true）或恢复（false）向解析类传递收到的数据；暂停期间收到的数据丢弃
        /// </summary>
        public void Pause(bool _isPause)
        {
            isPause = _isPause;
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <returns>是否发送成功</returns>
        public bool Send(byte[] _data)
        {
            if (_data == null || !DevStatus)
            {
                return false;
            }
            try
            {
                port.Write(_data, 0, _data.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void StartRead()
        {
            if (readThread != null && readThread.IsAlive)
            {
                return;
            }
            readThread = new Thread(ReadFunction);
            readThread.IsBackground = true;
            readThread.Name = "SerialPortConnect_" + port.PortName;
            readThread.Start();
        }

        /// <summary>
        /// 接收线程：带超时读取串口，把收到的字节交给解析类；readThread 不再是本线程时退出
        /// </summary>
        private void ReadFunction()
        {
            byte[] _buf = new byte[4096];
            // The loop keeps reading the port captured when the thread started, not a port stored
            // later by another Open call.
            SerialPort _port = port;
            while (readThread == Thread.CurrentThread && _port.IsOpen)
            {
                int _count = 0;
                try
                {
                    _count = _port.Read(_buf, 0, _buf.Length);
                }
                catch (TimeoutException)
                {
                }
                catch (Exception)
                {
                    // Any other read error ends the thread if Close has run or the port is shut;
                    // otherwise the thread waits 100 ms and retries, and the receiver is still
                    // called with a count of 0.
                    if (readThread != Thread.CurrentThread || !_port.IsOpen)
                    {
                        break;
                    }
                    Thread.Sleep(readTimeoutMs);
                }
                if (receiver != null)
                {
                    //暂停时丢弃收到的数据，只检查残帧
                    receiver.ReceiveData(_buf, isPause ? 0 : _count);
                }
            }
        }
        #endregion
    }
}
