/*
 * Converts an element's layout bounds into a position relative to its outermost visual ancestor by
 * adding each ancestor's position and translation.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;

namespace ExtentionMethods {
    public static class Extensions {
        public static Rectangle GetScreenBounds(this VisualElement element) {
            Rectangle bounds = element.Bounds;
            // Climbing stops at the first parent that is not a VisualElement, and the element's
            // own translation is not added.
            while (element.Parent != null && (element.Parent.GetType().IsSubclassOf(typeof(VisualElement)) || element.Parent.GetType() == typeof(VisualElement))) {
                element = (VisualElement)element.Parent;
                bounds.X += element.X;
                bounds.Y += element.Y;
                bounds.X += element.TranslationX;
                bounds.Y += element.TranslationY;
            }
            return bounds;
        }
    }
}
