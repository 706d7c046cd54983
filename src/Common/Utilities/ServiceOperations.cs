namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.ServiceProcess;
    using System.Text;
    using Logging;
    using Resources;

    /// <summary>
    /// Static class containing methods for service operations.
    /// </summary>
    public static class ServiceOperations
    {
        #region Methods

        /// <summary>
        /// Changes the service configuration.
        /// </summary>
        /// <remarks>
        /// This method is used to set the service configuration information of an installed service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="serviceType">The type of the service process (see <see cref="ServiceType"/> for possible values).</param>
        /// <param name="startType">The start type of the service (see <see cref="ServiceStartMode"/> for possible values).</param>
        /// <param name="errorControl">The error control of the service process (see <see cref="NativeMethods.ServiceErrorControl"/> for possible values).</param>
        /// <param name="pathName">The path name of the service.</param>
        /// <param name="loadOrderGroup">The load-order group of the driver (special name must be "+" for system drivers).</param>
        /// <param name="tagId">(Optional) The pointer to a variable that receives a tag identifier.</param>
        /// <param name="dependencies">(Optional) The array of dependencies.</param>
        /// <param name="serviceStartName">(Optional) The serive will run under this account.</param>
        /// <param name="password">(Optional) The password to the account.</param>
        /// <param name="displayName">(Optional) The user-friendly name of the service.</param>
        private static void ChangeServiceConfig(
            string serviceName,
            ServiceType? serviceType,
            ServiceStartMode? startType,
            NativeMethods.ServiceErrorControl? errorControl,
            string pathName,
            string loadOrderGroup,
            IntPtr tagId,
            string[] dependencies,
            string serviceStartName,
            string password,
            string displayName)
        {
            // SC_MANAGER_CONNECT is enough to open an existing service. The rights that matter are
            // requested on the service handle. The using blocks close the service handle before
            // the manager handle.
            using (SafeServiceControlManagerHandle serviceControlManager = OpenServiceControlManager(NativeMethods.ServiceControlAccessRights.SC_MANAGER_CONNECT))
            using (SafeServiceHandle service = OpenService(serviceControlManager, serviceName, NativeMethods.ServiceAccessRights.SERVICE_CHANGE_CONFIG))
            {
                // The -1 casts are the Win32 SERVICE_NO_CHANGE value (0xFFFFFFFF), so any type,
                // start mode or error control left null keeps its current setting. Null string
                // arguments also mean "leave unchanged". This lets each public setter change one
                // field and leave the rest alone.
                if (!NativeMethods.ChangeServiceConfig(
                            service,
                            serviceType ?? (ServiceType)(-1),
                            startType ?? (ServiceStartMode)(-1),
                            errorControl ?? (NativeMethods.ServiceErrorControl)(-1),
                            pathName,
                            loadOrderGroup,
                            tagId,
                            FormNullSeparatedDependencies(dependencies),
                            serviceStartName,
                            password,
                            displayName))
                {
                    // The last Win32 error is read straight after the failing call. Resource
                    // lookup and string formatting run later and could overwrite it.
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorChangeServiceConfig, serviceName, Utility.GetWin32SystemMessage(errorCode)));
                }
            }
        }

        /// <summary>
        /// Changes the service configuration2.
        /// </summary>
        /// <remarks>
        /// This method is used to set the service configuration (optional) information of an installed service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="infoLevel">The configuration information InfoLevel (see <see cref="NativeMethods.ServiceConfig2InfoLevel"/> for possible values).</param>
        /// <param name="config">The configuration information  to be changed (cast object accordingly to the InfoLevel).</param>
        private static void ChangeServiceConfig2(string serviceName, NativeMethods.ServiceConfig2InfoLevel infoLevel, IntPtr config)
        {
            using (SafeServiceControlManagerHandle serviceControlManager = OpenServiceControlManager(NativeMethods.ServiceControlAccessRights.SC_MANAGER_CONNECT))
            {
                NativeMethods.ServiceAccessRights serviceAccessRights;
                serviceAccessRights = NativeMethods.ServiceAccessRights.SERVICE_CHANGE_CONFIG;
                // Failure actions that include SC_ACTION_RESTART need a handle with SERVICE_START
                // as well as SERVICE_CHANGE_CONFIG. Without it the SCM rejects the change with
                // access denied.
                if (infoLevel == NativeMethods.ServiceConfig2InfoLevel.SERVICE_CONFIG_FAILURE_ACTIONS)
                {
                    serviceAccessRights |= NativeMethods.ServiceAccessRights.SERVICE_START;
                }

                using (SafeServiceHandle service = OpenService(serviceControlManager, serviceName, serviceAccessRights))
                {
                    if (!NativeMethods.ChangeServiceConfig2(service, infoLevel, config))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorChangeServiceConfig, serviceName, Utility.GetWin32SystemMessage(errorCode)));
                    }
                }
            }
        }

        /// <summary>
        /// Checks service name argument for manipulations.
        /// </summary>
        /// <param name="serviceName">
        /// The service name to be checked.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// Thrown if serviceName is null or empty.
        /// </exception>
        private static void CheckServiceNameGuard(string serviceName)
        {
            // Only null and empty are rejected. Names made only of whitespace pass through and
            // fail later when the SCM cannot find the service.
            if (string.IsNullOrEmpty(serviceName))
            {
                throw new ArgumentException(
                    string.Format(
                        Resources.Strings.Culture,
                        Resources.Strings.ErrorArgumentCannotBeNullOrEmpty,
                        "serviceName"),
                    "serviceName");
            }
        }

        /// <summary>
        /// Formats the null separated dependencies list to pass as service dependencies into CreateService Win32 API function.
        /// </summary>
        /// <param name="serviceDependencies">The array of dependencies.</param>
        /// <returns>
        /// Formatted null-separated dependencies list or null if the arg=null.
        /// </returns>
        private static string FormNullSeparatedDependencies(string[] serviceDependencies)
        {
            // Null must stay null and not become an empty list. For ChangeServiceConfig, null
            // keeps the existing dependencies and an empty list removes them all.
            if (serviceDependencies == null)
            {
                return null;
            }

            StringBuilder dependenciesList = new StringBuilder();
            foreach (var dependency in serviceDependencies)
            {
                dependenciesList.Append(dependency);
                // Each dependency ends with its own NUL. Example: { "RpcSs", "Spooler" } becomes
                // "RpcSs\0Spooler\0" before the final NUL is added.
                dependenciesList.Append('\0');
            }

            // This extra NUL, plus the terminator the marshaller appends, forms the double-NUL end
            // of the list. An empty array gives a list with no entries, which the SCM treats as
            // "no dependencies". A null array returns null, which ChangeServiceConfig treats as
            // "no change".
            dependenciesList.Append('\0');
            return dependenciesList.ToString();
        }
        
        /// <summary>
        /// Gets the service description.
        /// </summary>
        /// <remarks>
        /// This method returns the description of the installed service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <returns>The description of service.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static string GetServiceDescription(string serviceName)
        {
            CheckServiceNameGuard(serviceName);

            var description = string.Empty;
            using (SafeLocalAllocHandle buffer =
                QueryServiceConfig2(serviceName, NativeMethods.ServiceConfig2InfoLevel.SERVICE_CONFIG_DESCRIPTION))
            {
                if (!Utility.AccessSafeHandle(
                        buffer,
                        delegate(IntPtr handle)
                        {
                            NativeMethods.SERVICE_DESCRIPTION serviceDescription =
                                (NativeMethods.SERVICE_DESCRIPTION)
                                    Marshal.PtrToStructure(
                                        handle,
                                        typeof(NativeMethods.SERVICE_DESCRIPTION));
                            // A service with no description returns a null pointer, which is
                            // reported as an empty string.
                            description = serviceDescription.Description != null
                                              ? serviceDescription.Description
                                              : string.Empty;
                        }))
                {
                    throw new ApplicationException(Resources.Strings.ErrorCouldNotAccessServiceConfigBuffer);
                }
            }

            return description;
        }

        /// <summary>
        /// Gets the service dependencies.
        /// </summary>
        /// <remarks>
        /// This method returns service dependencies of the installed service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <returns>The service dependancies array.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static string[] GetServiceDependencies(string serviceName)
        {
            CheckServiceNameGuard(serviceName);
            List<string> dependencies = new System.Collections.Generic.List<string>();
            QueryServiceConfig(serviceName, dependencies);
            return dependencies.ToArray();
        }

        /// <summary>
        /// Gets the path name of the service.
        /// </summary>
        /// <remarks>
        /// This method is used to get the executable file path name for the service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <returns>The path name.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static string GetServicePathName(string serviceName)
        {
            CheckServiceNameGuard(serviceName);
            return QueryServiceConfig(serviceName).BinaryPathName;
        }

        /// <summary>
        /// Gets the start mode of the service.
        /// </summary>
        /// <remarks>
        /// This method is used to get the start mode of the installed service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <returns>The start mode.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static ServiceStartMode GetServiceStartMode(string serviceName)
        {
            CheckServiceNameGuard(serviceName);
            return QueryServiceConfig(serviceName).StartType;
        }

        /// <summary>
        /// Gets the start name of the service.
        /// </summary>
        /// <remarks>
        /// This method is used to get the account under which the installed service runs.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <returns>The start name.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static string GetServiceStartName(string serviceName)
        {
            CheckServiceNameGuard(serviceName);
            return QueryServiceConfig(serviceName).ServiceStartName;
        }

        /// <summary>
        /// Gets the service status.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        /// <returns>The service status (see ServiceControllerStatus Enum for possible values).</returns>
        public static ServiceControllerStatus GetServiceStatus(string serviceName)
        {
            CheckServiceNameGuard(serviceName);

            using (ServiceController sc = new ServiceController(serviceName))
            {
                return sc.Status;
            }
        }

        /// <summary>
        /// Installs the service.
        /// </summary>
        /// <remarks>
        /// This method is used to install a service. The service path name must reference a valid Win32 executable.
        /// Furthermore, the reference must be a fully qualified path name. The service process type is Win32OwnProcess,
        /// the service start type is Automatic, and the service start name is LocalSystem
        /// (the component being installed will run under the context of the local machine account).
        /// </remarks>
        /// <param name="servicePath">The service path name.</param>
        /// <param name="serviceName">The service name.</param>
        /// <param name="serviceDisplayName">The user-friendly name for the service.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void InstallService(string servicePath, string serviceName, string serviceDisplayName)
        {
            // An empty dependency array gives an empty list, so the service is created with no
            // dependencies.
            InstallService(servicePath, serviceName, serviceDisplayName, new string[] { });
        }

        /// <summary>
        /// Installs the service.
        /// </summary>
        /// <remarks>
        /// This method is used to install a service. The service path name must reference a valid Win32 executable.
        /// Furthermore, the reference must be a fully qualified path name. The service process type is Win32OwnProcess,
        /// and the service start type is Automatic.
        /// </remarks>
        /// <param name="servicePath">The service path name.</param>
        /// <param name="serviceName">The service name.</param>
        /// <param name="serviceDisplayName">The user-friendly name for the service.</param>
        /// <param name="serviceDependencies">The array of dependencies.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void InstallService(string servicePath, string serviceName, string serviceDisplayName, string[] serviceDependencies)
        {
            CheckServiceNameGuard(serviceName);

            // Creating a service needs SC_MANAGER_CREATE_SERVICE on the manager. The null account
            // makes the service run as LocalSystem. The null load-order group and zero tag pointer
            // mean no group and no tag.
            using (SafeServiceControlManagerHandle serviceControlManager = OpenServiceControlManager(NativeMethods.ServiceControlAccessRights.SC_MANAGER_CREATE_SERVICE))
            using (SafeServiceHandle service = NativeMethods.CreateService(
                    serviceControlManager,
                    serviceName,
                    serviceDisplayName,
                    NativeMethods.ServiceAccessRights.SERVICE_ALL_ACCESS,
                    ServiceType.Win32OwnProcess,
                    ServiceStartMode.Automatic,
                    NativeMethods.ServiceErrorControl.SERVICE_ERROR_NORMAL,
                    servicePath,
                    null,
                    IntPtr.Zero,
                    FormNullSeparatedDependencies(serviceDependencies),
                    null,
                    null))
            {
                // CreateService signals failure with an invalid handle, not an exception. The
                // error is read here before the handle is disposed.
                if (service.IsInvalid)
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorCreateService, serviceName, Utility.GetWin32SystemMessage(errorCode)));
                }
            }
        }

        /// <summary>
        /// Indicates whether the specified service is installed (may or may not run).
        /// </summary>
        /// <returns><c>true</c> if specified service is installed; otherwise, <c>false</c>.</returns>
        public static bool IsServiceInstalled(string serviceName)
        {
            try
            {
                // ServiceController.Status throws InvalidOperationException when no service has
                // this name, which maps to false here. A null or empty name throws
                // ArgumentException from the guard instead, and that exception is not caught.
                GetServiceStatus(serviceName);
                return true;
            }
            catch (InvalidOperationException)
            {
                /* Empty */
            }

            return false;
        }

        /// <summary>
        /// Determines whether specified service is installed and enabled.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if specified service is installed and enabled; otherwise, <c>false</c>.
        /// </returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static bool IsServiceInstalledAndEnabled(string serviceName)
        {
            CheckServiceNameGuard(serviceName);

            try
            {
                // Any Win32Exception from opening or querying the service gives false. That covers
                // a service that does not exist and also a caller who cannot open it for query.
                return QueryServiceConfig(serviceName).StartType != ServiceStartMode.Disabled;
            }
            catch (Win32Exception)
            {
            }
            catch (ApplicationException)
            {
            }

            return false;
        }

        /// <summary>
        /// Opens the service.
        /// </summary>
        /// <remarks>
        /// This method opens the service.
        /// </remarks>
        /// <param name="serviceControlManager">The SCManager handle.</param>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="desiredAccess">The desired access (see <see cref="NativeMethods.ServiceAccessRights"/> for possible values).</param>
        /// <returns>The service handle.</returns>
        private static SafeServiceHandle OpenService(SafeServiceControlManagerHandle serviceControlManager, string serviceName, NativeMethods.ServiceAccessRights desiredAccess)
        {
            SafeServiceHandle service = NativeMethods.OpenService(serviceControlManager, serviceName, desiredAccess);
            try
            {
                if (service.IsInvalid)
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorOpenService, serviceName, Utility.GetWin32SystemMessage(errorCode)));
                }

                // Clearing the local hands ownership to the caller, so the finally block does not
                // dispose a handle that is being returned. An invalid handle still reaches the
                // finally block with the local set and is disposed there.
                SafeServiceHandle returnHandle = service;
                service = null;
                return returnHandle;
            }
            finally
            {
                if (service != null)
                {
                    service.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens the service control manager database.
        /// </summary>
        /// <remarks>
        /// This method opens a connection to the service control manager and opens the service control manager database.
        /// </remarks>
        /// <param name="desiredAccess">The access to the service control manager (see <see cref="NativeMethods.ServiceControlAccessRights"/> for possible values).</param>
        /// <returns>The SCManager handle.</returns>
        private static SafeServiceControlManagerHandle OpenServiceControlManager(NativeMethods.ServiceControlAccessRights desiredAccess)
        {
            SafeServiceControlManagerHandle serviceControlManager = NativeMethods.OpenSCManager(null, null, desiredAccess);
            try
            {
                if (serviceControlManager.IsInvalid)
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorOpenServiceControlManager, Utility.GetWin32SystemMessage(errorCode)));
                }

                // Same ownership transfer as in OpenService. Only an invalid handle is disposed
                // here. A valid one is returned for the caller to dispose.
                SafeServiceControlManagerHandle returnHandle = serviceControlManager;
                serviceControlManager = null;
                return returnHandle;
            }
            finally
            {
                if (serviceControlManager != null)
                {
                    serviceControlManager.Dispose();
                }
            }
        }

        /// <summary>
        /// Query service configuration.
        /// </summary>
        /// <remarks>
        /// This method returns configuration information of the installed service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <returns>The <see cref="NativeMethods.QUERY_SERVICE_CONFIG"/>.</returns>
        private static NativeMethods.QUERY_SERVICE_CONFIG QueryServiceConfig(string serviceName)
        {
            return QueryServiceConfig(serviceName, null);
        }

        /// <summary>
        /// Query service configuration.
        /// </summary>
        /// <remarks>
        /// This method returns configuration information of the installed service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="dependencies">The dependencies are filled if dependencies!=null.</param>
        /// <returns>The cast <see cref="NativeMethods.QUERY_SERVICE_CONFIG"/> returned struct.</returns>
        private static NativeMethods.QUERY_SERVICE_CONFIG QueryServiceConfig(string serviceName, List<string> dependencies)
        {
            // Only SERVICE_QUERY_CONFIG is requested, so these reads work without rights to change
            // or control the service.
            using (SafeServiceControlManagerHandle serviceControlManager = OpenServiceControlManager(NativeMethods.ServiceControlAccessRights.SC_MANAGER_CONNECT))
            using (SafeServiceHandle service = OpenService(serviceControlManager, serviceName, NativeMethods.ServiceAccessRights.SERVICE_QUERY_CONFIG))
            {
                int bytesNeeded = 0;
                using (SafeLocalAllocHandle buffer = new SafeLocalAllocHandle())
                {
                    // This first call uses a zero-length buffer only to learn the required size in
                    // bytesNeeded. ERROR_INSUFFICIENT_BUFFER is the expected result here. Any
                    // other error is a real failure.
                    if (!NativeMethods.QueryServiceConfig(service, buffer, 0, out bytesNeeded))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        if (errorCode != (int)NativeMethods.ErrorCodes.ERROR_INSUFFICIENT_BUFFER)
                        {
                            throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorQueryServiceConfig, serviceName, Utility.GetWin32SystemMessage(errorCode)));
                        }
                    }
                }

                // The second call fills the fixed structure and also the strings it points to, all
                // inside this one buffer. Any pointer fields read from it are valid only until the
                // buffer is disposed at the end of this block.
                using (SafeLocalAllocHandle buffer = SafeLocalAllocHandle.Allocate(bytesNeeded))
                {
                    if (!NativeMethods.QueryServiceConfig(service, buffer, bytesNeeded, out bytesNeeded))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorQueryServiceConfig, serviceName, Utility.GetWin32SystemMessage(errorCode)));
                    }

                    NativeMethods.QUERY_SERVICE_CONFIG? config = null;
                    if (!Utility.AccessSafeHandle(
                            buffer,
                            delegate(IntPtr handle)
                            {
                                config = (NativeMethods.QUERY_SERVICE_CONFIG)Marshal.PtrToStructure(handle, typeof(NativeMethods.QUERY_SERVICE_CONFIG));
                                if (dependencies != null)
                                {
                                    // Dependencies is a raw pointer into the buffer, not a
                                    // marshalled string. It must be walked here, inside the
                                    // delegate, while the buffer is still allocated. The copy in
                                    // the returned struct must not be dereferenced after this
                                    // method returns.
                                    IntPtr dependenciesPtr = config.Value.Dependencies;
                                    long offset = 0;
                                    string dependency = string.Empty;
                                    while (true)
                                    {
                                        // The list is double-NUL terminated: entries follow one
                                        // another, and an empty entry marks the end. If the
                                        // pointer is IntPtr.Zero, PtrToStringUni returns null and
                                        // the loop ends with no entries.
                                        dependency = Marshal.PtrToStringUni(new IntPtr(dependenciesPtr.ToInt64() + offset));
                                        if (string.IsNullOrEmpty(dependency))
                                        {
                                            break;
                                        }

                                        dependencies.Add(dependency);
                                        // The offset advances past the entry and its NUL, counted
                                        // in bytes. On Windows SystemDefaultCharSize is 2.
                                        // Example: "RpcSs\0Spooler\0\0" gives offsets 0, then
                                        // (5+1)*2 = 12, then 12 + (7+1)*2 = 28, where the empty
                                        // entry stops the walk.
                                        offset += (dependency.Length + 1) * Marshal.SystemDefaultCharSize;
                                    }
                                }
                            }))
                    {
                        throw new ApplicationException(Resources.Strings.ErrorCouldNotAccessServiceConfigBuffer);
                    }

                    return config.Value;
                }
            }
        }

        /// <summary>
        /// Queries the service configuration2.
        /// </summary>
        /// <remarks>
        /// This method returns configuration (optional) information of the installed service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="infoLevel">The configuration information InfoLevel (see <see cref="NativeMethods.ServiceConfig2InfoLevel"/> for possible values).</param>
        /// <returns>SafeLocalAllocHandle to SERVICE_CONFIG structure.</returns>
        private static SafeLocalAllocHandle QueryServiceConfig2(string serviceName, NativeMethods.ServiceConfig2InfoLevel infoLevel)
        {
            using (SafeServiceControlManagerHandle serviceControlManager = OpenServiceControlManager(NativeMethods.ServiceControlAccessRights.SC_MANAGER_CONNECT))
            using (SafeServiceHandle service = OpenService(serviceControlManager, serviceName, NativeMethods.ServiceAccessRights.SERVICE_QUERY_CONFIG))
            {
                int bytesNeeded = 0;
                using (SafeLocalAllocHandle buffer = new SafeLocalAllocHandle())
                {
                    if (!NativeMethods.QueryServiceConfig2(service, infoLevel, buffer, 0, out bytesNeeded))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        if (errorCode != (int)NativeMethods.ErrorCodes.ERROR_INSUFFICIENT_BUFFER)
                        {
                            throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorQueryServiceConfig, serviceName, Utility.GetWin32SystemMessage(errorCode)));
                        }
                    }
                }

                // The buffer is not in a using block because ownership passes to the caller on
                // success. The caller must dispose the returned handle. Any pointers inside the
                // structure point into this same buffer.
                SafeLocalAllocHandle buffer3 = SafeLocalAllocHandle.Allocate(bytesNeeded);
                try
                {
                    if (!NativeMethods.QueryServiceConfig2(service, infoLevel, buffer3, bytesNeeded, out bytesNeeded))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorQueryServiceConfig, serviceName, Utility.GetWin32SystemMessage(errorCode)));
                    }
                }
                catch (System.Exception)
                {
                    // On failure the buffer is freed here before rethrowing, because the caller
                    // never receives it.
                    buffer3.Close();
                    throw;
                }

                return buffer3;
            }
        }

        /// <summary>
        /// Queries the service status ex.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="infoLevel">The info level.</param>
        /// <returns>
        /// SafeLocalAllocHandle to SERVICE_CONFIG structure.
        /// </returns>
        private static SafeLocalAllocHandle QueryServiceStatusEx(string serviceName, NativeMethods.QueryServiceStatusExInfoLevel infoLevel)
        {
            using (SafeServiceControlManagerHandle serviceControlManager = OpenServiceControlManager(NativeMethods.ServiceControlAccessRights.SC_MANAGER_CONNECT))
            using (SafeServiceHandle service = OpenService(serviceControlManager, serviceName, NativeMethods.ServiceAccessRights.SERVICE_QUERY_STATUS))
            {
                int bytesNeeded = 0;
                using (SafeLocalAllocHandle buffer = new SafeLocalAllocHandle())
                {
                    // This is the size probe. The call is expected to fail with
                    // ERROR_INSUFFICIENT_BUFFER and report the size the second call needs.
                    if (!NativeMethods.QueryServiceStatusEx(service, infoLevel, buffer, 0, out bytesNeeded))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        if (errorCode != (int)NativeMethods.ErrorCodes.ERROR_INSUFFICIENT_BUFFER)
                        {
                            throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorQueryServiceConfig, serviceName, Utility.GetWin32SystemMessage(errorCode)));
                        }
                    }
                }

                // Same ownership rule as in QueryServiceConfig2. The returned buffer belongs to
                // the caller, and it is closed here only when the second query fails.
                SafeLocalAllocHandle buffer3 = SafeLocalAllocHandle.Allocate(bytesNeeded);
                try
                {
                    if (!NativeMethods.QueryServiceStatusEx(service, infoLevel, buffer3, bytesNeeded, out bytesNeeded))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorQueryServiceConfig, serviceName, Utility.GetWin32SystemMessage(errorCode)));
                    }
                }
                catch (System.Exception)
                {
                    buffer3.Close();
                    throw;
                }

                return buffer3;
            }
        }

        /// <summary>
        /// Tries to robustly start the server if it isn't already running.
        /// </summary>
        /// <remarks>
        /// If the server is starting, waits up to <paramref name="timeout"/> for it to resolve.
        ///
        /// Tries to start the server up to <paramref name="retries"/> times,
        /// sleeping <paramref name="timeout"/> between failed attempts
        /// so the system can return to a "stable" state.
        ///
        /// Throws an ApplicationException if the server never enters the 'Running' state.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="retries">The maximum number of retries to start the server before throwing an exception or taking fallback behavior.</param>
        /// <param name="timeout">The amount of time to wait for a starting server and to sleep between retries.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "An exception will be thrown after the server has failed to start after the given number of retries.")]
        public static void RobustStart(string serviceName, int retries, TimeSpan timeout)
        {
            if (!IsServiceInstalled(serviceName))
            {
                throw new ArgumentException(string.Format(Resources.Strings.Culture, Resources.Strings.ErrorServiceNotFound, serviceName));
            }

            using (ServiceController controller = new ServiceController(serviceName))
            {
                // If the server is in a starting state, wait for it to resolve.
                if (controller.Status == ServiceControllerStatus.StartPending)
                {
                    try
                    {
                        // Waiting first keeps Start from being called on a service that is already
                        // coming up. If the wait times out, the code just moves on to the retry
                        // loop and reads the state there.
                        controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        // We don't particularly care if the timeout is reached, just need to know
                        // the final state of the system.
                        /* Empty */
                    }

                    // ServiceController caches Status until Refresh is called. Without this, the
                    // loop below would see the stale StartPending value.
                    controller.Refresh();
                }

                int attempt = 0;
                // With retries at zero or below, no start is attempted, and the check after the
                // loop throws unless the service is already running.
                while (controller.Status != ServiceControllerStatus.Running && attempt < retries)
                {
                    try
                    {
                        // Log this since the service isn't running to help diagnose the issue when looking at logs.
                        Logger.Log("Starting the '{0}' service. Current status:{1}", serviceName, controller.Status);
                        controller.Start();
                        // Each attempt waits a fixed 30 seconds, separate from timeout. Example:
                        // retries = 3 and timeout = 10 s can take up to 10 + 3 * (30 + 10) = 130 s
                        // before the final exception.
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                    catch
                    {
                        Logger.Log("Failed to start the '{0}' service on try {1}, sleeping then retrying.", serviceName, attempt + 1);
                        // Any failure, including Start on a service that left Stopped in the
                        // meantime, leads to a sleep so the state can settle before the next try.
                        System.Threading.Thread.Sleep(timeout);
                    }

                    attempt++;
                    controller.Refresh();
                }

                // The state was refreshed at the end of the last iteration, or after the pending
                // wait, so this check reads current state.
                if (controller.Status != ServiceControllerStatus.Running)
                {
                    throw new ApplicationException(string.Format(Resources.Strings.Culture, Resources.Strings.ErrorServiceNotStarted, serviceName));
                }
            }

            Logger.Log("The '{0}' service is running.", serviceName);
        }

        /// <summary>
        /// Tries to robustly stop the server if it isn't already stopped.
        /// </summary>
        /// <remarks>
        /// If the server is stopped, no attempt will be made to stop it.
        ///
        /// Tries to stop the server up to <paramref name="retries"/> times,
        /// waiting <paramref name="timeout"/> before giving up.
        ///
        /// Throws an ApplicationException if the server never enters the 'Stopped' state.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="retries">The maximum number of retries to stop the server before throwing an exception.</param>
        /// <param name="timeout">The amount of time to wait for the server to reach a "Stopped" state before giving up or retrying.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "An exception will be thrown after the server has failed to stop after the given number of retries.")]
        public static void RobustStop(string serviceName, int retries, TimeSpan timeout)
        {
            if (!IsServiceInstalled(serviceName))
            {
                throw new ArgumentException(string.Format(Resources.Strings.Culture, Resources.Strings.ErrorServiceNotFound, serviceName));
            }

            using (ServiceController controller = new ServiceController(serviceName))
            {
                // Each iteration reads a fresh status and performs one step. Waiting on a pending
                // state uses up an attempt just as a stop request does. A service in StartPending
                // therefore needs at least two attempts: one to reach Running and one to stop it.
                for (int attempt = 0; attempt < retries; attempt++)
                {
                    try
                    {
                        ServiceControllerStatus status = controller.Status;
                        if (status == ServiceControllerStatus.Stopped)
                        {
                            // The server is not running, so there's nothing to do. We're done here.
                            break;
                        }

                        switch (status)
                        {
                            // A service that is still starting is allowed to finish first. The
                            // next iteration then sees Running and issues Stop.
                            case ServiceControllerStatus.StartPending:
                                Logger.Log("Waiting for the '{0}' service in {1} state.", serviceName, status);
                                controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                                break;
                            case ServiceControllerStatus.StopPending:
                                Logger.Log("Waiting for the '{0}' service in {1} state.", serviceName, status);
                                controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                                break;
                            case ServiceControllerStatus.Running:
                                // Log this since the service isn't stopped to help diagnose the issue when looking at logs.
                                Logger.Log("Stopping the '{0}' service. Current state:{1}", serviceName, status);
                                controller.Stop();
                                controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                                break;
                            // Paused, PausePending and ContinuePending are not handled. The loop
                            // sleeps and checks again.
                            default:
                                Logger.Log("Not expecting '{0}' service in state:{1}", serviceName, status);
                                System.Threading.Thread.Sleep(timeout);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Exception in stopping/waiting service: {0}", ex.Message);
                        Logger.Log("Failed to stop the '{0}' service on try {1}, sleeping then retrying.", serviceName, attempt + 1);
                    }

                    // Refresh is required before the next iteration, and before the final check,
                    // because Status is cached.
                    controller.Refresh();
                }

                // With retries at zero or below, the loop body never runs, and this throws unless
                // the service is already stopped.
                if (controller.Status != ServiceControllerStatus.Stopped)
                {
                    throw new ApplicationException(string.Format(Resources.Strings.Culture, Resources.Strings.ErrorServiceNotStopped, serviceName));
                }
            }

            Logger.Log("The '{0}' service has been stopped.", serviceName);
        }

        /// <summary>
        /// Determines whether the service has restart on failure configured on.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        /// <returns>
        /// <c>true</c> if the service has restart on failure; otherwise, <c>false</c>.
        /// </returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static bool ServiceHasRestartOnFailure(string serviceName)
        {
            CheckServiceNameGuard(serviceName);

            bool result = false;

            using (SafeLocalAllocHandle buffer =
                QueryServiceConfig2(serviceName, NativeMethods.ServiceConfig2InfoLevel.SERVICE_CONFIG_FAILURE_ACTIONS))
            {
                if (!Utility.AccessSafeHandle(
                        buffer,
                        delegate(IntPtr handle)
                        {
                           NativeMethods.SERVICE_FAILURE_ACTIONS failureActions =
                                (NativeMethods.SERVICE_FAILURE_ACTIONS)
                                    Marshal.PtrToStructure(
                                        handle,
                                        typeof(NativeMethods.SERVICE_FAILURE_ACTIONS));

                            // Only the first failure action is checked. No actions at all gives
                            // false, and a restart set only for later failures also gives false.
                            if (failureActions.ActionCount > 0)
                            {
                                // Actions points into the same query buffer, so it must be read
                                // inside this delegate while the buffer is alive.
                                NativeMethods.SC_ACTION action =
                                    (NativeMethods.SC_ACTION)
                                        Marshal.PtrToStructure(
                                            failureActions.Actions, 
                                            typeof(NativeMethods.SC_ACTION));
                                result = action.Type == NativeMethods.ServiceConfigAction.SC_ACTION_RESTART;
                            }
                        }))
                {
                    throw new ApplicationException(Resources.Strings.ErrorCouldNotAccessServiceConfigBuffer);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the process identifier by the service name.
        /// </summary>
        /// <param name="serviceName">The Name of the service.</param>
        /// <returns>The ProcessId.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static int GetProcessIdByServiceName(string serviceName)
        {
            CheckServiceNameGuard(serviceName);

            int processId = -1;  

            using (SafeLocalAllocHandle buffer =
                QueryServiceStatusEx(serviceName, NativeMethods.QueryServiceStatusExInfoLevel.SC_STATUS_PROCESS_INFO))
            {
                if (!Utility.AccessSafeHandle(
                        buffer,
                        delegate(IntPtr handle)
                        {
                            NativeMethods.SERVICE_STATUS_PROCESS statusProcess =
                                (NativeMethods.SERVICE_STATUS_PROCESS)
                                    Marshal.PtrToStructure(handle, typeof(NativeMethods.SERVICE_STATUS_PROCESS));
                            // The process id is 0 when the service has no running process, for
                            // example when it is stopped.
                            processId = statusProcess.dwProcessId;
                        }))
                {
                    throw new ApplicationException(Resources.Strings.ErrorCouldNotAccessServiceConfigBuffer);
                }
            }

            return processId;
        }

        /// <summary>
        /// Sets the service to restart on failure.
        /// </summary>
        /// <remarks>
        /// <para>This method sets the service failure actions to restart the service.</para>
        /// <para>Set delay parameter to some large value (more than 300ms) in order to avoid starting the service immediatly (usually requires special handling in the service).</para>
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="delay">Restart delay.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void SetServiceRestartOnFailure(string serviceName, TimeSpan delay)
        {
            string serviceName1 = serviceName;
            CheckServiceNameGuard(serviceName1);

            // The buffer holds three SC_ACTION entries, one per failure. All three are restarts,
            // so the first, second and later failures each restart the service.
            using (SafeLocalAllocHandle actionHandle =
                SafeLocalAllocHandle.Allocate(Marshal.SizeOf(typeof(NativeMethods.SC_ACTION)) * 3))
            {
                NativeMethods.SC_ACTION action = new NativeMethods.SC_ACTION();
                action.Type = NativeMethods.ServiceConfigAction.SC_ACTION_RESTART;
                // Delay is in whole milliseconds, and the fraction is dropped. Example: 2.5 s
                // becomes 2500, and 1.7 ms becomes 1. The delay must be non-negative and below
                // uint.MaxValue ms (about 49.7 days) to convert meaningfully.
                action.Delay = (uint)delay.TotalMilliseconds;

                if (!Utility.AccessSafeHandle(
                        actionHandle,
                        delegate(IntPtr actionHandle1)
                        {
                            for (int i = 0; i < 3; ++i)
                            {
                                // Entries are laid out back to back. Entry i starts at base + i *
                                // sizeof(SC_ACTION).
                                IntPtr newactionHandle = new IntPtr(actionHandle1.ToInt64() + (i * Marshal.SizeOf(typeof(NativeMethods.SC_ACTION))));
                                Marshal.StructureToPtr(action, newactionHandle, false);
                            }

                            NativeMethods.SERVICE_FAILURE_ACTIONS failureActions = new NativeMethods.SERVICE_FAILURE_ACTIONS();
                            failureActions.ResetPeriod = 0;
                            failureActions.ActionCount = 3;
                            failureActions.Actions = actionHandle1;
                            // Null reboot message and command tell the SCM to leave any existing
                            // values unchanged.
                            failureActions.RebootMessage = null;
                            failureActions.Command = null;

                            // This allocation is nested inside the action buffer's delegate
                            // because failureActions.Actions points into that buffer. The action
                            // array has to stay allocated until ChangeServiceConfig2 has returned.
                            using (SafeLocalAllocHandle failureActionsHandle = SafeLocalAllocHandle.Allocate(Marshal.SizeOf(typeof(NativeMethods.SERVICE_FAILURE_ACTIONS))))
                            {
                                if (!Utility.AccessSafeHandle(
                                        failureActionsHandle,
                                        delegate(IntPtr failureActionsHandle1)
                                        {
                                            Marshal.StructureToPtr(failureActions, failureActionsHandle1, false);
                                            // This passes SERVICE_CONFIG_FAILURE_ACTIONS, which
                                            // makes ChangeServiceConfig2 also request
                                            // SERVICE_START, as restart actions require.
                                            ChangeServiceConfig2(serviceName1, NativeMethods.ServiceConfig2InfoLevel.SERVICE_CONFIG_FAILURE_ACTIONS, failureActionsHandle1);
                                        }))
                                {
                                    throw new ApplicationException(Resources.Strings.ErrorCouldNotAccessServiceConfigBuffer);
                                }
                            }
                        }))
                {
                    throw new ApplicationException(Resources.Strings.ErrorCouldNotAccessServiceConfigBuffer);
                }
            }
        }

        /// <summary>
        /// Sets the service dependencies.
        /// </summary>
        /// <remarks>
        /// This method is used to set the service dependencies for the installed service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="serviceDependencies">The array of dependencies.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void SetServiceDependencies(string serviceName, string[] serviceDependencies)
        {
            CheckServiceNameGuard(serviceName);

            // A null array leaves the dependencies unchanged, while an empty array removes them
            // all (see FormNullSeparatedDependencies).
            ChangeServiceConfig(
                    serviceName,
                    null,
                    null,
                    null,
                    null,
                    null,
                    IntPtr.Zero,
                    serviceDependencies,
                    null,
                    null,
                    null);
        }

        /// <summary>
        /// Sets the service description.
        /// </summary>
        /// <remarks>
        /// This method is used to set the service description for the installed service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="serviceDescription">The service description.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void SetServiceDescription(string serviceName, string serviceDescription)
        {
            CheckServiceNameGuard(serviceName);

            using (SafeLocalAllocHandle handle =
                SafeLocalAllocHandle.Allocate(Marshal.SizeOf(typeof(NativeMethods.SERVICE_DESCRIPTION))))
            {
                if (!Utility.AccessSafeHandle(
                        handle,
                        delegate(IntPtr handle1)
                        {
                            // A null description leaves the existing one unchanged in the SCM,
                            // while an empty string removes it.
                            Marshal.StructureToPtr(
                                new NativeMethods.SERVICE_DESCRIPTION { Description = serviceDescription }, handle1, false);
                            ChangeServiceConfig2(
                                serviceName, NativeMethods.ServiceConfig2InfoLevel.SERVICE_CONFIG_DESCRIPTION, handle1);
                        }))
                {
                    throw new ApplicationException(Resources.Strings.ErrorCouldNotAccessServiceConfigBuffer);
                }
            }
        }

        /// <summary>
        /// Sets the service path name.
        /// </summary>
        /// <remarks>
        /// This method is used to set the path name of the executable file path for the service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="pathName">The path name.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void SetServicePathName(string serviceName, string pathName)
        {
            CheckServiceNameGuard(serviceName);

            // A null pathName leaves the binary path unchanged.
            ChangeServiceConfig(
                    serviceName,
                    null,
                    null,
                    null,
                    pathName,
                    null,
                    IntPtr.Zero,
                    null,
                    null,
                    null,
                    null);
        }

        /// <summary>
        /// Sets the service start mode.
        /// </summary>
        /// <remarks>
        /// This method is used to set the start mode of the installed service.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="serviceStartMode">The start mode (see <see cref="ServiceStartMode"/> for possible values).</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void SetServiceStartMode(string serviceName, ServiceStartMode serviceStartMode)
        {
            CheckServiceNameGuard(serviceName);

            ChangeServiceConfig(
                    serviceName,
                    null,
                    serviceStartMode,
                    null,
                    null,
                    null,
                    IntPtr.Zero,
                    null,
                    null,
                    null,
                    null);
        }

        /// <summary>
        /// Sets the service start name.
        /// </summary>
        /// <remarks>
        /// This method is used to set the account name under which the service should run.
        /// </remarks>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="serviceStartName">Name of the service start.</param>
        /// <param name="serviceStartPassword">The service start password.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void SetServiceStartName(string serviceName, string serviceStartName, string serviceStartPassword)
        {
            CheckServiceNameGuard(serviceName);

            // A null account or password leaves that value unchanged in the SCM.
            ChangeServiceConfig(
                    serviceName,
                    null,
                    null,
                    null,
                    null,
                    null,
                    IntPtr.Zero,
                    null,
                    serviceStartName,
                    serviceStartPassword,
                    null);
        }

        /// <summary>
        /// Uninstalls the service.
        /// </summary>
        /// <remarks>
        /// This method is used to uninstall a service by deleting it from the service control manager database.
        /// </remarks>
        /// <param name="serviceName">Name of the service.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void UninstallService(string serviceName)
        {
            CheckServiceNameGuard(serviceName);

            using (SafeServiceControlManagerHandle serviceControlManager = OpenServiceControlManager(NativeMethods.ServiceControlAccessRights.SC_MANAGER_CREATE_SERVICE))
            using (SafeServiceHandle service = OpenService(serviceControlManager, serviceName, NativeMethods.ServiceAccessRights.SERVICE_DELETE))
            {
                // DeleteService only marks the service for deletion. The SCM removes it once it
                // has stopped and all open handles to it are closed, so the name may still resolve
                // for a while after this returns.
                if (!NativeMethods.DeleteService(service))
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorCode, string.Format(Resources.Strings.Culture, Resources.Strings.ErrorDeleteService, serviceName, Utility.GetWin32SystemMessage(errorCode)));
                }
            }
        }
        #endregion
    }
}
