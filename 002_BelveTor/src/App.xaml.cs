/*
 * Runs the application's startup, its single-instance callbacks and its last-chance exception
 * handling. After the base startup, PreformStartup does the following in order: it configures
 * log4net, stops preview builds that lack a licence file, hooks the dispatcher exception handler,
 * starts the scope server and upgrades settings. It then initializes the sensor paths, applies the
 * language, and builds and shows the main window with its view model. The settings upgrade flag is
 * shared with SensorPaths.Initialize, so that call must stay between the upgrade and the point
 * where the flag is cleared. One event aggregator is shared by the main view model and the
 * exception view model. Later launches of the program are only logged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using log4net;
using log4net.Config;
using BelveTor.Languages;
using BelveTor.Services;
using BelveTor.ViewModel;
using ApplicationInstanceManager;
using BelveTor.Model.ScopeServer;
using System.Windows.Markup;
using System.Text;
using BelveTor.Helpers;

namespace BelveTor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : InstanceAwareApplication
    {
        /// <summary>
        /// Class-wide logger for the instance callbacks. PreformStartup takes its own logger, but
        /// only after XmlConfigurator.Configure has run.
        /// </summary>
        private static readonly log4net.ILog Log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        Window _mainWindow;
        /// <summary>
        /// Set on the first unhandled dispatcher exception and never cleared. Only that first
        /// exception opens the exception dialog; any later one returns at once.
        /// </summary>
        bool _HandlingUnhandledException = false;
        /// <summary>
        /// One aggregator is passed to both the main window's view model and the exception view
        /// model, so both use the same event bus.
        /// </summary>
        Microsoft.Practices.Prism.PubSubEvents.IEventAggregator _aggregator = new Microsoft.Practices.Prism.PubSubEvents.EventAggregator();

        public App() : base(AwarenessLevel.NoShutdown)
        {
        }

        protected override String GenerateApplicationId()
        {
            return "39a4ef5a-6691-4dc3-b63e-284ed353ddf2";
        }

        /// <summary>
        /// Nothing here is awaited, so the rest of startup runs synchronously inside
        /// PreformStartup.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e, Boolean? isFirstInstance)
        {
            // Always call the base method so that OnStartupNextInstance
            // is called for subsequent instances.
            base.OnStartup(e, isFirstInstance);

            PreformStartup();
        }

        private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
        }

        /// <summary>
        /// A licence file is demanded for release type "ENG" and for any type starting with
        /// "ALPHA". For example, "ALPHA2" needs one and "BETA" does not.
        /// </summary>
        private Boolean LicenseFileRequired()
        {
            if (Model.Versions.RELEASE_TYPE == "ENG")
            {
                return true;
            }
            else if (Model.Versions.RELEASE_TYPE.StartsWith("ALPHA"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the licence file from the user's Documents folder and decodes it with the system
        /// default code page. It accepts the file only when both marker strings appear. Any
        /// exception, such as a missing file, leaves the result false.
        /// </summary>
        private Boolean VerifyLicenseFile()
        {
            byte[] lic = new byte[1000];
            string val = null;
            FileStream key = null;
            bool foundKey = false;
            try
            {
                key = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Contoso\NextGen\NextGenPreview.lic", FileMode.Open);
                key.Read(lic, 0, Convert.ToInt32(key.Length));
                val = System.Text.Encoding.Default.GetString(lic, 0, Convert.ToInt32(key.Length));
                if (val.Length > 0)
                {
                    if (val.Contains("[NextGenPreviewLicense]") && val.Contains("Key=InternalUseOnly"))
                    {
                        foundKey = true;
                    }
                }
            }
            catch (Exception ex)
            {}
            return foundKey;
        }

        private void PreformStartup()
        {
            // log4net is configured from the application config before the first message is
            // logged.
            XmlConfigurator.Configure();
            ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            logger.Debug("Application Startup");

            // Preview builds run only with their licence key file.
            if (LicenseFileRequired() && !VerifyLicenseFile())
            {
                logger.Error("No licence key file for this build");
                // Shutdown returns before the exception handler, the scope server or the main
                // window exist.
                Shutdown();
                return;
            }

            // From here on, exceptions raised on the UI thread reach
            // App_DispatcherUnhandledException.
            DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            ScopeServer.StartServer();

            //upgrade settings as required when the application has changed version
            BelveTor.Properties.Settings.Default.Reload();
            // Upgrade copies the previous version's values, including this flag's old value, so
            // the flag is forced back to true. SensorPaths.Initialize reads the flag to copy the
            // per-family path settings, and the flag is only cleared and saved further down.
            if (BelveTor.Properties.Settings.Default.SettingsUpgradeRequired)
            {
                // upgrade the settings
                BelveTor.Properties.Settings.Default.Upgrade();

                // keep the flag set so the sensor paths are upgraded as well
                BelveTor.Properties.Settings.Default.SettingsUpgradeRequired = true;
            }
            SensorPaths.Initialize(ProductFamily.Families);

            #region Set App Language
            var languageToUse = BelveTor.Properties.Settings.Default.SelectedLanguage;
            // A stored "tw" is mapped to the tag "zh-tw" before it names the translations and the
            // window language.
            if (languageToUse == "tw")
            {
                languageToUse = "zh-tw";
            }

            BelveTor.Languages.Translations.Instance.Name = languageToUse;
            // The thread cultures stay English whatever language is chosen. Only the translations
            // and the window's Language follow the selection.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en");

            // Ensure Code Behind of XAML files also uses the current language
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");
            #endregion

            _mainWindow = new View.MainWindow();

            // Switching between language, load a default 
            // language into the window and its children
            _mainWindow.Language = XmlLanguage.GetLanguage(languageToUse);
            
            MainWindowViewModel vm = new MainWindowViewModel(_aggregator);

            // Setup a event to listen for the language setting to change
            vm.HomeScreenVM.UserPreferences.PropertyChanged += new PropertyChangedEventHandler((s, se) => 
            {
                if (se.PropertyName == "SelectedLanguage")
                {
                    // Update the Language of the window and all its children
                    XmlLanguage lang = XmlLanguage.GetLanguage(
                        vm.HomeScreenVM.UserPreferences.SelectedLanguage.IetfLanguageTag);

                    _mainWindow.Language = lang;
                }
            });

            // Clears the upgrade flag only now, after SensorPaths has copied the per-family paths,
            // and saves it so the next start does not upgrade again.
            if (BelveTor.Properties.Settings.Default.SettingsUpgradeRequired)
            {
                BelveTor.Properties.Settings.Default.SettingsUpgradeRequired = false;
                BelveTor.Properties.Settings.Default.Save();
            }

            // Debug log collection follows the -d command line switch.
            BelveTor.Services.ApplicationService.Instance.VESensorSessionService.SystemDebugLogService.CollectDebugLogEvents = IsDebugInfoEnabled;

            // Handle the request to close and close the main window
            EventHandler vm_RequestClose = null;
            // The handler is declared as null first so the lambda can unsubscribe itself. It runs
            // once, then closes the main window.
            vm_RequestClose = new EventHandler((a,b) =>
            {
                vm.RequestClose -= vm_RequestClose;
                _mainWindow.Close();
            });
            vm.RequestClose += vm_RequestClose;

            _mainWindow.DataContext = vm;

            _mainWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _mainWindow.WindowState = WindowState.Maximized;

            // Set the minimum allowed size
            _mainWindow.MinHeight = 480;
            _mainWindow.MinWidth = 640;

            _mainWindow.Show();

            // Contains searches the whole command line text, so -langaudit is found anywhere in
            // it. The audit runs after the window is shown.
            if (Environment.CommandLine.Contains("-langaudit"))
            {
                // Call function to write missing translations
                WriteMissingLanguageTranslations();
            }
        }

        protected override void OnIsFirstInstanceChanged(Boolean? oldValue, Boolean? newValue)
        {
            base.OnIsFirstInstanceChanged(oldValue, newValue);

            // Logged only when there was a previous value, so the first assignment is not
            // reported.
            if (oldValue != null)
            {
                string message = string.Format(
                    "IsFirstInstance value changed to '{0}'.",
                    newValue != null ? newValue.ToString() : "<null>");
                Log.Error(message);
            }
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs e)
        {
            // Always call the base method.
            base.OnStartupNextInstance(e);
            string lines = "Another instance of this application was started";

            // Arguments are appended one per line. For example, args {"a", "b"} add
            // "\nargs:\na\nb\n" to the message.
            if (e.Args.Length > 0)
            {
                lines += string.Format("\nargs:\n{0}", EnumerableToString(e.Args));
            }
            Log.Error(lines);
        }

        static string EnumerableToString<T>(IEnumerable<T> enumerable)
        {
            // Nulls are dropped and each remaining item is followed by a newline: {"x", null, "y"}
            // gives "x\ny\n". An empty sequence gives an empty string.
            return enumerable.Cast<object>()
                .Where(obj => obj != null)
                .Aggregate(String.Empty, (current, obj) => String.Format("{0}{1}\n", current, obj));
        }

        public static bool IsDebugInfoEnabled
        {
            get
            {
                // The comparison ignores case, so "-D" also turns debug info on.
                return Environment.GetCommandLineArgs().Any(cla => cla.ToLowerInvariant() == "-d");
            }
        }

        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Stops re-entry while the dialog is open, and turns away every exception after the
            // first.
            if (_HandlingUnhandledException)
                return;

            _HandlingUnhandledException = true;

            try
            {
                try
                {

                    // Blurs the parent and shows the exception view modally over the main window.
                    // Any failure while doing so is swallowed.
                    PopUpHelper.BlurParent();
                    // Create the Exception View Control and assign the Data Contexct
                    View.SystemExceptionView exceptionView = new View.SystemExceptionView();
                    ViewModel.SystemExceptionViewModel exceptionVM = new ViewModel.SystemExceptionViewModel(_aggregator, e.Exception);
                    exceptionView.DataContext = exceptionVM;
                    exceptionView.Owner = Application.Current.MainWindow;

                    // We need to let the user know what has happened
                    exceptionView.ShowDialog();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Whether or not the dialog succeeded, every open window is then closed.
                    foreach (object oWindow in Application.Current.Windows)
                    {
                        ((Window)oWindow).Close();
                    }
                }
            }
            catch (Exception ex2)
            { }
        }

        /// <summary>
        /// Scans every type in the loaded assemblies for enums carrying ExpectTranslationAttribute.
        /// For each value whose derived key does not parse as a TextKey, it writes an empty text
        /// element to en.missing.xml in the working directory, replacing any earlier file. For
        /// example, value Red of enum My.Colors yields the line &lt;text
        /// id="My.Colors.Red"&gt;&lt;/text&gt;.
        /// </summary>
        public void WriteMissingLanguageTranslations()
        {
            // Get all decorated enums from the loaded assemblies
            var missingTranslationsList = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => assembly.GetTypes()) // get all types
                .Where(t => t.IsEnum) // only enums
                .Where(t => t.GetCustomAttributes(typeof(ExpectTranslationAttribute), true).Length > 0) // only decorated enums
                .ToList();

            using (StreamWriter w = new StreamWriter("en.missing.xml", false))
            {
                foreach (Type enumType in missingTranslationsList)
                {
                    foreach (var enumTextKeyName in Enum.GetValues(enumType))
                    {
                        string enumName = enumType.FullName + "." + Enum.GetName(enumType, enumTextKeyName);
                        TextKey result;
                        if(!Enum.TryParse(Translation.XmlId2TextKeyName(enumName), out result))
                        {
                            string line = string.Format("  <text id=\"{0}\"></text>", enumName);
                            w.WriteLine(line);
                        }
                    }
                }
            }
        }

        ~App()
        {
            // Runs only when the garbage collector finalizes the App object.
            Common.DisposedObjectsTest.Print();
        }
    }
}
