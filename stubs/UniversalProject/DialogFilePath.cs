// 替身：代替作者通用库 UniversalProject 中的 DialogFilePath（原库无法获得）。
// 只实现本程序调用的成员：按文件类型弹出打开/保存文件对话框，返回所选路径，取消时返回 ""。
// 测试接口：PresetPath 不为 null 时，下一次 ReturnOpenPath/ReturnSavePath 不弹对话框，
// 直接返回该值并把 PresetPath 清为 null（供自动测试“回答”对话框）。
// 另起进程的命令行运行无法设置该静态字段：其初值取自环境变量 SIMCONC_DIALOG_PATH（未设置时为 null）。
using System.IO;
using System.Windows.Forms;

namespace UniversalProject
{
    /// <summary>
    /// 文件路径对话框
    /// </summary>
    public static class DialogFilePath
    {
        #region 类型
        /// <summary>
        /// 文件类型
        /// </summary>
        public enum ExtensionType
        {
            /// <summary>配置文件、表地址文件 *.txt / *.ini</summary>
            TXT,
            /// <summary>升级文件 *.bin</summary>
            BIN
        }
        #endregion

        #region 测试接口
        /// <summary>
        /// 测试用：不为 null 时代替下一次对话框的结果（用后清空）
        /// </summary>
        public static string PresetPath = System.Environment.GetEnvironmentVariable("SIMCONC_DIALOG_PATH");
        #endregion

        #region 方法
        /// <summary>
        /// 打开文件对话框
        /// </summary>
        /// <param name="_type">文件类型</param>
        /// <param name="_initial">初始目录（或文件路径）</param>
        /// <param name="_restore">关闭对话框时是否恢复当前目录</param>
        /// <returns>所选路径，取消时为 ""</returns>
        public static string ReturnOpenPath(ExtensionType _type, string _initial, bool _restore)
        {
            return ShowDialog(new OpenFileDialog(), _type, _initial, _restore);
        }
        /// <summary>
        /// 保存文件对话框
        /// </summary>
        /// <param name="_type">文件类型</param>
        /// <param name="_initial">初始目录（或文件路径）</param>
        /// <param name="_restore">关闭对话框时是否恢复当前目录</param>
        /// <returns>所选路径，取消时为 ""</returns>
        public static string ReturnSavePath(ExtensionType _type, string _initial, bool _restore)
        {
            return ShowDialog(new SaveFileDialog(), _type, _initial, _restore);
        }
        private static string ShowDialog(FileDialog _dialog, ExtensionType _type, string _initial, bool _restore)
        {
            if (PresetPath != null)
            {
                string _preset = PresetPath;
                PresetPath = null;
                return _preset;
            }
            using (_dialog)
            {
                switch (_type)
                {
                    case ExtensionType.TXT:
                        _dialog.Filter = "文本文件(*.txt;*.ini)|*.txt;*.ini|所有文件(*.*)|*.*";
                        _dialog.DefaultExt = "txt";
                        break;
                    case ExtensionType.BIN:
                        _dialog.Filter = "升级文件(*.bin)|*.bin|所有文件(*.*)|*.*";
                        _dialog.DefaultExt = "bin";
                        break;
                    default:
                        _dialog.Filter = "所有文件(*.*)|*.*";
                        break;
                }
                if (File.Exists(_initial))
                {
                    _dialog.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(_initial));
                    _dialog.FileName = Path.GetFileName(_initial);
                }
                else if (Directory.Exists(_initial))
                {
                    _dialog.InitialDirectory = _initial;
                }
                _dialog.RestoreDirectory = _restore;
                return _dialog.ShowDialog() == DialogResult.OK ? _dialog.FileName : string.Empty;
            }
        }
        #endregion
    }
}
