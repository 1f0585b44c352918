/*
 * Starts the app with one page that hosts a web view; the lifecycle handlers do nothing.
 */
using Xamarin.Forms;

namespace IxlaNia
{
    public class App : Application
    {
        public App()
        {
            MainPage = new WebViewPage();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
