using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using valrarex.Serves;

namespace valrarex.View
{
    /// <summary>
    /// Rename_Windows.xaml 的交互逻辑
    /// </summary>
    public partial class Rename_Windows : Window
    {
        //新名字
        public string New_Name = "";
        //文件(夹)输出类型
        public string file_ex = "";

        /// <summary>
        /// The text box starts with the passed name. New_Name stays empty until ServeCloud.NameText
        /// accepts the text, so an empty New_Name after closing, whichever way, marks a cancel.
        /// </summary>
        public Rename_Windows(string initialName, string file_ex,string title,Window window=null)
        {
            if (window == null)
            {
                Owner = Application.Current.MainWindow;
            }
            else
            {
                Owner = window;
            }
            //传入文件类型
            this.file_ex = file_ex;
            Title = title;
            InitializeComponent();
            //设置文本框名称
            Name_Text.Text = initialName;
            // Named controls exist only after InitializeComponent, so the text box and label are
            // filled after it while Title can be set before.
            TOP_Lab.Content = title;
        }
        /// <summary>
        /// 获取新名字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void New_Name_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter follows the same rule as the OK button: text rejected by NameText leaves the
            // dialog open and New_Name unchanged.
            if (e.Key == Key.Return)
            {
                if (ServeCloud.NameText(Name_Text.Text.ToString()))
                {
                    New_Name = Name_Text.Text.ToString();
                    Close();
                }
            }
        }

        /// <summary>
        /// 关闭点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            New_Name = "";
            Close();
        }

        /// <summary>
        /// 可拖动画布
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 确定点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (ServeCloud.NameText(Name_Text.Text.ToString()))
            {
                New_Name = Name_Text.Text.ToString();
                Close();
            }
        }

        /// <summary>
        /// 在初始化后聚焦
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Name_Text.Focus();
        }
    }
}
