namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    using ElteLix.AssetManagement.Library.Communications;

    /// <summary>
    /// Represents a component that the Agent depends on.
    /// </summary>
    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class Component
    {
        /// <summary>Initializes a new instance of the <see cref="Component"/> class.</summary>
        public Component()
        {
        }

        /// <summary>Gets or sets the name of the component.</summary>
        [DataMember(IsRequired = true)]
        public string Name { get; set; }

        /// <summary>Gets or sets the version of the component.</summary>
        [DataMember(IsRequired = true)]
        public string Version { get; set; }

        /// <summary>
        /// Either part may be unset, so each null part prints as the literal "null" instead of an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            return $"{this.Name ?? "null"}:{this.Version ?? "null"}";
        }
    }

    /// <summary>
    /// Provides details about this Agent installation.
    /// </summary>
    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class AgentInformation : BaseDataContract
    {
        /// <summary>
        /// These required members must all be present when a message is read, even if empty, or
        /// deserialization fails.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string AgentState;

        [DataMember(IsRequired = true)]
        public string AgentVersion;

        [DataMember(IsRequired = true)]
        public string AgentRulesVersion;

        [DataMember(IsRequired = true)]
        public string NetworkHostName;
        [DataMember(IsRequired = true)]
        public string NetworkDomain;
        [DataMember(IsRequired = true)]
        public string IPv4Address;
        [DataMember(IsRequired = true)]
        public string IPv4SubnetMask;
        [DataMember(IsRequired = true)]
        public string IPv4Gateway;

        [DataMember(IsRequired = true)]
        public string OperatingSystem;

        /// <summary>
        /// Order 1 and 2 place these optional members after all required ones on the wire, so
        /// senders that omit them still produce a valid message.
        /// </summary>
        [DataMember(IsRequired = false, Order = 1)]
        public int DevicesFilteredDuringLastDiscovery;

        [DataMember(IsRequired = false, Order = 2)]
        public ICollection<Component> Components;
    }

    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class AgentDownload : BaseDataContract
    {
        /// <summary>
        /// Gets or sets the type of Agent this download is applicable to.
        /// </summary>
        [DataMember]
        public AgentDownloadType Type
        {
            get;
            set;
        }

        /// <summary>
        /// The version travels as a string under the name "Version"; the typed property below is
        /// not serialized itself.
        /// </summary>
        [DataMember(Name = "Version")]
        private string versionString;

        public Version Version
        {
            get
            {
                Version result;
                // A missing or malformed string never throws here; it yields version 0.0, for
                // example "abc" reads back as 0.0.
                if (!Version.TryParse(this.versionString, out result))
                {
                    result = new Version();
                }

                return result;
            }

            set
            {
                // Assigning null stores "0.0", so reading the property back always round-trips to
                // a usable value.
                this.versionString = (value ?? new Version()).ToString();
            }
        }

        [DataMember]
        public string AppliesToVersion { get; set; }

        [DataMember]
        public DateTime ReleaseDate { get; set; }

        [DataMember]
        public string DownloadLink { get; set; }
    }

    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class AgentInformationResponse : BaseDataContract
    {
        /// <summary>
        /// Left as an array rather than a collection so the serialized shape stays a plain list of
        /// downloads.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "data contract")]
        public AgentDownload[] Downloads { get; set; }
    }

    /// <summary>
    /// Encapsulates the info we send to MPS when registering.
    /// </summary>
    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class AgentRegistrationRequest : BaseDataContract
    {
        [DataMember(IsRequired = true)]
        public string Version;

        [DataMember]
        public string AgentGuid;

        [DataMember]
        public string Info;

        [DataMember(IsRequired = true)]
        public CustomerKeys CustomerKeys;
    }

    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class AgentRegistrationResponse : BaseDataContract
    {
        [DataMember]
        public int Status;

        [DataMember]
        public string Message;

        [DataMember]
        public AgentRegistrationData Data;

        [DataMember(IsRequired = true)]
        public string AgentGuid;

        [DataMember(IsRequired = true)]
        public string CustomerName;

        [DataMember(IsRequired = true)]
        public Credentials Credentials;

        /// <summary>
        /// Optional members stay nullable where "not sent" must differ from false or zero.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? Version;

        [DataMember(IsRequired = false)]
        public string CustomerGuid;

        [DataMember(IsRequired = false)]
        public bool? AgentRegistered;

        [DataMember(IsRequired = false)]
        public CustomerKeys CustomerKeys;

        /// <summary>
        /// A missing value reads as false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IsBlueprint;
    }

    /// <summary>
    /// Encapsulates the information required for authentication when the Agent contacts MPS.
    /// </summary>
    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class AgentAuthenticationInfo : BaseDataContract
    {
        #region Fields

        /// <summary>The guid provided by MPS to identify the Agent.</summary>
        [DataMember(IsRequired = true)]
        public string AgentGuid;

        /// <summary>The name of the customer provided by MPS.</summary>
        [DataMember(IsRequired = true)]
        public string CustomerName;

        /// <summary>The authentication credentials provided by MPS.</summary>
        [DataMember(IsRequired = true)]
        public Credentials Credentials;

        /// <summary>The customer identifier.</summary>
        [DataMember(IsRequired = false)]
        public string CustomerId;

        #endregion Fields
    }

    /// <summary>
    /// Username and password credentials.
    /// </summary>
    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class Credentials : BaseDataContract
    {
        /// <summary>
        /// Password of the credentials
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Password;

        /// <summary>
        /// Username of the credentials
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Username;
    }

    /// <summary>
    /// The key set the Agent sends when registering and may receive back in the response.
    /// </summary>
    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class CustomerKeys : BaseDataContract
    {
        [DataMember(IsRequired = true)]
        public string PublicKey;

        [DataMember(IsRequired = true)]
        public string PrivateKey;

        [DataMember(IsRequired = true)]
        public string SiteKey;

        /// <summary>
        /// This optional propery is used as a password to encrypt data stored on behalf of remote sites.
        /// </summary>
        [DataMember]
        public string SitePassword;

        [DataMember]
        public string StrongPublicKey;

        [DataMember]
        public string WeakPublicKey;
    }

    /// <summary>
    /// Definition of an API exposed by MPS.
    /// </summary>
    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class Api
    {
        [DataMember(IsRequired = true)]
        public string Name;

        [DataMember(IsRequired = true)]
        public string Endpoint;
    }

    /// <summary>
    /// Provides the status of a single Agent installation.
    /// </summary>
    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class AgentStatus : BaseDataContract
    {
        #region Fields

        /// <summary>
        /// Holds detailed information about the Agent.
        /// </summary>
        [DataMember(IsRequired = true)]
        public AgentInformation AgentInfo;

        /// <summary>
        /// The Agent name.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string AgentName;

        /// <summary>
        /// A dictionary holding tasks indexed by task name, and values containing the time they are scheduled to execute.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Dictionary<string, DateTime> TaskSchedules;

        /// <summary>
        /// A dictionary holding task execution histories indexed by task name.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Dictionary<string, IEnumerable<AssetManagement.Library.TaskFramework.TaskExecutionHistory>>
            TaskExecutionHistories;

        /// <summary>
        /// The latest Agent version.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string LatestAgentVersion;

        /// <summary>
        /// Whether or not an update is available to the Agent.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool IsUpdateAvailable;
        
        /// <summary>
        /// Required like the rest, so a status without this flag cannot be deserialized.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool CanManualUpdate;

        #endregion Fields
    }
}
