/*
 * Task action settings serialized as a data contract. They add an Snmp section to BaseSettings.
 * Default initialization creates a fresh SnmpSettings, and the base's SNMP hook returns that same
 * object.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Configuration;

    [DataContract(Namespace = @"http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/TaskActionConfiguration")]
    public class Settings : BaseSettings
    {
        #region Properties

        [DataMember]
        public SnmpSettings Snmp
        {
            get;
            set;
        }

        #endregion

        #region Protected Methods

        protected override void InitializeDefaultValues()
        {
            // Base defaults are applied first, then the SNMP section is replaced with its own
            // defaults.
            base.InitializeDefaultValues();

            this.Snmp = new SnmpSettings();
        }

        protected override ISnmpConfiguration GetSnmpConfiguration()
        {
            // Returns null if Snmp was left unset or assigned null.
            return this.Snmp;
        }

        #endregion
    }
}
