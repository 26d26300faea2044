/*
 * User control that draws one of a fixed set of icons. Setting Icon looks the value up in a static
 * table of path-data strings and writes the result into the private SvgData dependency property.
 * Color carries the brush and defaults to black. SvgData is written only by the Icon change
 * callback, so Icon is the single input that selects the drawing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JS_SCiO_Troubleshooter.Views
{
    /// <summary>
    /// Interaction logic for AppIcon.xaml
    /// </summary>
    public partial class AppIcon : UserControl
    {
        /// <summary>
        /// Shared by all instances and keyed by Icon. Icon.None maps to string.Empty, the same
        /// value SvgData starts with.
        /// </summary>
        private static readonly Dictionary<Icon, string> _iconMap = new()
        {
            { Icon.None, string.Empty },
            { Icon.AlertCircleOutline, "M11,15H13V17H11V15M11,7H13V13H11V7M12,2C6.47,2 2,6.5 2,12A10,10 0 0,0 12,22A10,10 0 0,0 22,12A10,10 0 0,0 12,2M12,20A8,8 0 0,1 4,12A8,8 0 0,1 12,4A8,8 0 0,1 20,12A8,8 0 0,1 12,20Z" },
            { Icon.Barley, "M7.33,18.33C6.5,17.17 6.5,15.83 6.5,14.5C8.17,15.5 9.83,16.5 10.67,17.67L11,18.23V15.95C9.5,15.05 8.08,14.13 7.33,13.08C6.5,11.92 6.5,10.58 6.5,9.25C8.17,10.25 9.83,11.25 10.67,12.42L11,13V10.7C9.5,9.8 8.08,8.88 7.33,7.83C6.5,6.67 6.5,5.33 6.5,4C8.17,5 9.83,6 10.67,7.17C10.77,7.31 10.86,7.46 10.94,7.62C10.77,7 10.66,6.42 10.65,5.82C10.64,4.31 11.3,2.76 11.96,1.21C12.65,2.69 13.34,4.18 13.35,5.69C13.36,6.32 13.25,6.96 13.07,7.59C13.15,7.45 13.23,7.31 13.33,7.17C14.17,6 15.83,5 17.5,4C17.5,5.33 17.5,6.67 16.67,7.83C15.92,8.88 14.5,9.8 13,10.7V13L13.33,12.42C14.17,11.25 15.83,10.25 17.5,9.25C17.5,10.58 17.5,11.92 16.67,13.08C15.92,14.13 14.5,15.05 13,15.95V18.23L13.33,17.67C14.17,16.5 15.83,15.5 17.5,14.5C17.5,15.83 17.5,17.17 16.67,18.33C15.92,19.38 14.5,20.3 13,21.2V23H11V21.2C9.5,20.3 8.08,19.38 7.33,18.33Z" },
            { Icon.CheckboxBlankCircleOutline, "M12,20A8,8 0 0,1 4,12A8,8 0 0,1 12,4A8,8 0 0,1 20,12A8,8 0 0,1 12,20M12,2A10,10 0 0,0 2,12A10,10 0 0,0 12,22A10,10 0 0,0 22,12A10,10 0 0,0 12,2Z" },
            { Icon.CheckboxMarkedCircleOutline, "M20,12A8,8 0 0,1 12,20A8,8 0 0,1 4,12A8,8 0 0,1 12,4C12.76,4 13.5,4.11 14.2,4.31L15.77,2.74C14.61,2.26 13.34,2 12,2A10,10 0 0,0 2,12A10,10 0 0,0 12,22A10,10 0 0,0 22,12M7.91,10.08L6.5,11.5L11,16L21,6L19.59,4.58L11,13.17L7.91,10.08Z" },
            { Icon.Connection, "M21.4 7.5C22.2 8.3 22.2 9.6 21.4 10.3L18.6 13.1L10.8 5.3L13.6 2.5C14.4 1.7 15.7 1.7 16.4 2.5L18.2 4.3L21.2 1.3L22.6 2.7L19.6 5.7L21.4 7.5M15.6 13.3L14.2 11.9L11.4 14.7L9.3 12.6L12.1 9.8L10.7 8.4L7.9 11.2L6.4 9.8L3.6 12.6C2.8 13.4 2.8 14.7 3.6 15.4L5.4 17.2L1.4 21.2L2.8 22.6L6.8 18.6L8.6 20.4C9.4 21.2 10.7 21.2 11.4 20.4L14.2 17.6L12.8 16.2L15.6 13.3Z" },
            { Icon.Refresh, "M17.65,6.35C16.2,4.9 14.21,4 12,4A8,8 0 0,0 4,12A8,8 0 0,0 12,20C15.73,20 18.84,17.45 19.73,14H17.65C16.83,16.33 14.61,18 12,18A6,6 0 0,1 6,12A6,6 0 0,1 12,6C13.66,6 15.14,6.69 16.22,7.78L13,11H20V4L17.65,6.35Z" },
            { Icon.ViewModuleOutline, "M4 5V18H21V5H4M14 7V10.5H11V7H14M6 7H9V10.5H6V7M6 16V12.5H9V16H6M11 16V12.5H14V16H11M19 16H16V12.5H19V16M16 10.5V7H19V10.5H16Z" }
        };

        /// <summary>
        /// The field and its CLR wrapper are private, so outside code cannot set it; it changes
        /// only through IconPropertyChangedCallback.
        /// </summary>
        private static readonly DependencyProperty SvgDataProperty = DependencyProperty.Register(nameof(SvgData), typeof(string), typeof(AppIcon), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The callback runs only when Icon actually changes, so the default None never triggers
        /// it. SvgData's own default already matches None's table entry.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(Icon), typeof(AppIcon), new PropertyMetadata(Icon.None, IconPropertyChangedCallback));

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(SolidColorBrush), typeof(AppIcon), new PropertyMetadata(Brushes.Black));

        public AppIcon()
        {
            InitializeComponent();
        }

        private string SvgData
        {
            get => (string)GetValue(SvgDataProperty);

            set => SetValue(SvgDataProperty, value);
        }

        public Icon Icon
        {
            get => (Icon)GetValue(IconProperty);

            set => SetValue(IconProperty, value);
        }

        public SolidColorBrush Color
        {
            get => (SolidColorBrush)GetValue(ColorProperty);

            set => SetValue(ColorProperty, value);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an Icon value with no entry in
        /// _iconMap, so a new enum member needs a matching entry there.
        /// </summary>
        private static void IconPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArguments)
        {
            // The cast holds because the property is registered with type Icon, and the callback
            // is registered only on AppIcon.
            var icon = (Icon)eventArguments.NewValue;
            ((AppIcon)dependencyObject).SvgData = _iconMap[icon];
        }
    }
}
