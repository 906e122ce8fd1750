/*
 * Runs a desktop clock window in which two layered portraits change expressions and play scripted
 * dialogue episodes. The constructor decrypts the embedded image parts into mainCanvas, adds the
 * time and date text, loads the saved settings and starts a one-second timer. Each tick refreshes
 * the text, rebuilds the day's random episode list when the date changes, plays an hourly episode
 * on the hour and plays random episodes at minutes drawn for each hour. Episodes come from
 * embedded zip archives or a dropped JSON file. showSerif applies each action's face through
 * setExpression, which marks changed parts dirty for UpdateImage, and the shared ratio scales
 * every element through ResizeImage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Ionic.Zip;

namespace HmSkClock
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Speaker codes that loadSerifFile writes into each HmSkAction; a speaker string matching
        /// neither name becomes 0.
        /// </summary>
        private const int HIMAWARI = 1;
        private const int SAKURAKO = 2;

        /// <summary>
        /// Holiday codes index the 24-entry file-name table in startHolidaySerifMode, so each value
        /// must stay below 24 and match its slot there; checkHolidayEpisode decides which one
        /// applies today.
        /// </summary>
        private const int GANTAN = 0;
        private const int SEIJIN = 1;
        private const int KENKOKU = 2;
        private const int SYUNBUN = 3;
        private const int SHOWA = 4;
        private const int KENPO = 5;
        private const int MIDORI = 6;
        private const int KODOMO = 7;
        private const int GW = 8;
        private const int UMI = 9;
        private const int SYUBUN = 10;
        private const int KEIRO = 11;
        private const int TAIIKU = 12;
        private const int BUNKA = 13;
        private const int KINRO = 14;
        private const int TENNO = 15;
        private const int HINAMATSURI = 16;
        private const int APRILFOOL = 17;
        private const int TANABATA = 18;
        private const int OBON = 19;
        private const int HALLOWEEN = 20;
        private const int CHRISTMAS = 21;
        private const int OHMISOKA = 22;
        private const int CHRISTMAS_EVE = 23;

        /// <summary>
        /// Birthday codes index the 12-entry file-name table in startBirthdaySerifMode;
        /// checkBirthdayEpisode maps a month and day to one of them.
        /// </summary>
        private const int AKARI_DAY = 0;
        private const int CHINATSU_DAY = 1;
        private const int KYOKO_DAY = 2;
        private const int YUI_DAY = 3;
        private const int AYANO_DAY = 4;
        private const int CHITOSE_DAY = 5;
        private const int SAKURAKO_DAY = 6;
        private const int HIMAWARI_DAY = 7;
        private const int CHIDURU_DAY = 8;
        private const int RISE_DAY = 9;
        private const int NANA_DAY = 10;
        private const int NADESHIKO_DAY = 11;

        //表情差分読み込み
        private string[] pathHimaMouse;
        /// <summary>
        /// Each array holds the embedded resource names of one face part's variants. Its length
        /// sets how far the matching Change method cycles and which indices loadSerifFile accepts.
        /// MakeImagePath must fill these arrays before CreateImage or UpdateImage reads them.
        /// </summary>
        private string[] pathSakuMouse;
        private string[] pathHimaEye;
        private string[] pathSakuEye;
        private string[] pathHimaEyebrow;
        private string[] pathSakuEyebrow;
        private string[] pathHimaCheek;
        private string[] pathSakuCheek;
        private string[] pathHimaTere;
        private string[] pathSakuTere;
        private string[] pathAse;
        private string[] pathPunsuka;

        /// <summary>
        /// Weekday suffixes added to the date text, indexed by (int)DayOfWeek, which puts Sunday at
        /// 0.
        /// </summary>
        private string[] Youbi = new string[] { "(日)", "(月)", "(火)", "(水)", "(木)", "(金)", "(土)" };

        /// <summary>
        /// Episodes allowed today, as chosen by initRandomEpisodes; Timer_Tick empties and refills
        /// this list whenever the date changes.
        /// </summary>
        public List<Episode> randomEpisodes = new List<Episode>();
        /// <summary>
        /// Hourly episodes in archive entry order; CreatePeriodicWindow indexes this list by the
        /// current hour, so it needs an entry for every hour that can occur.
        /// </summary>
        private List<Episode> periodicEpisodes = new List<Episode>();

        /// <summary>
        /// nSerif is the position within the running episode; isSerifMode makes startEpisode and
        /// onDrop ignore new requests while an episode runs.
        /// </summary>
        public int nSerif;
        public bool isSerifMode;

        /// <summary>
        /// Actions of the episode being played or about to be played; every start path assigns this
        /// list before it calls startEpisode.
        /// </summary>
        public List<HmSkAction> episode;

        /// <summary>
        /// Dirty flags, each set together with the matching index field. UpdateImage reads and
        /// clears them, so only changed parts are decrypted and swapped.
        /// </summary>
        private bool isHimaMouseChanged;
        private bool isSakuMouseChanged;
        private bool isHimaEyebrowChanged;
        private bool isSakuEyebrowChanged;
        private bool isHimaEyeChanged;
        private bool isSakuEyeChanged;
        private bool isHimaCheekChanged;
        private bool isSakuCheekChanged;
        private bool isHimaTereChanged;
        private bool isSakuTereChanged;

        //
        //// タイマー関係
        //
        private DispatcherTimer Timer;
        /// <summary>
        /// Indices of the time and date TextBlocks in mainCanvas.Children, as returned by
        /// Children.Add in CreateClock.
        /// </summary>
        private int nTime = 0;
        private int nDate = 0;
        /// <summary>
        /// The date now shown. Its default value cannot equal today, so the first tick always
        /// writes the date and rebuilds randomEpisodes.
        /// </summary>
        private DateTime Date;

        //
        //// マウス関係
        ////
        private bool isSizeChanging;

        /// <summary>
        /// Set while the pointer is over the resize grip image; it decides whether a left press
        /// starts a resize or a window drag.
        /// </summary>
        private bool isWantSizeChange;

        /// <summary>
        /// Window geometry captured at the left press; MouseMove measures the drag against these
        /// values.
        /// </summary>
        private Point _startPoint;
        private double _startWidth;
        private double _startHeight;
        private double _startTop;
        private double _startLeft;


        //
        /// 画像サイズ調整
        //
        private double defCanvasHeight = 360;
        /// <summary>
        /// Unscaled design size of the canvas (400 by 360) and of the face layers. Every position
        /// and size is multiplied by ratio when drawn.
        /// </summary>
        public double defCanvasWidth = 400;
        private double defImageHeight = 360;
        private double defImageWidth = 335;
        private double defAseHeight = 50;
        private double defAseWidth = 50;
        private double defPunsukaHeight = 50;
        private double defPunsukaWidth = 50;
        /// <summary>
        /// Current scale relative to the design size, loaded from settings and saved on close;
        /// ResizeImage recomputes it from the canvas width.
        /// </summary>
        private double ratio = 1.0;

        //
        /// 時計位置尺度
        //
        private double defTimeTop = 300;
        /// <summary>
        /// Unscaled position and font size of the time and date text; ResizeImage multiplies each
        /// of them by ratio.
        /// </summary>
        private double defTimeLeft = 228;
        private double defDateTop = 280;
        private double defDateLeft = 230;
        private double defTimeFontSize = 36;
        private double defDateFontSize = 16;

        /// <summary>
        /// Unscaled centre points of the sweat and anger marks; CreateImage subtracts half the mark
        /// size from each to store the top-left corner in imgRect.
        /// </summary>
        private double defHimaAseX = 280;
        private double defHimaAseY = -10;
        private double defSakuAseX = 130;
        private double defSakuAseY = 10;
        private double defHimaPunsukaX = 280;
        private double defHimaPunsukaY = 40;
        private double defSakuPunsukaX = 130;
        private double defSakuPunsukaY = 60;
        /// <summary>
        /// Distance, in unscaled units, that a sweat mark slides down when it appears.
        /// </summary>
        private double defAseDy = 50;

        public double fontSerif = 16;

        //
        /// 表情パラメータ値保持
        //
        private int nHimaMouse;
        /// <summary>
        /// Current variant index of each face part, used as an index into the matching path array.
        /// Tere is only 0 or 1 and selects the overlay's visibility instead of an image.
        /// </summary>
        private int nSakuMouse;
        private int nHimaEye;
        private int nSakuEye;
        private int nHimaEyebrow;
        private int nSakuEyebrow;
        private int nHimaCheek;
        private int nSakuCheek;
        private int nHimaTere;
        private int nSakuTere;

        //
        /// 各画像サイズ・位置
        //
        private Rect[] imgRect = new Rect[20];          //全ての画像要素にサイズ・位置をつけておく
        /// <summary>
        /// Children indices of each image, as returned by mainCanvas.Children.Add. imgRect is
        /// indexed by the same number, so ResizeImage relies on image i in the canvas having its
        /// layout stored in imgRect[i].
        /// </summary>
        private int nImgBase;
        private int nImgHimaMouse;
        private int nImgSakuMouse;
        private int nImgHimaEye;
        private int nImgSakuEye;
        private int nImgHimaEyebrow;
        private int nImgSakuEyebrow;
        private int nImgHimaCheek;
        private int nImgSakuCheek;
        private int nImgHimaTere;
        private int nImgSakuTere;
        private int nImgClock;
        private int nImgTrack;
        private int nImgHimaAse;
        private int nImgSakuAse;
        private int nImgHimaPunsuka;
        private int nImgSakuPunsuka;

        /// <summary>
        /// Whether each mark is shown. The Show and Hide methods test these flags first, so
        /// repeated calls do nothing.
        /// </summary>
        private bool isHimaAse;
        private bool isSakuAse;
        private bool isHimaPunsuka;
        private bool isSakuPunsuka;

        //
        /// 時報
        //
        private int oldHour = DateTime.Now.Hour;
        private int oldDay;
        /// <summary>
        /// True during the small hours; setDefaultFace then uses eye variant 3 unless isNeglectTime
        /// is set.
        /// </summary>
        private bool isNight;

        /// <summary>
        /// isFaceChanged asks Timer_Tick to restore the default face once the seconds reach
        /// lastSerifSec.
        /// </summary>
        public bool isFaceChanged;
        public int lastSerifMin;
        public int lastSerifSec;

        //
        // ランダムセリフ
        //
        public int numRandomEpisodePerHour;
        /// <summary>
        /// iRandomEpisode is the next slot in timeRandomEpisode to fire. The table has room for 10
        /// slots, so numRandomEpisodePerHour must not exceed 10.
        /// </summary>
        private int iRandomEpisode;
        private int[] timeRandomEpisode = new int[10];
        private Random rnd = new System.Random();
        public bool isRandomEpisode = true;
        public bool isPeriodicEpisode = true;
        public bool shouldRebuildRandomEpisodes;

        //
        // 設定画面からのフラグ（時刻を無視するなど）
        //
        public bool isNeglectSeason;
        /// <summary>
        /// Options that widen episode selection: ignore the season window, treat weekday-only
        /// episodes as allowed on any day, and ignore hour windows.
        /// </summary>
        public bool isNeglectHoliday;
        public bool isNeglectTime;

        public MainWindow()
        {
            // The order matters. The image paths must exist before CreateImage decrypts them, and
            // CreateImage must run before CreateClock and before the handlers that index
            // mainCanvas.Children.
            InitializeComponent();
            // Starts the AutoUpdater.NET update check against a remote feed before the rest of the
            // window is set up.
            AutoUpdaterDotNET.AutoUpdater.Start("https://clock-updates.example/hmskclockwin.xml", true, 1, AutoUpdaterDotNET.AutoUpdater.RemindLaterFormat.Days);
            MakeImagePath();
            CreateImage();
            CreateClock();
            // Window-level handlers: Q quits, left press, move and release handle dragging and
            // grip resizing, and size changes are clamped and re-laid out.
            this.KeyDown += new KeyEventHandler(MainWindow_KeyDown);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(MainWindow_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(MainWindow_MouseLeftButtonUp);
            this.MouseMove += new MouseEventHandler(MainWindow_MouseMove);
            this.SizeChanged += new SizeChangedEventHandler(MainWindow_SizeChanged);

            // The timetable depends on numRandomEpisodePerHour, so the setting is read before the
            // timetable is built; the slot index starts at the first slot.
            numRandomEpisodePerHour = Properties.Settings.Default.numRandomEpisodePerHour;
            makeRandomEpisodeTimetable();
            iRandomEpisode = 0;

            oldHour = DateTime.Now.Hour;
            oldDay = DateTime.Now.Day;
            // At start-up hours 2 through 6 count as night; startEpisode evaluates this again with
            // its own range.
            if (oldHour > 1 && oldHour < 7)
            {
                isNight = true;
            }
            else
            {
                isNight = false;
            }

            // A one-second DispatcherTimer runs Timer_Tick on the UI thread, so the handler can
            // update controls directly.
            Timer = new DispatcherTimer(DispatcherPriority.Normal);
            Timer.Interval = new System.TimeSpan(0, 0, 1);
            Timer.Tick += new EventHandler(Timer_Tick);
            Timer.Start();

            // Restores position, scale and episode options. resizeWindow applies the saved ratio,
            // so it must come after ratio is read.
            this.Top = Properties.Settings.Default.PositionY;
            this.Left = Properties.Settings.Default.PositionX;
            ratio = Properties.Settings.Default.ratio;
            isRandomEpisode = Properties.Settings.Default.isRandomEpisode;
            isPeriodicEpisode = Properties.Settings.Default.isPeriodicEpisode;
            isNeglectTime = Properties.Settings.Default.isNeglectTime;
            isNeglectHoliday = Properties.Settings.Default.isNeglectHoliday;
            isNeglectSeason = Properties.Settings.Default.isNeglectSeason;
            resizeWindow();

            // Keeps the menu check box and the window's Topmost state in step with the saved
            // setting.
            if (Properties.Settings.Default.isTopMost == true)
            {
                isTopMost.IsChecked = true;
                this.Topmost = true;
            }
            else
            {
                isTopMost.IsChecked = false;
                this.Topmost = false;
            }

            // Writes every persisted option back when the window closes; Save stores them in the
            // user settings.
            this.Closing += (s, e) =>
                {
                    Properties.Settings.Default.PositionY = this.Top;
                    Properties.Settings.Default.PositionX = this.Left;
                    Properties.Settings.Default.ratio = ratio;
                    Properties.Settings.Default.isTopMost = this.Topmost;
                    Properties.Settings.Default.isPeriodicEpisode = isPeriodicEpisode;
                    Properties.Settings.Default.isRandomEpisode = isRandomEpisode;
                    Properties.Settings.Default.numRandomEpisodePerHour = numRandomEpisodePerHour;
                    Properties.Settings.Default.isNeglectTime = isNeglectTime;
                    Properties.Settings.Default.isNeglectHoliday = isNeglectHoliday;
                    Properties.Settings.Default.isNeglectSeason = isNeglectSeason;
                    Properties.Settings.Default.Save();
                };

            // setDefaultFace runs after isNeglectTime is loaded because it reads that flag; the
            // episode lists are then loaded from the embedded archives.
            setDefaultFace();
            initRandomEpisodes();
            initPeriodicEpisodes();

            //
            //// 特別なタイミング
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        // Queued at Loaded priority so it runs once the window is up. At most one
                        // special episode plays: the checks run in the order special, birthday,
                        // holiday, and they stop at the first that returns true.
                        if (checkSpecial1Episode(System.DateTime.Now) == false)
                        {
                            if (checkBirthdayEpisode(System.DateTime.Now) == false)
                            {
                                checkHolidayEpisode(System.DateTime.Now);
                            }
                        }
                    })
                , DispatcherPriority.Loaded);
        }


        /// <summary>
        /// Keeps the window between half and double the design size, then resizes the grid, the
        /// canvas and every element.
        /// </summary>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.Height / this.Width < 0)
            {
                this.Height = this.Width / defCanvasWidth * defCanvasHeight;
            }
            else
            {
                // Width is derived from height to keep the 400:360 shape; for example, a height of
                // 540 gives a width of 540 / 360 * 400 = 600.
                this.Width = this.Height / defCanvasHeight * defCanvasWidth;
            }

            // Clamps the scale: above 2.0 the window is fixed at 800 by 720, and below 0.5 at 200
            // by 180.
            if (this.Height / defCanvasHeight > 2)
            {
                this.Height = defCanvasHeight * 2.0;
                this.Width = defCanvasWidth * 2.0;
            }

            if (this.Height / defCanvasHeight < 0.5)
            {
                this.Height = defCanvasHeight * 0.5;
                this.Width = defCanvasWidth * 0.5;
            }

            mainGrid.Height = this.Height;
            mainGrid.Width = this.Width;
            mainCanvas.Height = this.Height;
            mainCanvas.Width = this.Width;
            mainCanvas.SetValue(Canvas.TopProperty, this.Height); 

            ResizeImage();
        }

        //
        /// ウィンドウをリサイズするために左クリック解除
        //
        private void MainWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isSizeChanging)
            {
                isSizeChanging = false;
            }
        }

        //
        /// ウィンドウをリサイズするためにドラッグ
        //
        private void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            // Only active after a press on the resize grip; otherwise the move is ignored.
            if (isSizeChanging)
            {
                Point position = e.GetPosition(this);

                // The drag offset is measured from the press point in window coordinates.
                double dx = position.X - _startPoint.X;
                double dy = position.Y - _startPoint.Y;

                if (dy / dx < 0)
                {
                    this.Width = _startWidth + dx;
                    this.Height = _startHeight + (dx / defCanvasWidth * defCanvasHeight);
                    this.Top = _startTop - dx;
                }
                else
                {
                    // Height follows the vertical drag and width is scaled from it to keep the
                    // shape. For example, dragging 36 down adds 36 to the height and 36 / 360 *
                    // 400 = 40 to the width.
                    this.Width = _startWidth + (dy / defCanvasHeight * defCanvasWidth);
                    this.Height = _startHeight + dy;
                    this.Top = _startTop - (dy / defCanvasHeight * defCanvasWidth);
                }

                // ratio is stored so the new scale is saved on close and passed to each dialogue
                // window.
                ratio = this.Width / defCanvasWidth;

                ResizeImage();

            }
        }

        //
        /// 時計
        //
        private void Timer_Tick(object sender, EventArgs e)
        {
            /// 時刻表示
            string strTimer = DateTime.Now.ToLongTimeString();
            // Pads a single-digit hour, so 9:05:03 becomes 09:05:03; this assumes the culture's
            // long time pattern writes no leading zero.
            if (DateTime.Now.Hour < 10)
            {
                strTimer = "0" + strTimer;
            }
            // nTime is the Children index that CreateClock saved; the cast fails if anything else
            // occupies that slot.
            TextBlock tb = (TextBlock)mainCanvas.Children[nTime];
            tb.Text = strTimer;

            /// 日付表示
            if (Date != DateTime.Now.Date)
            {
                // Runs on the first tick and once per calendar day. It writes the long date plus
                // the weekday suffix, then rebuilds today's random episodes.
                string strTimer2 = DateTime.Now.ToLongDateString();
                string youbi = Youbi[(int)DateTime.Now.DayOfWeek];
                strTimer2 += youbi;
                TextBlock tb2 = (TextBlock)mainCanvas.Children[nDate];
                tb2.Text = strTimer2;
                // Date is updated inside the block, so the block runs only once per day.
                Date = DateTime.Now.Date;

                // Empties the list from the back, so no removal shifts an index still to be
                // visited, before initRandomEpisodes appends today's set.
                for (int ii = randomEpisodes.Count - 1; ii >= 0; ii--)
                {
                    randomEpisodes.Remove(randomEpisodes[ii]);
                }
                initRandomEpisodes();
            }

            /// 時刻変更
            if (oldHour != DateTime.Now.Hour)     // 時が代わったら
            {
                // Each new hour gets a fresh random timetable and starts again at its first slot.
                makeRandomEpisodeTimetable();       // ランダムセリフの生成
                iRandomEpisode = 0;

                if (isPeriodicEpisode == true)
                {
                    // The hourly episode plays only if the hour change is seen during minute 0,
                    // which holds when ticks arrive every second; a change noticed later in the
                    // hour skips it.
                    if (DateTime.Now.Minute == 0)
                    {
                        CreatePeriodicWindow(DateTime.Now.Hour);   //　定期セリフの場合
                    }
                }
            }
            oldHour = DateTime.Now.Hour;

            // Skips slots whose minute has already passed. For example, after start-up at minute
            // 10 with slots 5, 27 and 45, the index moves from 0 to 1 and stops because 27 is
            // later than 10.
            if (iRandomEpisode < numRandomEpisodePerHour)
            {
                if (timeRandomEpisode[iRandomEpisode] < DateTime.Now.Minute)
                {
                    while (iRandomEpisode < numRandomEpisodePerHour)
                    {
                        iRandomEpisode++;
                        if (iRandomEpisode >= numRandomEpisodePerHour)
                        {
                            break;
                        }
                        if (timeRandomEpisode[iRandomEpisode] > DateTime.Now.Minute)
                        {
                            break;
                        }
                    }
                }
            }

            // フラグが立っていたら（ランダムセリフ）
            if (isRandomEpisode == true)
            {
                // Fires when the minute equals the current slot. The index advances first, so the
                // 60 ticks within that minute play it only once.
                if (iRandomEpisode < numRandomEpisodePerHour)
                {
                    if (DateTime.Now.Minute == timeRandomEpisode[iRandomEpisode])
                    {
                        iRandomEpisode++;
                        if (isRandomEpisode == true)
                        {
                            randomEpisode();
                        }
                    }
                }
            }

            //
            //// 表情を元に戻す
            if (isFaceChanged == true)
            {
                // lastSerifSec can exceed 59 when the end time runs into the next minute, so it is
                // brought back at second 0. For example, 65 becomes 5 and the face resets at
                // second 5.
                int sec = DateTime.Now.Second;
                if (sec == 0 && lastSerifSec >= 60)
                {
                    lastSerifSec -= 60;
                }
                if (sec >= lastSerifSec)
                {
                    setDefaultFace();
                    isFaceChanged = false;
                }
            }
        }

        //
        /// ウィンドウをリサイズするときのための左クリックかドラッグか
        //
        void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on the grip records the start geometry for MouseMove; any other left press
            // drags the window.
            if (isWantSizeChange)
            {
                isSizeChanging = true;
                _startPoint = e.GetPosition(this);
                _startWidth = this.Width;
                _startHeight = this.Height;
                _startTop = this.Top;
                _startLeft = this.Left;
            }
            else
            {
                // DragMove moves the window while the left button stays down, which is why it is
                // called only from this left-button press handler.
                DragMove();
            }
        }

        /// <summary>
        /// Applies ratio to the design size, so ratio 1.5 gives 600 by 540, then lays out every
        /// element for that scale.
        /// </summary>
        private void resizeWindow()
        {
            this.Height = defCanvasHeight * ratio;
            this.Width = defCanvasWidth * ratio;
            mainGrid.Height = this.Height;
            mainGrid.Width = this.Width;
            mainCanvas.Height = this.Height;
            mainCanvas.Width = this.Width;
            mainCanvas.SetValue(Canvas.TopProperty, this.Height); 
            ResizeImage();
        }

        /// <summary>
        /// Adds the time and date TextBlocks above the face layers at z-index 7 and records their
        /// Children indices. ResizeImage later replaces their initial placement.
        /// </summary>
        public void CreateClock()
        {
            TextBlock tb = new TextBlock();
            TextBlock tb2 = new TextBlock();

            string strTimer = DateTime.Now.ToLongTimeString();
            string strTimer2 = DateTime.Now.ToLongDateString();
            string youbi = Youbi[(int)DateTime.Now.DayOfWeek];
            strTimer2 += youbi;

            tb.FontFamily = new FontFamily("Meiryo UI");
            tb.FontSize = defTimeFontSize;
            tb.Text = strTimer;

            tb2.FontFamily = new FontFamily("Meiryo UI");
            tb2.FontSize = defDateFontSize;
            tb2.Text = strTimer2;

            // Needs CreateImage to have set nImgClock and its imgRect entry first.
            Canvas.SetTop(tb, imgRect[nImgClock].Top + 10);
            Canvas.SetLeft(tb, imgRect[nImgClock].Left + 8);
            Canvas.SetZIndex(tb, 7);


            Canvas.SetTop(tb2, imgRect[nImgClock].Top + 18);
            Canvas.SetLeft(tb2, imgRect[nImgClock].Left + 10);
            Canvas.SetZIndex(tb2, 7);

            nTime = mainCanvas.Children.Add(tb);
            nDate = mainCanvas.Children.Add(tb2);
        }

        /// <summary>
        /// Fills the path arrays with the embedded resource names of each face variant. It must run
        /// before CreateImage, and before loadSerifFile uses the array lengths.
        /// </summary>
        public void MakeImagePath()
        {
            pathHimaMouse = new string[6];
            pathSakuMouse = new string[6];
            pathHimaEye = new string[5];
            pathSakuEye = new string[6];
            pathHimaEyebrow = new string[5];
            pathSakuEyebrow = new string[6];
            pathHimaCheek = new string[1];
            pathSakuCheek = new string[1];
            pathHimaTere = new string[1];
            pathSakuTere = new string[1];
            pathAse = new string[1];
            pathPunsuka = new string[1];

            pathHimaMouse[0] = "hm1.hmskp";
            pathHimaMouse[1] = "hm2.hmskp";
            pathHimaMouse[2] = "hm3.hmskp";
            pathHimaMouse[3] = "hm4.hmskp";
            pathHimaMouse[4] = "hm5.hmskp";
            pathHimaMouse[5] = "hm6.hmskp";

            pathSakuMouse[0] = "sm1.hmskp";
            pathSakuMouse[1] = "sm2.hmskp";
            pathSakuMouse[2] = "sm3.hmskp";
            pathSakuMouse[3] = "sm4.hmskp";
            pathSakuMouse[4] = "sm5.hmskp";
            pathSakuMouse[5] = "sm6.hmskp";

            pathHimaEye[0] = "he1.hmskp";
            pathHimaEye[1] = "he2.hmskp";
            pathHimaEye[2] = "he3.hmskp";
            pathHimaEye[3] = "he4.hmskp";
            pathHimaEye[4] = "he5.hmskp";


            pathSakuEye[0] = "se1.hmskp";
            pathSakuEye[1] = "se2.hmskp";
            pathSakuEye[2] = "se3.hmskp";
            pathSakuEye[3] = "se4.hmskp";
            pathSakuEye[4] = "se5.hmskp";
            pathSakuEye[5] = "se6.hmskp";

            pathHimaEyebrow[0] = "hb1.hmskp";
            pathHimaEyebrow[1] = "hb2.hmskp";
            pathHimaEyebrow[2] = "hb3.hmskp";
            pathHimaEyebrow[3] = "hb4.hmskp";
            pathHimaEyebrow[4] = "hb5.hmskp";

            pathSakuEyebrow[0] = "sb1.hmskp";
            pathSakuEyebrow[1] = "sb2.hmskp";
            pathSakuEyebrow[2] = "sb3.hmskp";
            pathSakuEyebrow[3] = "sb4.hmskp";
            pathSakuEyebrow[4] = "sb5.hmskp";
            pathSakuEyebrow[5] = "sb6.hmskp";

            pathHimaCheek[0] = "hc.hmskp";
            pathSakuCheek[0] = "sc.hmskp";

            pathHimaTere[0] = "ht.hmskp";
            pathSakuTere[0] = "st.hmskp";

            pathAse[0] = "ase.hmskp";
            pathPunsuka[0] = "punsuka.hmskp";
        }

        /// <summary>
        /// Advances the Hima eye variant and wraps after the last of its 5 images, so 4 becomes 0.
        /// Only that part is flagged, so UpdateImage redraws only it.
        /// </summary>
        public void ChangeHimaEye()
        {
            nHimaEye++;
            if (nHimaEye >= 5)
            {
                nHimaEye = 0;
            }
            isHimaEyeChanged = true;
            UpdateImage();
        }

        /// <summary>
        /// Same cycle over the 6 Saku eye images.
        /// </summary>
        public void ChangeSakuEye()
        {
            nSakuEye++;
            if (nSakuEye >= 6)
            {
                nSakuEye = 0;
            }
            isSakuEyeChanged = true;
            UpdateImage();
        }

        public void ChangeHimaEyebrow()
        {
            // Eyebrow cycles wrap at each array's length: 5 for Hima, 6 for Saku.
            nHimaEyebrow++;
            if (nHimaEyebrow >= 5)
            {
                nHimaEyebrow = 0;
            }
            isHimaEyebrowChanged = true;
            UpdateImage();
        }

        public void ChangeSakuEyebrow()
        {
            nSakuEyebrow++;
            if (nSakuEyebrow >= 6)
            {
                nSakuEyebrow = 0;
            }
            isSakuEyebrowChanged = true;
            UpdateImage();
        }


        //
        //// 口
        ////
        public void ChangeHimaMouse()
        {
            // Both mouth cycles wrap after 6 images, matching the mouth path arrays.
            nHimaMouse++;
            if (nHimaMouse >= 6)
            {
                nHimaMouse = 0;
            }
            isHimaMouseChanged = true;
            UpdateImage();
        }

        public void ChangeSakuMouse()
        {
            nSakuMouse++;
            if (nSakuMouse >= 6)
            {
                nSakuMouse = 0;
            }
            isSakuMouseChanged = true;
            UpdateImage();
        }


        public void ChangeHimaTere()
        {
            // Tere toggles between 0 and 1; UpdateImage turns this into hiding or showing the
            // overlay.
            nHimaTere++;
            if (nHimaTere > 1)
            {
                nHimaTere = 0;
            }
            isHimaTereChanged = true;
            UpdateImage();
        }

        public void ChangeSakuTere()
        {
            nSakuTere++;
            if (nSakuTere > 1)
            {
                nSakuTere = 0;
            }
            isSakuTereChanged = true;
            UpdateImage();
        }

        public void ChangeHimaPunsuka()
        {

            // The Change methods for marks toggle: they hide a shown mark and show a hidden one.
            if (isHimaPunsuka == true)
            {
                HideHimaPunsuka();
            }
            else
            {
                ShowHimaPunsuka();
            }
        }

        public void ChangeSakuPunsuka()
        {
            if (isSakuPunsuka == true)
            {
                HideSakuPunsuka();
            }
            else
            {
                ShowSakuPunsuka();
            }
        }

        public void ChangeHimaAse()
        {
            if (isHimaAse == true)
            {
                HideHimaAse();
            }
            else
            {
                ShowHimaAse();
            }
        }

        public void ChangeSakuAse()
        {
            if (isSakuAse == true)
            {
                HideSakuAse();
            }
            else
            {
                ShowSakuAse();
            }
        }

        private void ShowHimaPunsuka()
        {
            // Shows Hima's anger mark with a pulsing storyboard. The flag is set at once, so a
            // second call during the pulse returns early.
            if (isHimaPunsuka == true) return;
            Image img = (Image)mainCanvas.Children[nImgHimaPunsuka];

            Storyboard storyboard = new Storyboard();
            isHimaPunsuka = true;
            img.Visibility = System.Windows.Visibility.Visible;

            img.RenderTransformOrigin = new Point(0.5, 0.5);

            // Grows the mark to 1.5 times its size and moves its top and left back by a quarter of
            // that size, so it swells about its centre. For example, a 50 by 50 mark becomes 75 by
            // 75 with its top 12.5 higher.
            DoubleAnimation animation1 = new DoubleAnimation(img.Height * 1.5, TimeSpan.FromSeconds(0.4));
            // Each animation lasts 0.4 s, reverses and repeats 3 times, so one pulse takes 0.8 s
            // and the whole effect 2.4 s.
            animation1.RepeatBehavior = new RepeatBehavior(3);
            animation1.AutoReverse = true;
            Storyboard.SetTargetProperty(animation1, new PropertyPath(Image.HeightProperty));
            storyboard.Children.Add(animation1);

            DoubleAnimation animation2 = new DoubleAnimation(img.Width * 1.5, TimeSpan.FromSeconds(0.4));
            animation2.RepeatBehavior = new RepeatBehavior(3);
            animation2.AutoReverse = true;
            Storyboard.SetTargetProperty(animation2, new PropertyPath(Image.WidthProperty));
            storyboard.Children.Add(animation2);

            DoubleAnimation animation3 = new DoubleAnimation(Canvas.GetTop(img) - img.Height * 0.25, TimeSpan.FromSeconds(0.4));
            animation3.RepeatBehavior = new RepeatBehavior(3);
            animation3.AutoReverse = true;
            Storyboard.SetTargetProperty(animation3, new PropertyPath(Canvas.TopProperty));
            storyboard.Children.Add(animation3);

            DoubleAnimation animation4 = new DoubleAnimation(Canvas.GetLeft(img) - img.Width * 0.25, TimeSpan.FromSeconds(0.4));
            animation4.RepeatBehavior = new RepeatBehavior(3);
            animation4.AutoReverse = true;
            Storyboard.SetTargetProperty(animation4, new PropertyPath(Canvas.LeftProperty));
            storyboard.Children.Add(animation4);

            // FillBehavior.Stop drops the animated values at the end, so size and position fall
            // back to those ResizeImage set.
            storyboard.FillBehavior = FillBehavior.Stop;

            img.BeginStoryboard(storyboard);

            img.RenderTransformOrigin = new Point(0.0, 0.0);

        }

        private void ShowSakuPunsuka()
        {
            // Same pulse for Saku's anger mark.
            if (isSakuPunsuka == true) return;
            Image img = (Image)mainCanvas.Children[nImgSakuPunsuka];

            Storyboard storyboard = new Storyboard();
            isSakuPunsuka = true;
            img.Visibility = System.Windows.Visibility.Visible;
            img.RenderTransformOrigin = new Point(0.5, 0.5);

            DoubleAnimation animation1 = new DoubleAnimation(img.Height * 1.5, TimeSpan.FromSeconds(0.4));
            animation1.RepeatBehavior = new RepeatBehavior(3);
            animation1.AutoReverse = true;
            Storyboard.SetTargetProperty(animation1, new PropertyPath(Image.HeightProperty));
            storyboard.Children.Add(animation1);

            DoubleAnimation animation2 = new DoubleAnimation(img.Width * 1.5, TimeSpan.FromSeconds(0.4));
            animation2.RepeatBehavior = new RepeatBehavior(3);
            animation2.AutoReverse = true;
            Storyboard.SetTargetProperty(animation2, new PropertyPath(Image.WidthProperty));
            storyboard.Children.Add(animation2);

            DoubleAnimation animation3 = new DoubleAnimation(Canvas.GetTop(img) - img.Height * 0.25, TimeSpan.FromSeconds(0.4));
            animation3.RepeatBehavior = new RepeatBehavior(3);
            animation3.AutoReverse = true;
            Storyboard.SetTargetProperty(animation3, new PropertyPath(Canvas.TopProperty));
            storyboard.Children.Add(animation3);

            DoubleAnimation animation4 = new DoubleAnimation(Canvas.GetLeft(img) - img.Width * 0.25, TimeSpan.FromSeconds(0.4));
            animation4.RepeatBehavior = new RepeatBehavior(3);
            animation4.AutoReverse = true;
            Storyboard.SetTargetProperty(animation4, new PropertyPath(Canvas.LeftProperty));
            storyboard.Children.Add(animation4);
            storyboard.FillBehavior = FillBehavior.Stop;
            img.BeginStoryboard(storyboard);
            img.RenderTransformOrigin = new Point(0.0, 0.0);
        }


        private void HideHimaPunsuka()
        {
            // Fades the mark out over one second. The flag is cleared at once, so a later show is
            // not blocked by the fade.
            if (isHimaPunsuka == false)
                return;
            Image img = (Image)mainCanvas.Children[nImgHimaPunsuka];

            isHimaPunsuka = false;
            img.Visibility = System.Windows.Visibility.Visible;

            DoubleAnimation animation1 = new DoubleAnimation(0.0, TimeSpan.FromSeconds(1.0));
            animation1.Completed += OnHideHimaPunsukaCompleted;
            // Compose hands off from any running opacity animation instead of cutting it off.
            img.BeginAnimation(MediaElement.OpacityProperty, animation1, HandoffBehavior.Compose);
        }

        private void OnHideHimaPunsukaCompleted(object sender, EventArgs e)
        {
            // After the fade the animation is removed, the image is hidden and opacity is set back
            // to 1, so the next show starts fully opaque.
            Image img = (Image)mainCanvas.Children[nImgHimaPunsuka];
            img.BeginAnimation(MediaElement.OpacityProperty, null);
            img.Visibility = System.Windows.Visibility.Hidden;
            img.Opacity = 1.0;
        }

        private void HideSakuPunsuka()
        {
            // Same fade-out for Saku's anger mark.
            if (isSakuPunsuka == false)
                return;
            Image img = (Image)mainCanvas.Children[nImgSakuPunsuka];

            isSakuPunsuka = false;
            img.Visibility = System.Windows.Visibility.Visible;

            DoubleAnimation animation1 = new DoubleAnimation(0.0, TimeSpan.FromSeconds(1.0));

            animation1.Completed += new System.EventHandler(OnHideSakuPunsukaCompleted);

            img.BeginAnimation(MediaElement.OpacityProperty, animation1, HandoffBehavior.Compose);
        }

        private void OnHideSakuPunsukaCompleted(object sender, EventArgs e)
        {
            Image img = (Image)mainCanvas.Children[nImgSakuPunsuka];
            img.BeginAnimation(MediaElement.OpacityProperty, null);
            img.Visibility = System.Windows.Visibility.Hidden;
            img.Opacity = 1.0;
        }

        private void ShowHimaAse()
        {
            // Places the sweat mark at its scaled start position, then slides it down by defAseDy
            // times ratio over 0.8 s. At ratio 1 it moves from -35 to 15.
            if (isHimaAse == true) return;
            Image img = (Image)mainCanvas.Children[nImgHimaAse];
            Canvas.SetTop(img, imgRect[nImgHimaAse].Top * ratio);
            isHimaAse = true;
            img.Visibility = System.Windows.Visibility.Visible;

            DoubleAnimation animation3 = new DoubleAnimation(Canvas.GetTop(img) + defAseDy * ratio, TimeSpan.FromSeconds(0.8));

            animation3.Completed += new System.EventHandler(OnShowHimaAseCompleted);

            img.BeginAnimation(Canvas.TopProperty, animation3, HandoffBehavior.Compose);
        }

        private void OnShowHimaAseCompleted(object sender, EventArgs e)
        {
            Image img = (Image)mainCanvas.Children[nImgHimaAse];

            // Removing the animation would snap the mark back to its start, so the end position is
            // written as the new base value.
            img.BeginAnimation(Canvas.TopProperty, null);
            Canvas.SetTop(img, Canvas.GetTop(img) + defAseDy * ratio);
        }

        private void HideHimaAse()
        {
            // Fades Hima's sweat mark out over one second; the completion handler then hides it
            // and restores its opacity.
            if (isHimaAse == false)
                return;
            Image img = (Image)mainCanvas.Children[nImgHimaAse];

            isHimaAse = false;
            img.Visibility = System.Windows.Visibility.Visible;

            DoubleAnimation animation1 = new DoubleAnimation(0.0, TimeSpan.FromSeconds(1.0));


            animation1.Completed += new System.EventHandler(OnHideHimaAseCompleted);

            img.BeginAnimation(MediaElement.OpacityProperty, animation1, HandoffBehavior.Compose);
        }

        private void OnHideHimaAseCompleted(object sender, EventArgs e)
        {
            Image img = (Image)mainCanvas.Children[nImgHimaAse];

            img.BeginAnimation(MediaElement.OpacityProperty, null);
            img.Visibility = System.Windows.Visibility.Hidden;
            img.Opacity = 1.0;
        }




        private void ShowSakuAse()
        {
            // Same slide-in for Saku's sweat mark, starting from its own scaled imgRect top.
            if (isSakuAse == true) return;
            Image img = (Image)mainCanvas.Children[nImgSakuAse];
            Canvas.SetTop(img, imgRect[nImgSakuAse].Top * ratio);
            isSakuAse = true;
            img.Visibility = System.Windows.Visibility.Visible;

            DoubleAnimation animation3 = new DoubleAnimation(Canvas.GetTop(img) + defAseDy * ratio, TimeSpan.FromSeconds(0.8));

            animation3.Completed += new System.EventHandler(OnShowSakuAseCompleted);

            img.BeginAnimation(Canvas.TopProperty, animation3, HandoffBehavior.Compose);
        }

        private void OnShowSakuAseCompleted(object sender, EventArgs e)
        {
            Image img = (Image)mainCanvas.Children[nImgSakuAse];
            // Keeps the mark at the end of its slide after the animation is removed.
            img.BeginAnimation(Canvas.TopProperty, null);
            Canvas.SetTop(img, Canvas.GetTop(img) + defAseDy * ratio);
        }

        private void HideSakuAse()
        {
            // Same one-second fade-out for Saku's sweat mark.
            if (isSakuAse == false)
                return;
            Image img = (Image)mainCanvas.Children[nImgSakuAse];

            isSakuAse = false;
            img.Visibility = System.Windows.Visibility.Visible;

            DoubleAnimation animation1 = new DoubleAnimation(0.0, TimeSpan.FromSeconds(1.0));

            animation1.Completed += new System.EventHandler(OnHideSakuAseCompleted);
            img.BeginAnimation(MediaElement.OpacityProperty, animation1, HandoffBehavior.Compose);
        }

        private void OnHideSakuAseCompleted(object sender, EventArgs e)
        {
            Image img = (Image)mainCanvas.Children[nImgSakuAse];
            img.BeginAnimation(MediaElement.OpacityProperty, null);
            img.Visibility = System.Windows.Visibility.Hidden;
            img.Opacity = 1.0;
        }

        //
        /// イメージ作成
        //
        public void CreateImage()
        {
            // Builds the 17 image layers from decrypted resources with every part at variant 0.
            // Each layer's design rectangle goes into imgRect under its Children index, and the
            // marks and Tere overlays start hidden.
            nHimaMouse = 0;
            nSakuMouse = 0;
            nHimaEye = 0;
            nSakuEye = 0;
            nHimaEyebrow = 0;
            nSakuEyebrow = 0;
            nHimaTere = 0;
            nSakuTere = 0;

            Image img = new Image();
            Image img2 = new Image();
            Image img3 = new Image();
            Image img4 = new Image();
            Image img5 = new Image();
            Image img6 = new Image();
            Image img7 = new Image();
            Image img8 = new Image();
            Image img9 = new Image();
            Image img10 = new Image();
            Image img11 = new Image();
            Image img12 = new Image();
            Image img13 = new Image();
            Image img14 = new Image();
            Image img15 = new Image();
            Image img16 = new Image();
            Image img17 = new Image();

            //// 元になる画像
            BitmapImage biBase = HmskpResourceToImage("skhmbase.hmskp");
            BitmapImage biTrack = HmskpResourceToImage("track.hmskp");

            //// マウス
            BitmapImage biHimaMouse = HmskpResourceToImage(pathHimaMouse[nHimaMouse]);
            BitmapImage biSakuMouse = HmskpResourceToImage(pathSakuMouse[nSakuMouse]);

            //// 眉毛
            BitmapImage biHimaEyebrow = HmskpResourceToImage(pathHimaEyebrow[nHimaEyebrow]);
            BitmapImage biSakuEyebrow = HmskpResourceToImage(pathSakuEyebrow[nSakuEyebrow]);

            //// 目
            BitmapImage biHimaEye = HmskpResourceToImage(pathHimaEye[nHimaEye]);
            BitmapImage biSakuEye = HmskpResourceToImage(pathSakuEye[nSakuEye]);

            //// ほっぺ
            BitmapImage biHimaCheek = HmskpResourceToImage(pathHimaCheek[nHimaCheek]);
            BitmapImage biSakuCheek = HmskpResourceToImage(pathSakuCheek[nSakuCheek]);

            //// 時計
            BitmapImage biClock = HmskpResourceToImage("clock3.hmskp");

            //// 汗
            BitmapImage biAse = HmskpResourceToImage(pathAse[0]);

            //// ぷんすか
            BitmapImage biPunsuka = HmskpResourceToImage(pathPunsuka[0]);

            img.Source = biBase;
            img9.Source = biTrack;

            //// マウス
            img2.Source = biHimaMouse;
            img3.Source = biSakuMouse;

            /// 目
            img11.Source = biHimaEye;
            img12.Source = biSakuEye;

            //// 眉毛
            img4.Source = biHimaEyebrow;
            img5.Source = biSakuEyebrow;

            //// ほっぺ
            img6.Source = biHimaCheek;
            img7.Source = biSakuCheek;

            //// 時計
            img8.Source = biClock;

            //// 汗
            img14.Source = biAse;
            // Both sweat marks share one decrypted bitmap, and both anger marks share another.
            img15.Source = biAse;

            //// ぷんすか
            img10.Source = biPunsuka;
            img13.Source = biPunsuka;

            // These heights hold only until ResizeImage sets every image to its imgRect size times
            // ratio.
            img.Height = mainCanvas.Height;
            img2.Height = mainCanvas.Height;
            img3.Height = mainCanvas.Height;
            img7.Height = mainCanvas.Height;
            img6.Height = mainCanvas.Height;
            img4.Height = mainCanvas.Height;
            img5.Height = mainCanvas.Height;
            img11.Height = mainCanvas.Height;
            img12.Height = mainCanvas.Height;

            img8.Width = 180;                     //大きさ調整
            img8.Height = 80;

            img9.Width = 20;
            img9.Height = 20;

            img15.Width = defAseWidth;                     //大きさ調整
            img15.Height = defAseHeight;
            img14.Width = defAseWidth;                     //大きさ調整
            img14.Height = defAseHeight;

            img13.Width = defPunsukaWidth;                     //大きさ調整
            img13.Height = defPunsukaHeight;
            img10.Width = defPunsukaWidth;                     //大きさ調整
            img10.Height = defPunsukaHeight;

            Canvas.SetLeft(img, 0);
            Canvas.SetTop(img, 0);

            // Z-indexes stack the layers: base 0, Saku mouth and eyebrow 1, Hima eyebrow 2, eyes
            // 3, cheeks 4, Tere overlays 5, sweat 6, anger marks and clock text 7, grip 10, Hima
            // mouth 30.
            Canvas.SetZIndex(img, 0);

            Canvas.SetLeft(img9, 380);
            Canvas.SetTop(img9, 260);

            Canvas.SetTop(img2, 0);
            Canvas.SetZIndex(img2, 30);

            Canvas.SetTop(img3, 0);
            Canvas.SetZIndex(img3, 1);

            Canvas.SetTop(img4, 0);
            Canvas.SetZIndex(img4, 2);

            Canvas.SetTop(img5, 0);
            Canvas.SetZIndex(img5, 1);

            Canvas.SetTop(img6, 0);
            Canvas.SetZIndex(img6, 4);

            Canvas.SetTop(img7, 0);
            Canvas.SetZIndex(img7, 4);

            Canvas.SetTop(img11, 0);
            Canvas.SetZIndex(img11, 3);

            Canvas.SetTop(img12, 0);
            Canvas.SetZIndex(img12, 3);

            Canvas.SetZIndex(img9, 10);

            //// 汗1
            Canvas.SetTop(img15, defHimaAseX - defAseWidth / 2);
            Canvas.SetLeft(img15, defHimaAseY - defAseHeight / 2);

            //// 汗2
            Canvas.SetTop(img14, defSakuAseX - defAseWidth / 2);
            Canvas.SetLeft(img14, defSakuAseY - defAseHeight / 2);

            //// ぷんすか
            Canvas.SetTop(img13, defHimaPunsukaX - defPunsukaWidth / 2);
            Canvas.SetLeft(img13, defHimaPunsukaY - defPunsukaHeight / 2);
            Canvas.SetTop(img10, defSakuPunsukaX - defPunsukaWidth / 2);
            Canvas.SetLeft(img10, defSakuPunsukaY - defPunsukaHeight / 2);

            Canvas.SetZIndex(img15, 6);
            Canvas.SetZIndex(img14, 6);
            Canvas.SetZIndex(img13, 7);
            Canvas.SetZIndex(img10, 7);


            //// レイヤーにまとめて位置・サイズもメモる
            nImgBase = mainCanvas.Children.Add(img);
            imgRect[nImgBase].X = 0.0;
            imgRect[nImgBase].Y = 0.0;
            imgRect[nImgBase].Width = defImageWidth;
            imgRect[nImgBase].Height = defImageHeight;

            nImgHimaMouse = mainCanvas.Children.Add(img2);
            imgRect[nImgHimaMouse].X = 0.0;
            imgRect[nImgHimaMouse].Y = 0.0;
            imgRect[nImgHimaMouse].Width = defImageWidth;
            imgRect[nImgHimaMouse].Height = defImageHeight;

            nImgSakuMouse = mainCanvas.Children.Add(img3);
            imgRect[nImgSakuMouse].X = 0.0;
            imgRect[nImgSakuMouse].Y = 0.0;
            imgRect[nImgSakuMouse].Width = defImageWidth;
            imgRect[nImgSakuMouse].Height = defImageHeight;

            nImgHimaEye = mainCanvas.Children.Add(img11);
            imgRect[nImgHimaEye].X = 0.0;
            imgRect[nImgHimaEye].Y = 0.0;
            imgRect[nImgHimaEye].Width = defImageWidth;
            imgRect[nImgHimaEye].Height = defImageHeight;

            nImgSakuEye = mainCanvas.Children.Add(img12);
            imgRect[nImgSakuEye].X = 0.0;
            imgRect[nImgSakuEye].Y = 0.0;
            imgRect[nImgSakuEye].Width = defImageWidth;
            imgRect[nImgSakuEye].Height = defImageHeight;

            nImgHimaEyebrow = mainCanvas.Children.Add(img4);
            imgRect[nImgHimaEyebrow].X = 0.0;
            imgRect[nImgHimaEyebrow].Y = 0.0;
            imgRect[nImgHimaEyebrow].Width = defImageWidth;
            imgRect[nImgHimaEyebrow].Height = defImageHeight;

            nImgSakuEyebrow = mainCanvas.Children.Add(img5);
            imgRect[nImgSakuEyebrow].X = 0.0;
            imgRect[nImgSakuEyebrow].Y = 0.0;
            imgRect[nImgSakuEyebrow].Width = defImageWidth;
            imgRect[nImgSakuEyebrow].Height = defImageHeight;

            nImgHimaCheek = mainCanvas.Children.Add(img6);
            imgRect[nImgHimaCheek].X = 0.0;
            imgRect[nImgHimaCheek].Y = 0.0;
            imgRect[nImgHimaCheek].Width = defImageWidth;
            imgRect[nImgHimaCheek].Height = defImageHeight;

            nImgSakuCheek = mainCanvas.Children.Add(img7);
            imgRect[nImgSakuCheek].X = 0.0;
            imgRect[nImgSakuCheek].Y = 0.0;
            imgRect[nImgSakuCheek].Width = defImageWidth;
            imgRect[nImgSakuCheek].Height = defImageHeight;

            // Mark rectangles turn centre points into top-left corners. For example, Hima's sweat
            // centre (280, -10) with a 50 by 50 mark gives X 255 and Y -35.
            nImgHimaAse = mainCanvas.Children.Add(img15);
            imgRect[nImgHimaAse].X = defHimaAseX - defAseWidth / 2;
            imgRect[nImgHimaAse].Y = defHimaAseY - defAseHeight / 2;
            imgRect[nImgHimaAse].Width = defAseWidth;
            imgRect[nImgHimaAse].Height = defAseHeight;

            nImgSakuAse = mainCanvas.Children.Add(img14);
            imgRect[nImgSakuAse].X = defSakuAseX - defAseWidth / 2;
            imgRect[nImgSakuAse].Y = defSakuAseY - defAseHeight / 2;
            imgRect[nImgSakuAse].Width = defAseWidth;
            imgRect[nImgSakuAse].Height = defAseHeight;

            nImgHimaPunsuka = mainCanvas.Children.Add(img13);
            imgRect[nImgHimaPunsuka].X = defHimaPunsukaX - defPunsukaWidth / 2;
            imgRect[nImgHimaPunsuka].Y = defHimaPunsukaY - defPunsukaHeight / 2;
            imgRect[nImgHimaPunsuka].Width = defPunsukaWidth;
            imgRect[nImgHimaPunsuka].Height = defPunsukaHeight;

            nImgSakuPunsuka = mainCanvas.Children.Add(img10);
            imgRect[nImgSakuPunsuka].X = defSakuPunsukaX - defPunsukaWidth / 2;
            imgRect[nImgSakuPunsuka].Y = defSakuPunsukaY - defPunsukaHeight / 2;
            imgRect[nImgSakuPunsuka].Width = defPunsukaWidth;
            imgRect[nImgSakuPunsuka].Height = defPunsukaHeight;


            // The marks start hidden, matching their flags, which start false.
            Image thisImg = (Image)mainCanvas.Children[nImgHimaAse];
            thisImg.Visibility = System.Windows.Visibility.Hidden;
            thisImg = (Image)mainCanvas.Children[nImgSakuAse];
            thisImg.Visibility = System.Windows.Visibility.Hidden;
            thisImg = (Image)mainCanvas.Children[nImgHimaPunsuka];
            thisImg.Visibility = System.Windows.Visibility.Hidden;
            thisImg = (Image)mainCanvas.Children[nImgSakuPunsuka];
            thisImg.Visibility = System.Windows.Visibility.Hidden;

            Canvas.SetLeft(img8, 220.0);
            Canvas.SetTop(img8, 270.0);

            BitmapImage biTere1 = HmskpResourceToImage(pathHimaTere[0]);
            img16.Source = biTere1;

            img16.Height = mainCanvas.Height;


            Canvas.SetTop(img16, 0);
            Canvas.SetZIndex(img16, 5);

            nImgHimaTere = mainCanvas.Children.Add(img16);
            imgRect[nImgHimaTere].X = 0.0;
            imgRect[nImgHimaTere].Y = 0.0;
            imgRect[nImgHimaTere].Width = defImageWidth;
            imgRect[nImgHimaTere].Height = defImageHeight;

            // nHimaTere was just set to 0, so the overlay starts hidden; UpdateImage shows it when
            // the index becomes 1.
            if (nHimaTere == 0)
            {
                mainCanvas.Children[nImgHimaTere].Visibility = System.Windows.Visibility.Hidden;
            }

            BitmapImage biTere2 = HmskpResourceToImage(pathSakuTere[0]);
            img17.Source = biTere2;
            img17.Height = mainCanvas.Height;

            Canvas.SetTop(img17, 0);
            Canvas.SetZIndex(img17, 5);
            nImgSakuTere = mainCanvas.Children.Add(img17);
            imgRect[nImgSakuTere].X = 0.0;
            imgRect[nImgSakuTere].Y = 0.0;
            imgRect[nImgSakuTere].Width = defImageWidth;
            imgRect[nImgSakuTere].Height = defImageHeight;

            if (nSakuTere == 0)
            {
                mainCanvas.Children[nImgSakuTere].Visibility = System.Windows.Visibility.Hidden;
            }

            // The clock face is added after the face layers. Its rectangle sits in the lower right
            // of the 400 by 360 design, behind the time text at z-index 7.
            nImgClock = mainCanvas.Children.Add(img8);
            imgRect[nImgClock].X = 220.0;
            imgRect[nImgClock].Y = 270.0;
            imgRect[nImgClock].Width = 180;
            imgRect[nImgClock].Height = 80;

            nImgTrack = mainCanvas.Children.Add(img9);
            imgRect[nImgTrack].X = 380.0;
            imgRect[nImgTrack].Y = 260.0;
            imgRect[nImgTrack].Width = 20;
            imgRect[nImgTrack].Height = 20;
            // The grip is a 20 by 20 area at the right edge. At opacity 0.01 it is nearly
            // invisible but still gets mouse enter and leave, which toggle isWantSizeChange.
            img9.Opacity = 0.01;
            img9.MouseEnter += (s, e) => { isWantSizeChange = true; };     // つまみの上ではリサイズ
            img9.MouseLeave += (s, e) => { isWantSizeChange = false; };

        }

        private BitmapImage HmskpToImage(string filepath)
        {
            // Decrypts an image file stored beside the executable. The file holds a 16-byte IV
            // followed by AES-256-CBC ciphertext with PKCS7 padding.
            AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider();
            aesProvider.BlockSize = 128;
            aesProvider.KeySize = 256;
            aesProvider.Mode = CipherMode.CBC;
            aesProvider.Padding = PaddingMode.PKCS7;
            // The 32 key bytes are computed from a fixed formula of the byte index, so both
            // loaders derive the same key each time.
            byte[] Key = new byte[32];              // 32 byte(256bit)の鍵を生成
            for (int ii = 0; ii < 32; ii++)
            {
                double y = ii;
                Key[ii] = (byte)((Math.Sin(y - 50.0) + Math.Cos(-y * y * y) - Math.Cos(-y - 10.0) + Math.Sin(y * y - 7.0) + 2.5) / 6.0 * 255.0);
            }
            aesProvider.Key = Key;
            byte[] iv = new byte[16];                // 16 byte(128bit)のIVを準備

            // The first command-line argument is the executable's path, so the file is looked up
            // in that folder.
            string fileDir = System.Environment.GetCommandLineArgs()[0];
            string strPrjDir = System.IO.Path.GetDirectoryName(fileDir);
            filepath = strPrjDir + "\\" + filepath;

            FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);
            // Everything after the IV is ciphertext; a file shorter than 16 bytes gives a negative
            // array size and throws.
            byte[] image = new byte[fs.Length - 16];

            fs.Read(iv, 0, 16);     // ivを先頭から16byte読み出し

            fs.Read(image, 0, image.Length);            // 残りを画像データに読み出し

            fs.Close();

            aesProvider.IV=iv; 

            // TransformFinalBlock decrypts the whole buffer and strips the padding; a wrong key or
            // a damaged file makes it throw CryptographicException.
            using (ICryptoTransform decryptor = aesProvider.CreateDecryptor())
            {
                // AES復号化
                byte[] decrypted = decryptor.TransformFinalBlock(image, 0, image.Length);

                using (MemoryStream mStream = new MemoryStream(decrypted)) // MemoryStreamを作る
                {
                    BitmapImage bi1 = new BitmapImage();
                    bi1.BeginInit();
                    // OnLoad decodes the image during EndInit, which lets the stream be closed
                    // before the bitmap is used.
                    bi1.CacheOption = BitmapCacheOption.OnLoad;
                    bi1.StreamSource = mStream;
                    bi1.EndInit();
                    mStream.Close();
                    return bi1;
                }
            }
        }

        private BitmapImage HmskpResourceToImage(string filepath)
        {
            // Same decryption for images embedded as resources named HmSkClock.image plus the file
            // name. Every face part, mark and clock image loads through here, once at start-up and
            // again on each part change.
            AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider();
            aesProvider.BlockSize = 128;
            aesProvider.KeySize = 256;
            aesProvider.Mode = CipherMode.CBC;
            aesProvider.Padding = PaddingMode.PKCS7;
            byte[] Key = new byte[32];              // 32 byte(256bit)の鍵を生成
            for (int ii = 0; ii < 32; ii++)
            {
                double y = ii;
                Key[ii] = (byte)((Math.Sin(y - 50.0) + Math.Cos(-y * y * y) - Math.Cos(-y - 10.0) + Math.Sin(y * y - 7.0) + 2.5) / 6.0 * 255.0);
            }
            aesProvider.Key = Key;
            byte[] iv = new byte[16];                // 16 byte(128bit)のIVを準備
            Assembly assembly = Assembly.GetExecutingAssembly();

            // A missing resource name gives a null stream, and the Length access then throws
            // NullReferenceException.
            using (Stream stream = assembly.GetManifestResourceStream("HmSkClock.image." + filepath))
            {
                // As in the file loader, the first 16 bytes are the IV and the rest is ciphertext.
                byte[] image = new byte[stream.Length - 16];

                stream.Read(iv, 0, 16);     // ivを先頭から16byte読み出し

                stream.Read(image, 0, image.Length);            // 残りを画像データに読み出し

                stream.Close();

                aesProvider.IV = iv;

                using (ICryptoTransform decryptor = aesProvider.CreateDecryptor())
                {
                    // AES復号化
                    byte[] decrypted = decryptor.TransformFinalBlock(image, 0, image.Length);

                    using (MemoryStream mStream = new MemoryStream(decrypted)) // MemoryStreamを作る
                    {
                        BitmapImage bi1 = new BitmapImage();
                        bi1.BeginInit();
                        bi1.CacheOption = BitmapCacheOption.OnLoad;
                        bi1.StreamSource = mStream;
                        bi1.EndInit();
                        mStream.Close();
                        return bi1;
                    }

                }
            }
        }

        //
        /// 各差分更新
        //
        public void UpdateImage()
        {
            //// マウス口
            if (isHimaMouseChanged == true)
            {
                // Each dirty part is decrypted again from its resource and swapped into its
                // existing Image. The flag is then cleared, so the next call does nothing for that
                // part.
                BitmapImage biHimaMouse = HmskpResourceToImage(pathHimaMouse[nHimaMouse]);
                Image tmpImg = (Image)mainCanvas.Children[nImgHimaMouse];
                tmpImg.Source = biHimaMouse;
                isHimaMouseChanged = false;
            }

            if (isSakuMouseChanged == true)
            {
                BitmapImage biSakuMouse = HmskpResourceToImage(pathSakuMouse[nSakuMouse]);
                Image tmpImg = (Image)mainCanvas.Children[nImgSakuMouse];
                tmpImg.Source = biSakuMouse;
                isSakuMouseChanged = false;
            }

            //// 眉毛更新
            if (isHimaEyebrowChanged == true)
            {
                BitmapImage biHimaEyebrow = HmskpResourceToImage(pathHimaEyebrow[nHimaEyebrow]);
                Image tmpImg = (Image)mainCanvas.Children[nImgHimaEyebrow];
                tmpImg.Source = biHimaEyebrow;
                isHimaEyebrowChanged = false;
            }

            if (isSakuEyebrowChanged == true)
            {
                BitmapImage biSakuEyebrow = HmskpResourceToImage(pathSakuEyebrow[nSakuEyebrow]);
                Image tmpImg = (Image)mainCanvas.Children[nImgSakuEyebrow];
                tmpImg.Source = biSakuEyebrow;
                isSakuEyebrowChanged = false;
            }

            //// 目
            if (isHimaEyeChanged == true)
            {
                BitmapImage biHimaEye = HmskpResourceToImage(pathHimaEye[nHimaEye]);
                Image tmpImg = (Image)mainCanvas.Children[nImgHimaEye];
                tmpImg.Source = biHimaEye;
                isHimaEyeChanged = false;
            }

            if (isSakuEyeChanged == true)
            {
                BitmapImage biSakuEye = HmskpResourceToImage(pathSakuEye[nSakuEye]);
                Image tmpImg = (Image)mainCanvas.Children[nImgSakuEye];
                tmpImg.Source = biSakuEye;
                isSakuEyeChanged = false;
            }

            //// ほっぺ
            if (isHimaCheekChanged == true)
            {
                BitmapImage biHimaCheek = HmskpResourceToImage(pathHimaCheek[nHimaCheek]);
                Image tmpImg = (Image)mainCanvas.Children[nImgHimaCheek];
                tmpImg.Source = biHimaCheek;
                isHimaCheekChanged = false;
            }

            if (isSakuCheekChanged == true)
            {
                BitmapImage biSakuCheek = HmskpResourceToImage(pathSakuCheek[nSakuCheek]);
                Image tmpImg = (Image)mainCanvas.Children[nImgSakuCheek];
                tmpImg.Source = biSakuCheek;
                isSakuCheekChanged = false;
            }

            //// 照れ表示切替
            if (isHimaTereChanged == true)
            {
                // Tere overlays are not reloaded: index 0 hides and 1 shows the image that
                // CreateImage created once; any other value leaves visibility as it is.
                if (nHimaTere == 0)
                {
                    mainCanvas.Children[nImgHimaTere].Visibility = System.Windows.Visibility.Hidden;
                }
                else if (nHimaTere == 1)
                {
                    mainCanvas.Children[nImgHimaTere].Visibility = System.Windows.Visibility.Visible;
                }
                isHimaTereChanged = false;
            }

            if (isSakuTereChanged == true)
            {
                if (nSakuTere == 0)
                {
                    mainCanvas.Children[nImgSakuTere].Visibility = System.Windows.Visibility.Hidden;
                }
                else if (nSakuTere == 1)
                {
                    mainCanvas.Children[nImgSakuTere].Visibility = System.Windows.Visibility.Visible;
                }
                isSakuTereChanged = false;
            }
        }

        //
        /// ウィンドウサイズ更新
        //
        public void ResizeImage()
        {

            // Scale comes from the canvas width, so a 600-wide canvas gives ratio 1.5. Each image
            // child i is then placed and sized at imgRect[i] times that ratio; TextBlocks are
            // skipped here and placed from their own defaults below.
            ratio = mainCanvas.Width / defCanvasWidth;
            for (int i = 0; i < mainCanvas.Children.Count; i++)
            {
                if (mainCanvas.Children[i] is Image)
                {
                    Image img = (Image)mainCanvas.Children[i];
                    Canvas.SetTop(img, imgRect[i].Top * ratio);
                    Canvas.SetLeft(img, imgRect[i].Left * ratio);
                    img.Width = imgRect[i].Width * ratio;
                    img.Height = imgRect[i].Height * ratio;
                }
            }

            TextBlock tb;
            tb = (TextBlock)mainCanvas.Children[nDate];
            // At ratio 1.5 the date sits at top 420 and left 345 with font size 24, and the time
            // at top 450 and left 342 with font size 54.
            Canvas.SetTop(tb, defDateTop * ratio);
            Canvas.SetLeft(tb, defDateLeft * ratio);
            tb.FontSize = defDateFontSize * ratio;
            tb = (TextBlock)mainCanvas.Children[nTime];
            Canvas.SetTop(tb, defTimeTop * ratio);
            Canvas.SetLeft(tb, defTimeLeft * ratio);
            tb.FontSize = defTimeFontSize * ratio;
        }




        //
        /// セリフウィンドウ作成
        //
        private void CreateSerifWindow()
        {
            episode = randomEpisodes[5].actions;
        }

        //
        /// ランダムセリフ開始
        //
        private void CreateRandomWindow(int index)
        {
            // The index comes from rnd.Next(randomEpisodes.Count) in randomEpisode, so it lies
            // inside the list.
            episode = randomEpisodes[index].actions;
            startEpisode();
        }

        //
        /// 定期セリフ開始
        //
        private void CreatePeriodicWindow(int hour)
        {
            // hour is the current hour, 0 to 23, so periodicEpisodes needs at least 24 entries.
            episode = periodicEpisodes[hour].actions;
            startEpisode();
        }

        //
        /// キー
        //
        void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Q:
                    Application.Current.Shutdown();
                    break;
            }
        }

        //
        /// セリフ処理開始
        //
        public void startEpisode()
        {
            // Does nothing while an episode runs or when it has no actions. Otherwise it
            // re-evaluates isNight for hours 3 through 6, marks the episode as running and shows
            // its first action.
            if (isSerifMode == true || episode.Count == 0) return;
            int hour = DateTime.Now.Hour;
            if (hour > 2 && hour < 7)
            {
                isNight = true;
            }
            else
            {
                isNight = false;
            }
            isSerifMode = true;
            nSerif = 0;
            showSerif(episode[0]);
        }

        //
        /// セリフ表示
        //
        public void showSerif(HmSkAction action)
        {
            // A new dialogue window is made for each action. The expression is applied before the
            // window is built, so the face matches the line it shows.
            SerifWindow2 serifWindow = new SerifWindow2(); // 初期化
            serifWindow.Owner = null;

            setExpression(action);                         // 表情アニメーション
            serifWindow.MakeWindow(action.serif, this, ratio, action);
        }


        //
        /// 表情パラメータチェンジ
        //
        public void setExpression(HmSkAction action)
        {
            // A -1 in any face field keeps the current variant; other values are stored and
            // flagged, and a single UpdateImage call then redraws all changed parts.
            if (action.sakuEyebrow != -1)
            {
                isSakuEyebrowChanged = true;
                nSakuEyebrow = action.sakuEyebrow;
            }
            if (action.sakuEye != -1)
            {
                isSakuEyeChanged = true;
                nSakuEye = action.sakuEye;
            }
            if (action.sakuTere != -1)
            {
                isSakuTereChanged = true;
                nSakuTere = action.sakuTere;
            }
            if (action.sakuMouse != -1)
            {
                isSakuMouseChanged = true;
                nSakuMouse = action.sakuMouse;
            }

            if (action.himaEyebrow != -1)
            {
                isHimaEyebrowChanged = true;
                nHimaEyebrow = action.himaEyebrow;
            }
            if (action.himaEye != -1)
            {
                isHimaEyeChanged = true;
                nHimaEye = action.himaEye;
            }
            if (action.himaTere != -1)
            {
                isHimaTereChanged = true;
                nHimaTere = action.himaTere;
            }
            if (action.himaMouse != -1)
            {
                isHimaMouseChanged = true;
                nHimaMouse = action.himaMouse;
            }

            UpdateImage();
            // Mark fields use 1 to show, 0 to hide and any other value to leave the mark as it is;
            // the Show and Hide methods ignore calls that would not change the state.
            if (action.sakuAse == 1)
            {
                ShowSakuAse();
            }
            else if (action.sakuAse == 0)
            {
                HideSakuAse();
            }

            if (action.himaAse == 1)
            {
                ShowHimaAse();
            }
            else if (action.himaAse == 0)
            {
                HideHimaAse();
            }
            if (action.sakuPunsuka == 1)
            {
                ShowSakuPunsuka();
            }
            else if (action.sakuPunsuka == 0)
            {
                HideSakuPunsuka();
            }
            if (action.himaPunsuka == 1)
            {
                ShowHimaPunsuka();
            }
            else if (action.himaPunsuka == 0)
            {
                HideHimaPunsuka();
            }
        }


        //
        /// すべて消す
        //
        public void eraseAsePunsuka()
        {
            // Hides all four marks with their fade-outs; the Hide methods skip marks that are
            // already hidden.
            HideHimaAse();
            HideSakuAse();
            HideHimaPunsuka();
            HideSakuPunsuka();
        }

        //
        /// デフォルトの表情に戻す
        //
        public void setDefaultFace()
        {
            // At night, unless time is ignored, both eye indices are 3; otherwise they are 0.
            // Mouths go to 1, eyebrows and Tere to 0, and every flag is raised so UpdateImage
            // redraws them even when unchanged.
            if (isNight == true && isNeglectTime == false)
            {
                nHimaMouse = 1;
                nSakuMouse = 1;
                nHimaEye = 3;
                nSakuEye = 3;
                nHimaEyebrow = 0;
                nSakuEyebrow = 0;
                nHimaTere = 0;
                nSakuTere = 0;
            }
            else
            {
                nHimaMouse = 1;
                nSakuMouse = 1;
                nHimaEye = 0;
                nSakuEye = 0;
                nHimaEyebrow = 0;
                nSakuEyebrow = 0;
                nHimaTere = 0;
                nSakuTere = 0;
            }
            isHimaMouseChanged = true;
            isSakuMouseChanged = true;
            isHimaEyeChanged = true;
            isSakuEyeChanged = true;
            isHimaEyebrowChanged = true;
            isSakuEyebrowChanged = true;
            isHimaTereChanged = true;
            isSakuTereChanged = true;
            UpdateImage();
        }

        public void initPeriodicEpisodes()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Every entry of the embedded archive is parsed into an Episode and appended in
            // archive order, which becomes the hour index; each call appends another full set.
            using (Stream zipStream = assembly.GetManifestResourceStream("HmSkClock.episode_p.zip"))
            {
                using (ZipFile zip = ZipFile.Read(zipStream))
                {
                    foreach (ZipEntry e in zip)
                    {
                        // Each entry is expanded into memory and rewound, so the Episode
                        // constructor reads it from the start.
                        var ms = new MemoryStream((int)e.UncompressedSize);

                        e.Extract(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        Episode epi = new Episode(ms);
                        periodicEpisodes.Add(epi);
                        ms.Close();

                    }
                }
            }
        }

        //
        /// ランダムセリフ作成
        //
        public void initRandomEpisodes()
        {
            // Appends to randomEpisodes each archived episode that today's season, weekday and
            // options allow; the caller must empty the list first to avoid duplicates.
            DateTime dtNow = DateTime.Now;

            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream zipStream = assembly.GetManifestResourceStream("HmSkClock.episode.zip"))
            {
                using (ZipFile zip = ZipFile.Read(zipStream))
                {
                    foreach (ZipEntry e in zip)
                    {
                        MemoryStream ms = new MemoryStream((int)e.UncompressedSize);
                        e.Extract(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        Episode epi = new Episode(ms);

                        EpisodeInfo info = epi.episodeinfo;

                        // Dates map to day numbers on a scale of 31-day months; for example, day
                        // 15 of month 3 is 2 * 31 + 15 = 77. Short months leave gaps, which do not
                        // matter because only order is compared.
                        int sday = (info.beginMonth - 1) * 31 + info.beginDay;
                        int eday = (info.endMonth - 1) * 31 + info.endDay;
                        int today = (dtNow.Month - 1) * 31 + dtNow.Day;

                        //// 季節
                        bool isDateAllowed = false;
                        if (isNeglectSeason == false)
                        {
                            if (sday <= eday)
                            {
                                if (today >= sday && today <= eday)
                                {
                                    isDateAllowed = true;
                                }
                            }
                            else
                            {
                                // A window whose end comes before its start crosses the year end.
                                // For example, start 361 (day 20 of month 12) with end 10 allows
                                // any day from 361 on or up to 10.
                                if (today >= sday || today <= eday)
                                {
                                    isDateAllowed = true;
                                }
                            }
                        }
                        else
                        {
                            isDateAllowed = true;
                        }
                        bool isDayOfWeekAllowed = false;
                        //// 曜日
                        if (info.isSunday && dtNow.DayOfWeek == DayOfWeek.Sunday)
                        {
                            isDayOfWeekAllowed = true;
                        }
                        if (info.isMonday && dtNow.DayOfWeek == DayOfWeek.Monday)
                        {
                            isDayOfWeekAllowed = true;
                        }
                        if (info.isTuesday && dtNow.DayOfWeek == DayOfWeek.Tuesday)
                        {
                            isDayOfWeekAllowed = true;
                        }
                        if (info.isWednesday && dtNow.DayOfWeek == DayOfWeek.Wednesday)
                        {
                            isDayOfWeekAllowed = true;
                        }
                        if (info.isThursday && dtNow.DayOfWeek == DayOfWeek.Thursday)
                        {
                            isDayOfWeekAllowed = true;
                        }
                        if (info.isFriday && dtNow.DayOfWeek == DayOfWeek.Friday)
                        {
                            isDayOfWeekAllowed = true;
                        }
                        if (info.isSaturday && dtNow.DayOfWeek == DayOfWeek.Saturday)
                        {
                            isDayOfWeekAllowed = true;
                        }
                        if (info.isHoliday && isHoliday(dtNow))
                        {
                            isDayOfWeekAllowed = true;
                        }
                        if (info.isVacation && isVacation(dtNow))
                        {
                            isDayOfWeekAllowed = true;
                        }

                        // With holidays ignored, an episode flagged for all of Monday to Friday is
                        // allowed on any day.
                        if (isNeglectHoliday == true)
                        {
                            if (info.isMonday == true && info.isTuesday == true && info.isWednesday == true && info.isThursday == true && info.isFriday == true)
                            {
                                isDayOfWeekAllowed = true;
                            }
                        }

                        // With time ignored, episodes whose hour window is exactly 2 to 6 are
                        // excluded, whatever else allowed them.
                        if (isNeglectTime == true)
                        {
                            if (info.beginHour == 2 && info.endHour == 6)
                            {
                                isDayOfWeekAllowed = false;
                            }
                        }

                        //// 正式処理
                        if (isDateAllowed == true)
                        {
                            if (isDayOfWeekAllowed)
                            {
                                randomEpisodes.Add(epi);
                            }
                        }
                        ms.Close();
                    }
                }
            }
        }


        private bool isHoliday(DateTime dt)
        {
            // Decides from month, day and weekday whether the date is a public holiday, including
            // Monday substitutes. youbi 1 is Monday because DayOfWeek counts Sunday as 0.
            int day = dt.Day;
            int month = dt.Month;
            int youbi = (int)dt.DayOfWeek;
            int year = dt.Year;

            // Per-year days of month for the month 3 and month 9 entries, indexed by year minus
            // 2000. Only years 2000 through 2030 fall inside the 31 entries; other years throw
            // IndexOutOfRangeException in months 3 and 9, the only months whose checks reach the
            // tables.
            int[] nSyunbun = new int[] { 20, 20, 21, 21, 20, 20, 21, 21, 20, 20, 21, 21, 20, 20, 21, 21, 20, 20, 21, 21, 20, 20, 21, 21, 20, 20, 20, 21, 20, 20, 20 };
            int[] nSyubun = new int[] { 23, 23, 23, 23, 23, 23, 23, 23, 23, 23, 23, 23, 22, 23, 23, 23, 22, 23, 23, 23, 22, 23, 23, 23, 22, 23, 23, 23, 22, 23, 23 };

            // 元旦
            if (month == 1 && day == 1)
            {
                return true;
            }
            // A fixed-date holiday also counts on the next day when that day is a Monday, such as
            // day 2 of month 1 falling on a Monday.
            if (month == 1 && day == 2 && youbi == 1)
            {
                return true;
            }

            // 成人の日
            if (month == 1 && youbi == 1 && day >= 8 && day <= 14)
            {
                return true;
            }

            // 建国記念の日
            if (month == 2 && day == 11)
            {
                return true;
            }
            if (month == 2 && day == 12 && youbi == 1)
            {
                return true;
            }

            // 春分の日
            if (month == 3 && day == nSyunbun[year - 2000])
            {
                return true;
            }
            if (month == 3 && day == nSyunbun[year - 2000] + 1 && youbi == 1)
            {
                return true;
            }

            // 昭和の日
            if (month == 4 && day == 29)
            {
                return true;
            }
            if (month == 4 && day == 30 && youbi == 1)
            {
                return true;
            }

            // 憲法記念日
            if (month == 5 && day == 3)
            {
                return true;
            }

            // みどりの日
            if (month == 5 && day == 4)
            {
                return true;
            }

            // 子供の日
            if (month == 5 && day == 5)
            {
                return true;
            }
            if (month == 5 && day == 6 && youbi == 1)
            {
                return true;
            }

            // 振替休日
            if (month == 5 && day == 6 && youbi == 2)
            {
                return true;
            }
            if (month == 5 && day == 6 && youbi == 3)
            {
                return true;
            }

            // 海の日
            if (month == 7 && youbi == 1 && day >= 15 && day <= 21)
            {
                return true;
            }

            // 秋分の日
            if (month == 9 && day == nSyubun[year - 2000])
            {
                return true;
            }
            if (month == 9 && day == nSyubun[year - 2000] + 1 && youbi == 1)
            {
                return true;
            }

            // 敬老の日
            if (month == 9 && youbi == 1 && day >= 15 && day <= 21)
            {
                return true;
            }

            // 国民の休日
            if (month == 9 && youbi == 2 && day - 1 >= 15 && day - 1 <= 21 && day == nSyubun[year - 2000] - 1)
            {
                return true;
            }

            // 体育の日
            if (month == 10 && youbi == 1 && day >= 8 && day <= 14)
            {
                return true;
            }

            // 文化の日
            if (month == 11 && day == 3)
            {
                return true;
            }
            if (month == 11 && day == 4 && youbi == 1)
            {
                return true;
            }

            // 勤労感謝の日
            if (month == 11 && day == 23)
            {
                return true;
            }
            if (month == 11 && day == 24 && youbi == 1)
            {
                return true;
            }

            // 天皇誕生日
            if (month == 12 && day == 23)
            {
                return true;
            }
            if (month == 12 && day == 24 && youbi == 1)
            {
                return true;
            }

            return false;
        }

        private bool isVacation(DateTime dt)
        {
            // Uses the same 31-day scale as initRandomEpisodes. Up to 7 covers days 1 to 7 of
            // month 1; 87 to 100 runs from day 25 of month 3 to day 7 of month 4; 207 to 248 runs
            // from day 21 of month 7 to the end of month 8; 366 and above starts at day 25 of
            // month 12.
            int day = dt.Day;
            int month = dt.Month;

            int daySequence = (month - 1) * 31 + day;

            // 冬季休業
            if (daySequence <= 7)
            {
                return true;
            }

            // 春季休業
            if (daySequence >= 87 && daySequence <= 100)
            {
                return true;
            }

            // 夏季休業
            if (daySequence >= 207 && daySequence <= 248)
            {
                return true;
            }

            // 冬季休業（年末）
            if (daySequence >= 366)
            {
                return true;
            }

            return false;
        }

        public void makeRandomEpisodeTimetable()
        {
            // Spreads numRandomEpisodePerHour minutes over the hour, one random minute in each
            // equal slice. A value of 0 gives an infinite interval and no slots, and both loops
            // are skipped.
            double interval = 60.0 / numRandomEpisodePerHour;
            for (int ii = 0; ii < numRandomEpisodePerHour; ii++)
            {
                // rnd.Next((int)interval) gives whole offsets from 0 up to one less than the
                // slice; with 7 per hour the interval 8.57 truncates to 8, so offsets run 0 to 7.
                int min = rnd.Next((int)interval);
                double minute = ii * interval + min;
                // Clamping keeps every slot within minutes 3 to 57, so slot 0 drawing minute 1
                // becomes 3, and a last slot drawing 59 becomes 57.
                if (minute < 3)
                {
                    minute = 3;
                }
                if (minute > 57)
                {
                    minute = 57;
                }
                // The fractional slice start is dropped, so with 7 per hour slot 1 at 8.57 + 3 =
                // 11.57 becomes minute 11.
                timeRandomEpisode[ii] = (int)minute;
            }
            // Slots less than 2 minutes apart are separated by moving the earlier one back 2, so
            // 19 and 20 become 17 and 20.
            for (int jj = 1; jj < numRandomEpisodePerHour; jj++)
            {
                if (timeRandomEpisode[jj] - timeRandomEpisode[jj - 1] < 2)
                {
                    timeRandomEpisode[jj - 1] -= 2;
                }
            }
        }

        public void animeTest()
        {
            // Animates the window's Top from 20 to 200 over the default one-second duration.
            DoubleAnimation animation2 = new DoubleAnimation()
            {
                From = 20.0,
                To = 200.0,
            };
            this.BeginAnimation(Window.TopProperty, animation2);
        }

        public void loadSerifFile(string fileName)
        {
            // Builds an episode from a UTF-8 JSON file with a serifs array, clamping each field to
            // values the face code can draw, then replaces the current episode and starts it.
            string text;
            List<HmSkAction> episode_tmp = new List<HmSkAction>();

            using (var tReader = new StreamReader(fileName, Encoding.UTF8))
            {
                text = tReader.ReadToEnd();
            }

            dynamic dat = Codeplex.Data.DynamicJson.Parse(text);
            // A parse that yields null leaves the current episode untouched.
            if (dat == null)
            {
                return;
            }

            int nLoop = 0;
            foreach (var serif in dat["serifs"])
            {
                string strSerif = serif["serif"];
                // Text is cut to 256 characters, so a 300-character line keeps its first 256.
                if (strSerif.Length > 256)
                {
                    strSerif = strSerif.Remove(256);
                }
                string strSpeaker = serif["speaker"];
                int speaker = 0;
                if (strSpeaker == "sakurako")
                {
                    speaker = SAKURAKO;
                }
                else if (strSpeaker == "himawari")
                {
                    speaker = HIMAWARI;
                }
                double duration = serif["duration"];
                // duration and nextTime are capped at 20; no lower bound is applied here.
                if (duration > 20.0)
                {
                    duration = 20.0;
                }
                double nextTime = serif["nextTime"];
                if (nextTime > 20.0)
                {
                    nextTime = 20.0;
                }
                int himaEye = ((int)serif["himaEye"]);
                // Face indices outside the range from -1 to the last index of the matching path
                // array become -1, which setExpression treats as no change; for example, a himaEye
                // of 5 against 5 images becomes -1.
                if (himaEye < -1 || himaEye >= this.pathHimaEye.Length)
                {
                    himaEye = -1;
                }
                int himaEyebrow = ((int)serif["himaEyebrow"]);
                if (himaEyebrow < -1 || himaEyebrow >= this.pathHimaEyebrow.Length)
                {
                    himaEyebrow = -1;
                }
                int himaMouse = ((int)serif["himaMouse"]);
                if (himaMouse < -1 || himaMouse >= this.pathHimaMouse.Length)
                {
                    himaMouse = -1;
                }
                int himaCheek = ((int)serif["himaCheek"]);
                if (himaCheek < -1 || himaCheek > this.pathHimaCheek.Length)
                {
                    himaCheek = -1;
                }

                int himaTere = ((int)serif["himaTere"]);
                if (himaTere < -1 || himaTere > this.pathHimaTere.Length)
                {
                    himaTere = -1;
                }
                int sakuEye = ((int)serif["sakuEye"]);
                if (sakuEye < -1 || sakuEye >= this.pathSakuEye.Length)
                {
                    sakuEye = -1;
                }
                int sakuEyebrow = ((int)serif["sakuEyebrow"]);
                if (sakuEyebrow < -1 || sakuEyebrow >= this.pathSakuEyebrow.Length)
                {
                    sakuEyebrow = -1;
                }
                int sakuMouse = ((int)serif["sakuMouse"]);
                if (sakuMouse < -1 || sakuMouse >= this.pathSakuMouse.Length)
                {
                    sakuMouse = -1;
                }
                int sakuCheek = ((int)serif["sakuCheek"]);
                if (sakuCheek < -1 || sakuCheek > this.pathSakuCheek.Length)
                {
                    sakuCheek = -1;
                }
                int sakuTere = ((int)serif["sakuTere"]);
                if (sakuTere < -1 || sakuTere > this.pathSakuTere.Length)
                {
                    sakuTere = -1;
                }
                int sakuAse = ((int)serif["sakuAse"]);
                // Mark fields keep only -1, 0 or 1; any other value becomes -1 and leaves the mark
                // as it is.
                if (sakuAse < -1 || sakuAse > 1)
                {
                    sakuAse = -1;
                }
                int himaAse = ((int)serif["himaAse"]);
                if (himaAse < -1 || himaAse > 1)
                {
                    himaAse = -1;
                }
                int sakuPunsuka = ((int)serif["sakuPunsuka"]);
                if (sakuPunsuka < -1 || sakuPunsuka > 1)
                {
                    sakuPunsuka = -1;
                }
                int himaPunsuka = ((int)serif["himaPunsuka"]);
                if (himaPunsuka < -1 || himaPunsuka > 1)
                {
                    himaPunsuka = -1;
                }
                episode_tmp.Add(new HmSkAction(strSerif, speaker, duration, nextTime, himaEye, himaEyebrow,
                                himaMouse, himaCheek, himaTere, sakuEye, sakuEyebrow, sakuMouse,
                                sakuCheek, sakuTere, sakuAse, himaAse, sakuPunsuka, himaPunsuka));
                nLoop++;
                // The test runs after each add, so the loop stops after 51 actions.
                if (nLoop > 50)
                {
                    break;
                }
            }
            // episode is replaced before startEpisode runs; if an episode is already running,
            // startEpisode returns at once with the new actions already stored.
            this.episode = episode_tmp;

            this.startEpisode();
        }

        private void previewDragOver(object sender, DragEventArgs e)
        {
            // Shows the copy cursor only when the drag carries files.
            if (e.Data.GetData(DataFormats.FileDrop) != null)
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        // ファイルがドロップされたときの処理
        private void onDrop(object sender, DragEventArgs e)
        {
            // Drops are ignored while an episode runs; otherwise only the first dropped file is
            // loaded.
            if (isSerifMode)
            {
                return;
            }
            string[] filePath = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (filePath != null)
            {
                loadSerifFile(filePath[0]);
            }
        }

        //
        /// ランダムセリフ選択
        //
        private void randomEpisode()
        {
            // Makes as many random picks as there are episodes and plays the first whose hour
            // window contains the current hour. If no pick fits in those tries, or the list is
            // empty, nothing plays for this slot.
            int hour = DateTime.Now.Hour;
            for (int ii = 0; ii < randomEpisodes.Count; ii++)
            {
                // rnd.Next(Count) returns 0 to Count - 1, so index always names an element.
                int index = rnd.Next(randomEpisodes.Count);
                if (index > randomEpisodes.Count)
                {
                    index = randomEpisodes.Count - 1;
                }
                EpisodeInfo info = randomEpisodes[index].episodeinfo;
                if (isNeglectTime == false)
                {
                    // A window whose begin hour is after its end hour wraps past midnight, so
                    // begin 22 with end 3 allows hours 22, 23 and 0 to 3.
                    if (info.beginHour <= info.endHour)
                    {
                        if (hour >= info.beginHour && hour <= info.endHour)
                        {
                            CreateRandomWindow(index);
                            return;
                        }
                    }
                    else if ((hour >= info.beginHour && hour < 24) || hour <= info.endHour)
                    {
                        CreateRandomWindow(index);
                        return;
                    }
                }
                else
                {
                    // With time ignored, the first pick always plays.
                    CreateRandomWindow(index);
                    return;
                }
            }
        }

        // メニュー：終了
        private void clickQuit(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        // メニュー：最前面表示
        private void checkTopMost(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
        }

        // メニュー：最前面表示解除
        private void uncheckTopMost(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
        }


        // メニュー：about
        private void clickAbout(object sender, RoutedEventArgs e)
        {
            About aboutDialog = new About();

            aboutDialog.Owner = this; // モーダル表示先を指定
            aboutDialog.ShowDialog();
        }

        // メニュー：標準サイズに戻す
        private void clickDefaultSize(object sender, RoutedEventArgs e)
        {
            // Goes back to scale 1.0, which is 400 by 360.
            ratio = 1.0;
            resizeWindow();
        }

        // メニュー：設定
        private void clickSetting(object sender, RoutedEventArgs e)
        {
            // The dialog receives this window and runs modally over it.
            SettingWindow settingDialog = new SettingWindow(this);
            settingDialog.Owner = this; // モーダル表示先を指定
            settingDialog.ShowDialog();
        }


        private bool checkHolidayEpisode(DateTime dt)
        {
            // Starts today's holiday episode and returns true, or returns false when no rule
            // matches. Rules are tested in order, so the first match wins, and the same year-table
            // range as in isHoliday applies.
            int day = dt.Day;
            int month = dt.Month;
            int youbi = (int)dt.DayOfWeek;
            int year = dt.Year;

            int[] nSyunbun = new int[] { 20, 20, 21, 21, 20, 20, 21, 21, 20, 20, 21, 21, 20, 20, 21, 21, 20, 20, 21, 21, 20, 20, 21, 21, 20, 20, 20, 21, 20, 20, 20 };
            int[] nSyubun = new int[] { 23, 23, 23, 23, 23, 23, 23, 23, 23, 23, 23, 23, 22, 23, 23, 23, 22, 23, 23, 23, 22, 23, 23, 23, 22, 23, 23, 23, 22, 23, 23 };

            // 元旦
            if (month == 1 && day == 1)
            {
                this.startHolidaySerifMode(GANTAN);
                return true;
            }

            // 成人の日
            if (month == 1 && youbi == 1 && day >= 8 && day <= 14)
            {
                this.startHolidaySerifMode(SEIJIN);
                return true;
            }

            // 建国記念の日
            if (month == 2 && day == 11)
            {
                this.startHolidaySerifMode(KENKOKU);
                return true;
            }

            // 春分の日
            if (month == 3 && day == nSyunbun[year - 2000])
            {
                this.startHolidaySerifMode(SYUNBUN);
                return true;
            }
            // In this method only the month 3 and month 9 days get a Monday next-day rule, plus
            // the three day-6 cases of month 5; the other fixed days count only on their own date.
            if (month == 3 && day == nSyunbun[year - 2000] + 1 && youbi == 1)
            {
                this.startHolidaySerifMode(SYUNBUN);
                return true;
            }

            // 昭和の日
            if (month == 4 && day == 29)
            {
                this.startHolidaySerifMode(SHOWA);
                return true;
            }

            // 憲法記念日
            if (month == 5 && day == 3)
            {
                this.startHolidaySerifMode(KENPO);
                return true;
            }

            // みどりの日
            if (month == 5 && day == 4)
            {
                this.startHolidaySerifMode(MIDORI);
                return true;
            }

            // 子供の日
            if (month == 5 && day == 5)
            {
                this.startHolidaySerifMode(KODOMO);
                return true;
            }

            // 振替休日
            if (month == 5 && day == 6 && youbi == 1)
            {
                this.startHolidaySerifMode(GW);
                return true;
            }
            if (month == 5 && day == 6 && youbi == 2)
            {
                this.startHolidaySerifMode(GW);
                return true;
            }
            if (month == 5 && day == 6 && youbi == 3)
            {
                this.startHolidaySerifMode(GW);
                return true;
            }

            // 海の日
            if (month == 7 && youbi == 1 && day >= 15 && day <= 21)
            {
                this.startHolidaySerifMode(UMI);
                return true;
            }

            // 秋分の日
            if (month == 9 && day == nSyubun[year - 2000])
            {
                this.startHolidaySerifMode(SYUBUN);
                return true;
            }
            if (month == 9 && day == nSyubun[year - 2000] + 1 && youbi == 1)
            {
                this.startHolidaySerifMode(SYUBUN);
                return true;
            }

            // 敬老の日
            if (month == 9 && youbi == 1 && day >= 15 && day <= 21)
            {
                this.startHolidaySerifMode(KEIRO);
                return true;
            }

            // 体育の日
            if (month == 10 && youbi == 1 && day >= 8 && day <= 14)
            {
                this.startHolidaySerifMode(TAIIKU);
                return true;
            }

            // 文化の日
            if (month == 11 && day == 3)
            {
                this.startHolidaySerifMode(BUNKA);
                return true;
            }

            // 勤労感謝の日
            if (month == 11 && day == 23)
            {
                this.startHolidaySerifMode(KINRO);
                return true;
            }

            // 天皇誕生日
            if (month == 12 && day == 23)
            {
                this.startHolidaySerifMode(TENNO);
                return true;
            }

            // ひな祭り
            if (month == 3 && day == 3)
            {

                // Seasonal days that are not public holidays are checked after the holidays, so a
                // date matching both would play the holiday episode.
                this.startHolidaySerifMode(HINAMATSURI);
                return true;
            }

            // エイプリルフール
            if (month == 4 && day == 1)
            {

                this.startHolidaySerifMode(APRILFOOL);
                return true;
            }

            // 七夕
            if (month == 7 && day == 7)
            {

                this.startHolidaySerifMode(TANABATA);
                return true;
            }

            // おぼん
            if (month == 8 && day == 15)
            {

                this.startHolidaySerifMode(OBON);
                return true;
            }

            // ハロウィン
            if (month == 10 && day == 31)
            {

                this.startHolidaySerifMode(HALLOWEEN);
                return true;
            }

            // クリスマス
            if (month == 12 && day == 25)
            {

                this.startHolidaySerifMode(CHRISTMAS);
                return true;
            }

            // 大晦日
            if (month == 12 && day == 31)
            {
                this.startHolidaySerifMode(OHMISOKA);
                return true;
            }

            // クリスマスイブ
            if (month == 12 && day == 24)
            {

                this.startHolidaySerifMode(CHRISTMAS_EVE);
                return true;
            }

            return false;
        }

        private bool checkBirthdayEpisode(DateTime dt)
        {
            // Maps today's month and day to a birthday code and starts that episode, returning
            // true; returns false when no date matches.
            int day = dt.Day;
            int month = dt.Month;

            // あかり
            if (month == 7 && day == 24)
            {
                this.startBirthdaySerifMode(AKARI_DAY);
                return true;
            }

            // ちなつ
            if (month == 11 && day == 6)
            {
                this.startBirthdaySerifMode(CHINATSU_DAY);
                return true;
            }

            // 京子
            if (month == 3 && day == 28)
            {
                this.startBirthdaySerifMode(KYOKO_DAY);
                return true;
            }

            // 結衣
            if (month == 4 && day == 22)
            {
                this.startBirthdaySerifMode(YUI_DAY);
                return true;
            }

            // 綾乃
            if (month == 1 && day == 20)
            {
                this.startBirthdaySerifMode(AYANO_DAY);
                return true;
            }

            // 千歳
            if (month == 3 && day == 10)
            {
                this.startBirthdaySerifMode(CHITOSE_DAY);
                return true;
            }

            // 櫻子
            if (month == 9 && day == 7)
            {
                this.startBirthdaySerifMode(SAKURAKO_DAY);
                return true;
            }

            // 向日葵
            if (month == 6 && day == 16)
            {
                this.startBirthdaySerifMode(HIMAWARI_DAY);
                return true;
            }

            // りせ
            if (month == 5 && day == 23)
            {
                this.startBirthdaySerifMode(RISE_DAY);
                return true;
            }

            // なな
            if (month == 6 && day == 21)
            {
                this.startBirthdaySerifMode(NANA_DAY);
                return true;
            }

            // なでしこ
            if (month == 1 && day == 21)
            {
                this.startBirthdaySerifMode(NADESHIKO_DAY);
                return true;
            }
            return false;
        }

        private bool checkSpecial1Episode(DateTime dt)
        {
            // Inside a fixed fifteen-day window of month 3 in one set year, it plays one of three
            // special episodes picked at random and returns true; on any other date it returns
            // false.
            int day = dt.Day;
            int month = dt.Month;
            int year = dt.Year;

            // 3.7-21までにランダム再生
            if (year == 2015 && month == 3 && day >= 7 && day <= 21)
            {
                // rnd.Next(3) yields 0, 1 or 2, the indices of the three file names in
                // startSpecial1SerifMode.
                int iIndex = rnd.Next(3);
                this.startSpecial1SerifMode(iIndex);
                return true;
            }

            return false;
        }

        private void startBirthdaySerifMode(int birthday)
        {
            // Finds the archive entry named for the birthday code, parses it and starts it; if no
            // entry has that name, nothing plays.
            string[] strFileName = new string[12];
            strFileName[AKARI_DAY] = "akari.hmsk";
            strFileName[CHINATSU_DAY] = "chinatsu.hmsk";
            strFileName[KYOKO_DAY] = "kyoko.hmsk";
            strFileName[YUI_DAY] = "yui.hmsk";
            strFileName[AYANO_DAY] = "ayano.hmsk";
            strFileName[CHITOSE_DAY] = "chitose.hmsk";
            strFileName[SAKURAKO_DAY] = "sakurako.hmsk";
            strFileName[HIMAWARI_DAY] = "himawari.hmsk";
            strFileName[CHIDURU_DAY] = "chiduru.hmsk";
            strFileName[RISE_DAY] = "rise.hmsk";
            strFileName[NANA_DAY] = "nana.hmsk";
            strFileName[NADESHIKO_DAY] = "nadeshiko.hmsk";



            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream zipStream = assembly.GetManifestResourceStream("HmSkClock.birthday.zip"))
            {
                using (ZipFile zip = ZipFile.Read(zipStream))
                {
                    foreach (ZipEntry e in zip)
                    {
                        // The name comparison is exact and case-sensitive, so an entry stored
                        // under a folder path or with different casing does not match.
                        if (e.FileName == strFileName[birthday])
                        {

                            var ms = new MemoryStream((int)e.UncompressedSize);

                            e.Extract(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            Episode epi = new Episode(ms);
                            this.episode = epi.actions;
                            this.startEpisode();
                            ms.Close();
                            break;
                        }

                    }
                }
            }

        }

        private void startHolidaySerifMode(int holiday)
        {
            // Same lookup in the holiday archive, whose table has one name per holiday code from 0
            // to 23.
            string[] strFileName = new string[24];
            strFileName[GANTAN] = "gantan.hmsk";
            strFileName[SEIJIN] = "seijin.hmsk";
            strFileName[KENKOKU] = "kenkoku.hmsk";
            strFileName[SYUNBUN] = "syunbun.hmsk";
            strFileName[SHOWA] = "showa.hmsk";
            strFileName[KENPO] = "kenpo.hmsk";
            strFileName[MIDORI] = "midori.hmsk";
            strFileName[KODOMO] = "kodomo.hmsk";
            strFileName[GW] = "gw.hmsk";
            strFileName[UMI] = "umi.hmsk";
            strFileName[SYUBUN] = "syubun.hmsk";
            strFileName[KEIRO] = "keiro.hmsk";
            strFileName[TAIIKU] = "taiiku.hmsk";
            strFileName[BUNKA] = "bunka.hmsk";
            strFileName[KINRO] = "kinro.hmsk";
            strFileName[TENNO] = "tenno.hmsk";
            strFileName[HINAMATSURI] = "hinamatsuri.hmsk";
            strFileName[APRILFOOL] = "aprilfool.hmsk";
            strFileName[TANABATA] = "tanabata.hmsk";
            strFileName[OBON] = "obon.hmsk";
            strFileName[HALLOWEEN] = "halloween.hmsk";
            strFileName[CHRISTMAS] = "christmas.hmsk";
            strFileName[OHMISOKA] = "ohmisoka.hmsk";
            strFileName[CHRISTMAS_EVE] = "christmas_eve.hmsk";


            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream zipStream = assembly.GetManifestResourceStream("HmSkClock.holiday.zip"))
            {
                using (ZipFile zip = ZipFile.Read(zipStream))
                {
                    foreach (ZipEntry e in zip)
                    {
                        if (e.FileName == strFileName[holiday])
                        {

                            var ms = new MemoryStream((int)e.UncompressedSize);

                            e.Extract(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            Episode epi = new Episode(ms);
                            this.episode = epi.actions;
                            this.startEpisode();
                            ms.Close();
                            break;
                        }

                    }
                }
            }

        }

        private void startSpecial1SerifMode(int iIndex)
        {
            // Same lookup in the special archive for indices 0 to 2.
            string[] strFileName = new string[3];
            strFileName[0] = "anime1.hmsk";
            strFileName[1] = "anime2.hmsk";
            strFileName[2] = "anime3.hmsk";

            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream zipStream = assembly.GetManifestResourceStream("HmSkClock.special1.zip"))
            {
                using (ZipFile zip = ZipFile.Read(zipStream))
                {
                    foreach (ZipEntry e in zip)
                    {
                        if (e.FileName == strFileName[iIndex])
                        {

                            var ms = new MemoryStream((int)e.UncompressedSize);

                            e.Extract(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            Episode epi = new Episode(ms);
                            this.episode = epi.actions;
                            this.startEpisode();
                            ms.Close();
                            break;
                        }

                    }
                }
            }

        }
    }
}
