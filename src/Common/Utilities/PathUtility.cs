using System.IO;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    public static class PathUtility
    {
        /// <summary>
        /// The product's data folder, ending with a separator so a file name can be appended.
        /// </summary>
        public static string GetBrandedProductPath()
        {
            string path = AgentConfiguration.AgentConfiguration.Instance.Product.ApplicationDataPath;
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }
    }
}
