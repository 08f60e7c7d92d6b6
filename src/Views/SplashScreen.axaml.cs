/*
 * Code-behind for an Avalonia window that builds its markup-defined content when constructed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RFCoordinator.ViewModels;

namespace RFCoordinator.Views
{
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            // Must run before the lookup below, because named controls exist only once the markup
            // loads.
            InitializeComponent();

            this.Find<Label>("lblAppName");
        }
    }
}
