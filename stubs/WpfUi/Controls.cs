// Stand-in for the WPF-UI control library (Wpf.Ui.Controls): only the FluentWindow, Card and
// Button that the installer's window uses, built on plain WPF controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]

namespace Wpf.Ui.Controls
{
    public enum ControlAppearance
    {
        Primary
    }

    public class FluentWindow : Window
    {
    }

    /// <summary>
    /// Holds its one child on a padded light panel, so dark text stays readable over a dark window.
    /// </summary>
    public class Card : Border
    {
        public Card()
        {
            Padding = new Thickness(24);
            CornerRadius = new CornerRadius(8);
            Background = new SolidColorBrush(Color.FromRgb(243, 244, 246));
        }
    }

    public class Button : System.Windows.Controls.Button
    {
        public ControlAppearance Appearance { get; set; }
    }
}
