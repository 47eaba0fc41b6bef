namespace BLL
{
    /// <summary>
    /// Access 数据库连接类：本程序不创建数据库，只保留停止测试时调用的状态和关闭
    /// </summary>
    public class AccessDB
    {
        /// <summary>
        /// 连接是否已打开
        /// </summary>
        public bool IsOpened { get; private set; }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void ConnectionClose()
        {
            IsOpened = false;
        }
    }
}
