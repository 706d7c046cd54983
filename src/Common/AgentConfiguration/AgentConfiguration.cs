/*
 * Holds the agent's configuration as one lazily created instance. Construction reads the product
 * paths and tells asset management where its data lives. LoadConfiguration must be called before
 * Instance is read, or Instance throws. Loading reads the XML file under the configuration path
 * and hands its root to the communication, agent service and logging sections in turn. Each
 * section's parse error is collected, so all of them are reported in one exception. Saving
 * rebuilds the root from each section's XML, writes it back, then reloads and logs the result.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration
{
    using AssetManagement.Configuration;
    using Resources;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml.Linq;

    public sealed class AgentConfiguration : IAgentConfiguration
    {
        /// <summary>
        /// The Lazy wrapper creates the instance on first use from either Instance or
        /// LoadConfiguration, and the private constructor means it is the only instance.
        /// </summary>
        private static readonly Lazy<AgentConfiguration> LazyInstance = new Lazy<AgentConfiguration>(() => new AgentConfiguration());

        private const string ConfigurationFileName = "AgentConfiguration.xml";

        private XElement configRoot;
        private bool configurationLoaded;

        private readonly List<string> errors = new List<string>();

        // Prevent class from being created more than once, but allow unit tests to cause configuration to re-load.
        private AgentConfiguration()
        {
            this.Product = new ProductSettings();

            // Subsidiary utilities need to know where it is located.
            AssetManagementConfiguration.ApplicationDataDirectory = this.Product.AssetManagementPath;
        }

        public ProductSettings Product { get; }

        public ProductSettings ApplicationInfo => this.Product;

        public CommunicationConfiguration Communication { get; private set; }

        public AgentServiceConfiguration AgentService { get; private set; }

        public LoggingConfiguration Logging { get; private set; }

        public static AgentConfiguration Instance
        {
            get
            {
                var instance = LazyInstance.Value;
                // The flag is set at the very start of a load, so Instance stops throwing once any
                // load has been attempted, even one that then threw.
                if (!instance.configurationLoaded)
                {
                    throw new InvalidOperationException(Strings.ErrorConfigurationNotLoaded);
                }

                return instance;
            }
        }

        public static void LoadConfiguration()
        {
            LazyInstance.Value.LoadConfigurationInstance();
        }

        void IAgentConfiguration.LoadConfiguration()
        {
            this.LoadConfigurationInstance();
        }

        /// <summary>
        /// Reads and checks the configuration file for required values.
        /// </summary>
        private void LoadConfigurationInstance()
        {
            // Set before any step that can throw, including the missing-file check below.
            this.configurationLoaded = true;

            // Cleared so that messages from an earlier load are not reported again on this one.
            this.errors.Clear();

            // Fresh section objects on each load, so values parsed from an earlier file cannot
            // survive into this one.
            this.Communication = new CommunicationConfiguration();
            this.AgentService = new AgentServiceConfiguration();
            this.Logging = new LoggingConfiguration();

            string configurationFileName = Path.Combine(this.Product.ConfigurationPath, ConfigurationFileName);
            // This check is outside the try, so a missing file raises the not-found message
            // directly instead of the invalid-configuration wrapper.
            if (!File.Exists(configurationFileName))
            {
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.ErrorAgentConfigurationNotFound,
                        configurationFileName));
            }

            // Any failure here is rewrapped as an InvalidOperationException that carries only the
            // inner message, not the inner exception. This includes XML load errors and the
            // combined section errors from ThrowErrors.
            try
            {
                XDocument document = XDocument.Load(configurationFileName);

                // The root is kept so that SaveConfiguration can reuse its element name, namespace
                // and attributes.
                this.configRoot = document.Root;
                this.LoadConfiguration(this.Communication, document.Root);
                this.LoadConfiguration(this.AgentService, document.Root);
                this.LoadConfiguration(this.Logging, document.Root);

                this.ThrowErrors();
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.ErrorAgentConfigurationInvalid,
                        e.Message));
            }
        }

        /// <summary>
        /// Records a section's parse failure instead of throwing, so the remaining sections are
        /// still parsed and their errors are reported together.
        /// </summary>
        private void LoadConfiguration(ConfigurationBase config, XElement root)
        {
            try
            {
                config.ParseConfiguration(root);
            }
            catch (Exception e)
            {
                this.errors.Add(e.Message);
            }
        }

        public void LogConfiguration()
        {
            this.Communication.LogConfiguration();
            this.AgentService.LogConfiguration();
            this.Logging.LogConfiguration();
        }

        public void SaveConfiguration()
        {
            // An existing root loses only its child nodes and keeps its attributes. Without a
            // loaded file, a new namespaced root with a Version attribute is built.
            if (this.configRoot != null)
            {
                this.configRoot.RemoveNodes();
            }
            else
            {
                XNamespace xmlNamespace = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Configuration";
                this.configRoot = new XElement(
                    xmlNamespace + "AgentConfiguration",
                    new XAttribute("Version", "1.0"));
            }

            // Sections are appended in the same order that loading parses them.
            this.configRoot.Add(this.Communication.XmlDocumentation);
            this.configRoot.Add(this.AgentService.XmlDocumentation);
            this.configRoot.Add(this.Logging.XmlDocumentation);

            if (!Directory.Exists(this.Product.ConfigurationPath))
            {
                Directory.CreateDirectory(this.Product.ConfigurationPath);
            }

            // The finally reloads and logs even when Save throws, so memory matches whatever is on
            // disk. An exception thrown by the reload replaces the one from Save.
            try
            {
                this.configRoot.Save(Path.Combine(this.Product.ConfigurationPath, ConfigurationFileName));
            }
            finally
            {
                this.LoadConfigurationInstance();
                this.LogConfiguration();
            }
        }

        /// <summary>
        /// Throws an exception with all error messages. This makes it easier for administrators
        /// to fix all problems with their configurations rather than one-at-a-time after each
        /// restart.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        private void ThrowErrors()
        {
            // For example, two section errors become one exception whose message has two lines.
            if (this.errors.Count > 0)
            {
                throw new InvalidOperationException(string.Join(Environment.NewLine, this.errors.ToArray()));
            }
        }
    }
}
