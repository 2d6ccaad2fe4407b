using System.Windows;

namespace ClassicTrek
{
	/// <summary>
	/// The program's start: opens MainWindow.
	/// </summary>
	public partial class App : Application
	{
	}
}
