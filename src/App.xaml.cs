using System.Windows;

namespace valrarex
{
    /// <summary>
    /// 由 Serves.Startup 的单实例包装创建并运行，启动后打开 MainWindow。
    /// </summary>
    public partial class App : Application
    {
    }
}
