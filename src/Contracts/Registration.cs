namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    using System.Runtime.Serialization;

    using ElteLix.AssetManagement.Library.Communications;

    /// <summary>
    /// Status codes that the server gives in its registration answers.
    /// </summary>
    public enum RegistrationStatus
    {
        ValidClient = 200,
        Unauthorized = 401,
    }

    /// <summary>
    /// A server answer: its status, a message and the data.
    /// </summary>
    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class ServiceResponse<T> : BaseDataContract
    {
        [DataMember]
        public int Status;

        [DataMember]
        public string Message;

        [DataMember]
        public T Data;
    }

    /// <summary>
    /// The registered agent and its credentials.
    /// </summary>
    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class AgentRegistrationData : BaseDataContract
    {
        [DataMember]
        public RegisteredClient Client;

        [DataMember]
        public Credentials Credentials;
    }

    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class RegisteredClient : BaseDataContract
    {
        [DataMember]
        public string AgentGuid;

        [DataMember]
        public string CustomerId;

        [DataMember]
        public bool IsBlueprint;

        [DataMember]
        public Customer Customer;
    }

    [DataContract(Namespace = Constants.AgentContractsNamespace)]
    public class Customer : BaseDataContract
    {
        [DataMember]
        public string Name;
    }
}
