using System.Windows;
using System.Windows.Media;

namespace Dwg.UI.Utility
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// The first element of type T in the visual trees of the application's windows, depth
        /// first; null when none.
        /// </summary>
        public static T FindChild<T>(this Application application) where T : DependencyObject
        {
            foreach (Window window in application.Windows)
            {
                var found = FindChild<T>(window);
                if (found != null)
                    return found;
            }

            return null;
        }

        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            var match = parent as T;
            if (match != null)
                return match;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var found = FindChild<T>(VisualTreeHelper.GetChild(parent, i));
                if (found != null)
                    return found;
            }

            return null;
        }
    }
}
