/*
 * An attribute for fields only that holds one string, exposed as Value through the generic
 * IAttribute interface.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
    using System;

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DisplayNameAttribute: Attribute, IAttribute<string>
    {
        public DisplayNameAttribute(string value)
        {
            this.Value = value;
        }

        public string Value { get; }
    }
}
