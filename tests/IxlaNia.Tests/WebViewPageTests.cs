/*
 * Checks the app's web view page by building the App on the host platform, taking the WebView and
 * the overlay StackLayout from the page's AbsoluteLayout by position, and sending Navigating and
 * Navigated events straight through IWebViewController, so no page is ever loaded. xUnit makes a
 * new instance for each test, so each test starts from a fresh App. The overlay's first child is
 * taken as its ActivityIndicator.
 */
using IxlaNia;
using Xamarin.Forms;
using Xunit;

public class WebViewPageTests
{
    readonly App _app;
    readonly WebView _webView;
    readonly StackLayout _overlay;

    public WebViewPageTests()
    {
        HostPlatform.SetUp();
        _app = new App();
        var layout = (AbsoluteLayout)((ContentPage)_app.MainPage).Content;
        _webView = (WebView)layout.Children[0];
        _overlay = (StackLayout)layout.Children[1];
    }

    IWebViewController Controller => _webView;

    bool SpinnerRunning => ((ActivityIndicator)_overlay.Children[0]).IsRunning;

    void SendNavigated(WebNavigationResult result)
    {
        Controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, _webView.Source, "https://app.portal.example", result));
    }

    [Fact]
    public void StartShowsThePortalUnderTheLoadingOverlay()
    {
        Assert.IsType<WebViewPage>(_app.MainPage);
        Assert.Equal("https://app.portal.example", ((UrlWebViewSource)_webView.Source).Url);
        Assert.True(_overlay.IsVisible);
    }

    [Fact]
    public void LoadingOverlayShowsWhileAPageLoads()
    {
        // Ends the startup load first, so the Navigating that follows is checked as a later
        // navigation rather than the first one.
        SendNavigated(WebNavigationResult.Success);
        Controller.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, _webView.Source, "https://app.portal.example"));
        Assert.True(_overlay.IsVisible);
        Assert.True(SpinnerRunning);

        var source = _webView.Source;
        SendNavigated(WebNavigationResult.Success);
        Assert.False(_overlay.IsVisible);
        Assert.False(SpinnerRunning);
        Assert.Same(source, _webView.Source);
    }

    [Fact]
    public void FailedNavigationShowsTheOfflineErrorPage()
    {
        SendNavigated(WebNavigationResult.Failure);
        Assert.False(_overlay.IsVisible);
        var errorPage = Assert.IsType<HtmlWebViewSource>(_webView.Source);
        Assert.Contains("Can't connect to the server", errorPage.Html);
        Assert.Contains("window.location.replace('https://app.portal.example')", errorPage.Html);

        // A second failure while the error page is already shown keeps the same HtmlWebViewSource
        // instead of building a new one.
        SendNavigated(WebNavigationResult.Failure);
        Assert.Same(errorPage, _webView.Source);
    }

    [Fact]
    public void BackButtonGoesBackInTheWebHistory()
    {
        int goBackRequests = 0;
        Controller.GoBackRequested += (sender, e) => goBackRequests++;
        // With CanGoBack still false, the page reports the back button as unhandled and raises no
        // GoBackRequested, which is the case where the host program puts the app to sleep and
        // exits.
        Assert.False(_app.MainPage.SendBackButtonPressed());
        Assert.Equal(0, goBackRequests);

        Controller.CanGoBack = true;
        Assert.True(_app.MainPage.SendBackButtonPressed());
        Assert.Equal(1, goBackRequests);
    }
}
