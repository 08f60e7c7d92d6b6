/*
 * A style collection whose constructor loads its styles from the paired XAML markup using
 * AvaloniaXamlLoader.
 */
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace RFCoordinator
{ 
    public class  AppDefaultStyles : Avalonia.Styling.Styles
    {
        public AppDefaultStyles()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
