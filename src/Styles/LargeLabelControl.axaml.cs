/*
 * A templated control with two string styled properties, LargeText and SmallText, that its control
 * template can bind to. The CLR properties only wrap GetValue and SetValue on the registered
 * properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Mixins;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace RFCoordinator
{
    public class LargeLabelControl: TemplatedControl
    {

        public string LargeText
        {
            get { return (string)GetValue(LargeTextProperty); }
            set { SetValue(LargeTextProperty, value); }
        }
        public string SmallText
        {
            get { return (string)GetValue(SmallTextProperty); }
            set { SetValue(SmallTextProperty, value); }
        }


        /// <summary>
        /// Both are registered without a default value, so each reads as null until a setter, style
        /// or template assigns it.
        /// </summary>
        public static readonly StyledProperty<string> LargeTextProperty =
        AvaloniaProperty.Register<LargeLabelControl, string>(nameof(LargeText));
        public static readonly StyledProperty<string> SmallTextProperty =
        AvaloniaProperty.Register<LargeLabelControl, string>(nameof(SmallText));
    }
}
