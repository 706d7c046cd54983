namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Agent constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>The namespace to apply in common contracts.</summary>
        /// <remarks>This namespace must be equal to the one applicable to the MPS API otherwise request serialization fails at MPS.</remarks>
        public const string ContractsNamespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts";

        /// <summary>The namespace to apply in services.</summary>
        public const string ServicesNamespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Services";

        /// <summary>The contracts namespace to apply in *Agent related API contracts.</summary>
        public const string AgentContractsNamespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/Agent";

        /// <summary>The contracts namespace to apply in Tasks API contracts.</summary>
        public const string TasksContractsNamespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/Tasks";

        /// <summary>The contracts namespace to apply in TaskActionConfiguration API contracts.</summary>
        public const string TaskActionContractsNamespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/TaskActionConfiguration";

        /// <summary>The contracts namespace to apply in Device API contracts.</summary>
        public const string DeviceContractsNamespace = "http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/Device";

        /// <summary>Interface version 1.0.</summary>
        public static readonly Version InterfaceVersion10 = new Version(1, 0);
    }

    /// <summary>
    /// Allows the Agent to support a protocol operations guarantee between the Agent and MPS.
    /// </summary>
    [DataContract]
    public class OperationStatusUpdate
    {
        #region Constants

        /// <summary>
        /// In progress task status.
        /// </summary>
        public const string StatusInProgress = "InProgress";

        /// <summary>
        /// Completed task status.
        /// </summary>
        public const string StatusCompleted = "Completed";

        /// <summary>
        /// Error task status.
        /// </summary>
        public const string StatusError = "Error";

        #endregion Constants

        #region Fields

        /// <summary>
        /// The type of operation being posted on.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string OperationType;

        /// <summary>
        /// The unique guid regarding a specific operation instance.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid OperationGuid;

        /// <summary>
        /// The current status of the operation.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Status;

        /// <summary>
        /// An optional progress message.
        /// </summary>
        [DataMember]
        public string ProgressMessage;

        #endregion Fields

        #region Public Methods and Operators

        /// <summary>
        /// Determines if the given status is valid.
        /// </summary>
        /// <param name="status">
        /// The status to validate.
        /// </param>
        /// <returns>
        /// Returns true if the status is known and supported, false otherwise.
        /// </returns>
        public static bool IsStatusValid(
            string status)
        {
            // Comparison is exact and case-sensitive, so "completed" or null is rejected.
            return status == OperationStatusUpdate.StatusInProgress
                   || status == OperationStatusUpdate.StatusCompleted || status == OperationStatusUpdate.StatusError;
        }

        #endregion Public Methods and Operators
    }
}
