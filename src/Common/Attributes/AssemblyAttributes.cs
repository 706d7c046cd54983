/*
 * Defines assembly-level attributes, each carrying one string for a branding value. These values
 * are the company and product folder names, product brand, short product name, service name and
 * powered-by label. All of them derive from AssemblyAttribute, which stores the string in Value.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly)]
    public abstract class AssemblyAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form stores an empty string rather than null, so Value is never null
        /// when this constructor is used.
        /// </summary>
        protected AssemblyAttribute()
            : this(string.Empty)
        { }

        protected AssemblyAttribute(string value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Value is set only by a constructor, so it is fixed once the attribute is created.
        /// </summary>
        public string Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyCompanyFolderAttribute : AssemblyAttribute
    {
        public AssemblyCompanyFolderAttribute(string companyFolder)
            : base(companyFolder)
        { }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyProductBrandAttribute : AssemblyAttribute
    {
        public AssemblyProductBrandAttribute(string productBrand)
            : base(productBrand)
        { }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyProductFolderAttribute : AssemblyAttribute
    {
        public AssemblyProductFolderAttribute(string productFolder)
            : base(productFolder)
        { }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyProductShortAttribute : AssemblyAttribute
    {
        public AssemblyProductShortAttribute(string productShort)
            : base(productShort)
        { }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyServiceNameAttribute : AssemblyAttribute
    {
        public AssemblyServiceNameAttribute(string serviceName)
            : base(serviceName)
        { }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyPoweredByLabelAttribute : AssemblyAttribute
    {
        public AssemblyPoweredByLabelAttribute(string poweredByLabel)
            : base(poweredByLabel)
        { }
    }
}
