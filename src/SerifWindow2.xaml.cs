/*
 * Shows one speech bubble for an HmSkAction beside the speaking character, scaled by ratio and
 * placed relative to the main window, then moves the episode forward with two timers. MakeWindow
 * must run after construction, since it stores the MainWindow that nextTimer_Tick later reads and
 * writes. closeTimer closes this bubble after liveTime. nextTimer, independently, advances
 * mainWindow.nSerif after nextTime and either hands the next action to showSerif or ends serif
 * mode.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace HmSkClock
{
    /// <summary>
    /// SerifWindow2.xaml の相互作用ロジック
    /// </summary>
    public partial class SerifWindow2 : Window
    {
        private const int HIMAWARI = 1;
        private const int SAKURAKO = 2;

        //
        /// 吹き出しの位置・大きさ（ratio = 1 のとき）
        //
        private double defHimaSerifX = 280;
        private double defSakuSerifX = 130;
        private double defSerifBottom = 10;
        private double defSerifWidth = 180;
        private double defSerifPadding = 8;
        private double defSerifCorner = 10;
        private double defSerifBorder = 2;

        private MainWindow mainWindow;
        private DispatcherTimer closeTimer;
        private DispatcherTimer nextTimer;

        public SerifWindow2()
        {
            InitializeComponent();
        }

        //
        /// 吹き出しを話す方の上に表示して、閉じる時刻と次のセリフの時刻を決める
        //
        public void MakeWindow(string serif, MainWindow mainWindow, double ratio, HmSkAction action)
        {
            this.mainWindow = mainWindow;

            serifText.Text = serif;
            serifText.FontSize = mainWindow.fontSerif * ratio;
            serifText.MaxWidth = defSerifWidth * ratio;
            serifBorder.Padding = new Thickness(defSerifPadding * ratio);
            serifBorder.CornerRadius = new CornerRadius(defSerifCorner * ratio);
            serifBorder.BorderThickness = new Thickness(defSerifBorder * ratio);

            // Speakers other than HIMAWARI (1) and SAKURAKO (2) keep a bubble centred on the
            // canvas width.
            double x = mainWindow.defCanvasWidth / 2;
            if (action.nSpeaker == HIMAWARI)
            {
                x = defHimaSerifX;
            }
            else if (action.nSpeaker == SAKURAKO)
            {
                x = defSakuSerifX;
            }
            // Measuring with unbounded space fills DesiredSize before the window is shown, so the
            // bubble can be centred on x with its bottom edge at defSerifBottom; with ratio 1.5,
            // Himawari and a 200 by 60 bubble, Left = main.Left + 420 - 100 and Top = main.Top +
            // 15 - 60.
            serifBorder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            this.Left = mainWindow.Left + x * ratio - serifBorder.DesiredSize.Width / 2;
            this.Top = mainWindow.Top + defSerifBottom * ratio - serifBorder.DesiredSize.Height;
            // Copying Topmost keeps the bubble on the same layer as the clock window.
            this.Topmost = mainWindow.Topmost;
            Show();

            closeTimer = new DispatcherTimer(DispatcherPriority.Normal);
            // Negative times are clamped to zero, and the two timers run independently, so this
            // bubble may close before or after the next line starts.
            closeTimer.Interval = TimeSpan.FromSeconds(Math.Max(action.liveTime, 0.0));
            closeTimer.Tick += new EventHandler(closeTimer_Tick);
            closeTimer.Start();

            nextTimer = new DispatcherTimer(DispatcherPriority.Normal);
            nextTimer.Interval = TimeSpan.FromSeconds(Math.Max(action.nextTime, 0.0));
            nextTimer.Tick += new EventHandler(nextTimer_Tick);
            nextTimer.Start();
        }

        //
        /// 表示時間が過ぎたら閉じる
        //
        private void closeTimer_Tick(object sender, EventArgs e)
        {
            // A DispatcherTimer repeats until stopped, so it is stopped before the window closes.
            closeTimer.Stop();
            Close();
        }

        //
        /// 次のセリフへ。最後のセリフだったらエピソードを終わり、少し後で表情を戻す
        //
        private void nextTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the episode advances only once for this bubble.
            nextTimer.Stop();
            mainWindow.nSerif++;
            // nSerif indexes mainWindow.episode; once it passes the last action, the code below
            // ends the episode.
            if (mainWindow.nSerif < mainWindow.episode.Count)
            {
                mainWindow.showSerif(mainWindow.episode[mainWindow.nSerif]);
                return;
            }

            mainWindow.isSerifMode = false;
            mainWindow.eraseAsePunsuka();
            // At 12:34:58 this records minute 34 and second 61.
            DateTime dtNow = DateTime.Now;
            mainWindow.lastSerifMin = dtNow.Minute;
            mainWindow.lastSerifSec = dtNow.Second + 3;     // 60以上はTimer_Tickが0秒で戻す
            mainWindow.isFaceChanged = true;
        }
    }
}
