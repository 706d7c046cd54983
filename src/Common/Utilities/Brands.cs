namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    /// <summary>
    /// Brand names for switching settings block in configuration
    /// </summary>
    public static class Brands
    {
        /// <summary>
        /// These values select a settings block in configuration by matching text exactly, so
        /// spelling and casing must not change.
        /// </summary>
        public const string Evritro = "Evritro";
        public const string DradeVio = "DradeVio";
    }
}
