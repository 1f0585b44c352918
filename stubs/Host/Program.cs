// Stand-in for the phone: the Xamarin.Forms platform that hosts the app, and the native WebView of
// its page. The phone can't run here; this console program sets Forms up, starts the app, loads
// the WebView's sources with HttpClient and reads commands from standard input: back, open URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

public class HostPlatform : IPlatformServices, ISystemResourcesProvider
{
    public static void SetUp()
    {
        Device.PlatformServices = new HostPlatform();
        DependencyService.Register<ISystemResourcesProvider, HostPlatform>();
    }

    public bool IsInvokeRequired => false;
    public string RuntimePlatform => "Host";
    /// <summary>
    /// Runs the action at once on the calling thread, where Xamarin.Forms platforms post it to the
    /// UI thread to run later, so work queued this way finishes before the caller goes on.
    /// </summary>
    public void BeginInvokeOnMainThread(Action action) => action();
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    /// <summary>
    /// Gives an empty dictionary, so none of the device styles a real platform supplies are
    /// present.
    /// </summary>
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
    public Ticker CreateTicker() => throw new NotSupportedException();
    public string GetHash(string input) => throw new NotSupportedException();
    public string GetMD5Hash(string input) => throw new NotSupportedException();
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
    public Color GetNamedColor(string name) => throw new NotSupportedException();
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
    public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
    public void OpenUriAction(Uri uri) => throw new NotSupportedException();
    /// <summary>
    /// Throws, where Xamarin.Forms platforms schedule the callback and repeat it while it returns
    /// true, so any Device.StartTimer call fails on this host.
    /// </summary>
    public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
    public void QuitApplication() => throw new NotSupportedException();
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
}

public static class Program
{
    public static void Main()
    {
        HostPlatform.SetUp();
        var app = new IxlaNia.App();
        app.SendStart();

        var layout = (AbsoluteLayout)((ContentPage)app.MainPage).Content;
        var webView = (WebView)layout.Children[0];
        var overlay = layout.Children[1];
        IWebViewController controller = webView;
        var http = new HttpClient();
        var history = new List<WebViewSource>();
        var pending = new Queue<(WebViewSource Source, WebNavigationEvent Event)>();
        pending.Enqueue((webView.Source, WebNavigationEvent.NewPage));

        webView.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
            {
                pending.Enqueue((webView.Source, WebNavigationEvent.NewPage));
            }
        };
        controller.GoBackRequested += (sender, e) =>
        {
            history.RemoveAt(history.Count - 1);
            pending.Enqueue((history[history.Count - 1], WebNavigationEvent.Back));
        };

        for (string command = ""; command != null; command = Console.ReadLine())
        {
            if (command == "back" && !app.MainPage.SendBackButtonPressed())
            {
                app.SendSleep();
                return;
            }
            if (command.StartsWith("open "))
            {
                pending.Enqueue((new UrlWebViewSource { Url = command.Substring(5) }, WebNavigationEvent.NewPage));
            }

            while (pending.Count > 0)
            {
                var (source, navigationEvent) = pending.Dequeue();
                string url = (source as UrlWebViewSource)?.Url ?? "html page";
                controller.SendNavigating(new WebNavigatingEventArgs(navigationEvent, source, url));
                bool overlayWhileLoading = overlay.IsVisible;

                var result = WebNavigationResult.Success;
                string text = "";
                if (source is HtmlWebViewSource html)
                {
                    text = ", text: " + Regex.Replace(Regex.Replace(html.Html, "<head>.*</head>|<[^>]*>", " ", RegexOptions.Singleline), @"\s+", " ").Trim();
                }
                else
                {
                    try
                    {
                        // Only fetches and discards the response, without rendering anything; a
                        // reply with an error status still counts as Success, because only an
                        // HttpRequestException sets Failure.
                        http.GetAsync(url).GetAwaiter().GetResult().Dispose();
                    }
                    catch (HttpRequestException)
                    {
                        result = WebNavigationResult.Failure;
                    }
                }

                if (navigationEvent != WebNavigationEvent.Back && result == WebNavigationResult.Success)
                {
                    history.Add(source);
                }
                controller.CanGoBack = history.Count > 1;
                controller.SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, url, result));
                Console.WriteLine($"{url}: {result}, overlay shown while loading: {overlayWhileLoading}, after: {overlay.IsVisible}{text}");
            }
        }
    }
}
