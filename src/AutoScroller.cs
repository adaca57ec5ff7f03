/*
 * Attached property that scrolls a ScrollViewer to its bottom whenever the property's value
 * changes. It is typed as object so that any bound value, such as growing content, can act as the
 * trigger. On any element other than a ScrollViewer a change does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObbeNor
{
    public static class AutoScroller
    {
        public static readonly DependencyProperty AutoScrollProperty = DependencyProperty.RegisterAttached("AutoScroll",
          typeof(object), typeof(AutoScroller), new PropertyMetadata(false, AutoScrollPropertyChanged));

        public static object GetAutoScroll(DependencyObject obj)
        {
            return obj.GetValue(AutoScrollProperty);
        }

        public static void SetAutoScroll(DependencyObject obj, object value)
        {
            obj.SetValue(AutoScrollProperty, value);
        }

        private static void AutoScrollPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = d as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToBottom();
            }
        }
    }
}
