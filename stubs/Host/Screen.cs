// Stand-in for the phone and its Xamarin.Forms platform: the screen as text, and the commands a user types (tap, back, sleep, resume, quit).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public partial class Phone
    {
        /// <summary>Something on the screen that a tap can find: its text (or automation name) and what tapping it does.</summary>
        class Target
        {
            public string Text;
            public Action Tap;
        }

        readonly List<Target> targets = new List<Target>();
        readonly List<Target> alertTargets = new List<Target>();

        void Command(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0) return;
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap": Tap(argument); break;
                case "back": Back(); break;
                case "sleep": if (App != null) App.SendSleep(); break;
                case "resume": if (App != null) App.SendResume(); break;
                case "quit": Quit = true; break;
                default: Out.WriteLine("Unknown command: " + line); break;
            }
        }

        /// <summary>Taps the first element showing TEXT: alert buttons first, then the screen in order; exact before partial.</summary>
        void Tap(string text)
        {
            // A tap is found by matching on-screen text, not by touch position as on a device, so
            // two elements with the same text resolve to the first match.
            BuildScreen();
            var target = Find(alertTargets, text) ?? Find(targets, text);
            if (target == null) Out.WriteLine("Nothing to tap: " + text);
            else target.Tap();
        }

        static Target Find(List<Target> list, string text) =>
            list.FirstOrDefault(t => t.Text == text)
            ?? list.FirstOrDefault(t => string.Equals(t.Text, text, StringComparison.OrdinalIgnoreCase))
            ?? list.FirstOrDefault(t => text.Length > 0 && t.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>The phone's back button: pops inside a modal NavigationPage, else pops the top modal.</summary>
        void Back()
        {
            // With no modal page open, back does nothing, and the page's back-button handler is
            // never asked, whereas Android would offer the press to the page and then pop the main
            // navigation or close the app.
            if (modals.Count == 0) return;
            if (modals[modals.Count - 1] is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1)
                Watch(nav.PopAsync());
            else
                Watch(App.NavigationProxy.PopModalAsync());
        }

        /// <summary>Delivers a tap to the nearest element up the tree that takes taps, as the platform would.</summary>
        void TapElement(Element element, string text)
        {
            // Taps are delivered by walking up the element tree to the first handler, instead of
            // by hit-testing touch input as Android does.
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsEnabled) break;
                switch (e)
                {
                    case Span span when span.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        var label = Ancestor<Label>(span);
                        foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(label);
                        return;
                    case Button button:
                        ((IButtonController)button).SendClicked();
                        return;
                    case ImageButton imageButton:
                        ((IButtonController)imageButton).SendClicked();
                        return;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
                        return;
                    case Cell cell when cell.Parent is ListView list:
                        int index = list.TemplatedItems.IndexOf(cell);
                        if (index >= 0) { list.NotifyRowTapped(index, cell); return; }
                        break;
                }
            }
            Out.WriteLine("Nothing happens: " + text + " takes no taps");
        }

        static T Ancestor<T>(Element element) where T : Element
        {
            for (var e = element?.Parent; e != null; e = e.Parent)
                if (e is T found) return found;
            return null;
        }

        /// <summary>Prints the top page: title, tabs, toolbar items, each visible element's text in tree order, then an open alert.</summary>
        string BuildScreen()
        {
            targets.Clear();
            alertTargets.Clear();
            var screen = new StringBuilder();
            screen.AppendLine("----");
            var chain = ShownChain();
            if (chain.Count == 0) screen.AppendLine("(no page)");
            else
            {
                var page = chain[chain.Count - 1];
                screen.AppendLine("Title: " + page.Title);

                foreach (var tabbed in chain.OfType<TabbedPage>())
                {
                    var tabs = new List<string>();
                    foreach (var child in tabbed.Children)
                    {
                        var tab = child;
                        tabs.Add((tab == tabbed.CurrentPage ? "*" : "") + tab.Title);
                        targets.Add(new Target { Text = tab.Title ?? "", Tap = () => tabbed.CurrentPage = tab });
                    }
                    screen.AppendLine("Tabs: " + string.Join(" | ", tabs));
                }

                var items = chain.SelectMany(p => p.ToolbarItems).ToList();
                if (items.Count > 0)
                {
                    var names = new List<string>();
                    foreach (var item in items)
                    {
                        var toolbarItem = item;
                        string name = !string.IsNullOrEmpty(item.Text) ? item.Text : AutomationProperties.GetName(item) ?? "";
                        names.Add(name);
                        targets.Add(new Target { Text = name, Tap = () => ((IMenuItemController)toolbarItem).Activate() });
                    }
                    screen.AppendLine("Toolbar: " + string.Join(" | ", names));
                }

                foreach (var child in Children(page)) Print(child, 0, screen);
            }

            var alert = OpenAlert;
            if (alert != null)
            {
                screen.AppendLine("ALERT: " + alert.Title + " / " + alert.Message);
                // The alert resolves only when its button is tapped, and Back does not dismiss it
                // the way the Android back button would.
                if (alert.Accept != null) AlertButton(screen, alert.Accept, () => alert.SetResult(true));
                if (alert.Cancel != null) AlertButton(screen, alert.Cancel, () => alert.SetResult(false));
            }
            return screen.ToString();
        }

        void AlertButton(StringBuilder screen, string text, Action answer)
        {
            screen.AppendLine("[" + text + "]");
            alertTargets.Add(new Target { Text = text, Tap = answer });
        }

        void Print(Element element, int indent, StringBuilder screen)
        {
            if (element is Page) return;
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0)) return;
            string name = AutomationProperties.GetName(element);
            switch (element)
            {
                case Label label:
                    if (label.FormattedText != null)
                        foreach (var span in label.FormattedText.Spans) Line(screen, indent, span.Text, span);
                    else if (!string.IsNullOrWhiteSpace(label.Text)) Line(screen, indent, label.Text, label);
                    else NameLine(screen, indent, name, label);
                    return;
                case Button button:
                    if (!string.IsNullOrWhiteSpace(button.Text)) Line(screen, indent, button.Text, button);
                    else NameLine(screen, indent, name, button);
                    return;
                case WebView web:
                    NameLine(screen, indent, name, web);
                    if (web.Source is HtmlWebViewSource html) Line(screen, indent, HtmlText(html.Html), web);
                    else if (webStatus.TryGetValue(web, out var status)) Line(screen, indent, "WebView: " + status.Value, web);
                    return;
                case ListView list:
                    NameLine(screen, indent, name, list);
                    if (list.HeaderElement != null) Print(list.HeaderElement, indent, screen);
                    foreach (var cell in list.TemplatedItems.OfType<ViewCell>()) Print(cell.View, indent + 2, screen);
                    if (list.FooterElement != null) Print(list.FooterElement, indent, screen);
                    return;
            }
            NameLine(screen, indent, name, element);
            foreach (var child in Children(element)) Print(child, indent, screen);
        }

        void NameLine(StringBuilder screen, int indent, string name, Element element)
        {
            if (string.IsNullOrWhiteSpace(name)) return;
            AddLine(screen, indent, "[" + OneLine(name) + "]", OneLine(name), element);
        }

        void Line(StringBuilder screen, int indent, string text, Element element)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            AddLine(screen, indent, OneLine(text), OneLine(text), element);
        }

        void AddLine(StringBuilder screen, int indent, string shown, string text, Element element)
        {
            screen.Append(' ', indent).AppendLine(shown);
            targets.Add(new Target { Text = text, Tap = () => TapElement(element, text) });
        }

        static string OneLine(string text) => Regex.Replace(text, @"\s+", " ").Trim();

        static string HtmlText(string html)
        {
            if (string.IsNullOrEmpty(html)) return "";
            html = Regex.Replace(html, @"<(script|style)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<[^>]*>", " ");
            return OneLine(WebUtility.HtmlDecode(html));
        }
    }
}
