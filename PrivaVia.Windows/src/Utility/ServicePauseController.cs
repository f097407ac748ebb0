using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Management;
using System.ComponentModel;
using PrivaVia.Log;
using Microsoft.Win32;

namespace PrivaVia.Windows.Utility
{
    /// <summary>
    /// Before the current process stops, it can be useful to stop other services.  For example, to update a .exe file, you 
    /// need to have that .exe file not be running.  Suppose the current process is able to launch that .exe file, and
    /// wants to update it -- it will need to first stop the .exe, then launch the update, then restart the .exe.
    ///    This class can help with managing services by powering start and stop of services.
    /// </summary>
    public class ServicePauseController: IDisposable
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ServicePauseController));


        /// <summary>
        /// Gets the <see cref="ServiceController"/> for the underlying service.
        /// </summary>
        public ServiceController Service { get; }

        /// <summary>
        /// Returns <code>true</code> if we found a corresponding service, <code>false</code> otherwise.
        /// </summary>
        public bool FoundService => Service != null;

        /// <summary>
        /// Gets the service name.
        /// </summary>
        /// <value>
        /// The service name or <code>null</code> if there was no corresponding service.
        /// </value>
        public string ServiceName => Service?.ServiceName;

        /// <summary>
        /// Checks whether the service was running.
        /// </summary>
        /// <value>
        ///   <code>true</code> if the service was running, <code>false</code> otherwise.
        /// </value>
        public bool ServiceWasRunning { get; private set; }

        /// <summary>
        /// Gets a value indicating whether <see cref="StopService"/> was called; 
        /// i.e. whether the controller tried to stop the service.
        /// </summary>
        /// <value>
        /// <code>true</code> if an attempt to stop the service was made; otherwise, <code>false</code>.
        /// </value>
        public bool StopWasCalled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the restarting of the service was cancelled.
        /// </summary>
        /// <value>
        /// <code>true</code> if the restart was cancelled; otherwise, <code>false</code>.
        /// </value>
        public bool RestartCancelled { get; private set; }

        /// <summary>
        /// Gets the message given when the service was requested to cancel restarting.
        /// </summary>
        /// <value>
        /// The restart cancelled message.
        /// </value>
        public string RestartCancelledMessage { get; private set; }


        /// <summary>
        /// Initializes a new instance of <see cref="ServicePauseController"/>.
        /// </summary>
        /// <param name="service">The service</param>
        private ServicePauseController(ServiceController service)
        {
            Service = service;
            // Captured once at construction; RestartService uses this snapshot to decide whether
            // to start the service again.
            ServiceWasRunning = Service?.Status == ServiceControllerStatus.Running;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ServicePauseController"/>
        /// for the service that runs the calling process executable.
        /// </summary>
        /// <param name="stopNow">
        /// If it is set to <code>true</code> stop the corresponding service right away.
        /// </param>
        /// <returns>The initialized controller.</returns>
        public static ServicePauseController ForCurrentProcessExe(bool stopNow = false)
        {
            // The path of the running executable is matched against each service's program path to
            // find the service hosting this process.
            var exePath = Process.GetCurrentProcess().MainModule.FileName;
            var controller = new ServicePauseController(GetServiceByExe(exePath));
            if (stopNow) controller.StopService();

            return controller;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ServicePauseController"/> for a service called <paramref name="serviceName"/>.
        /// If such a service can't be found, the controller will initialize
        /// but all its further operations wil be noops.
        /// </summary>
        /// <param name="serviceName">Name of the service</param>
        public static ServicePauseController ForServiceName(string serviceName) => new ServicePauseController(GetServiceByName(serviceName));

        private static ServiceController GetServiceByName(string serviceName)
        {
            logger.Debug("Looking for windows service " + serviceName);
            try
            {
                var service = new ServiceController(serviceName);
                logger.Debug("Found service " + service.ServiceName);
                return service;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
            {
                // no such service
                logger.Debug("Service " + serviceName + " not found");
                return null;
            }
        }

        private static ServiceController GetServiceByExe(string assemblyPath)
        {
            // http://stackoverflow.com/questions/6326730/converting-a-controller-to-service-name-c-sharp
            // find all the windows services and go out and lookup the path.
            logger.Debug("Looking for windows service where executable is " + assemblyPath);
            // Creates a controller and reads the registry for every installed service, so this
            // lookup can be slow.
            var service = ServiceControllerEx.GetServices()
                .Where(s => assemblyPath.Equals(s.ProgramPath, StringComparison.InvariantCultureIgnoreCase))
                .FirstOrDefault();

            if (service != null)
                logger.Debug("Found service " + service.ServiceName);
            else
                logger.Debug("Service for " + assemblyPath + " not found");

            return service;
        }

        /// <summary>
        /// Stop the Windows service.
        /// </summary>
        public void StopService()
        {
            // Set before the null and already-stopped checks, so it records the attempt even when
            // nothing is stopped.
            StopWasCalled = true;

            if (Service == null) return;

            if (Service.Status == ServiceControllerStatus.Stopped)
            {
                logger.Debug("Service " + ServiceName + " already stopped");
                return;
            }

            try
            {
                logger.Info("Trying to stop service " + ServiceName);
                Service.Stop();
            }
            catch (InvalidOperationException ex) when ((ex.InnerException as Win32Exception)?.NativeErrorCode == 5)
            {
                logger.Error(AccessDeniedException);
                throw new ApplicationException(AccessDeniedException, ex);
            }
            catch (Win32Exception win32Ex) when (win32Ex.NativeErrorCode == 5)
            {
                logger.Error(AccessDeniedException);
                throw new ApplicationException(AccessDeniedException, win32Ex);
            }
            catch (Exception ex)
            {
                logger.Error(UnableToStopMessage);
                throw new ApplicationException(UnableToStopMessage, ex);
            }

            logger.Info("Waiting for service " + ServiceName + " to stop");
            // Waits with no timeout, so a service that never stops blocks the caller indefinitely.
            Service.WaitForStatus(ServiceControllerStatus.Stopped);
        }

        private string AccessDeniedException =>
                "The command you are trying to execute requires that the service " + ServiceName +
                " is stopped. The service couldn't be stopped automatically (access denied). " +
                "Try running the command again from an elevated prompt or stop the service " +
                "manually and try again. If you choose to stop the service manually, you must " +
                "remember to start it again once the command finishes.";

        private string UnableToStopMessage =>
        "The command you are trying to execute requires that the service " + ServiceName +
        " is stopped. The service couldn't be stopped automatically. " +
        "Try stopping the service manually and try again. " +
        "Remember to start the service again once the command finishes.";

        /// <summary>
        /// Restart the windows service.
        /// </summary>
        public void RestartService()
        {
            if (Service == null) return;

            // A service that was stopped before the controller was created is left stopped.
            if (!ServiceWasRunning)
            {
                logger.Debug("The service " + ServiceName + " wasn't running previously, so it will not be started");
                return;
            }

            // Refresh is needed because Status is cached by ServiceController and would otherwise
            // show the value read earlier.
            Service.Refresh();
            if (Service.Status == ServiceControllerStatus.Running)
            {
                logger.Debug("The service " + ServiceName + " is already running");
                return;
            }

            try
            {
                logger.Info("Starting service " + ServiceName);
                // Start is not awaited, so the service may still be starting when this method
                // returns.
                Service.Start();
            }
            catch (Exception ex)
            {
                string msg =
                    "The service " + ServiceName + " was stopped in order to execute the current command. " +
                    "However the service couldn't be started automatically again. " +
                    "You must start the service manually.";
                logger.Error(msg);
                throw new ApplicationException(msg, ex);
            }
        }

        /// <summary>
        /// Calls <see cref="RestartService"/> if Restart wasn't cancelled.
        /// This method is designed for use in the <code>using</code> statement.
        /// </summary>
        public void Dispose()
        {
            // Cancelling only skips the restart; a stop already made stays in effect.
            if (RestartCancelled) return;
            RestartService();
        }

        /// <summary>
        /// Sets an internal flag indicating that <see cref="Dispose"/> method should not restart the service.
        /// In addition, this method stores a provided <paramref name="message"/>
        /// which can be later retrieved by the code that disposed of the controller.
        /// </summary>
        /// <param name="message">
        /// Some message which description <i>why</i> the service is not to be restarted.
        /// </param>
        /// <remarks>
        /// This flag <b>only</b> affects the <see cref="Dispose"/> method.
        /// When used with the <code>using</code> statement, the code in constructions like this
        /// <code>
        /// using (var controller = ServicePauseController.ForCurrentProcessExe(true))
        /// {
        ///     // some code and then
        ///     controller.CancelRestart();
        /// }
        /// </code>
        /// will still stop the service. This implementation effectively creates a guard,
        /// so that the service is only stopped if it was running previously and only restarted
        /// when it wasn't explicitly cancelled.
        /// </remarks>
        public void CancelRestart(string message = null)
        {
            RestartCancelled = true;
            RestartCancelledMessage = message;
        }

        class ServiceControllerEx : ServiceController
        {
            private string _imagePath;
            private string _programPath;

            public ServiceControllerEx(string name) : base(name)
            {
            }

            public string ImagePath
            {
                get
                {
                    if (_imagePath == null)
                    {
                        var keyName = $@"SYSTEM\CurrentControlSet\Services\{ServiceName}";
                        using (var key = Registry.LocalMachine.OpenSubKey(keyName))
                        {
                            // A missing key or value is cached as empty, so the registry is read
                            // at most once per instance.
                            _imagePath = key?.GetValue("ImagePath")?.ToString() ?? string.Empty;
                        }
                    }

                    return _imagePath;
                }
            }

            public string ProgramPath
            {
                get
                {
                    if (_programPath == null)
                    {
                        // ImagePath may carry quotes and arguments; the first parsed token is the
                        // executable path, and an empty result never matches a real path.
                        _programPath = CommandLineParser.ParseCommandLineToArgv(ImagePath).FirstOrDefault()
                                       ?? string.Empty;
                    }

                    return _programPath;
                }
            }

            public static new ServiceControllerEx[] GetServices()
            {
                // Each service is wrapped by name so the registry-backed path properties become
                // available.
                return ServiceController.GetServices()
                    .Select(s => new ServiceControllerEx(s.ServiceName))
                    .ToArray();
            }
        }


    }
}
