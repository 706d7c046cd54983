// Stand-in for System.Deployment.Application.ApplicationDeployment (ClickOnce). Mono's
// System.Deployment.dll holds no types; this stand-in reports an application that is not
// network deployed, as a program installed by its own installer is.
namespace System.Deployment.Application
{
    public sealed class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        public static bool IsNetworkDeployed => false;

        public static ApplicationDeployment CurrentDeployment =>
            throw new InvalidDeploymentException("Application is not network deployed.");

        public string DataDirectory => null;
    }

    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string message)
            : base(message)
        {
        }
    }
}
