/*
 * Tabbed page adding a bindable boolean IsHidden, false by default, whose wrapper property goes
 * through GetValue and SetValue so bindings see changes.
 */
using System;
using Xamarin.Forms;

namespace Current.Controls
{
    public class HideableTabbedPage : TabbedPage
    {
        public static readonly BindableProperty IsHiddenProperty =
            BindableProperty.Create("IsHidden", typeof(Boolean), typeof(HideableTabbedPage), false);
        public Boolean IsHidden
        {
            get => (Boolean)GetValue(IsHiddenProperty);
            set => SetValue(IsHiddenProperty, value);
        }
    }
}
