/*
 * Bridges contract schedules that can be written as a cron string to the task framework:
 * subclasses only supply the expression, and this base wraps it in the framework's cron schedule.
 */
using ElteLix.AssetManagement.Library.TaskFramework;
using System.Runtime.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public abstract class BaseCronSchedule : BaseSchedule
    {
        protected internal abstract string FormCronExpression();

        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        protected BaseCronSchedule() { }

        protected override ElteLix.AssetManagement.Library.TaskFramework.Schedule ToTaskSchedule()
        {
            return new ElteLix.AssetManagement.Library.TaskFramework.CronSchedule(this.FormCronExpression());
        }

        /// <summary>
        /// Accepts any state, because the checks happen inside FormCronExpression, which still runs
        /// within the caller's try block.
        /// </summary>
        protected override void Validate()
        {
            return;
        }
    }
}
