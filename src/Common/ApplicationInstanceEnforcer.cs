/*
 * Prevents a second running copy of an application through a named machine-wide mutex created
 * during construction; the first creator holds it and sees IsOnlyInstance true. When another
 * process created it first, EnforceSingleInstance shows a message, brings a window of the other
 * process forward and shuts down the current WPF application. The mutex stays held for the life of
 * the object and is released by Dispose, Shutdown or the finalizer.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;

using ElteLix.ManagedPrintServices.Client.Agent.Common.Resources;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
	/// <summary>
	/// Helper class to make sure only one instance of a particular application runs at a given time
	/// </summary>
	/// <remarks>
	/// http://www.codeproject.com/csharp/enforcejustoneinstance.asp
	/// http://www.codeproject.com/csharp/SingleInstance.asp
	/// </remarks>
	/// <example>
	/// ApplicationInstanceEnforcer enforcer = new ApplicationInstanceEnforcer("MutexName");
	/// bool ret = enforcer.EnforceSingleInstance();
	/// if (ret)
	/// {
	/// 	Application.Run(new MainForm());
	/// }
	/// </example>
	public sealed class ApplicationInstanceEnforcer : IDisposable
	{
		/// <summary>
		/// Held from Startup until Dispose; while it exists, other processes using the same name
		/// see they are not first.
		/// </summary>
		private Mutex instanceMutex;

		/// <summary>
		/// Initializes a new instance of the <see cref="ApplicationInstanceEnforcer"/> class.
		/// </summary>
		/// <param name="mutexName">Name of the mutex.</param>
		public ApplicationInstanceEnforcer(string mutexName)
			: this(mutexName, mutexName, true)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="ApplicationInstanceEnforcer"/> class.
		/// </summary>
		/// <param name="mutexName">Name of the mutex.</param>
		/// <param name="applicationName">Name of the application.</param>
		/// <param name="enforceSingleInstance">if set to <c>true</c> [enforce single instance].</param>
		public ApplicationInstanceEnforcer(string mutexName, string applicationName, bool enforceSingleInstance)
		{
			ApplicationName = BrandingHelper.GetBrandedName(applicationName);
			// Backslashes are removed so the name appended after the Global\ prefix cannot form
			// another namespace level.
			MutexName = mutexName.Replace(@"\", string.Empty); ;
			// Startup must run before EnforceSingleInstance because that method reads
			// IsOnlyInstance.
			Startup();
			if (enforceSingleInstance)
				EnforceSingleInstance();
		}

		/// <summary>
		/// Finalises the <see cref="ApplicationInstanceEnforcer"/> class.
		/// </summary>
		~ApplicationInstanceEnforcer()
		{
			Dispose();
		}

		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Setting the field to null makes repeated calls, such as Shutdown followed by the
			// finalizer, harmless.
			if (instanceMutex != null)
			{
				instanceMutex.Close();
				instanceMutex = null;
			}
			GC.SuppressFinalize(this);
		}

		#endregion

		public bool EnforceSingleInstance()
		{
			if (!IsOnlyInstance)
			{
				MessageBox.Show(string.Format(CultureInfo.CurrentUICulture, Strings.AnotherInstanceIsAlreadyRunning, ApplicationName),
					ApplicationName, MessageBoxButton.OK, MessageBoxImage.Hand);
				SwitchToOtherInstance();
				// Outside a WPF application Current is null, so only false is returned and the
				// caller must exit itself.
				if (Application.Current != null)
					Application.Current.Shutdown();
				return false;
			}
			return true;
		}

		public void Shutdown()
		{
			Dispose();
		}

		private void Startup()
		{
			// The Global namespace makes the mutex visible across sessions, and the fixed prefix
			// keeps this name apart from other applications' mutexes.
			var globalMutexId = string.Format(CultureInfo.InvariantCulture, "Global\\{{8B1CC0B3-8C37-4D6F-AE16-755EA7CE1956}}-{0}", MutexName);

			var mutexSecurity = new MutexSecurity();
			// Full control for authenticated users lets a process running as another user open the
			// existing mutex instead of failing.
			mutexSecurity.SetAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), MutexRights.FullControl, AccessControlType.Allow));
			bool createdNew;
			// createdNew is false when the name already exists, and then this thread does not
			// receive ownership.
			instanceMutex = new Mutex(true, globalMutexId, out createdNew, mutexSecurity);

			IsOnlyInstance = createdNew;
		}

		/// <summary>
		/// Sets this instance as the foreground application
		/// </summary>
		public void SwitchToOtherInstance()
		{
			if (!IsOnlyInstance)
			{
				Process currentProcess = Process.GetCurrentProcess();
				Process[] processList = Process.GetProcessesByName(currentProcess.ProcessName);

				if (processList.Length > 1)
				{
					foreach (Process otherInstanceProcess in processList)
					{
						// The first other process with the same name in the same session wins;
						// processes in other sessions are skipped.
						if (otherInstanceProcess.Id != currentProcess.Id && otherInstanceProcess.SessionId == currentProcess.SessionId)
						{
							NativeMethods.SetForegroundWindow(otherInstanceProcess.MainWindowHandle);
							break;
						}
					}
				}
			}
		}

		public string ApplicationName { get; }
		public string MutexName { get; }
		public bool IsOnlyInstance { get; private set; }
	}
}
