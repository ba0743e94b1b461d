/*
 * Runs the kiosk's startup and shutdown as a Prism application on Unity. Startup first checks the
 * environment: the "StateMachineService" status must be readable, every required message queue
 * must be installed and ffmpeg.exe must exist. Along the way it loads view timings into
 * application resources and applies pending update-installer files. If any check fails, it shows a
 * five-second auto-closing box and exits with code 1. Otherwise it preloads FFmpeg in the
 * background, listens on the StateDisplay queue for JSON display states, and sends a versioned
 * "ready" message on DisplaySMS. On exit it sends "not ready" and shuts down logging.
 */
using SELDELOR.Genie.Kiosk.ManagerViewsModule;
using SELDELOR.Genie.Kiosk.ResidentViewsModule;
using SELDELOR.Genie.Kiosk.Shared.Helpers;
using SELDELOR.Genie.Kiosk.ViewModels;
using SELDELOR.Genie.Kiosk.Views;
using SELDELOR.Genie.MessageQueuing;
using SELDELOR.Genie.Shared.Models;
using NLog;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text.Json;
using System.Threading.Tasks;
using ServiceController = System.ServiceProcess.ServiceController;

namespace SELDELOR.Genie.Kiosk
{
    using System.Windows;
    using Environment = System.Environment;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static because the static CreateDisplayMessageBody reads it. OnStartup sets it before
        /// any message body is built.
        /// </summary>
        private static Version _applicationVersion;
        /// <summary>
        /// Despite the name, this holds a folder path: the application base directory combined with
        /// the configured ffmpeg folder. It is both the folder checked for ffmpeg.exe and the
        /// FFmpeg load directory.
        /// </summary>
        private string _ffMpegExeFullPath;
        /// <summary>
        /// The raw "ffmpegFolder" setting, used only in log text.
        /// </summary>
        private string _ffMpegFolder;
        /// <summary>
        /// Backing field for the lazily resolved GenieViewManager property.
        /// </summary>
        private IGenieViewManager _genieViewManager;
        /// <summary>
        /// Sender on the DisplaySMS queue that carries ready and not-ready messages.
        /// </summary>
        private CustomMessageQueue _messageQueueDisplaySms;
        /// <summary>
        /// Listener on the StateDisplay queue whose callback is NewDisplayStateReceived.
        /// </summary>
        private CustomMessageQueue _messageQueueSmsDisplay;
        /// <summary>
        /// Runs once, before the first App instance or static member is used, so DispatcherHelper
        /// is initialized before any queue callback calls CheckBeginInvokeOnUI.
        /// </summary>
        static App()
        {
            DispatcherHelper.Initialize();
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            Logger.Info("OnStartup() : Begin.");
            base.OnStartup(e);

            // Read before the environment check because the ready and not-ready message bodies
            // include this version.
            _applicationVersion = Assembly.GetExecutingAssembly().GetName().Version;

            if (!GenieOperatingEnvironmentIsReady())
            {
                AutoClosingMessageBox.Show("Genie operating environment is unstable.\nInspect log files for details.\nShutting down in 5 seconds.",  "Genie Operating Environment Error", 5000, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.Fatal("Genie operating environment is unstable. Shutting down.");
                Current?.Shutdown();
                // Exits the process at once with code 1.
                Environment.Exit(1);
                return;
            }

            // Not awaited, so startup continues while FFmpeg loads. A load failure is only logged.
            SetupFFMPEG();


            // HANDLE ALL THE KIOSK'S DISPLAY RELATED OPERATIONS
            PrepareToHandleDisplayStateChanges();

            Logger.Info("OnStartup() : Complete.");
        }

        private void NewDisplayStateReceived(object source, MessageEventArgs e)
        {
            Logger.Trace("NewDisplayStateReceived()");
            // Queue callbacks may arrive off the UI thread. This marshals deserialization and the
            // view change onto the dispatcher.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Property names match without regard to case, and public fields are read as well
                // as properties.
                var displayState =
                    JsonSerializer.Deserialize<GenieDisplayState>(e.MessageBody, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                        IncludeFields = true
                    });

                // A JSON body of "null" yields null and is ignored.
                if (displayState == null)
                    return;

                // Any state other than Shutdown is handed to the view manager, which resolves it
                // on first use.
                if (displayState.State == DisplayStateType.Shutdown) // Display Manager is shutting down the Kiosk app
                    Current?.Shutdown();
                else
                    GenieViewManager.ChangeState(displayState);
            });
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Logger.Trace("Genie Kiosk Application is exiting");

            StopListeningForStateChanges();

            Logger.Info("The logger is shutting down now");
            // Last step, so the messages above are written before NLog flushes and closes its
            // targets.
            LogManager.Shutdown();
        }

        private void PrepareToHandleDisplayStateChanges()
        {
            Logger.Trace("PrepareToHandleDisplayStateChanges()");

            Logger.Debug("Creating required message queues");
            // Stale state messages are purged before the listener starts, so an old state is not
            // applied after a restart.
            _messageQueueSmsDisplay = new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.StateDisplay,
                Purge = true,
                MessageReceivedCallback = NewDisplayStateReceived

            }); // RECEIVE STATE CHANGE MESSAGES FROM THE STATE MACHINE SERVICE (SMS)
            Logger.Debug(string.Format("Listener:{0}", MessageQueueType.StateDisplay));

            // The listener above is created before the ready message is sent, so it already exists
            // when that message goes out.
            _messageQueueDisplaySms = new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.DisplaySMS
            }); // SEND IS READY TO THE STATE MACHINE SERVICE
            // Clears any earlier ready or not-ready messages left in this queue before the new
            // ready message is sent.
            _messageQueueDisplaySms.DeleteAllMessagesInQueue();
            Logger.Debug(string.Format("Sender:{0}", MessageQueueType.DisplaySMS));

            Logger.Info(string.Format("\nGenie Kiosk Display Version {0}\nSend a message to the State Machine saying: 'Display Is Ready'\nThen watch for state change messages sent down the message queue named {1}", _applicationVersion, MessageQueueType.StateDisplay));
            _messageQueueDisplaySms.Send(CreateDisplayMessageBody(true));
        }

        private void StopListeningForStateChanges()
        {
            Logger.Trace("StopListeningForStateChanges");
            Logger.Info("Inform the State Machine Service that the 'Display Is NOT Ready'!");
            // Null-conditional: if startup ended before the queues were created, nothing is sent.
            _messageQueueDisplaySms?.Send(CreateDisplayMessageBody(false));
        }

        private static string CreateDisplayMessageBody(bool isActive)
        {
            var displayMessage = new DisplayMessage
            {
                IsActive = isActive,
                DisplayVersion = _applicationVersion.ToString()
            };
            
            return JsonSerializer.Serialize(displayMessage);
        }
        
        private bool GenieOperatingEnvironmentIsReady()
        {
            Logger.Info("Checking Genie's internal operating environment.");

            Logger.Info("Services...");
            using ServiceController serviceController = new ServiceController("StateMachineService");
            try
            {
                if (serviceController.Status == ServiceControllerStatus.Running)
                    Logger.Info("State Machine Service is running.");
                else
                    Logger.Error("State Machine Service is not running. To debug use the the display state simulator.");
            }
            catch (InvalidOperationException e)
            {
                Logger.Fatal(e, "One or more required services are not installed or not running.\nShutting down.\n");
                return false;
            }
				
            Logger.Info("Message Queues...");
            // Returns the names of the missing queues, or an empty or null string when all are
            // present.
            var missingMessageQueues = CustomMessageQueue.AllQueuesInstalled();
            if (string.IsNullOrEmpty(missingMessageQueues))
                Logger.Info("Message queues are ready.");
            else
            {
                Logger.Fatal("One or more required message queues are not installed.\nShutting down.\nThe missing queues are: " + missingMessageQueues);
                AutoClosingMessageBox.Show("One or more required message queues are not installed.\nMissing queues are: " + missingMessageQueues, "Genie Fatal Error", 5000, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false; // BAIL...
            }

            // Runs only after the service and queue checks pass. A failed read falls back to
            // defaults and never fails the check.
            ReadConfiguration();
            // Its exceptions are caught inside, so an update failure never stops startup.
            UpdateUpdateInstaller();

            var ffMpegFolder = ConfigurationManager.AppSettings["ffmpegFolder"];
            // A missing setting leaves the base directory itself. For example, base "C:\App\" and
            // "ffmpeg" give "C:\App\ffmpeg", and the check then looks for
            // "C:\App\ffmpeg\ffmpeg.exe".
            _ffMpegExeFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ffMpegFolder ?? string.Empty);
            
            if (!File.Exists(Path.Combine(_ffMpegExeFullPath, "ffmpeg.exe")))
            {
                AutoClosingMessageBox.Show("Genie's media player is not installed. Shutting down.\nCheck Display event log for details.", "Genie Fatal Error", 5000, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.Error("The required media player utility (FFMpeg) was not found: " + _ffMpegExeFullPath + "\nConfigured folder is: " + ffMpegFolder);
                return false; // BAIL...
            }
                
            Logger.Info("Genie's operating environment is stable and available!");
            return true;
        }

        /// <summary>
        /// Resolved on first access, not in the constructor. The singleton registration means every
        /// access gets the same instance.
        /// </summary>
        private IGenieViewManager GenieViewManager => _genieViewManager ?? (_genieViewManager = Container.Resolve<IGenieViewManager>());

        /// <summary>
        /// The view manager, and the views that the handlers navigate to by name and that the main
        /// window does not already hold.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Singleton, so the lazy property and any other resolver share one view manager.
            containerRegistry.RegisterSingleton<IGenieViewManager, GenieViewManager>();
            containerRegistry.RegisterForNavigation<GenieInfoView>(GenieInfoViewModel.ViewName);
            containerRegistry.RegisterForNavigation<GenieInfoManualCarouselView>(GenieInfoManualCarouselViewModel.ViewName);
            containerRegistry.RegisterForNavigation<GenieInfoManualMediaItemView>(GenieInfoManualMediaItemViewModel.ViewName);
            containerRegistry.RegisterForNavigation<PromotionalView>(PromotionalViewModel.ViewName);
        }

        protected override Window CreateShell()
        {
            // Resolved through the container so MainWindow's constructor dependencies are
            // injected.
            return Container.Resolve<MainWindow>();
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            var moduleType = typeof(ResidentViews);
            // WhenAvailable makes Prism initialize each module as soon as the catalog is
            // processed, without an explicit load request.
            moduleCatalog.AddModule(new ModuleInfo()
            {
                ModuleName = moduleType.Name,
                ModuleType = moduleType.AssemblyQualifiedName,
                InitializationMode = InitializationMode.WhenAvailable
            });
            
            var moduleType2 = typeof(ManagerViews);
            moduleCatalog.AddModule(new ModuleInfo()
            {
                ModuleName = moduleType2.Name,
                ModuleType = moduleType2.AssemblyQualifiedName,
                InitializationMode = InitializationMode.WhenAvailable
            });
        }

        private void ReadConfiguration()
        {
            Logger.Trace("ReadConfiguration()-Begin");

            _ffMpegFolder = ConfigurationManager.AppSettings["ffmpegFolder"];
            Logger.Debug("FFMpeg folder: " + _ffMpegFolder);

            var durationSeconds = 0;
            // A missing or non-integer setting falls back to 15. Any parsed integer, including
            // zero or a negative, is stored as is.
            if (!int.TryParse(ConfigurationManager.AppSettings["MediaViewTimeSeconds"], out durationSeconds))
                durationSeconds = 15;
            // Stored in application resources under the setting's own key.
            Current.Resources["MediaViewTimeSeconds"] = durationSeconds;
            Logger.Info($"Ambient standard item view time is effectively: {durationSeconds} seconds");

            if (!int.TryParse(ConfigurationManager.AppSettings["AnnouncementViewTimeSeconds"], out durationSeconds))
                durationSeconds = 30;
            Current.Resources["AnnouncementViewTimeSeconds"] = durationSeconds;
            Logger.Info($"Ambient announcement item view time is effectively: {durationSeconds} seconds");

            if (!int.TryParse(ConfigurationManager.AppSettings["SlideShowTimerSeconds"], out durationSeconds))
                durationSeconds = 5;
            Current.Resources["SlideShowTimerSeconds"] = durationSeconds;
            Logger.Info($"Memory album slide show view time is effectively: {durationSeconds} seconds");

            Logger.Trace("ReadConfiguration()-Complete");
        }

        private void SetupFFMPEG()
        {
            Task.Run(async () =>
            {
                try
                {
                    // The directory must be set before LoadFFmpegAsync, which loads the binaries
                    // from it.
                    Unosquare.FFME.Library.FFmpegDirectory = _ffMpegExeFullPath;
                    await Unosquare.FFME.Library.LoadFFmpegAsync();
                }

                catch (Exception e)
                {
                    Logger.Error(e, "Failed to pre-load the FFMpeg binaries from folder: " + _ffMpegFolder);
                }
            });
        }

        private static void UpdateUpdateInstaller()
        {
            try
            {
                // Updates live in a fixed folder under the application's drive root. For example,
                // base "D:\Apps\Kiosk\" gives root "D:\".
                var appDrive = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
                var updateInstallerFolder = Path.Combine(appDrive, @"Deployments\UI\UpdateInstaller\1.0.0.0");
                var updateFolder = Path.Combine(updateInstallerFolder, "Updates");
                if (!Directory.Exists(updateFolder)) return;
                
                // Only top-level files are copied; the whole Updates folder is then deleted. A failed
                // copy keeps the folder, so the update is applied again at the next start.
                var fileList = Directory.GetFiles(updateFolder);
                foreach (var file in fileList)
                {
                    // Stops at the first failed copy and returns before the delete, so the
                    // remaining files are left in place.
                    if (!CopyFile(file, updateInstallerFolder))
                    {
                        Logger.Error("Updates were not applied to the update installer assembly; the Updates folder is kept.");
                        return;
                    }
                }
                Logger.Info("Updates were successfully applied by the update installer assembly.");
                Directory.Delete(updateFolder, true);
            }
            catch (Exception e)
            {
                Logger.Error(e, "UpdateUpdateInstaller failed.");
            }
        }

        private static bool CopyFile(string sourceFile, string destDirectory)
        {
            try
            {
                var info = new ProcessStartInfo();
                info.CreateNoWindow = true;
                info.UseShellExecute = false;
                info.FileName = "powershell.exe";
                info.WindowStyle = ProcessWindowStyle.Hidden;
                // -Force overwrites existing files in the destination. Both paths are passed as
                // single-quoted PowerShell literals.
                info.Arguments = "-NoProfile -Command \"Copy-Item -LiteralPath " + QuoteForPowerShell(sourceFile) + " -Destination " + QuoteForPowerShell(destDirectory) + " -Force\"";
                using (var cmd = Process.Start(info))
                {
                    // Waiting for exit ensures each copy finishes before the Updates folder is
                    // deleted. Process.Start can return null, hence the null check. A copy counts
                    // only when PowerShell exits with 0.
                    cmd?.WaitForExit();
                    // A null process gives a null ExitCode, which compares unequal to 0, so the
                    // copy counts as failed.
                    return cmd?.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "File copy operation failed.");
                return false;
            }
        }

        private static string QuoteForPowerShell(string value)
        {
            // Doubles embedded single quotes inside a single-quoted literal, so "C:\a'b" becomes
            // 'C:\a''b'. Null becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }
}
