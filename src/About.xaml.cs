/*
 * Code-behind for an about window. The constructor builds the window, and each of three click
 * handlers passes a fixed web address to Process.Start so the shell opens it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace HmSkClock
{
    /// <summary>
    /// About.xaml の相互作用ロジック
    /// </summary>
    public partial class About : System.Windows.Window
    {
        public About()
        {
            // InitializeComponent builds the window from its XAML markup and must run before any
            // named element is used.
            InitializeComponent();
        }

        private void click_elvoza(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://contributor-one.example");
        }

        private void click_earth(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://contributor-two.example");
        }

        private void click_bg(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://studio.example");
        }
    }
}
