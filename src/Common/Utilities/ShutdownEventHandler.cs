using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Resources;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    /// <summary>
    /// New version of the IPP Client host shut down. The design is substantially different and based on the following assumptions:
    /// - Clients are of two types: system services and user applications.
    /// - Clients may or may not corporate with this mechanism.
    /// - Service clients may/should use the EventWaitHandle mechansim. The default Shut Down action is to send an Umpteenth 
    ///   message to the MainWindow of the Client.
    /// - Applications can block host shut down via SPMC. But if they don’t, then the config host will shut down.
    /// - User applications are defined as terminable and the host will signal a controlled shut down to the application, after it
    ///   warns the user that it is going to shut down.
    /// - If the clients orderly application shut down takes more than 30 seconds, SPMC will forcibly terminate the process.
    /// - Service clients must disable their own shutdown mechanisms if/once they receive a shut down signal from the host via EventHandle.
    /// </summary>
    public sealed class ShutdownEventHandler: IDisposable
    {
        private EventWaitHandle shutdownEvent;
        private RegisteredWaitHandle registerWaitHandler;
        private Action actionOnShutdownEvent;

        /// <summary>
        /// Constructor of ShutdownEventHandler
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="actionOnShutdownEvent">Action to take when the event is signalled.</param>
        public ShutdownEventHandler(string eventName, Action actionOnShutdownEvent)
        {
            // The action is stored before Initialize so it is already set if the event is
            // signalled while the wait is being registered.
            this.actionOnShutdownEvent = actionOnShutdownEvent;
            Initialize(eventName);
        }

        /// <summary>
        /// Default constructor of ShutdownEventHandler
        /// </summary>
        public ShutdownEventHandler() : this("Global\\8B1CC0B3-8C37-4D6F-AE16-755EA7CE1956-ShutdownEvent", DefaultAction) { }

        /// <summary>
        /// Creates and signal a Shut Down event.
        /// </summary>
        public static void SignalShutdown(string eventName = "Global\\8B1CC0B3-8C37-4D6F-AE16-755EA7CE1956-ShutdownEvent")
        {
            // SignalShutdown opens or creates the same named event and sets it, then releases its
            // own handle; listeners holding the same name still see the signal.
            using (var shutdownEvent = Utility.CreateSecuredEvent(eventName))
            {
                shutdownEvent.Set();
            }
        }

        /// <summary>
        /// Creates the Shut Down event.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        private void Initialize(string eventName)
        {
            // Failures are only logged, so a handler can exist with no event or registration;
            // Dispose tolerates the null fields that leaves behind.
            try
            {
                shutdownEvent = Utility.CreateSecuredEvent(eventName);
                // The wait is registered with no timeout (-1) and executeOnlyOnce true, so the
                // callback fires at most once per instance; timedOut is therefore always false
                // there.
                registerWaitHandler = ThreadPool.RegisterWaitForSingleObject(shutdownEvent, WaitCallback, null, -1, true);
            }
            catch (Exception x)
            {
                Logger.LogError(x, "[ShutdownEventHandler](Initialize)");
            }
        }

        /// <summary>
        /// This is the Host Shut Down handler. When the Shut Down event occurs the host executes the implementor's 
        /// Host Shut Down Action, which if not provided, is the DefaultAction.
        /// </summary>
        /// <param name="state">Status that was passed in by the Wait thread.</param>
        /// <param name="timedOut">Indicated if the timeout occured as opposed to the event being signalled.</param>
        private void WaitCallback(Object state, bool timedOut)
        {
            // Dispose clears the action, so a callback racing with disposal does nothing instead
            // of running a released action; the local copy keeps the check and the call together.
            var action = actionOnShutdownEvent;
            if (action != null)
            {
                Logger.Log("[ShutdownEventHandler](WaitCallback) Executing actionOnShutdownEvent...");
                action.Invoke();
            }
        }

        /// <summary>
        /// This is the default fallback for handling a Host Shut Down event. It shows a message box to the user
        /// of the client explaining the Host is shut down, thus preventing more jobs, and that if the user wants
        /// to shut down the client, they should do so (most likely via right clicking the tray icon). Note: keep
        /// in mind that the SPMC will destroy the process in 30 seconds if the user does not.
        /// </summary>
        private static void DefaultAction()
        {
            try
            {
                // The main window may not exist yet, so the handle is polled up to 8 times at 200
                // ms, about 1.6 seconds in all, before giving up.
                var process = Process.GetCurrentProcess();
                for (var i = 0; i < 8; i++)
                {
                    if (process.MainWindowHandle != IntPtr.Zero)
                    {
                        break;
                    }

                    Thread.Sleep(200);
                }

                var caption = process.MainWindowTitle;
                var message = Strings.NotificationShutdownPending;

                var mainWindow = new WindowWrapper(process.MainWindowHandle);
                // Without a window handle there is no owner for the message box, so the
                // cooperative notice is skipped and only logged.
                if (mainWindow.Handle == IntPtr.Zero)
                {
                    Logger.Log("[ShutdownEventHandler](DefaultAction) Cannot identify the main window, skip cooperative shutdown.");
                    return;
                }
                // This call blocks the thread-pool thread until the user dismisses the box.
                MessageBox.Show(mainWindow, message, caption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
            catch (Exception x)
            {
                Logger.LogError("[ShutdownEventHandler](DefaultAction) Failed to get current process's main window: {0}", x.Message);
                return;
            }
        }

        /// <summary>
        /// Adapts a raw window handle so MessageBox can use it as the owner window.
        /// </summary>
        private class WindowWrapper : IWin32Window
        {
            public WindowWrapper(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }

        ~ShutdownEventHandler()
        {
            Dispose(false);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The finalizer path does nothing; the wait registration and event are released only
            // through an explicit Dispose.
            if (!disposing)
            {
                return;
            }

            if (registerWaitHandler != null)
            {
                // Unregistering before disposing the event keeps the thread pool from waiting on a
                // released handle.
                registerWaitHandler.Unregister(null);
                registerWaitHandler = null;
            }

            if (shutdownEvent != null)
            {
                shutdownEvent.Dispose();
                shutdownEvent = null;
            }

            actionOnShutdownEvent = null;
        }
    }
}
