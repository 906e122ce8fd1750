/*
 * A dialog that copies six episode settings from MainWindow into its controls when constructed and
 * writes them back only in clickOK. It rebuilds the random-episode timetable or the candidate list
 * only when a setting it depends on has changed.
 */
using System.Windows;

namespace HmSkClock
{
    /// <summary>
    /// SettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingWindow : Window
    {
        private MainWindow mainWindow;

        /// <summary>
        /// Shows the main window's current values; they are written back only by OK.
        /// </summary>
        public SettingWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;

            // The combo holds 1 to 10, so SelectedIndex is the per-hour count minus one; for
            // example, 3 per hour is index 2.
            for (int ii = 1; ii <= 10; ii++)
            {
                comboNumRandomEpisode.Items.Add(ii);
            }
            checkRandomEpisode.IsChecked = mainWindow.isRandomEpisode;
            comboNumRandomEpisode.SelectedIndex = mainWindow.numRandomEpisodePerHour - 1;
            checkPeriodicEpisode.IsChecked = mainWindow.isPeriodicEpisode;
            checkNeglectSeason.IsChecked = mainWindow.isNeglectSeason;
            checkNeglectHoliday.IsChecked = mainWindow.isNeglectHoliday;
            checkNeglectTime.IsChecked = mainWindow.isNeglectTime;
        }

        // OK：メインウィンドウに書き戻す（キャンセルでは何も変えない）
        private void clickOK(object sender, RoutedEventArgs e)
        {
            // Comparing to true turns an unset (null) check box into false.
            mainWindow.isRandomEpisode = checkRandomEpisode.IsChecked == true;
            mainWindow.isPeriodicEpisode = checkPeriodicEpisode.IsChecked == true;

            // Index 2 maps back to 3 per hour, and the timetable is rebuilt only when the count
            // actually differs.
            int num = comboNumRandomEpisode.SelectedIndex + 1;
            if (num != mainWindow.numRandomEpisodePerHour)
            {
                mainWindow.numRandomEpisodePerHour = num;
                mainWindow.makeRandomEpisodeTimetable();    // ランダムセリフの時刻を作り直す
            }

            bool season = checkNeglectSeason.IsChecked == true;
            bool holiday = checkNeglectHoliday.IsChecked == true;
            bool time = checkNeglectTime.IsChecked == true;
            // A change in any of the three neglect flags invalidates the candidate list, so it is
            // emptied and rebuilt after the new flags are stored.
            if (season != mainWindow.isNeglectSeason || holiday != mainWindow.isNeglectHoliday || time != mainWindow.isNeglectTime)
            {
                mainWindow.isNeglectSeason = season;
                mainWindow.isNeglectHoliday = holiday;
                mainWindow.isNeglectTime = time;
                mainWindow.randomEpisodes.Clear();          // ランダムセリフの候補を作り直す
                mainWindow.initRandomEpisodes();
            }

            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }
    }
}
