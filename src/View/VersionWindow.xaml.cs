/*
 * About dialog owned by the main window that shows the ClientSystem.Version text and offers a link
 * to the update log. The link first asks ServeCloud for a temporary token and, on success, opens
 * the web_url from the response with "updatelog" appended.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using valrarex.Models;
using valrarex.Serves;

namespace valrarex.View
{
    /// <summary>
    /// VersionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VersionWindow : Window
    {
        public VersionWindow()
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
           
            //显示当前睿客云盘的版时间
            txtblkVersion.Text="睿客云盘版本："+ ClientSystem.Version;
        }

        /// <summary>
        /// 关闭按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 拖动画布
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed; that exception is
                // ignored, so the click does nothing.
                DragMove();
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// 展示该版本更新日志事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ServeRespone ser = ServeCloud.GetTempToken();
            // Any status other than the exact string "200" is reported through
            // ServeCloud.ExceptionMessage with this window.
            if (ser.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(ser, this);
            }
            else
            {
                Dictionary<string, object> dics = ser.Entity as Dictionary<string, object>;
                try
                {
                    // No separator is added, so a base of "a/" gives "a/updatelog"; a missing key,
                    // a non-dictionary Entity or a failed launch is silently ignored.
                    string web_url = dics["web_url"].ToString() + "updatelog";
                    System.Diagnostics.Process.Start(web_url);
                }
                catch (Exception ex)
                {

                }
            }
        }
    }
}
