using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration
{
	/// <summary>
	/// Base for one configuration section. It finds the child element named by Name, parses and
	/// validates it, then throws once with every collected error.
	/// </summary>
	public abstract class ConfigurationBase
	{
		#region Constants

		/// <summary>
		/// Joined errors each start on a new line indented by four spaces within the exception
		/// message.
		/// </summary>
		private static readonly string ErrorSeparator = Environment.NewLine + "    ";

		#endregion Constants

		#region Fields

		private readonly List<string> parseErrors = new List<string>();
		private readonly List<string> validationErrors = new List<string>();

		#endregion Fields

		#region Methods

		/// <summary>
		/// Adds an element to the list of parse errors.
		/// </summary>
		/// <param name="elementName">Name of the element.</param>
		/// <param name="elementValue">The element value that was unable to parse.</param>
		protected void AddParseError(string elementName, string elementValue)
		{
			// Trim removes surrounding whitespace left by the format, for example when
			// elementValue is null.
			this.parseErrors.Add(string.Format(CultureInfo.CurrentCulture, Common.Resources.Strings.ErrorParseConfigurationElement, elementName, elementValue).Trim());
		}

		/// <summary>
		/// Adds an element to the list of validation errors.
		/// </summary>
		/// <param name="messageFormat">The message format.</param>
		/// <param name="args">The message arguments.</param>
		protected void AddValidationError(string messageFormat, params object[] args)
		{
			string message = string.Format(CultureInfo.CurrentCulture, messageFormat, args).Trim();
			// A message that is empty after trimming is dropped, so it cannot cause ThrowErrors to
			// throw on its own.
			if (!string.IsNullOrEmpty(message))
			{
				this.validationErrors.Add(message);
			}
		}

		/// <summary>
		/// Logs the current configuration.
		/// </summary>
		public abstract void LogConfiguration();

		/// <summary>
		/// Parses the configuration element.
		/// </summary>
		/// <param name="rootConfig">Root config element.</param>
		/// <exception cref="System.ArgumentNullException">When rootConfig is null.</exception>
		public virtual void ParseConfiguration(XElement rootConfig)
		{
			if (rootConfig == null)
			{
				throw new ArgumentNullException(nameof(rootConfig));
			}

			// The namespace is taken from the root element so that child lookups match the
			// document's namespace.
			this.NS = rootConfig.Name.Namespace;
			// A missing section is read as an empty one, so each of its elements is reported missing.
			this.Config = rootConfig.Element(this.NS + this.Name) ?? new XElement(this.NS + this.Name);

			// Order matters: validation checks the values parsing produced, and ThrowErrors then
			// reports both lists together.
			this.ParseConfiguration();
			this.ValidateConfiguration();
			this.ThrowErrors();
		}

		/// <summary>
		/// Parses the serviceConfiguration returning invalid configurations.
		/// </summary>
		protected abstract void ParseConfiguration();

		/// <summary>
		/// Parses the element as boolean.
		/// </summary>
		/// <param name="elementName">Name of the element.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>The parsed boolean.</returns>
		protected bool ParseElementAsBoolean(string elementName, bool defaultValue)
		{
			var element = this.Config.Element(this.NS + elementName);
			// A missing or empty element counts as a parse error. bool.TryParse accepts "true" or
			// "false" in any case.
			if (element == null || !bool.TryParse((string)element, out bool value))
			{
				this.AddParseError(elementName, (string)element);
				value = defaultValue;
			}

			return value;
		}

		protected bool? ParseElementAsOptionalBoolean(string elementName, bool? defaultValue)
		{
			bool? value = defaultValue;

			// Casting a null XElement to string yields null, so a missing element and empty text
			// are treated alike.
			var elementValue = (string)this.Config.Element(this.NS + elementName);
			bool failedParse = false;
			if (!string.IsNullOrEmpty(elementValue))
			{
				if (bool.TryParse(elementValue, out bool boolValue))
				{
					value = boolValue;
				}
				else
				{
					failedParse = true;
				}
			}
			else
			{
				// Unlike ParseElementAsOptionalInt, a missing or empty value is recorded as an
				// error here.
				failedParse = true;
			}

			if (failedParse)
			{
				this.AddParseError(elementName, elementValue);
				value = defaultValue;
			}

			return value;
		}

		/// <summary>
		/// Parses the element as int.
		/// </summary>
		/// <param name="elementName">Name of the element.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>The parsed integer.</returns>
		protected int ParseElementAsInt(string elementName, int defaultValue)
		{
			var element = this.Config.Element(this.NS + elementName);
			// Values outside the Int32 range, such as "3000000000", fail to parse and fall back to
			// the default.
			if (element == null || !int.TryParse((string)element, out var value))
			{
				this.AddParseError(elementName, (string)element);
				value = defaultValue;
			}

			return value;
		}

		protected int? ParseElementAsOptionalInt(string elementName, int? defaultValue)
		{
			int? value = defaultValue;

			var elementValue = (string)this.Config.Element(this.NS + elementName);
			bool failedParse = false;
			// Missing or empty text is not an error; the default is returned silently.
			if (!string.IsNullOrEmpty(elementValue))
			{
				if (int.TryParse(elementValue, out int intValue))
				{
					value = intValue;
				}
				else
				{
					failedParse = true;
				}
			}

			if (failedParse)
			{
				this.AddParseError(elementName, elementValue);
				value = defaultValue;
			}

			return value;
		}

		/// <summary>
		/// Parses the element as a string.
		/// </summary>
		/// <param name="elementName">Name of the element.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>The parsed string.</returns>
		protected string ParseElementAsString(string elementName, string defaultValue)
		{
			string value = defaultValue;

			var element = this.Config.Element(this.NS + elementName);
			if (element == null)
			{
				// Only a missing element is an error. An empty element yields an empty string, not
				// the default.
				this.AddParseError(elementName, null);
			}
			else
			{
				value = (string)element;
			}

			return value;
		}

		/// <summary>
		/// Parses the element as TimeSpan.
		/// </summary>
		/// <param name="elementName">Name of the element.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>The parsed TimeSpan.</returns>
		protected TimeSpan ParseElementAsTimeSpan(string elementName, TimeSpan defaultValue)
		{
			var element = this.Config.Element(this.NS + elementName);
			// "1.02:00:00" means one day and two hours; a bare "10" means ten days.
			if (element == null || !TimeSpan.TryParse((string)element, out var value))
			{
				this.AddParseError(elementName, (string)element);
				value = defaultValue;
			}

			return value;
		}

		internal void ThrowErrors()
		{
			// Parse errors are listed before validation errors.
			if (this.parseErrors.Count > 0 || this.validationErrors.Count > 0)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
					Common.Resources.Strings.ErrorInvalidConfiguration, this.Name, ErrorSeparator, string.Join(ErrorSeparator, this.parseErrors.Concat(this.validationErrors))));
			}
		}

		/// <summary>
		/// Does nothing by default; sections override it to check ranges after parsing.
		/// </summary>
		protected internal virtual void ValidateConfiguration()
		{
		}

		#endregion Methods

		#region Properties

		protected XElement Config { get; private set; }
		protected XNamespace NS { get; private set; } = Constants.AgentConfigurationNamespace;

		protected abstract string Name { get; }

		/// <summary>
		/// Gets Xml documentation for the serviceConfiguration element.
		/// </summary>
		public abstract XElement XmlDocumentation { get; }

		#endregion Properties
	}
}
