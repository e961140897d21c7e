/*
 * Plays one media URL in its own window through a VLC control, and runs the window's own seek bar,
 * time label, volume and full-screen controls. The constructor supplies the native library folder,
 * starts playback and starts a one-second startTimer. Once the player is playing and has a known
 * length, StartTimer_Tick sets the seek slider's range in milliseconds, writes the total time and
 * hands over to progressTimer, which moves the slider and the elapsed time every second. Button,
 * mouse and keyboard handlers seek, change the volume, pause or resume through PlayerPause, and
 * switch full screen using the saved bounds and the fullScreen flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Vlc.DotNet.Core;
using Vlc.DotNet.Forms;

namespace valrarex.View
{
    /// <summary>
    /// VideoPlayer.xaml 的交互逻辑
    /// </summary>
    public partial class VideoPlayer : Window
    {
        /// <summary>
        /// Window bounds saved on entering full screen and put back on leaving it. They only hold
        /// meaningful values while fullScreen is 1.
        /// </summary>
        double width;
        double hight;
        double left;
        double top;

        /// <summary>
        /// startTimer polls once a second until playback has started, then stops and hands over to
        /// progressTimer.
        /// </summary>
        System.Windows.Threading.DispatcherTimer startTimer = new System.Windows.Threading.DispatcherTimer();
        string url = "";
        /// <summary>
        /// With no window given, the application's main window becomes the owner.
        /// InitializeComponent has to run before the timer and player setup below, because it
        /// creates myControl and the other named controls they use.
        /// </summary>
        public VideoPlayer(string url, Window win = null)
        {

            if (win == null)
            {
                win =System.Windows.Application.Current.MainWindow;
            }
            this.Owner = win;
            this.url = url;
            InitializeComponent();

            // The first tick comes one second after this. The timer then keeps ticking until
            // StartTimer_Tick sees playback under way.
            startTimer.Interval = TimeSpan.FromSeconds(1);//间隔1秒
            startTimer.Tick += new EventHandler(StartTimer_Tick);//绑定函数
            startTimer.Start();

            // The handler is attached before EndInit finishes the control's setup, so the library
            // folder is supplied during that setup.
            myControl.MediaPlayer.VlcLibDirectoryNeeded += OnVlcControlNeedsLibDirectory;

            myControl.MediaPlayer.EndInit();

            // libVlc log lines go only to the debug output, as "level message @ module".
            myControl.MediaPlayer.Log += (sender, args) =>
            {
                System.Diagnostics.Debug.WriteLine(string.Format("libVlc : {0} {1} @ {2}", args.Level, args.Message, args.Module));//在调试中输出日志
            };

            // The Uri constructor needs an absolute URI, so a relative or malformed string throws
            // here, inside the window's constructor.
            myControl.MediaPlayer.Play(new Uri(url));


        }
        /// <summary>
        /// fullScreen is the full-screen flag: 0 for the normal window, 1 for full screen.
        /// volumValue keeps the volume from before muting.
        /// </summary>
        private int fullScreen = 0;
        private int volumValue = 0;
        private DispatcherTimer progressTimer = null;//播放进度时间控件

        /// <summary>
        /// One-time setup once IsPlaying turns true and the media length is known. startTimer is
        /// stopped first, so this block runs only once. It sets the slider range, starts the
        /// progress timer, writes the total duration and sets the volume to 50.
        /// </summary>
        private void StartTimer_Tick(object sender, EventArgs e)
        {
            // Length is in milliseconds, and the slider range needs a positive value. Until both
            // checks pass, each tick does nothing.
            if (myControl.MediaPlayer.IsPlaying && myControl.MediaPlayer.Length > 0)
            {
                startTimer.Stop();
                //播放进度条
                try
                {
                    // Maximum is the length in milliseconds, so slider values use the same unit as
                    // MediaPlayer.Time, which ProgressTimer_Tick and the seek handlers copy in
                    // both directions. An exception here is discarded and setup goes on.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => PreView_V.Maximum = myControl.MediaPlayer.Length));
                }
                catch (Exception ex)
                {
                }

                // progressTimer is created only here, which is why Window_Closing stops it through
                // a null check.
                progressTimer = new DispatcherTimer();//播放进度时间控件
                progressTimer.Interval = TimeSpan.FromSeconds(1);//时间间隔为1s
                progressTimer.Tick += ProgressTimer_Tick;//委托调用
                progressTimer.Start();

                //总时长
                long time = 0;

                //播放时长
                try
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                        // Integer division drops the milliseconds: 3725999 ms gives 3725 seconds.
                        time = myControl.MediaPlayer.Length / 1000;
                    }));
                }
                catch (Exception ex)
                {
                }


                //总时长的格式设置
                string hour = (time / 3600) > 9 ? (time / 3600) + "" : "0" + (time / 3600);//播放条的总时间长度
                // Each part gets a leading zero only when it is below 10. For 3725 s: hour 1 gives
                // 01, minute 125/60 = 2 gives 02, second 125 % 60 = 5 gives 05, so the text is
                // 01:02:05. Hours above 99 print all their digits.
                string minute = (time % 3600 / 60) > 9 ? (time % 3600 / 60) + "" : "0" + (time % 3600 / 60);
                string secoud = (time % 3600 % 60) > 9 ? (time % 3600 % 60) + "" : "0" + (time % 3600 % 60);

                try
                {
                    // The elapsed part starts at zero; ProgressTimer_Tick later replaces only the
                    // text before '/'.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => TimeLab.Content = "00:00:00/" + hour + ":" + minute + ":" + secoud));

                    // The slider is set to 50 first and its value is then copied to the player, so
                    // the two start out equal.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => volumeSlider.Value = 50));
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => myControl.MediaPlayer.Audio.Volume = (int)volumeSlider.Value));
                }
                catch (Exception ex)
                {
                }

            }
        }

        private void ProgressTimer_Tick(object sender, EventArgs e)
        {

            // Each second the slider takes the player's position in milliseconds. Because Maximum
            // came from Length, the thumb moves along with playback.
            PreView_V.Value = myControl.MediaPlayer.Time;

            // Uses the same two-digit formatting as the total in StartTimer_Tick, applied to whole
            // elapsed seconds.
            long time = (long)PreView_V.Value / 1000;//播放条的播放进度
            string hour = (time / 3600) > 9 ? (time / 3600) + "" : "0" + (time / 3600);
            string minute = (time % 3600 / 60) > 9 ? (time % 3600 / 60) + "" : "0" + (time % 3600 / 60);
            string secoud = (time % 3600 % 60) > 9 ? (time % 3600 % 60) + "" : "0" + (time % 3600 % 60);

            // Keeps the total after '/' that StartTimer_Tick wrote, which relies on TimeLab always
            // holding one '/'.
            TimeLab.Content = hour + ":" + minute + ":" + secoud + "/" + TimeLab.Content.ToString().Split('/')[1];

        }
        private void OnVlcControlNeedsLibDirectory(object sender, VlcLibDirectoryNeededEventArgs e)
        {
            // The entry assembly's location gives the program's folder. If there is no folder, the
            // handler returns without setting a library directory.
            var currentAssembly = Assembly.GetEntryAssembly();//获得入口程序集
            var currentDirectory = new FileInfo(currentAssembly.Location).DirectoryName;//获得程序所在目录
            if (currentDirectory == null)
                return;
            // IntPtr.Size is 4 in a 32-bit process, so the x86 or x64 library folder is chosen to
            // match the process bitness. StartupPath is absolute, so Path.Combine returns the
            // second argument, and currentDirectory serves only the null check above.
            if (IntPtr.Size == 4)//判断系统位数，当系统为x86位时则使用lib里面的x86文件夹
                e.VlcLibDirectory = new DirectoryInfo(System.IO.Path.Combine(currentDirectory, System.Windows.Forms.Application.StartupPath + @"\lib\x86\"));
            else
            {
                e.VlcLibDirectory = new DirectoryInfo(System.IO.Path.Combine(currentDirectory, System.Windows.Forms.Application.StartupPath + @"\lib\x64\"));
            }
        }

        /// <summary>
        /// 最小化button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// 全屏button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // This is the same toggle as the double-click branch of Border_MouseLeftButtonDown.
            // The two copies must change together, or the saved bounds and the fullScreen flag
            // will disagree.
            if (fullScreen == 0)
            {
                //如果是正常窗口，则转为全屏

                PreView_V.Visibility = Visibility.Hidden;
                PlayBtn.Visibility = Visibility.Hidden;
                TimeLab.Visibility = Visibility.Hidden;
                volumeSlider.Visibility = Visibility.Hidden;
                volumeBtn.Visibility = Visibility.Hidden;
                // The rendered size and position are saved for restoring later. The window then
                // moves to the origin and takes the primary screen's size, so a window on another
                // monitor moves to the primary one.
                width = this.ActualWidth;
                hight = this.ActualHeight;
                left = Left;
                top = Top;
                Left = 0;
                Top = 0;
                this.Width = System.Windows.SystemParameters.PrimaryScreenWidth;
                this.Height = System.Windows.SystemParameters.PrimaryScreenHeight;
                fullScreen = 1;
            }
            else
            {
                // Restoring shows the controls again and puts back the bounds saved on entry. This
                // relies on fullScreen becoming 1 only after those fields were filled.
                PreView_V.Visibility = Visibility.Visible;
                PlayBtn.Visibility = Visibility.Visible;
                TimeLab.Visibility = Visibility.Visible;
                volumeSlider.Visibility = Visibility.Visible;
                volumeBtn.Visibility = Visibility.Visible;
                //如果是全屏，则转为正常窗口
                Left = left;
                Top = top;
                this.Width = width;
                this.Height = hight;
                fullScreen = 0;
            }
        }
        /// <summary>
        /// 暂停
        /// </summary>
        private void PlayerPause()
        {
            // PlayBtn.Tag holds the playback state as text. 播放 means playing, so this branch
            // pauses, sets the tag to 暂停 and shows the play icon. 暂停 resumes and shows the pause
            // icon. Any other tag does nothing.
            if (PlayBtn.Tag.ToString() == "播放")
            {
                myControl.MediaPlayer.Pause();//暂停
                PlayBtn.Tag = "暂停";

                ImageBrush Paly_img = new ImageBrush();
                Paly_img.ImageSource = new BitmapImage(new Uri("pack://application:,,,/valrarex;component/Resources/MLP播放.png"));
                Paly_img.Stretch = Stretch.Fill;

                PlayBtn.Background = Paly_img;
            }
            else if (PlayBtn.Tag.ToString() == "暂停")
            {
                myControl.MediaPlayer.Play();//恢复播放
                PlayBtn.Tag = "播放";

                ImageBrush Paly_img = new ImageBrush();
                Paly_img.ImageSource = new BitmapImage(new Uri("pack://application:,,,/valrarex;component/Resources/MLP暂停.png"));
                Paly_img.Stretch = Stretch.Fill;

                PlayBtn.Background = Paly_img;
            }
        }
        /// <summary>
        /// 关闭Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 双击窗口最大和还原
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // ClickCount 2 marks a double click. A single press calls DragMove, which needs the
            // left button held down, as it is inside this handler.
            if (e.ClickCount == 2)
            {//双击全屏还原
                if (fullScreen == 0)
                {
                    //如果是正常窗口，则转为全屏

                    PreView_V.Visibility = Visibility.Hidden;
                    PlayBtn.Visibility = Visibility.Hidden;
                    TimeLab.Visibility = Visibility.Hidden;
                    volumeSlider.Visibility = Visibility.Hidden;
                    volumeBtn.Visibility = Visibility.Hidden;
                    width = this.ActualWidth;
                    hight = this.ActualHeight;
                    left = Left;
                    top = Top;
                    Left = 0;
                    Top = 0;
                    this.Width = System.Windows.SystemParameters.PrimaryScreenWidth;
                    this.Height = System.Windows.SystemParameters.PrimaryScreenHeight;
                    fullScreen = 1;
                }
                else
                {
                    PreView_V.Visibility = Visibility.Visible;
                    PlayBtn.Visibility = Visibility.Visible;
                    TimeLab.Visibility = Visibility.Visible;
                    volumeSlider.Visibility = Visibility.Visible;
                    volumeBtn.Visibility = Visibility.Visible;
                    //如果是全屏，则转为正常窗口
                    Left = left;
                    Top = top;
                    this.Width = width;
                    this.Height = hight;
                    fullScreen = 0;
                }


            }
            else
            {//单击拖动窗口
                this.DragMove();
            }
        }
        /// <summary>
        /// 进度调节键盘按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Media_Player_KeyDown1(object sender, KeyEventArgs e)
        {
            // Right and Left seek 5000 ms (5 s) forward or back. Up and Down step the volume by 1:
            // the slider changes first, and its value, kept within the slider's range, is then
            // copied to the player. Return toggles pause like the play button. Other keys are
            // ignored.
            if (e.Key == Key.Right)
            {
                this.myControl.MediaPlayer.Time = this.myControl.MediaPlayer.Time + 5000;
            }
            else if (e.Key == Key.Left)
            {
                this.myControl.MediaPlayer.Time = this.myControl.MediaPlayer.Time - 5000;
            }
            else if (e.Key == Key.Down)
            {
                this.volumeSlider.Value = this.volumeSlider.Value - 1; ;
                this.myControl.MediaPlayer.Audio.Volume = (int)this.volumeSlider.Value;
            }
            else if (e.Key == Key.Up)
            {
                this.volumeSlider.Value = this.volumeSlider.Value + 1;
                this.myControl.MediaPlayer.Audio.Volume = (int)volumeSlider.Value;
            }
            else if (e.Key == Key.Return)
            {
                PlayerPause();
            }
        }
        /// <summary>
        /// 进度调节鼠标按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreView_V_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Seeks the player to the slider's value, in milliseconds, as it stands when the press
            // reaches this handler.
            this.myControl.MediaPlayer.Time = (long)PreView_V.Value;
        }

        private void PlayBtn_Click(object sender, RoutedEventArgs e)
        {
            PlayerPause();
        }

        private void volumeBtn_Click(object sender, RoutedEventArgs e)
        {
            // The slider decides the mute state, not the player volume. A nonzero slider saves the
            // player volume in volumValue and sets both to 0. A zero slider puts the saved value
            // back into both. Example: at volume 40, one click mutes and saves 40, and the next
            // click restores 40. volumValue starts at 0.
            if (volumeSlider.Value != 0)
            {
                volumValue = this.myControl.MediaPlayer.Audio.Volume;
                this.myControl.MediaPlayer.Audio.Volume = 0;
                this.volumeSlider.Value = 0;
            }
            else
            {
                this.myControl.MediaPlayer.Audio.Volume = volumValue;
                this.volumeSlider.Value = volumValue;
            }
        }

        /// <summary>
        /// A click on the video area toggles pause, the same as the play button and Return.
        /// </summary>
        private void myControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PlayerPause();
        }

        private void volumeSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The volume is applied when the mouse is released, not on every slider change.
            this.myControl.MediaPlayer.VlcMediaPlayer.Audio.Volume = (int)volumeSlider.Value;
        }

        private void PreView_V_DragCompleted(object sender, RoutedEventArgs e)
        {
            // The seek happens once, when the thumb drag ends, not while dragging.
            this.myControl.MediaPlayer.Time = (long)PreView_V.Value;
        }

        private void volumeSlider_DragCompleted(object sender, RoutedEventArgs e)
        {
            this.myControl.MediaPlayer.VlcMediaPlayer.Audio.Volume = (int)volumeSlider.Value;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Both timers stop with the player, so neither ticks on the closed window.
            startTimer.Stop();
            progressTimer?.Stop();
            this.myControl.MediaPlayer.Stop();
        }
    }
}
