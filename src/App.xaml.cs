/*
 * Boots the WPF application. The private constructor chooses a feature-flag provider: a flags.json
 * under the common application data folder, else next to the executable, else an empty in-memory
 * provider. It then builds the DI container and hands its feature service to FeaturesManager.
 * OnStartup loads timeouts, creates the VSCom instance, sets the UI culture from the
 * registry-selected language, reports a session start, hooks the exception and background-thread
 * handlers, and shows MainWindow bound to a MainViewModel whose Start runs once the window has
 * loaded. OnExit reports the session end, waiting at most the configured web-request timeout.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ObbeNor.Properties;
using Zalrevel.Events.Models.Common;
using Zalrevel.Events.Models.Enums;
using ObbeNor.FeatureServices;
using Lleap.Common.Configs;
using SharedConfigurations = Lleap.Common.Configs.SharedConfigurations;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.Simulator.Update.Common;
using Lleap.Simulator.Update.Library;
using Microsoft.Extensions.DependencyInjection;
using OpenFeature;
using OpenFeature.Providers.Memory;
using VsComLibPort;
using Exception = System.Exception;
using Tools = Lleap.Simulator.Update.Common.Tools;
using UnifiedTools;

namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Assigned in OnStartup; VSCom returns null until then.
        /// </summary>
        private static VSCom _vscom;
        internal static VSCom VSCom => _vscom;


        /// <summary>
        /// Set in OnStartup from the registry language, or "en" when none is stored.
        /// </summary>
        public static string SelectedLanguage;

        /// <summary>
        /// Assigned once in the constructor, which WPF runs before OnStartup.
        /// </summary>
        public static IServiceProvider Services { get; private set; }

        // --------------------------------------------------

        private SharedConfigurations.ITimeouts _timeouts;

        /// <summary>
        /// Runs before OnStartup, so the flag provider and FeaturesManager are ready before any
        /// window exists; it lies outside OnStartup's try, so a failure here is not caught there.
        /// </summary>
        private App()
        {
            // try to get the path to the features file in zalrevel, then in the exe path
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Zalrevel Medical",
                "LLEAP",
                "Features");

            // The folder is only checked for existence here; when it is missing, flags.json is
            // looked for in the executable's base directory instead.
            if (!Directory.Exists(folder))
            {
                Log.Error("Failed creating ProgramData directory, falling back to BaseDirectory");
                folder = AppDomain.CurrentDomain.BaseDirectory;
            }

            var path = Path.Combine(folder, "flags.json");

            if (File.Exists(path))
            {
                // The provider is set synchronously, so it is in place before the container is
                // built and FeaturesManager is initialized below.
                Api.Instance.SetProviderAsync(new JsonFileProvider(path)).GetAwaiter().GetResult();
            }
            else
            {
                Log.Info($"Feature flag file not found at: {path}");
                // With no file, an InMemoryProvider holding no flags is set, so flag lookups fall
                // back to the defaults their callers pass.
                Api.Instance.SetProviderAsync(new InMemoryProvider()).GetAwaiter().GetResult();
            }

            var collection = new ServiceCollection();
            collection.AddFeatureServices();
            // ValidateOnBuild makes a missing dependency of the registered services fail here in
            // the constructor rather than on first use; ValidateScopes rejects scoped services
            // resolved from the root provider.
            Services = collection.BuildServiceProvider(new ServiceProviderOptions
            {
                ValidateOnBuild = true,
                ValidateScopes = true
            });

            // GetRequiredService throws if AddFeatureServices did not register IFeatureService.
            FeaturesManager.Initialize(Services.GetRequiredService<IFeatureService>());
        }
        //---------------------------------------------------------------

        protected override void OnStartup(StartupEventArgs e)
        {
            // Any startup failure is logged and reported, not rethrown, and ends the app.
            try
            {
                base.OnStartup(e);

                // Timeouts are read first so the catch below and OnExit can bound their waits; if
                // this throws, _timeouts stays null and those waits use 0.
                _timeouts = new ConfigStore(Log.Info).Build<SharedConfigurations.ITimeouts>();

                _vscom = new VSCom();
                ConfigurationManager.AppSettings["lang"] = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

                // read selected language manually to handle the new language
                var lang = InstallationManager.Instance.GetInstallation(InstallationManager.InstallationEnum.Eyes)
                    .GetProductRegistryEntry(Path.Combine("Languages", "Simulator Update"), "Selected");

                // A missing registry value falls back to English.
                if (lang == null)
                {
                    lang = "en";
                }

                // The CultureInfo constructor throws for an unknown culture name; that lands in
                // the catch, which shuts the app down.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
                App.SelectedLanguage = lang;

                // The returned task is not awaited, so startup continues while the session-start
                // event is sent.
                LleapEventHubHandlerService.Instance(Assembly.GetExecutingAssembly()).SendApplicationSessionStartEventAsync().ConfigureAwait(true);

                // Hooked inside the try, so exceptions thrown earlier in OnStartup reach only the
                // catch below.
                Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
                // Keeps the main window's cursor in step with BackgroundThread.IsRunning.
                BackgroundThread.Instance.PropertyChanged += BackgroundThread_PropertyChanged;

                // init the UI stuff
                var window = new MainWindow(LleapEventHubHandlerService.Instance());
                // Assigned explicitly so MainViewModel.Close and the cursor handler reach this
                // window through Application.Current.MainWindow.
                MainWindow = window;

                var model = new MainViewModel(LleapEventHubHandlerService.Instance());
                window.DataContext = model;

                // The wizard starts only after the window has loaded, so StartupChecker receives a
                // shown window and the first step starts in a visible window.
                window.Loaded += (o, r) =>
                {
                    window.Activate();
                    // Topmost was set just before Show to bring the window to the front; clearing
                    // it on load stops it staying above other windows.
                    window.Topmost = false;
                    window.Focus();

                    // A command line containing "/restarted" skips the prerequisite check;
                    // Contains matches that text anywhere in the command line.
                    if (!Environment.CommandLine.Contains("/restarted"))
                    {
                        // check some prereqs
                        if (!StartupChecker.StartupCheck(window))
                        {
                            window.Close();
                            return;
                        }
                    }

                    if (!model.Start())
                    {
                        window.Close();
                        return;
                    }
                };

                window.Topmost = true;
                window.Show();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in OnStartup");

                // Waits at most WebRequestTimeoutMs so a slow event hub cannot hang the handler.
                // Without timeouts, when reading them failed, it is not waited for.
                LleapEventHubHandlerService.Instance().SendGenericLogEventAsync(LogLevel.Error, "Error in OnStartup", ex)
                    .Wait(_timeouts?.WebRequestTimeoutMs ?? 0);
                // Shutdown raises the Exit event, so OnExit still sends the session-end event.
                Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // With WebRequestTimeoutMs of 5000, for example, exit is delayed at most five seconds;
            // a wait of 0 returns at once.
            LleapEventHubHandlerService.Instance().SendApplicationSessionEndEventAsync().Wait(_timeouts?.WebRequestTimeoutMs ?? 0);
            base.OnExit(e);
        }

        //---------------------------------------------------------------

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is left false, so after logging and reporting, WPF still treats the
            // exception as unhandled.
            Log.Error(e.Exception, "Unhandled exception");

            // Blocks the UI thread for up to WebRequestTimeoutMs while the report is sent.
            LleapEventHubHandlerService.Instance().SendGenericLogEventAsync(LogLevel.Error, "Error in OnDispatcherUnhandledException", e.Exception)
                .Wait(_timeouts.WebRequestTimeoutMs);
        }

        private void BackgroundThread_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Returns when there is no current Application, for example after shutdown.
            if (Application.Current == null)
            {
                return;
            }

            // BeginInvoke runs the cursor change on the UI thread without blocking the caller; the
            // null checks are repeated inside because the app can close before the queued action
            // runs.
            Application.Current.Dispatcher.BeginInvoke(
            (Action)(() =>
            {
                if (Application.Current != null && Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Cursor = BackgroundThread.Instance.IsRunning ? Cursors.Wait : Cursors.Arrow;
                }
            }));
        }

        /// <summary>
        /// Because the method is async void, an exception from the send surfaces on the dispatcher,
        /// where OnDispatcherUnhandledException logs it.
        /// </summary>
        private async void LocalClickEventHandler(object sender, RoutedEventArgs e)
        {
            await LleapEventHubHandlerService.Instance().SendClickUserInteractionEventAsync((sender as FrameworkElement), GetType());
        }
    }
}
