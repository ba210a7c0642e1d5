/*
 * Wraps System.Diagnostics.Process behind IProcess. Instance members forward to one held Process.
 * The lookup and Start(...) overloads call the static Process methods and wrap each Process they
 * return in a new ProcessImp. Each wrapper subscribes to its Process's ErrorDataReceived, Exited
 * and OutputDataReceived events and re-raises them with itself as sender, so handlers receive the
 * IProcess rather than the Process. Dispose(bool) disposes and drops the held Process. From then
 * on, members that read it throw NullReferenceException, as they do on a wrapper built around
 * null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.CommonImplementations
{
    /// <summary>
    /// The lookup and static-style Start overloads ignore the held Process. One instance made with
    /// the parameterless constructor can therefore act both as a factory and as a process to
    /// configure and start.
    /// </summary>
    internal class ProcessImp : IProcess
    {
        /// <summary>
        /// Not readonly because Dispose assigns null to it.
        /// </summary>
        private Process _process;

        /// <summary>
        /// Creates an unstarted process. Set StartInfo and call Start() to run it. This constructor
        /// attaches the same handlers as the wrapping constructor, so the wrapper's ErrorDataReceived,
        /// Exited and OutputDataReceived events are raised for this instance.
        /// </summary>
        public ProcessImp() : this(new Process())
        {
        }

        /// <summary>
        /// Accepts a process that is already running, already exited or never started. It also
        /// accepts null, which Process.Start returns when no new process resource is started.
        /// </summary>
        public ProcessImp(Process process)
        {
            _process = process;
            // Returning early skips the subscriptions, which would throw NullReferenceException on
            // a null process.
            if (_process == null)
                return;

            // The lambdas capture this, so the Process's event keeps the wrapper reachable while
            // subscribed. The args pass through unchanged and only the sender is replaced. Error
            // lines arrive only after BeginErrorReadLine on a process started with
            // RedirectStandardError.
            _process.ErrorDataReceived +=
                (sender, args) => { if (ErrorDataReceived != null) ErrorDataReceived(this, args); };

            // Process raises Exited only when EnableRaisingEvents is true. It must be set on this
            // wrapper before the process ends for the re-raised event to fire.
            _process.Exited +=
                (sender, args) => { if (Exited != null) Exited(this, args); };

            // Output lines arrive on a pool thread after BeginOutputReadLine, and only if
            // StartInfo.RedirectStandardOutput was set before Start. A null Data marks the end of
            // the stream.
            _process.OutputDataReceived +=
                (sender, args) => { if (OutputDataReceived != null) OutputDataReceived(this, args); };

        }

        public int BasePriority
        {
            get { return _process.BasePriority; }
        }

        public bool EnableRaisingEvents
        {
            get { return _process.EnableRaisingEvents; }
            set { _process.EnableRaisingEvents = value; }
        }

        /// <summary>
        /// Process throws InvalidOperationException here until the process has exited, so check
        /// HasExited or wait first.
        /// </summary>
        public int ExitCode
        {
            get { return _process.ExitCode; }
        }

        public DateTime ExitTime
        {
            get { return _process.ExitTime; }
        }

        public IntPtr Handle
        {
            get { return _process.Handle; }
        }

        public int HandleCount
        {
            get { return _process.HandleCount; }
        }

        /// <summary>
        /// Throws InvalidOperationException when no process has been started or bound.
        /// </summary>
        public bool HasExited
        {
            get { return _process.HasExited; }
        }

        public int Id
        {
            get { return _process.Id; }
        }

        public string MachineName
        {
            get { return _process.MachineName; }
        }

        public ProcessModule MainModule
        {
            get { return _process.MainModule; }
        }

        public IntPtr MainWindowHandle
        {
            get { return _process.MainWindowHandle; }
        }

        public string MainWindowTitle
        {
            get { return _process.MainWindowTitle; }
        }

        public IntPtr MaxWorkingSet
        {
            get { return _process.MaxWorkingSet; }
            set { _process.MaxWorkingSet = value; }
        }

        public IntPtr MinWorkingSet
        {
            get { return _process.MinWorkingSet; }
            set { _process.MinWorkingSet = value; }
        }

        public ProcessModuleCollection Modules
        {
            get { return _process.Modules; }
        }

        public int NonpagedSystemMemorySize
        {
            get { return _process.NonpagedSystemMemorySize; }
        }

        public long NonpagedSystemMemorySize64
        {
            get { return _process.NonpagedSystemMemorySize64; }
        }

        public int PagedMemorySize
        {
            get { return _process.PagedMemorySize; }
        }

        public long PagedMemorySize64
        {
            get { return _process.PagedMemorySize64; }
        }

        public int PagedSystemMemorySize
        {
            get { return _process.PagedSystemMemorySize; }
        }

        public long PagedSystemMemorySize64
        {
            get { return _process.PagedSystemMemorySize64; }
        }

        public int PeakPagedMemorySize
        {
            get { return _process.PeakPagedMemorySize; }
        }

        public long PeakPagedMemorySize64
        {
            get { return _process.PeakPagedMemorySize64; }
        }

        public int PeakVirtualMemorySize
        {
            get { return _process.PeakVirtualMemorySize; }
        }

        public long PeakVirtualMemorySize64
        {
            get { return _process.PeakVirtualMemorySize64; }
        }

        public int PeakWorkingSet
        {
            get { return _process.PeakWorkingSet; }
        }

        public long PeakWorkingSet64
        {
            get { return _process.PeakWorkingSet64; }
        }

        public bool PriorityBoostEnabled
        {
            get { return _process.PriorityBoostEnabled; }
            set { _process.PriorityBoostEnabled = value; }
        }

        public ProcessPriorityClass PriorityClass
        {
            get { return _process.PriorityClass; }
            set { _process.PriorityClass = value; }
        }

        public int PrivateMemorySize
        {
            get { return _process.PrivateMemorySize; }
        }

        public long PrivateMemorySize64
        {
            get { return _process.PrivateMemorySize64; }
        }

        public TimeSpan PrivilegedProcessorTime
        {
            get { return _process.PrivilegedProcessorTime; }
        }

        public string ProcessName
        {
            get { return _process.ProcessName; }
        }

        public IntPtr ProcessorAffinity
        {
            get { return _process.ProcessorAffinity; }
            set { _process.ProcessorAffinity = value; }
        }

        public bool Responding
        {
            get { return _process.Responding; }
        }

        public int SessionId
        {
            get { return _process.SessionId; }
        }

        /// <summary>
        /// Readable only when StartInfo.RedirectStandardError was set before Start; StandardOutput
        /// likewise needs RedirectStandardOutput.
        /// </summary>
        public StreamReader StandardError
        {
            get { return _process.StandardError; }
        }

        /// <summary>
        /// Requires StartInfo.RedirectStandardInput before Start.
        /// </summary>
        public StreamWriter StandardInput
        {
            get { return _process.StandardInput; }
        }

        public StreamReader StandardOutput
        {
            get { return _process.StandardOutput; }
        }

        /// <summary>
        /// Must be set before Start(). Changing it afterwards does not alter the running process.
        /// </summary>
        public ProcessStartInfo StartInfo
        {
            get { return _process.StartInfo; }
            set { _process.StartInfo = value; }
        }

        public DateTime StartTime
        {
            get { return _process.StartTime; }
        }

        /// <summary>
        /// When set, Process marshals Exited and the data events through this object, for example
        /// onto a UI thread. The wrapper's re-raised events then run there as well.
        /// </summary>
        public System.ComponentModel.ISynchronizeInvoke SynchronizingObject
        {
            get { return _process.SynchronizingObject; }
            set { _process.SynchronizingObject = value; }
        }

        public ProcessThreadCollection Threads
        {
            get { return _process.Threads; }
        }

        public TimeSpan TotalProcessorTime
        {
            get { return _process.TotalProcessorTime; }
        }

        public TimeSpan UserProcessorTime
        {
            get { return _process.UserProcessorTime; }
        }

        public int VirtualMemorySize
        {
            get { return _process.VirtualMemorySize; }
        }

        public long VirtualMemorySize64
        {
            get { return _process.VirtualMemorySize64; }
        }

        public int WorkingSet
        {
            get { return _process.WorkingSet; }
        }

        public long WorkingSet64
        {
            get { return _process.WorkingSet64; }
        }

        /// <summary>
        /// Raised only through the handlers the constructor attaches, so a wrapper built around
        /// null never raises them.
        /// </summary>
        public event DataReceivedEventHandler ErrorDataReceived;

        public event EventHandler Exited;

        public event DataReceivedEventHandler OutputDataReceived;

        /// <summary>
        /// Acts on the current process and thread, not on the held Process.
        /// </summary>
        public void EnterDebugMode()
        {
            Process.EnterDebugMode();
        }

        /// <summary>
        /// Each call builds a fresh wrapper with its own subscriptions, so two calls give two
        /// distinct objects.
        /// </summary>
        public IProcess GetCurrentProcess()
        {
            return new ProcessImp(Process.GetCurrentProcess());
        }

        /// <summary>
        /// Process.GetProcessById throws ArgumentException when no process has that id, so no
        /// wrapper is created then.
        /// </summary>
        public IProcess GetProcessById(int processId)
        {
            return new ProcessImp(Process.GetProcessById(processId));
        }

        public IProcess GetProcessById(int processId, string machineName)
        {
            return new ProcessImp(Process.GetProcessById(processId, machineName));
        }

        /// <summary>
        /// Takes a snapshot of every running process, wrapping each one, and misses processes
        /// started afterwards.
        /// </summary>
        public IProcess[] GetProcesses()
        {
            var processList = Process.GetProcesses().Select(p => (IProcess) new ProcessImp(p)).ToList();
            return processList.ToArray();
        }

        public IProcess[] GetProcesses(string machineName)
        {
            var processList = Process.GetProcesses(machineName).Select(p => (IProcess) new ProcessImp(p)).ToList();
            return processList.ToArray();
        }

        /// <summary>
        /// Names are given without the .exe extension. No match yields an empty array, not null.
        /// </summary>
        public IProcess[] GetProcessesByName(string processName)
        {
            var processList = Process.GetProcessesByName(processName).Select(p => (IProcess) new ProcessImp(p)).ToList();
            return processList.ToArray();
        }

        public IProcess[] GetProcessesByName(string processName, string machineName)
        {
            var processList =
                Process.GetProcessesByName(processName, machineName).Select(p => (IProcess) new ProcessImp(p)).ToList();
            return processList.ToArray();
        }

        public void LeaveDebugMode()
        {
            Process.LeaveDebugMode();
        }

        /// <summary>
        /// Starts the process at once, unlike the instance Start(). The result can wrap null when
        /// no new process resource was started.
        /// </summary>
        public IProcess Start(ProcessStartInfo startInfo)
        {
            return new ProcessImp(Process.Start(startInfo));
        }

        public IProcess Start(string fileName)
        {
            return new ProcessImp(Process.Start(fileName));
        }

        public IProcess Start(string fileName, string arguments)
        {
            return new ProcessImp(Process.Start(fileName, arguments));
        }

        public IProcess Start(string fileName, string userName, SecureString password, string domain)
        {
            return new ProcessImp(Process.Start(fileName, userName, password, domain));
        }

        public IProcess Start(string fileName, string arguments, string userName, SecureString password, string domain)
        {
            return new ProcessImp(Process.Start(fileName, arguments, userName, password, domain));
        }

        /// <summary>
        /// Begins asynchronous reading that feeds ErrorDataReceived. It needs a started process
        /// with RedirectStandardError, and a second call throws unless CancelErrorRead came
        /// between.
        /// </summary>
        public void BeginErrorReadLine()
        {
            _process.BeginErrorReadLine();
        }

        public void BeginOutputReadLine()
        {
            _process.BeginOutputReadLine();
        }

        /// <summary>
        /// Stops ErrorDataReceived; BeginErrorReadLine may then resume reading.
        /// </summary>
        public void CancelErrorRead()
        {
            _process.CancelErrorRead();
        }

        public void CancelOutputRead()
        {
            _process.CancelOutputRead();
        }

        /// <summary>
        /// Frees the Process's resources but leaves the OS process running. Later property reads
        /// through this wrapper throw InvalidOperationException because no process stays
        /// associated.
        /// </summary>
        public void Close()
        {
            _process.Close();
        }

        /// <summary>
        /// Asks the process to close through its main window. Returns false when there is no main
        /// window or the message could not be sent.
        /// </summary>
        public bool CloseMainWindow()
        {
            return _process.CloseMainWindow();
        }

        /// <summary>
        /// Ends the process immediately, without the chance to clean up that CloseMainWindow gives.
        /// </summary>
        public void Kill()
        {
            _process.Kill();
        }

        /// <summary>
        /// Discards cached process information, so values such as HasExited or memory sizes are
        /// read again.
        /// </summary>
        public void Refresh()
        {
            _process.Refresh();
        }

        /// <summary>
        /// Launches from StartInfo and binds the new process to the held Process. Returns false
        /// when an existing process was reused instead.
        /// </summary>
        public bool Start()
        {
            return _process.Start();
        }

        public override string ToString()
        {
            return _process.ToString();
        }

        /// <summary>
        /// Waits without limit; after BeginOutputReadLine or BeginErrorReadLine it also waits until
        /// the redirected streams reach their end.
        /// </summary>
        public void WaitForExit()
        {
            _process.WaitForExit();
        }

        /// <summary>
        /// Returns false on timeout and leaves the process running.
        /// </summary>
        public bool WaitForExit(int milliseconds)
        {
            return _process.WaitForExit(milliseconds);
        }

        /// <summary>
        /// Throws InvalidOperationException when the process has no graphical interface or message
        /// loop.
        /// </summary>
        public bool WaitForInputIdle()
        {
            return _process.WaitForInputIdle();
        }

        public bool WaitForInputIdle(int milliseconds)
        {
            return _process.WaitForInputIdle(milliseconds);
        }


        /// <summary>
        /// The disposing flag is ignored. The null-conditional call makes a second call do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            _process?.Dispose();
            _process = null;
        }
    }
}
