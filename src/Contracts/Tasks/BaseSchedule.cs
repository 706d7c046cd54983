/*
 * Base for the contract schedule types that turn themselves into task framework schedules.
 * CreateTaskSchedule runs the subclass's Validate and then ToTaskSchedule. Any exception from
 * either is rethrown as an InvalidOperationException whose message is the resource text formatted
 * with the original message.
 */
using ElteLix.AssetManagement.Library.Communications;
using ElteLix.AssetManagement.Library.TaskFramework;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Resources;
using System;
using System.Runtime.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public abstract class BaseSchedule : BaseDataContract
    {
        protected abstract ElteLix.AssetManagement.Library.TaskFramework.Schedule ToTaskSchedule();
        protected abstract void Validate();

        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        protected BaseSchedule() { }

        public ElteLix.AssetManagement.Library.TaskFramework.Schedule CreateTaskSchedule()
        {
            try
            {
                this.Validate();

                return this.ToTaskSchedule();
            }
            catch (Exception e)
            {
                // Callers see one exception type whatever a subclass throws, such as
                // ArgumentOutOfRangeException, and the original stays as the inner exception.
                throw this.CreateInvalidScheduleException(e);
            }
        }

        private InvalidOperationException CreateInvalidScheduleException(Exception e)
        {
            return new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                               Strings.ErrorInvalidScheduleType,
                                                               e.Message),
                                                 e);
        }
    }
}
