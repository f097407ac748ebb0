/*
 * Runs PDF conversion tasks in separate slave processes, grouped into pools that are read from
 * configuration, and handles what those processes send back. The first pool lookup builds the
 * pools and the engine-type map and starts them. Conversion requests become slave tasks and are
 * queued on the pool mapped to the task's engine type, or on the default pool. CreateSlaveProcess
 * prepares each slave process, and InitSlave starts it, connects a named pipe, starts a read loop
 * that renews itself and sends the configuration commands. Messages read from the pipe are
 * dispatched by type to logging, to pool callbacks or to the slave's list of files to delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PrivaVia.Collections;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using log4net;
using log4net.Core;
using PrivaVia.Pdf.Common;
using PrivaVia.Pdf.Common.Configuration;
using PrivaVia.Pdf.Common.Multiprocessing;
using PrivaVia.Pdf.Common.Multiprocessing.Diagnostics;
using PrivaVia.Windows.FileHandling;
using PrivaVia.Windows.ProcessUtility;
using System.IO.Pipes;

namespace PrivaVia.Pdf.Conversion {
	public static class MultiProcessing {

		private static readonly ILog logger = LogManager.GetLogger(typeof(MultiProcessing));

		/// <summary>
		/// Set by InitializePools to the last configured pool marked IsDefault. It stays null if no
		/// pool is marked, and GetPoolForEngine then returns null for unmapped engines.
		/// </summary>
		private static SlaveProcessPool defaultPool;
		/// <summary>
		/// Filled once by InitializePools. The list object itself is the lock that guards that
		/// initialization.
		/// </summary>
		private static List<SlaveProcessPool> pools = new List<SlaveProcessPool>();
		/// <summary>
		/// Maps each configured engine type to its pool. An engine type may appear in only one
		/// pool, because Dictionary.Add throws on a duplicate key.
		/// </summary>
		private static Dictionary<Type, SlaveProcessPool> engineMap = new Dictionary<Type, SlaveProcessPool>();

		public static event PdfSlaveErrorHandler SlaveException;
		public static event PdfSlaveErrorHandler SlaveError;
		public static event PoolIdleHandler PoolIdle;

		internal static List<SlaveProcessPool> PoolList {
			get {
				return pools;
			}
		}

		public static ICollection<ISlaveProcessPool> Pools {
			get {
				// Wraps the internal list as an ISlaveProcessPool collection, so outside callers
				// get a read-only view of the pools.
				return new ReadOnlyCollectionEx<SlaveProcessPool, ISlaveProcessPool>(pools);
			}
		}

		internal static string TestMode { get; set; }
		
		internal static void OnSlaveException(SlaveInfo slave, Exception e) {
			var handler = SlaveException;
			if (handler != null) handler(slave, e);
		}

		internal static void OnSlaveError(SlaveInfo slave, Exception e) {
			var handler = SlaveError;
			if (handler != null) handler(slave, e);
		}

		internal static void BeginReadFromSlave(SlaveInfo slave) {
			// Reads one length-prefixed serialized object. The success callback dispatches it and
			// then calls this method again, so exactly one read is outstanding per slave until a
			// read fails. A failure is reported to the pool and ends the loop.
			CommHelper.BeginReadSerializedWithLength(slave.IpcStream, o => {
				HandleSlaveData(slave, o);
				BeginReadFromSlave(slave);
			}, e => slave.Pool.SlaveError(slave, e, handleIfExited: false), string.Format("Read from slave {0}", slave.SlaveId));
		}

		private static void HandleSlaveData(SlaveInfo slave, object o) {
			// Every message from the slave, whatever its type, counts as activity.
			slave.LastActivityUtc = DateTime.UtcNow;
			if (o is Exception) slave.Pool.SlaveException(slave, (Exception) o);
			else if (o is LoggingEvent) {
				var loggingEvent = (LoggingEvent) o;

				// These properties overwrite any values the slave set. Log lines are then tied to
				// this side's view of the process id, slave id and last sent task.
				loggingEvent.Properties["processId"] = slave.TryGetPid();
				loggingEvent.Properties["slaveId"] = slave.SlaveId;
				loggingEvent.Properties["taskId"] = slave.LastSentTaskId;

				// Creating a throwaway event and fixing its properties captures the current thread
				// and global context properties of this process. Only keys the slave's event lacks
				// are copied, so values sent by the slave win over local ones.
				var threadContext = new LoggingEvent(typeof(object), logger.Logger.Repository, "", Level.Off, "", null);
				threadContext.Fix = FixFlags.Properties;
				foreach (DictionaryEntry property in threadContext.Properties) {
					var key = (string) property.Key;
					if (!loggingEvent.Properties.Contains(key)) loggingEvent.Properties[key] = property.Value;
				}

				// Logs the slave's event through this process's logger, so it goes to this
				// process's appenders.
				logger.Logger.Log(loggingEvent);
			} else if (o is TaskCompletedInfo) {
				try {
					// An exception from the completion handler is reported as a slave error
					// instead of escaping into the read callback.
					slave.Pool.OnTaskCompleted(slave, (TaskCompletedInfo) o);
				} catch (Exception e) {
					slave.Pool.SlaveError(slave, e, handleIfExited: false);
				}
			} else if (o is SlaveReadyNotify) {
				slave.Pool.OnSlaveReady(slave);
			} else if (o is AddFileForDeletionRequest) {
				// we only add and later (on request) delete them because we can't delete a file while it's loaded in slave!
				var fileAddMessage = (AddFileForDeletionRequest) o;
				// Paths are only collected here. They are deleted by DeletePendingFiles, either
				// when the slave sends DeletePendingFilesRequest or when other callers invoke it.
				slave.FilesForDeletion.Add(fileAddMessage.FilePath);
			} else if (o is DeletePendingFilesRequest) {
				DeletePendingFiles(slave, "requested by slave");
			} else {
				// Any other type, including null, is treated as a protocol error, and its type
				// name or "<null>" goes into the message.
				slave.Pool.SlaveError(slave,
					new PdfConverterException(string.Format("Unexpected object received from slave: {0}",
						o != null ? o.GetType().FullName : "<null>"), null, false), false, true, true);
			}
		}

		internal static void DeletePendingFiles(SlaveInfo slave, string reason) {
			if (PdfConfiguration.CleanupTrace.Value) logger.DebugFormat("Attempting to delete pending files for {0}, reason: {1}.\n{2}", slave.SlaveId, reason, string.Join("\n", slave.FilesForDeletion));
			// The list is cleared after the deletion attempt regardless of outcome, so each path
			// is tried once per call.
			WinFileUtils.TryDeleteFiles(slave.FilesForDeletion);
			slave.FilesForDeletion.Clear();
		}

		public static Task StopPools() {
			var tasks = new List<Task>();
			foreach (var pool in pools) {
				tasks.Add(pool.StopPool());
			}

			// Task.Factory.ContinueWhenAll throws on an empty array, so with no pools an
			// already-completed task is returned instead.
			if (tasks.Count == 0) {
				var tcs = new TaskCompletionSource<object>();
				tcs.SetResult(null);
				return tcs.Task;
			}

			// Completes once every pool task has finished, faulted or not. The empty continuation
			// does not observe their exceptions, so they do not surface on the returned task.
			return Task.Factory.ContinueWhenAll(tasks.ToArray(), _ => {});
		}

		public static Task StartPools() {
			var tasks = new List<Task>();
			foreach (var pool in pools) {
				tasks.Add(pool.StartPool());
			}

			if (tasks.Count == 0) {
				var tcs = new TaskCompletionSource<object>();
				tcs.SetResult(null);
				return tcs.Task;
			}

			return Task.Factory.ContinueWhenAll(tasks.ToArray(), _ => {});
		}

		internal static Task RestartPools() {
			// Each pool adds one task that starts the pool only after its stop has finished.
			var tasks = new List<Task>();
			foreach (var pool in pools) {
				// ContinueWith yields a Task<Task>. Unwrap makes the added task finish only when
				// StartPool's own task finishes, not when StartPool merely returns it.
				tasks.Add(pool.StopPool().ContinueWith(_ => pool.StartPool()).Unwrap());
			}

			if (tasks.Count == 0) {
				var tcs = new TaskCompletionSource<object>();
				tcs.SetResult(null);
				return tcs.Task;
			}

			return Task.Factory.ContinueWhenAll(tasks.ToArray(), _ => {});
		}

		public static ISlaveProcessPool GetPoolForEngine(Type engineType) {
			// Only the call that actually built the pools starts them. The start task is not
			// awaited, so a returned pool may still be starting.
			if (InitializePools()) {
				StartPools();
			}

			SlaveProcessPool result;
			// Engine types without a configured pool fall back to the default pool.
			return engineMap.TryGetValue(engineType, out result) ? result : defaultPool;
		}

		public static ISlaveProcessPool GetPoolForTask(PdfConversionTask task) {
			// Resolves the engine name stored on the task to a reflection-only Type, which is then
			// used as the engine-map key.
			return GetPoolForEngine(CommonUtils.GetReflectionOnlyType(task.Engine));
		}

		public static bool InitializePools() {
			lock (pools) {
				// Returns false once pools exist. With no configured pools the list stays empty,
				// so every later call reads the configuration again and returns true.
				if (pools.Count > 0) return false;

				var poolsConfigSection = PdfSlavePoolsConfiguration.GetConfig();
				foreach (PdfSlavePoolElement poolConfig in poolsConfigSection.PdfSlavePools) {
					var pool = new SlaveProcessPool(poolConfig);

					// Re-raises the pool's idle notification as the static PoolIdle event, passing
					// the pool along.
					pool.SlaveProcessIdle += () => OnPoolIdle(pool);

					pools.Add(pool);
					foreach (PdfEngineElement engineConfig in poolConfig.Engines) {
						engineMap.Add(engineConfig.Type, pool);
					}

					// If several pools are marked default, the last one in configuration order
					// wins.
					if (poolConfig.IsDefault) defaultPool = pool;
				}
			}

			return true;
		}

		private static void OnPoolIdle(SlaveProcessPool pool) {
			PoolIdle?.Invoke(pool);
		}

		public static Task<object> PdfConversionTaskAsync(Type engine, PdfConversionTaskKind kind, string filePath, string destFilePath, PdfConverterArguments arguments, TimeSpan timeout, TimeSpan withProgressTimeout, PdfApplication application) {
			var tcs = new TaskCompletionSource<object>();
			// Temporary files are cleaned up before the result is set, so continuations on the
			// returned task run after the cleanup.
			Action<object> onSuccess = o => {
				TemporaryFileManager.Cleanup();
				tcs.SetResult(o);
			};

			Action<Exception> onError = e => {
				TemporaryFileManager.Cleanup();
				tcs.SetException(e);
			};

			BeginPdfConversionTask(engine, kind, filePath, destFilePath, arguments, timeout, withProgressTimeout, application, onSuccess, onError);

			return tcs.Task;
		}

		public static Task<object> PdfConversionTaskAsync(PdfConversionTask task, PdfConverterArguments arguments = null) {
			var tcs = new TaskCompletionSource<object>();
			Action<object> onSuccess = o => {
				TemporaryFileManager.Cleanup();
				tcs.SetResult(o);
			};

			Action<Exception> onError = e => {
				TemporaryFileManager.Cleanup();
				tcs.SetException(e);
			};

			BeginPdfConversionTask(task, arguments, onSuccess, onError);

			return tcs.Task;
		}

		public static void BeginPdfConversionTask(Type engine, PdfConversionTaskKind kind, string filePath, string destFilePath, PdfConverterArguments arguments, TimeSpan timeout, TimeSpan withProgressTimeout, PdfApplication application, Action<object> onSuccess, Action<Exception> onError) {

			// The engine is stored by assembly-qualified name. TempPath and DocumentId come from
			// arguments, or are null when none are given.
			var task = new PdfConversionTask(kind, engine.AssemblyQualifiedName, filePath, destFilePath, timeout, withProgressTimeout, application, arguments == null ? null : arguments.TempPath, arguments == null ? null : arguments.DocumentId);

			BeginPdfConversionTask(task, arguments, onSuccess, onError);
		}
		
		private static SlaveTask CreateSlaveTask(PdfConversionTask task, PdfConverterArguments arguments, Action<object> onSuccess, Action<Exception> onError) {

			// When no arguments are passed, TempPath and DocumentId are rebuilt from the task, so
			// both overloads give the slave the same values.
			arguments ??= new PdfConverterArguments {
				TempPath = task.TempPath,
				DocumentId = task.DocumentId
			};

			// Captures the conversion context current on the calling thread when the task is
			// created, not when it runs.
			return new SlaveTask(task, arguments, PdfConversionContext.Current, onSuccess, onError);
		}

		public static void BeginPdfConversionTask(PdfConversionTask task, PdfConverterArguments arguments, Action<object> onSuccess, Action<Exception> onError) {

			var slaveTask = CreateSlaveTask(task, arguments, onSuccess, onError);
			
			var pool = (SlaveProcessPool) GetPoolForTask(task);

			pool.EnqueueTask(slaveTask);
			
		}

		public static bool BeginPdfConversionTaskIfPoolIdle(PdfConversionTask task, PdfConverterArguments arguments, Action<object> onSuccess, Action<Exception> onError) {

			var slaveTask = CreateSlaveTask(task, arguments, onSuccess, onError);

			var pool = (SlaveProcessPool) GetPoolForTask(task);

			// The task is never queued here. The result is whatever TryRunTaskImmediately reports.
			return pool.TryRunTaskImmediately(slaveTask);
		}

		internal static void SendCommandToSlave(SlaveInfo slave, object command) {

			// Writes a length-prefixed serialized command synchronously on the calling thread,
			// using the same framing the read loop expects.
			CommHelper.SerializeWithLength(slave.IpcStream, command, string.Format("Slave: {0}", slave.SlaveId));
		}

		internal static bool InitSlave(SlaveProcessPool pool, SlaveInfo slaveInfo) {
			slaveInfo.SlaveProcess.Start();
			slaveInfo.SlaveProcess.PriorityClass = pool.ProcessPriority;
			if (pool.MaxWorkingSetSize > 0) {
				// The setting is in megabytes, and the long literals keep the arithmetic 64-bit.
				// For example, 4096 MB gives 4096 × 1024 × 1024 = 4294967296 bytes, which exceeds
				// the int range.
				slaveInfo.SlaveProcess.MaxWorkingSet = new IntPtr(pool.MaxWorkingSetSize * 1024L * 1024L); // appSetting is in MB
			}

			// A result of zero or less from the state transition stops setup, and the method
			// reports false without creating the pipe.
			if (slaveInfo.TransitionState(SlaveState.Initializing) <= 0) return false;

			if (Debugger.IsAttached && PdfConfiguration.AttachDebuggerToSlaves) {
				// we should do it after the process was started, because if it is not responsive, we kill it in 30 sec (pool creation timeout),
				// and attaching the debugger hangs the test cases
				VisualStudioAttacher.AttachVSDebuggerToOtherProcess(ProcessEx.GetCurrentProcess().Id, slaveInfo.SlaveProcess.Id);
			}

			if (PdfConfiguration.MultiprocessingTrace.Value) logger.DebugFormat("Slave process {0} started with pid {1}", slaveInfo.SlaveId, slaveInfo.TryGetPid());
			try {
				// Both sides build the pipe name from the slave id in "N" form, which is 32 hex
				// digits without hyphens.
				var pipeName = "PrivaVia.Pdf." + slaveInfo.SlaveId.ToString("N");

				// Pipe security and handing a handle to another process are Windows only; elsewhere
				// the slave opens the pipe by its name, which it makes from its slave id.
				var windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
				var security = windows ? new PipeSecurity() : null;
				// On Windows the pipe's access rule grants full control to the identity of this
				// process's current user.
				security?.SetAccessRule(new PipeAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
				slaveInfo.IpcStream = windows
					? new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, security, System.IO.HandleInheritability.None)
					: new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
				IntPtr hDupPipe = IntPtr.Zero;
				// Waiting starts first, so the client connection made just below on Windows has a
				// listening server to complete against.
				var connectResult = slaveInfo.IpcStream.BeginWaitForConnection(ar => { }, null);
				// On Windows this process opens the client end itself, completes the connection
				// and duplicates that handle into the slave process.
				if (windows) using (var hPipe = Utils.OpenNamedPipeHandle(pipeName)) {
					slaveInfo.IpcStream.EndWaitForConnection(connectResult);
					hDupPipe = Utils.DuplicateHandle(hPipe, slaveInfo.SlaveProcess.Handle);
				}

				// The first line on the slave's standard input is the duplicated handle as an
				// invariant-culture integer. It is 0 on other platforms, where the slave connects
				// by name.
				slaveInfo.SlaveProcess.StandardInput.WriteLine(((long)hDupPipe).ToString(CultureInfo.InvariantCulture));
				// On other platforms the connection is awaited only after the line is written,
				// because the slave connects once it has read its input.
				if (!windows) slaveInfo.IpcStream.EndWaitForConnection(connectResult);
				// Reading starts before any command is sent, so replies to those commands are not
				// missed.
				BeginReadFromSlave(slaveInfo);

				var appDomainConfiguration = new SlaveConfigurationUpdateCommand {
					// send app config.
					AppSettings = ConfigurationManager.AppSettings.AllKeys.Select(k => Tuple.Create(k, ConfigurationManager.AppSettings[k])).ToList(),
					TempFilePath = WinFileUtils.GetConfiguredTmpDir(),
					TempResourcesPath = PdfConfiguration.TempResourcesPath
				};
				SendCommandToSlave(slaveInfo, appDomainConfiguration);

				// A fresh pool element carries the pool's effective settings. IsDefault is
				// computed by reference against defaultPool.
				var poolConfiguration = new SetProcessPoolConfigurationCommand {
					Configuration = new PdfSlavePoolElement {
						Name = pool.Name,
						DesktopIsolation = pool.DesktopIsolation,
						IsDefault = ReferenceEquals(pool, defaultPool),
						Is64Bit = pool.Is64Bit,
						ProcessPriority = pool.ProcessPriority,
						MaxProcesses = pool.ProcessCount,
						MaxWorkingSetSize = pool.MaxWorkingSetSize
					}
				};

				SendCommandToSlave(slaveInfo, poolConfiguration);
			} catch (Exception ex) {
				// if state is not running yet, either the process exited, or there was a problem sending the command.
				if (slaveInfo.State >= SlaveState.Running) return false;
				if (slaveInfo.SlaveProcess.HasExited) {
					// The exit code is put into the message when the process has already ended.
					throw new PdfConverterException("Child process exited with code " + slaveInfo.SlaveProcess.ExitCode, ex, false);
				} else {
					try {
						// Kill failures are ignored so that the original exception is rethrown.
						slaveInfo.SlaveProcess.Kill();
					} catch {
					}

					throw;
				}
			}

			return true;
		}

		private static string PathToSlave(bool poolIs64Bit) {
			var path = Path.GetDirectoryName(new Uri(typeof(MultiProcessing).Assembly.CodeBase).LocalPath);
			// 64-bit pools use PrivaVia.Pdf.Slave.exe and other pools use the -x86 executable.
			// Both are looked up in the directory of this assembly's CodeBase.
			var slaveFile = !poolIs64Bit ? "PrivaVia.Pdf.Slave-x86.exe" : "PrivaVia.Pdf.Slave.exe";
			return Path.Combine(path, slaveFile);
		}

		internal static SlaveInfo CreateSlaveProcess(SlaveProcessPool pool) {
			if (PdfConfiguration.MultiprocessingTrace.Value) logger.DebugFormat("Creating process in pool {0}. Pool is {1}-bit", pool.Name, pool.Is64Bit ? "64" : "32");

			var slaveInfo = new SlaveInfo(pool);
			// Waiting for a debugger needs both settings on, a debugger attached here, and a
			// Visual Studio instance found for this process.
			var waitForDebuggerAttach = PdfConfiguration.AttachDebuggerToSlaves.Value && PdfConfiguration.SlaveWaitForDebuggerAttach.Value && Debugger.IsAttached
				&& VisualStudioAttacher.GetAttachedVSPid(ProcessEx.GetCurrentProcess().Id) != -1;

			var arguments = new List<string>();
			if (waitForDebuggerAttach) arguments.Add("-waitForDebuggerAttach");
			if (TestMode != null) arguments.Add("-testMode:" + TestMode);
			// The optional flags come first and the slave id is always the last argument.
			arguments.Add(slaveInfo.SlaveId.ToString());

			// The process is only configured here. InitSlave starts it.
			var startInfo = new ProcessStartInfoEx(PathToSlave(pool.Is64Bit), arguments);
			if (pool.DesktopIsolation) startInfo.Desktop = InitDesktopIsolation(slaveInfo);
			startInfo.DetachedProcess = true;
			startInfo.UseShellExecute = false;
			// Standard input must be redirected because InitSlave writes the pipe handle line to
			// it.
			startInfo.RedirectStandardInput = true;

			slaveInfo.SlaveProcess = new ProcessEx();
			slaveInfo.SlaveProcess.StartInfo = startInfo;
			slaveInfo.SlaveProcess.EnableRaisingEvents = true;
			// Exit notifications go to the slave's pool with a null second argument.
			slaveInfo.SlaveProcess.Exited += (s, e) => slaveInfo.Pool.OnSlaveExited(slaveInfo, null);

			if (PdfConfiguration.MultiprocessingTrace.Value) {
				logger.DebugFormat("Created process for slave id {0}, filename=\"{1}\", arguments=\"{2}\", desktop=\"{3}\"", slaveInfo.SlaveId, startInfo.FileName, startInfo.ArgumentsCommandLine, startInfo.Desktop);
			}

			return slaveInfo;
		}

		private const string ALL_APP_PACKAGES = "S-1-15-2-1";

		private static string InitDesktopIsolation(SlaveInfo si) {
			// A new GUID keeps each slave's desktop name distinct.
			var desktopName = "PrivaVia.Pdf." + Guid.NewGuid().ToString("N");

			si.Desktop = DesktopUtility.CreateDesktop(desktopName);
			// The lock file is created right after the desktop and stored on the slave along with
			// it.
			si.DesktopLockFile = DesktopCleanupHandler.CreateLockFile(si.Desktop);

			var desktopSecurity = new DesktopSecurity(si.Desktop, System.Security.AccessControl.AccessControlSections.Access | System.Security.AccessControl.AccessControlSections.Owner | System.Security.AccessControl.AccessControlSections.Group);

			var everyone = new System.Security.Principal.SecurityIdentifier(ALL_APP_PACKAGES);

			// Allows the SID held in ALL_APP_PACKAGES the listed desktop rights. The rule is then
			// added to the desktop's existing access rules and persisted.
			var rule = new System.Security.AccessControl.AccessRule<DesktopRights>(everyone, DesktopRights.ReadControl | DesktopRights.CreateMeny | DesktopRights.CreateWindow | DesktopRights.Enumerate | DesktopRights.HookControl | DesktopRights.JournalPlayback | DesktopRights.JournalRecord | DesktopRights.ReadObjects | DesktopRights.WriteObjects, System.Security.AccessControl.AccessControlType.Allow);
			bool modified;
			desktopSecurity.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, rule, out modified);
			desktopSecurity.Persist(si.Desktop);

			// Returns the "station\desktop" form, which is assigned to the start info's Desktop.
			return DesktopUtility.GetCurrentWindowStationName() + "\\" + desktopName;
		}

		public static Dictionary<string, PdfPoolStatus> GetPoolsDiagnostics() {
			// Keyed by pool name, so ToDictionary throws if two pools share a name.
			return Pools.Select(pool => new KeyValuePair<string, PdfPoolStatus>(pool.Name, new PdfPoolStatus {
				Is64Bit = pool.Is64Bit, 
				IsRunning = pool.IsRunning, 
				ProcessCount = pool.ProcessCount,
				QueueLength = pool.QueueLength
			}))
			.ToDictionary(kv => kv.Key, kv => kv.Value);
		}

		private static ProcessInfo GetProcessDiagnosticsInfo(ProcessEx process) {
			var info = new ProcessInfo {Pid = process.Id};

			// note this can fail for permission issues... return what we can, depending what permissions our process has.
			try {
				info.ProcessName = process.ProcessName;
			} catch {}

			try {
				info.CommandLine = process.CommandLine;
			} catch {}

			info.StartTime = process.StartTime.ToUnixTime();

			var memStatus = new MemoryStatus();
			info.MemoryStatus = memStatus;

			memStatus.VirtualMemorySize = process.VirtualMemorySize64;
			memStatus.WorkingSet = process.WorkingSet64;
			memStatus.PagedMemorySize = process.PagedMemorySize64;
			memStatus.PagedSystemMemorySize = process.PagedSystemMemorySize64;
			memStatus.NonpagedSystemMemorySize = process.NonpagedSystemMemorySize64;
			memStatus.PeakWorkingSet = process.PeakWorkingSet64;
			memStatus.PeakPagedMemorySize = process.PeakPagedMemorySize64;
			memStatus.PeakVirtualMemorySize = process.PeakVirtualMemorySize64;

			return info;
		}

		public static Dictionary<Guid, SlaveProcessStatus> GetSlavesDiagnostics() {
			// One entry per running slave, keyed by the GUID key in each pool's RunningSlaves.
			return pools.SelectMany(pool => pool.RunningSlaves)
				.Select(kv => {
					var slave = kv.Value;

					var status = new SlaveProcessStatus();

					status.AssociatedProcesses = GetSlaveAssociatedProcessesDiagnostics(slave);
					status.Desktop = slave.SlaveProcess.StartInfo.Desktop;
					status.FilesForDeletion = slave.FilesForDeletion.ToArray();
					status.Pool = slave.Pool.Name;
					status.JobsProcessedCount = slave.JobsProcessedCount;
					status.ProcessInfo = GetProcessDiagnosticsInfo(slave.SlaveProcess);

					var lastSentTaskId = slave.LastSentTaskId;
					// The slave's last sent task id may no longer match a task in the pool. In
					// that case the current task and its running time stay null.
					var lastSentTask = slave.Pool.TryGetTask(lastSentTaskId);

					status.CurrentTask = lastSentTask?.Task;
					status.CurrentTaskRunningTime = lastSentTask?.Stopwatch?.Elapsed;

					// Zero means no update was recorded, which yields a null time. The unchecked
					// unsigned subtraction survives wraparound: with a last value of 4294967000
					// and a current tick count of 200, it gives 496 ms.
					var lastUpdatedTickCount = (uint)slave.LastUpdatedTickCount;
					status.LastUpdatedTime = lastUpdatedTickCount == 0 ? (long?)null : 
						(DateTime.Now - TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - lastUpdatedTickCount))).ToUnixTime(); // handle tick count rollover

					return new KeyValuePair<Guid, SlaveProcessStatus>(kv.Key, status);
				}).ToDictionary(kv => kv.Key, kv => kv.Value);
		}

		private static ProcessInfo[] GetSlaveAssociatedProcessesDiagnostics(SlaveInfo si) {
			var desktop = si.Desktop;
			// Slaves without an isolated desktop have no associated processes to report.
			if (desktop == null || desktop.IsInvalid) return new ProcessInfo[0];
			try {
				bool fDesktopCanBeUsed;
				var processes = DesktopProcessesFinder.GetAllProcessesUsingDesktop(desktop, out fDesktopCanBeUsed);
				var curPid = ProcessEx.GetCurrentProcess().Id;
				// Leaves only the other processes found on the slave's desktop.
				var slaveProcesses = processes.Where(proc => proc.Id != curPid && proc.Id != si.SlaveProcess.Id).ToList(); // filter out current process and slave process
				return slaveProcesses.Select(proc => {
					try {
						return GetProcessDiagnosticsInfo(proc);
					} catch {
						// in case the process was closed
						return null;
					}
				}).Where(proc => proc != null).ToArray();
			} catch {
				// Any failure while enumerating the desktop's processes yields an empty result
				// instead of failing the whole diagnostics call.
				return new ProcessInfo[0];
			}
		}
	}

}
