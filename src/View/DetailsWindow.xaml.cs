/*
 * Shows a borderless details window bound to a DetailsVM, owned by the main window, closed by a
 * button and dragged by the left mouse button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace valrarex.View
{
    /// <summary>
    /// DetailsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DetailsWindow : Window
    {
        public DetailsWindow(ViewModels.DetailsVM detailsVM)
        {
            // Set before the window is shown so it stays with the main window.
            Owner = Application.Current.MainWindow;

            InitializeComponent();

            DataContext = detailsVM;//绑定数据
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 鼠标拖动效果
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
    }
}
