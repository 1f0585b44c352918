/*
 * Shows a remote site in a full-screen web view with a dimmed loading overlay above it, and swaps
 * in a local retry page when a load fails. A view model is the binding context, and its IsLoading
 * flag is the state the web view's events and the overlay share. Navigating sets the flag,
 * Navigated clears it, and bindings show or hide the overlay and spinner from it. The hardware
 * back button steps back through the web view's history before the page lets it go.
 */
using IxlaNia;
using Xamarin.Forms;

public class WebViewPage : ContentPage
{
    private WebView _webView;

    private WebViewModel _viewModel { get; set; }

    public WebViewPage()
    {
        _viewModel = new WebViewModel();

        BindingContext = _viewModel;

        ActivityIndicator activityIndicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Color = Color.Silver
        };
        // Both visibility and spinning follow the flag, so the spinner stops whenever it is
        // hidden.
        activityIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsLoading");
        activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");

        StackLayout loadingLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.Black,
            Opacity = 0.5,
            Children = {
                    activityIndicator
                }
        };
        // Binding the overlay itself also hides the dark backdrop, so the page shows unobscured
        // once loading ends.
        loadingLayout.SetBinding(StackLayout.IsVisibleProperty, "IsLoading");

        _webView = new WebView {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Source = "https://app.portal.example"
        };
        
        _webView.Navigating += (sender, e) => 
        {  
            _viewModel.IsLoading = true;
        };

        _webView.Navigated += (sender, e) => 
        {  
            // Only a navigation already marked as loading is finished here; any other Navigated
            // event is ignored, leaving the flag and source as they are.
            if (_viewModel.IsLoading)
            {
                _viewModel.IsLoading = false;

                if (e.Result == WebNavigationResult.Failure)
                {
                    displayErrorPage(e.Url);
                }
            }
        };

        AbsoluteLayout layout = new AbsoluteLayout();

        // With all flags set, the bounds (0, 0, 1, 1) are proportional, so the view covers the
        // whole layout at any size.
        AbsoluteLayout.SetLayoutFlags(_webView, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(_webView, new Rectangle(0, 0, 1, 1));

        AbsoluteLayout.SetLayoutFlags(loadingLayout, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(loadingLayout, new Rectangle(0, 0, 1, 1));

        layout.Children.Add(_webView);
        // Because it is added after the web view, the overlay is drawn on top of it.
        layout.Children.Add(loadingLayout);

        Content = layout;
    }

    protected override bool OnBackButtonPressed()
    {
        if (_webView.CanGoBack) 
        {
            _webView.GoBack();
            // Returning true consumes the press; returning false lets the platform handle it.
            return true;
        }

        return false;
    }

    private void displayErrorPage(string returnUrl)
    {
        var source = new HtmlWebViewSource();

        // Single quotes are replaced with their URL-encoded form so the address cannot end the
        // single-quoted script string early. Tapping anywhere in the body runs retryPage, which
        // replaces the error page in history with the failed address.
        source.Html = @"
            <!DOCTYPE html>
            <html>
                <head>
                    <style type='text/css'>
                        html,body {
                            margin: 0;
                            padding: 0;
                            height: 100%;
                            background: #00687e;
                            color: #fff;
                        }

                        table {
                            border: 0;
                            width: 100%;
                            height: 100%;
                        }

                        td {
                            vertical-align: middle;
                            text-align: center;
                        }

                        p {
                            max-width: 75%;
                            margin: 1em auto;
                        }
                    </style>

                    <script type='text/javascript'>
                        function retryPage() {
                            window.location.replace('" + returnUrl.Replace("'", "%27") + @"');
                            return false;
                        }
                    </script>
                </head>
                <body onclick='return retryPage()'>
                    <table>
                        <tr>
                            <td>
                                <p><b>Can't connect to the server.  Check your network settings and try again.</b></p>
                                <p>Tap the screen to try again.</p>
                            </td>
                        </tr>
                    </table>
                </body>
            </html>
        ";

        // Assigning the HTML source replaces the failed page with the retry message.
        _webView.Source = source;
    }
}
