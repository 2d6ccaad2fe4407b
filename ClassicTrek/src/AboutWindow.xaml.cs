using System.Reflection;
using System.Windows;

namespace ClassicTrek
{
    /// <summary>
    /// Help > About: the game's name and version, read from the program's assembly.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            this.InitializeComponent();
            AssemblyName an = Assembly.GetExecutingAssembly().GetName();
            nameLbl.Content = an.Name;
            versionLbl.Content = "Version " + an.Version;
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
