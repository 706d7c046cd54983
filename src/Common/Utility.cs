using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Integration;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Security;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
    /// <summary>
    /// Utility methods and types
    /// </summary>
    public static class Utility
    {
        private const int WM_SYSCOMMAND = 0x0112;

        /// <summary>
        /// Converts a serializable type instance as a JSON encoded string.
        /// </summary>
        /// <typeparam name="T">The serializable type of the object to convert to JSON.</typeparam>
        /// <param name="serializable">The serializable object instance.</param>
        /// <returns>The JSON string representation of the serialized object.</returns>
        public static string ToJson<T>(T serializable)
        {
            using (MemoryStream stream = new MemoryStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                // The reader is created before anything is written, but it only reads once
                // ReadToEnd is called, after the rewind below.
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(stream, serializable);
                // The serializer leaves the stream positioned after the written JSON, so it must
                // be rewound before the reader can see any of it.
                stream.Position = 0;
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Returns an instance of type T that is serialized JSON encoded string.
        /// </summary>
        /// <typeparam name="T">Type of the deserialized object instance.</typeparam>
        /// <param name="json">The JSON string representation of the serialized object.</param>
        /// <returns>An instance of type T that is deserialized from the JSON string.</returns>
        public static T FromJson<T>(string json)
        {
            // The string is encoded as UTF-8 because DataContractJsonSerializer reads UTF-8 by
            // default.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        /// <summary>
        /// Encrypts a string using the Windows local machine data protection APIs.
        /// Returns the encrypted data in Base64.
        /// </summary>
        public static string LocalProtect(string input)
        {
            return SecurityUtil.LocalProtect(input);
        }

        /// <summary>
        /// Decrypts data from a Base64 encoded string proected using the Windows local machine data protection APIs.
        /// </summary>
        public static string LocalUnprotect(string base64)
        {
            return SecurityUtil.LocalUnprotect(base64, false /*alternative*/);
        }

        /// <summary>
        /// A delegate that's passed to the <see cref="AccessSafeHandle"/> method when here will be an attempt to use the safe handle.
        /// </summary>
        /// <param name="handle">handle.</param>
        public delegate void AccessSafeHandleMethod(IntPtr handle);

        /// <summary>
        /// Tries to use <paramref name="safeHandle"/>s raw value with
        /// specified <paramref name="accessMethod"/> method under the constrained
        /// execution region.
        /// </summary>
        /// <param name="safeHandle"> SafeHandle instance, cannot be null.</param>
        /// <param name="accessMethod">
        /// An accessor method that will be called if the resource behind
        /// <paramref name="safeHandle"/> is available. Cannot be null.
        /// </param>
        /// <returns>If wrapped handle was accessed successfully.</returns>
        public static bool AccessSafeHandle(SafeHandle safeHandle, AccessSafeHandleMethod accessMethod)
        {
            if (safeHandle == null)
            {
                throw new ArgumentNullException("safeHandle");
            }

            if (accessMethod == null)
            {
                throw new ArgumentNullException("accessMethod");
            }

            bool success = false;

            // A closed or invalid handle is never passed to accessMethod, and the method then
            // returns false.
            if ((!safeHandle.IsClosed) && (!safeHandle.IsInvalid))
            {
                // Preparing the constrained region before the try lets the finally block run even
                // under thread aborts or out-of-memory, so an added reference is never leaked.
                RuntimeHelpers.PrepareConstrainedRegions();
                try
                {
                    // DangerousAddRef sets success only once the reference count has actually been
                    // raised, which keeps the handle from being released while accessMethod runs.
                    safeHandle.DangerousAddRef(ref success);
                    if (success)
                    {
                        accessMethod(safeHandle.DangerousGetHandle());
                    }
                }
                finally
                {
                    // Release only when AddRef succeeded; releasing without a matching AddRef
                    // would close the handle out from under other users.
                    if (success)
                    {
                        safeHandle.DangerousRelease();
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// For a given event name, create an event wait handle for processes
        /// running in a system context.
        /// </summary>
        /// <param name="eventName">event name, cannot be null.</param>
        /// <returns>EventWaitHandle. Never null.</returns>
        public static EventWaitHandle CreateSecuredEvent(string eventName)
        {
            bool createNew;
            return CreateSecuredEvent(eventName, out createNew);
        }

        /// <summary>
        /// For a given event name, create an event wait handle for processes
        /// running in a system context.
        /// </summary>
        /// <param name="eventName">The name of the event.</param>
        /// <param name="createdNew">returns true if a new event was created otherwise false.</param>
        /// <returns>EventWaitHandle. Never null.</returns>
        public static EventWaitHandle CreateSecuredEvent(string eventName, out bool createdNew)
        {
            // The World SID is given full control so processes in other accounts and sessions,
            // such as a service and a user-session process, can open and signal the same named
            // event.
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            EventWaitHandleSecurity securitySettings = new EventWaitHandleSecurity();
            securitySettings.AddAccessRule(new EventWaitHandleAccessRule(sid, EventWaitHandleRights.FullControl, AccessControlType.Allow));
            // The event starts non-signaled and is manual-reset, so once set it stays signaled for
            // every waiter until it is reset explicitly.
            return new EventWaitHandle(false, EventResetMode.ManualReset, eventName, out createdNew, securitySettings);
        }

        /// <summary>
        /// Gets the message for the given message resource identifier.
        /// This can be used for either an error code, status message or
        /// generic WINAPI message resource identifer.
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa378137(v=vs.85).aspx Windows Data Types(Messageid)
        /// </summary>
        /// <param name="messageId">The system message identifier, e.g. a Win32 error code or HRESULT.</param>
        /// <returns>A string value of the message resource for
        /// the code. Inserts in the message are not resolved.</returns>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static string GetWin32SystemMessage(int messageId)
        {
            // If FormatMessage fails, the builder stays empty and an empty string is returned
            // after the error is logged.
            StringBuilder sb = new StringBuilder(1024);
            if (NativeMethods.FormatMessage(
                        (NativeMethods.FormatMessageOptions.FormatMessageIgnoreInserts |
                        NativeMethods.FormatMessageOptions.FormatMessageFromSystem |
                        NativeMethods.FormatMessageOptions.FormatMessageMaxWidthMask),
                        IntPtr.Zero,
                        (uint)messageId,
                        0,
                        sb,
                        (uint)sb.Capacity,
                        IntPtr.Zero) == 0)
            {
                Logger.LogError("[Misc.GetWin32SystemMessage] Failed to format message id '{0}'. Win32 error code = {1}.", messageId, Marshal.GetLastWin32Error());
            }

            return sb.ToString().Trim();
        }

        /// <summary>
        /// Utility method to handle Unhandled Exceptions. It logs the exception.
        /// To add this to an application call the following: 
        /// AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Utility.OnUnhandledException);
        /// </summary>
        /// <param name="sender">The object that is the source of the event.</param>
        /// <param name="e">An <see cref="UnhandledExceptionEventArgs"/> containing the exception that caused this call.</param>
        public static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Logger.LogError(ex, "An unhandled exception has occurred in the application.");
            }
        }

        /// <summary>
        /// Deletes the file, removing any ReadOnly or Hidden attribute the file may have.
        /// </summary>
        /// <param name="fileName">The name of the file to delete.</param>
        public static void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                // Setting the attributes to Normal first clears ReadOnly, because File.Delete
                // throws on a read-only file.
                File.SetAttributes(fileName, FileAttributes.Normal);
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Returns true if the file could be deleted otherwise false.
        /// </summary>
        /// <param name="fileName">The name of the file to try to delete.</param>
        /// <returns>True if able to delete the file.</returns>
        public static bool TryDeleteFile(string fileName)
        {
            bool deleted = false;

            // Any failure, including access denied or a locked file, is reported as false rather
            // than thrown; a missing file counts as deleted.
            try
            {
                DeleteFile(fileName);
                deleted = true;
            }
            catch (Exception)
            {
            }

            return deleted;
        }

        /// <summary>
        /// Serializes and write out the serializable type instance to disk.
        /// </summary>
        /// <param name="serializable">The instance of a serializable object of type T.</param>
        /// <param name="filename">The name of the file to save the serializable instance to or the path and filename.</param>
        /// <param name="encrypt">True if the file should be encrypted before saving, otherwise false.</param>
        public static void SaveToFile<T>(T serializable, string filename, bool encrypt = false)
        {
            string path = filename;
            // A relative name is placed under the configured diagnostics folder, which is created
            // if it does not exist; a rooted path is used as given.
            if (!Path.IsPathRooted(path))
            {
                string outputPath = AgentConfiguration.AgentConfiguration.Instance.Product.DiagnosticsPath;
                if (!Directory.Exists(outputPath))
                {
                    // Ensure the path exists
                    Directory.CreateDirectory(outputPath);
                }
                path = Path.Combine(outputPath, filename);
            }
            // FileMode.Create truncates any existing file, so a serializer or encryption failure
            // can leave a partial or empty file behind.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            using (MemoryStream streamBuffer = new MemoryStream())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                // When encrypting, the plain JSON is kept in memory and only ciphertext reaches
                // the disk.
                serializer.WriteObject(encrypt ? streamBuffer : (Stream)stream, serializable);
                if (encrypt)
                {
                    // The buffer must be rewound so Encrypt reads the JSON from its start.
                    streamBuffer.Position = 0;
                    SecurityUtil.Encrypt(streamBuffer, stream);
                }
            }
        }

        /// <summary>
        /// Deserializes and instance of the serializable type T from a file on disk.
        /// </summary>
        /// <typeparam name="T">The type of the serializable object.</typeparam>
        /// <param name="fullFilename">The full path and filename of the file to load the serializable instance from.</param>
        /// <param name="fileEncrypted">True if the file is encrypted and should be decrypted when loaded from disk.</param>
        /// <returns>An instance of the serializable object of type T deserialized from the file on disk.</returns>
        public static T LoadFromFile<T>(string fullFilename, bool fileEncrypted = false)
        {
            using (FileStream stream = new FileStream(fullFilename, FileMode.Open, FileAccess.Read))
            using (MemoryStream streamBuffer = new MemoryStream())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                if (fileEncrypted)
                {
                    SecurityUtil.Decrypt(stream, streamBuffer);
                    // The decrypted buffer must be rewound before it is deserialized.
                    streamBuffer.Position = 0;
                }
                return (T)serializer.ReadObject(fileEncrypted ? streamBuffer : (Stream)stream);
            }
        }

        /// <summary>
        /// Dump out the list of devices to disk.
        /// </summary>
        /// <param name="devices">List of devices to write out.</param>
        /// <param name="fileName">The name of the output file to write.</param>
        public static void DumpDevices(IList<Device> devices, string fileName, bool encrypt = false, bool throwOnError = false)
        {
            try
            {
                SaveToFile(devices, fileName, encrypt);
                Logger.Log("[Utility] (DumpDevices) Dumping {0} devices to disk as '{1}'.", devices.Count, fileName);
            }
            catch (Exception ex)
            {
                // With throwOnError, the exception is rethrown unchanged and nothing is logged
                // here.
                if (throwOnError)
                {
                    throw;
                }
                Logger.LogError(ex, "[Utility] (DumpDevices) Failed dumping {0} devices to {1}. {2}", devices.Count, fileName, ex.Message);
            }
        }

        /// <summary>
        /// Gets the list of devices from a device json file on disk.
        /// </summary>
        /// <param name="fullFilename">The full path and filename of the device file to load.</param>
        /// <param name="fileEncrypted">True if the file is encrypted and should be decrypted when loaded from disk.</param>
        /// <returns>Returns the list of devices in the device file on disk.</returns>
        public static List<Device> GetDevicesFromFile(string fullFilename, bool fileEncrypted = false)
        {
            return LoadFromFile<List<Device>>(fullFilename, fileEncrypted);
        }

        /// <summary>
        /// Returns the <see cref="DateTime"/> timestamp from the filename.
        /// </summary>
        /// <param name="filename">The filename to parse the <see cref="DateTime"/> from</param>
        /// <returns>The timestamp from the filename or null if it cannot be parsed.</returns>
        public static DateTime? FromTaggedFilename(string filename)
        {
            try
            {
                string timestampString = Path.GetFileNameWithoutExtension(filename);
                // The pattern is the sortable pattern with colons replaced by dashes, matching
                // ToTaggedFilename; for example "2020-01-31T13-45-00.json" parses as 13:45:00 UTC.
                string pattern = DateTimeFormatInfo.InvariantInfo.SortableDateTimePattern.Replace(':', '-');
                DateTime result;
                // Times in the name are taken as UTC and stay UTC, so the result's Kind is Utc.
                if (DateTime.TryParseExact(timestampString, pattern, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result))
                {
                    return result;
                }
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        /// <summary>
        /// Convert a <see cref="DateTime"/> from a filename.
        /// </summary>
        /// <param name="dateTimeUtc">The filename to format the <see cref="DateTime"/> into.</param>
        /// <returns>A version of the DateTime that is suitable for using as a file name.</returns>
        public static string ToTaggedFilename(DateTime dateTimeUtc)
        {
            // The "s" format does not convert time zones, so callers must pass a UTC value for the
            // name to round-trip as UTC through FromTaggedFilename.
            return dateTimeUtc.ToString("s").Replace(':', '-');
        }

        /// <summary>
        /// Checks if specified folder exists and creates it if it does not exist.
        /// </summary>
        /// <param name="folder">The folder to check for or create.</param>
        /// <returns>True if the folder exists or it was created.</returns>
        public static bool EnsureFolderCreated(string folder)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    // Ensure the folder exists
                    Directory.CreateDirectory(folder);
                }
            }
            catch(Exception ex)
            {
                Logger.LogError(ex, "[Utility] (EnsureFolderCreated) Failed checking/creating folder for '{0}'", folder);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the agent default information.
        /// </summary>
        /// <returns>Returns an <see cref="AgentInformation"/> object containing the default agent information.</returns>
        public static AgentInformation GetAgentDefaultInformation()
        {
            string ipv4Address;
            string ipv4Mask;
            string gateWay;
            GetNetworkInformation(out ipv4Address, out ipv4Mask, out gateWay);

            List<Component> components = GetComponents();

            AgentInformation agentInformation = new AgentInformation
            {
                AgentVersion = AgentConfiguration.AgentConfiguration.Instance.Product.Version.ToString(),
                NetworkHostName = GetHostname(),
                NetworkDomain = IPGlobalProperties.GetIPGlobalProperties().DomainName,
                IPv4Address = ipv4Address,
                IPv4SubnetMask = ipv4Mask,
                IPv4Gateway = gateWay,
                OperatingSystem = GetWindowsVersionString(),
                Components = components
            };
            return agentInformation;
        }

        private static List<Component> GetComponents()
        {
            Logger.Log("[Utility.GetComponents] Determining components for AgentInformation");
            List<Component> components = new List<Component>();

            // Keys
            if (CustomerKeysArePresent())
            {
                components.Add(new Component { Name = "Keys", Version = "1" });
            }

            // MFPSiteService version
            string mssVersion = GetMfpSiteServiceVersion();
            if (mssVersion != null)
            {
                components.Add(new Component { Name = "MfpSiteService", Version = mssVersion });
            }

            Logger.Log("[Utility.GetComponents] Components = " + string.Join(", ", components));
            return components;
        }

        private static bool CustomerKeysArePresent()
        {
            // Check to see if AgentRegistration is present with CustomerKeys
            AgentRegistration registration = new AgentRegistration();
            if (!registration.TryLoadRegistration())
            {
                return false;
            }
            return registration.CustomerKeys != null;
        }

        private static string GetMfpSiteServiceVersion()
        {
            // Check if MfpSiteService has been downloaded and is present on machine
            MfpClientIntegrationBase mssIntegration = new MfpClientIntegrationBase();
            if (!mssIntegration.IsMfpClientInstalled)
            {
                return null;
            }

            // Send mss client version to the cloud.
            return mssIntegration.Version;
        }

        /// <summary>
        /// Gets the host name of the machine
        /// </summary>
        /// <returns>Returns the hostname of the machine or on the computer name.</returns>
        private static string GetHostname()
        {
            try
            {
                // An empty name resolves the local host and gives the DNS host name; any
                // resolution failure falls back to the NetBIOS machine name.
                return Dns.GetHostEntry("").HostName;
            }
            catch
            {
                return Environment.MachineName;
            }
        }

        /// <summary>
        /// Checks the registry for windows version string or falls back to <see cref="Environment.OSVersion"/>.
        /// </summary>
        /// <returns>OS version string.</returns>
        private static string GetWindowsVersionString()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
                {
                    var productName = key?.GetValue("ProductName") as string;
                    if (!string.IsNullOrEmpty(productName))
                    {
                        // The registry name is used only if it is entirely printable ASCII;
                        // otherwise the Environment.OSVersion string is returned.
                        if (productName.All(c => c >= ' ' && c < 128))
                        {
                            Version version = Environment.OSVersion.Version;
                            // Workaround for incorrect operating system name being returned from registry.
                            // Windows 10 has build 10240 (aka 1507) but Windows 11 is 22000.
                            if (version.Major == 10 && version.Build >= 22000)
                            {
                                productName = productName.Replace("Windows 10", "Windows 11");
                            }
                            // For example, "Microsoft Windows(TM) Server" becomes "Windows
                            // Server", with " (Build N)" appended.
                            string osVersionString = productName.Replace("Microsoft ", "").Replace("(TM) ", "");
                            if (version.Major >= 5)
                            {
                                osVersionString += string.Format(CultureInfo.InvariantCulture, " (Build {0})", version.Build);
                            }
                            return osVersionString;
                        }
                    }
                }
            }
            catch { }
            return Environment.OSVersion.ToString();
        }

        private static void GetNetworkInformation(out string defaultIpv4, out string defaultSubnetMask, out string defaultGateWay)
        {
            // Adapters whose names start with a listed prefix are skipped, so virtual adapters are
            // not reported as the host's address.
            string[] adapterNameBlackList = { "VMware Network Adapter" };

            IEnumerable<NetworkInterface> networkInterfaces =
                NetworkInterface.GetAllNetworkInterfaces()
                    .Where(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up)
                    .Where(networkInterface => networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Where(networkInterface => !adapterNameBlackList.Any(t => (networkInterface.Name ?? String.Empty).StartsWith(t)));


            // All outputs are null if no interface qualifies.
            string defaultIpAddress = defaultGateWay = defaultSubnetMask = null;
            // The first up, non-loopback interface that has an IPv4 unicast address wins; its
            // first such address and first IPv4 gateway are used.
            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                foreach (
                    var ipInformation in
                        networkInterface.GetIPProperties().UnicastAddresses.Where(
                            ipInformation => ipInformation.Address.AddressFamily == AddressFamily.InterNetwork))
                {
                    defaultIpAddress = Convert.ToString(ipInformation.Address);
                    defaultSubnetMask = Convert.ToString(ipInformation.IPv4Mask);
                    defaultGateWay = networkInterface.GetIPProperties()
                        .GatewayAddresses.Where(
                            gatewayInfo => gatewayInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        .Select(gatewayInfo => Convert.ToString(gatewayInfo.Address)).FirstOrDefault();
                    break;
                }

                if (defaultIpAddress != null)
                {
                    break;
                }
            }

            // Set the output values
            defaultIpv4 = defaultIpAddress;
        }

        /// <summary>
        /// Gets the shield icon embeded system resource from shell32.dll as an <see cref="System.Drawing.Image"/> .
        /// This is a stock system resource icon used to indicate elevation is required.
        /// </summary>
        public static Image ShieldIconImage
        {
            get
            {
                Image shield = null;
                try
                {
                    shield = Bitmap.FromHicon(NativeMethods.ShieldIcon);
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "[Utility] (ShieldIconImage) Failed ");
                }

                return shield;
            }
        }

        /// <summary>
        /// Gets the shield icon embeded system resource from shell32.dll as an <see cref="System.Windows.Media.ImageSource"/>.
        /// This is a stock system resource icon used to indicate elevation is required.
        /// </summary>
        public static System.Windows.Media.ImageSource ShieldIconImageSource
        {
            get
            {
                System.Windows.Media.ImageSource shield = null;
                try
                {
                    // Disposing the Icon wrapper here does not destroy the handle, because
                    // Icon.FromHandle does not take ownership of it.
                    using (System.Drawing.Icon iconHandle = System.Drawing.Icon.FromHandle(NativeMethods.ShieldIcon))
                    {
                        shield = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(iconHandle.Handle, 
                            new System.Windows.Int32Rect(0, 0, iconHandle.Width, iconHandle.Height), 
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "[Utility] (ShieldIconImageSource) Failed ");
                }

                return shield;
            }
        }

        /// <summary>
        /// Returns true if the user is an administrator otherwise false.
        /// </summary>
        /// <returns>True if the user is an administrator otherwise false.</returns>
        public static bool IsUserAnAdmin
        {
            get
            {
                return NativeMethods.ApiIsUserAnAdmin() != 0;
            }
        }

        /// <summary>
        /// Looks for defined attribute T (i.e.: DescriptionAttribute) of an Enum. The value is retrieved based upon TResult type (i.e.: string).
        /// </summary>
        /// <typeparam name="T">The attribute type to look for.</typeparam>
        /// <typeparam name="TResult">The type of the attribute's value.</typeparam>
        /// <param name="enum">The enum value whose attribute is read.</param>
        /// <returns>The attribute's value, or the default of <typeparamref name="TResult"/> if none is found.</returns>
        public static TResult GetAttributeValue<T, TResult>(Enum @enum)
        {
            // The default value is returned for a null enum, an undefined value with no matching
            // field, no attribute, or an attribute that does not implement IAttribute of TResult.
            TResult result = default;
            if (@enum != null)
            {

                // For a combined flags value, ToString gives a comma-separated list, GetField
                // returns null, and the default value is returned.
                FieldInfo field = @enum.GetType().GetField(@enum.ToString());
                if (field != null)
                {

                    T[] tabs = field.GetCustomAttributes(typeof(T), false) as T[];
                    if (tabs != null && tabs.Length > 0)
                    {
                        if (tabs[0] is IAttribute<TResult> attribute)
                        {
                            result = attribute.Value;
                        }
                    }
                }
            }

            return result;
        }

        internal struct POINT
        {
            public int x;
            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        // shows Windows message box with time out
        public const DialogResult DialogResultTimedOut = (DialogResult)32000;
        public const int DefaultMessageBoxTimeout = 20000;
        public static DialogResult MessageBoxTimeout(IWin32Window parent, string text, string title, MessageBoxButtons buttons, MessageBoxIcon icon, int timeoutInMilliseconds = DefaultMessageBoxTimeout)
        {
            // The button and icon enum values occupy separate bit ranges of the MessageBox style,
            // so adding them combines the flags.
            int style = (int)buttons + (int)icon;
            return MessageBoxTimeout(parent, text, title, style, timeoutInMilliseconds);
        }

        public static DialogResult MessageBoxTimeout(IWin32Window parent, string text, string title, int style, int timeoutInMilliseconds = DefaultMessageBoxTimeout)
        {
            IntPtr handle = parent?.Handle ?? IntPtr.Zero;
            try
            {
                return (DialogResult)NativeMethods.MessageBoxTimeout(handle, text, title ?? "", style, 0, timeoutInMilliseconds);
            }
            catch (EntryPointNotFoundException)
            {
                // If the MessageBoxTimeout entry point is missing, no box is shown and the result
                // is reported as a timeout.
                return DialogResultTimedOut;
            }
        }

        /// <summary>
        /// Returns id of console session or -1
        /// </summary>
        public static int GetActiveConsoleSessionId()
        {
            return NativeMethods.WTSGetActiveConsoleSessionId();
        }

        /// <summary>
        /// Sends message to the specified TS/RDP session
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="style"></param>
        /// <param name="timeoutInSeconds"></param>
        /// <param name="showToSessionId"></param>
        /// <param name="wait"></param>
        /// <returns>
        /// true - message was shown and wait==false
        /// false - message was not shown and wait==false
        /// null - message has been shown but dialog box timeout has elapsed (wait = true)
        /// </returns>
        public static bool? PostMessageBox(string message, string title, int style, int timeoutInSeconds, int showToSessionId = -1, bool wait = false)
        {
            title = title ?? "";
            message = message ?? "";
            // A negative timeout is clamped to 0.
            timeoutInSeconds = Math.Max(0, timeoutInSeconds);

            NativeMethods.WTSResponse resp;
            // The lengths are given in bytes, two per UTF-16 character, which is why the string
            // lengths are doubled.
            if (!NativeMethods.WTSSendMessage(NativeMethods.WTS_CURRENT_SERVER_HANDLE, showToSessionId, title, title.Length * 2, message, message.Length * 2, style, timeoutInSeconds, out resp, wait))
            {
                // The Win32Exception picks up the last Win32 error from the failed call.
                throw new System.ComponentModel.Win32Exception();
            }

            if (resp == NativeMethods.WTSResponse.Timeout)
            {
                return null;
            }

            return resp == NativeMethods.WTSResponse.OK || resp == NativeMethods.WTSResponse.Yes;
        }

        public static bool UnBlockFile(String fileFullPath)
        {
            // Deleting the Zone.Identifier alternate data stream removes the downloaded-file mark;
            // the result is false if no such stream exists or it cannot be deleted.
            return NativeMethods.DeleteFileW(fileFullPath + ":Zone.Identifier");
        }

        public enum ResizeDirection
        {
            None = 0,
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }

        public static void ResizeWindow(IntPtr handle, ResizeDirection direction)
        {
            const int SC_SIZE = 0xF000;

            // With SC_SIZE, the low bits pick the edge or corner to drag, so the enum values 1
            // through 8 are added directly; for example, BottomRight gives 0xF008.
            NativeMethods.SendMessage(handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)direction), IntPtr.Zero);
        }
        #region GETMINMAXINFO
        /// <summary>
        /// The field order matches the native MINMAXINFO layout, because the struct is marshaled to
        /// and from lParam.
        /// </summary>
        internal struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };

        public static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = NativeMethods.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {

                NativeMethods.MONITORINFO monitorInfo = new NativeMethods.MONITORINFO();
                NativeMethods.GetMonitorInfo(monitor, monitorInfo);
                NativeMethods.RECT rcWorkArea = monitorInfo.rcWork;
                NativeMethods.RECT rcMonitorArea = monitorInfo.rcMonitor;
                // The maximized position is relative to the monitor, so a taskbar on the left or
                // top shifts it by the taskbar's size.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }

            // The adjusted values are written back into the caller's buffer, which holds a plain
            // struct, so the old contents are released first.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
        #endregion
    }
}
