// Stand-in for the phone under the app: the Xamarin.Forms platform services (main-thread calls run at
// once, timers, fixed named sizes, no drawing) and the device services the app asks DependencyService
// for: the toast and text to speech, both printed to standard output.
using AllertaMeteo.Service;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    class Platform : IPlatformServices, ISystemResourcesProvider, IToast, ITextToSpeech
    {
        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => "Console";

        /// <summary>
        /// Runs the action at once on the calling thread and returns after it, whereas
        /// Xamarin.Forms platforms queue it on the UI thread.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Run(async () =>
            {
                do
                {
                    await Task.Delay(interval);
                }
                while (callback());
            });
        }

        /// <summary>
        /// Every named size is 14 here, whereas device platforms give a size for each NamedSize.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        public void QuitApplication() => Environment.Exit(0);
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void SendToast(string message) => Console.WriteLine("[toast] " + message);
        public void Speak(string text) => Console.WriteLine("[voce] " + text);
        public bool IsSpeaking() => false;
    }
}
