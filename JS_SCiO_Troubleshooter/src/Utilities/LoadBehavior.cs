/*
 * Attached property that runs an ICommand when a FrameworkElement loads, so XAML can wire a
 * view-model command to the Loaded event. Setting the property hooks Loaded through a
 * changed-callback. The handler reads the property again at load time, so the latest assigned
 * command runs, always with a null parameter.
 */
using System.Windows;
using System.Windows.Input;

namespace JS_SCiO_Troubleshooter.Utilities
{
    public static class LoadBehavior
    {
        public static readonly DependencyProperty OnLoadedCommandProperty = DependencyProperty.RegisterAttached("OnLoadedCommand", typeof(ICommand), typeof(LoadBehavior), new PropertyMetadata(OnLoadedCommandPropertyChangedCallback));

        public static ICommand GetOnLoadedCommand(FrameworkElement element) => (ICommand)element.GetValue(OnLoadedCommandProperty);

        public static void SetOnLoadedCommand(this FrameworkElement element, ICommand command) => element.SetValue(OnLoadedCommandProperty, command);

        private static void OnLoadedCommandPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArguments)
        {
            if (dependencyObject is not FrameworkElement frameworkElement)
            {
                return;
            }

            var command = GetOnLoadedCommand(frameworkElement);

            // Removing the handler before adding it keeps exactly one subscription, even when the
            // property is set several times on the same element.
            frameworkElement.Loaded -= OnLoaded;
            frameworkElement.Loaded += OnLoaded;

            // InitializeComponent() has already been called
            if (frameworkElement.IsLoaded)
            {
                // An element that is already loaded will not raise Loaded for this assignment, so
                // the command runs right away instead.
                command?.Execute(null);
            }
        }

        private static void OnLoaded(object sender, RoutedEventArgs eventArguments) => GetOnLoadedCommand((FrameworkElement)sender)?.Execute(null);
    }
}
