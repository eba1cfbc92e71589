/*
 * Shows a modal page with a title and an HTML fragment wrapped in a fixed grey-and-white styled
 * document. The constructor makes the page its own binding context and builds Html before
 * InitializeComponent, so XAML bindings read the finished values. The close handler pops the
 * modal.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Current.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoModal : ContentPage
    {
        public String Html { get; set; }

        /// <summary>
        /// The {Body} placeholder is swapped for the caller's text as is, so that text may carry
        /// its own tags, such as h4 headings.
        /// </summary>
        private String HtmlTemplate = @"
            <html>
                <style>
                    html {
                        background-color: #606060;
                        padding: 16px;
                        margin: 0;
                    }
                    body {
                        padding: 0;
                        margin: 0;
                        color: white;
                        background-color: #606060;
                        font-family: -apple-system-body, BlinkMacSystemFont, sans-serif;
                    }
                    a {
                        color: white;
                    }
                    h4 {
                        margin: 0 9px 0 0;
                    }
                </style>
                <body>{Body}</body>
            </html>";

        public InfoModal(string title, string body)
        {
            BindingContext = this;
            Title = title;

            // Html has no change notification, so it must be set before InitializeComponent. A
            // null body simply removes the placeholder.
            Html = HtmlTemplate.Replace("{Body}", body);

            InitializeComponent();
        }

        /// <summary>
        /// This handler is async void because it is an event handler.
        /// </summary>
        private async void OnCloseButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }
    }
}
