namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// SNMPv3 Configuration
    /// This is separate from the agent snmp configuration.
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public partial class SnmpV3Configurations
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SnmpV3Configurations"/> class.
        /// </summary>
        public SnmpV3Configurations()
        {
        }

        /// <summary>
        /// Gets or sets SnmpConfigurationGuid
        /// </summary>
        [DataMember]
        public Guid SnmpConfigurationGuid { get; set; }

        /// <summary>
        /// Gets or sets Customer Guid
        /// </summary>
        [DataMember]
        public Guid CustomerGuid { get; set; }

        /// <summary>
        /// Gets or sets the snmp v3 configurations.
        /// </summary>
        [DataMember]
        public SnmpV3Configuration[] Configurations { get; set; }
    }

    /// <summary>
    /// SNMPv3 configuration.
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public partial class SnmpV3Configuration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SnmpV3Configuration"/> class.
        /// </summary>
        public SnmpV3Configuration()
        {
        }

        /// <summary>
        /// Gets or sets Guid for configuration
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = true)]
        public string ConfigurationGuid { get; set; }

        /// <summary>
        /// Gets or sets ConfigurationName
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = true)]
        public string ConfigurationName { get; set; }

        /// <summary>
        /// Gets or sets username.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = true)]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets authentication protocol
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string AuthenticationProtocol { get; set; }

        /// <summary>
        /// Gets or sets authentication password
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string AuthenticationPassword { get; set; }

        /// <summary>
        /// Gets or sets privacy protocol
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string PrivacyProtocol { get; set; }

        /// <summary>
        /// Gets or sets privacy password
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string PrivacyPassword { get; set; }

        /// <summary>
        /// Gets or sets context name
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ContextName { get; set; }
    }
}
