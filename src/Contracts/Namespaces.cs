namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    /// <summary>
    /// Contract namespaces grouped by area, for use in DataContract attributes.
    /// </summary>
    public static class Namespaces
    {
        public static class TaskActions
        {
            public const string Configuration = Constants.TaskActionContractsNamespace;
        }
    }
}
