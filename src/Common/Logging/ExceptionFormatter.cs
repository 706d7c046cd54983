using System;
using System.Reflection;
using System.Text;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Logging
{
    /// <summary>
    /// Provides an exception formatter that can be plugged into String.Format using the "{0:X}"
    /// syntax where X is the format string as defined in the ElteLix.AssetManagement assembly.
    /// </summary>
    public sealed class ExceptionFormatter : ICustomFormatter
    {
        private const string TextSeparator = @"=============================================";

        /// <summary>
        /// Initializes a new instance of the ExceptionFormatter class.
        /// </summary>
        public ExceptionFormatter()
        {
        }

        /// <summary>
        /// Formats an exception object into a text representation that is useful for debugging.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="arg">An object that supplies formatting information.</param>
        /// <param name="formatProvider">An object that supplies culture-specific format information about how object should be formatted.</param>
        /// <exception cref="System.ArgumentNullException">If arg parameter is null.</exception>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // A null argument throws rather than returning null, unlike a non-exception argument
            // below.
            if (arg == null)
            {
                throw new ArgumentNullException(nameof(arg));
            }

            if (!(arg is Exception exception))
            {
                // Returning null for anything that is not an exception lets the caller fall back
                // to default formatting.
                return null;
            }

            var builder = new StringBuilder();

            // Counter for the numbered sections: the outer exception is "1)", its inner exception
            // "2)", and so on.
            var i = 1;

            builder.AppendFormat("Exception...");
            do
            {
                builder.AppendFormat("{0}{0}{1}) Exception Information{0}{2}", Environment.NewLine, i.ToString(formatProvider), TextSeparator);
                builder.AppendFormat("{0}Exception Type: {1}", Environment.NewLine, exception.GetType().FullName);

                // All public properties are dumped by reflection, so derived exception types show
                // their extra fields automatically.
                foreach (var property in exception.GetType().GetProperties())
                {
                    // These are skipped because InnerException and StackTrace get their own
                    // sections, and the rest are either large or not useful as plain text.
                    if (property.Name != "InnerException" &&
                        property.Name != "StackTrace" &&
                        property.Name != "TargetSite" &&
                        property.Name != "DataDictionaryMessage" &&
                        property.Name != "Data")
                    {
                        // A property getter that throws here aborts the whole format call.
                        if (property.GetValue(exception, null) == null)
                        {
                            builder.AppendFormat("{0}{1}: NULL", Environment.NewLine, property.Name);
                        }
                        else
                        {
                            builder.AppendFormat("{0}{1}: {2}", Environment.NewLine, property.Name, property.GetValue(exception, null));
                        }
                    }
                }

                if (exception.StackTrace != null)
                {
                    builder.AppendFormat("{0}{0}StackTrace Information{0}{1}", Environment.NewLine, TextSeparator);
                    builder.AppendFormat("{0}{1}", Environment.NewLine, exception.StackTrace);
                }

                ++i;
                // Walks the InnerException chain until it ends; the loop runs at least once
                // because the outer exception is non-null.
                exception = exception.InnerException;
            }
            while (exception != null);

            builder.AppendFormat("{0}", Environment.NewLine);
            return builder.ToString();
        }
    }
}
