// Stand-in for Xamanimation: its visual tree helper (descendants of a type).
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Xamanimation.Helpers
{
    public static class VisualTreeHelper
    {
        public static IEnumerable<T> GetChildren<T>(this Element element) where T : Element
        {
            foreach (var child in element.LogicalChildren)
            {
                if (child is T match)
                    yield return match;
                foreach (var descendant in GetChildren<T>(child))
                    yield return descendant;
            }
        }
    }
}
