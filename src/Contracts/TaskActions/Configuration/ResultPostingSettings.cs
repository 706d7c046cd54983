namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Library.Communications;

    /// <summary>
    /// Result Posting Settings
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public partial class ResultPostingSettings : BaseDataContract
    {
        /// <summary>
        /// Default Result Posting BatchSize is set to 100
        /// </summary>
        public const int DefaultBatchSize = 100;

        /// <summary>
        /// Initializes a new instance of the ResultPostingSettings class.
        /// </summary>
        public ResultPostingSettings()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the number of results to send in a batch. (Must be positive)
        /// </summary>
        [DataMember]
        public int BatchSize { get; set; }

        /// <summary>
        /// Called to initialize the default values for this data contract
        /// </summary>
        protected override void InitializeDefaultValues()
        {
            // The setter does not validate, so a deserialized zero or negative BatchSize is kept
            // as is.
            BatchSize = DefaultBatchSize;
        }
    }
}
