using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Attributes;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    public static class BrandingHelper
    {
        /// <summary>
        ///     Returns the parsed attribute from the version assembly.
        /// </summary>
        /// <typeparam name="T"> Attribute type. </typeparam>
        /// <returns> Parsed attribute from our version assembly. </returns>
        private static T GetAttribute<T>() where T : Attribute
        {
            // Single throws if the version assembly lacks the attribute or carries more than one.
            return VersionAssembly.GetCustomAttributes(typeof(T), false).Cast<T>().Single();
        }

        public static string GetBrandedName(string name)
        {
            // Uses the current culture, e.g. a short name "X" and "Service" give "X Service".
            return
                string.Format(CultureInfo.CurrentCulture, "{0} {1}", ProductShortName, name);
        }

        public static string AgentServiceName => GetAttribute<AssemblyServiceNameAttribute>().Value;
        public static string Comments => VersionInfo.Comments;

        public static string CompanyFolderName => GetAttribute<AssemblyCompanyFolderAttribute>().Value;

        public static string CompanyName => VersionInfo.CompanyName;

        public static string Copyright => VersionInfo.LegalCopyright;

        public static string ProductBrand => GetAttribute<AssemblyProductBrandAttribute>().Value;

        public static string ProductName => VersionInfo.ProductName;

        public static string ProductFolderName => GetAttribute<AssemblyProductFolderAttribute>().Value;

        public static string ProductShortName => GetAttribute<AssemblyProductShortAttribute>().Value;

        public static string Title => GetAttribute<AssemblyTitleAttribute>().Title;

        /// <summary>
        ///     To enable version info for different entry points in this solution, we first try to get the entry assembly, and if
        ///     null, fallback to the executing assembly.
        /// </summary>
        private static Assembly VersionAssembly => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        /// <summary>
        ///     Gets the FileVersionInformation for the calling assembly.
        /// </summary>
        private static FileVersionInfo VersionInfo => FileVersionInfo.GetVersionInfo(VersionAssembly.Location);
        public static string PoweredByString => GetAttribute<AssemblyPoweredByLabelAttribute>().Value;
    }
}
