/*
 * Runs the agent's main steps once, in order, as a console walkthrough, and returns 0 when all
 * succeed, 1 when a step fails and 2 on wrong usage. Each step goes through Step, which prints the
 * step's result text or its failure message and turns any failure into StepFailedException, so the
 * first failure ends the run. Later steps depend on state built by earlier ones: the loaded
 * configuration instance, the registration with its credentials, and the collected and accepted
 * device lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ElteLix.AssetManagement.Eventing;
using ElteLix.AssetManagement.Library.Communications;
using ElteLix.AssetManagement.Library.TaskFramework;
using ElteLix.ManagedPrintServices.Client.Agent.Common;
using ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Attributes;
using ElteLix.ManagedPrintServices.Client.Agent.Common.DeviceProcessing;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Integration;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;
using ElteLix.ManagedPrintServices.Client.Agent.Common.TaskActions;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation;

[assembly: AssemblyTitle("Agent Example")]
[assembly: AssemblyCompany("ElteLix")]
[assembly: AssemblyProduct("ElteLix Managed Print Services Agent")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyCompanyFolder("ElteLix")]
[assembly: AssemblyProductFolder("Managed Print Services Agent")]
[assembly: AssemblyProductShort("MPS Agent")]
[assembly: AssemblyServiceName("ElteLixMpsAgent")]
[assembly: AssemblyProductBrand("Evritro")]
[assembly: AssemblyPoweredByLabel("Powered by ElteLix")]

namespace AgentExample
{
    /// <summary>
    /// What the agent service does with the library: configuration, logging, registration,
    /// customer keys, discovery, mapping, filtering, posting and the MFP client.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns the process exit code: 2 for a wrong argument count, 1 after a reported step
        /// failure, 0 when every step succeeded.
        /// </summary>
        public static int Main(string[] args)
        {
            // Exactly one argument, the data folder, is required; anything else prints usage and
            // runs no steps.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: mono AgentExample.exe <data folder>");
                return 2;
            }

            // The folder is made absolute and put in AGENT_DATA before configuration is loaded, so
            // any code reading that variable during the steps sees a full path even when a
            // relative one was given.
            Environment.SetEnvironmentVariable("AGENT_DATA", Path.GetFullPath(args[0]));
            try
            {
                // LoadConfiguration must run before Instance is read on the next statement; the
                // text printed for this step is the configured server URL.
                Step("Load the agent configuration", () =>
                {
                    AgentConfiguration.LoadConfiguration();
                    return AgentConfiguration.Instance.Communication.ServerUrl;
                });
                var configuration = AgentConfiguration.Instance;
                // Logging is set up only after configuration, because the printed diagnostics path
                // is read from the loaded configuration.
                Step("Initialize logging", () =>
                {
                    Logger.InitializeDefaultLoggingWithAssetManagement("AgentExample");
                    return configuration.Product.DiagnosticsPath;
                });

                var registration = new AgentRegistration();
                // A false result from TryLoadRegistration becomes an exception through the throw
                // expression, so Step reports the expected key file path and the run stops before
                // any server call.
                Step("Load the registration", () => registration.TryLoadRegistration()
                    ? $"agent {registration.AgentGuid} of '{registration.CustomerName}'"
                    : throw new InvalidOperationException("No registration key file at " + configuration.Communication.ConfigFilename));
                // The printed text tells which case happened: keys fetched from the server now, or
                // already present.
                Step("Acquire the customer keys", () => registration.AcquireCustomerKeysWhenMissing() ? "acquired from the server" : "already present");

                // Filled by the discovery event handler below and then read by the filter and post
                // steps.
                var collected = new List<Device>();
                Step("Discover devices", () =>
                {
                    var discovery = new DeviceDiscoveryTaskAction();
                    Exception error = null;
                    // The handler is attached before Execute so no published event is missed; data
                    // events become Device objects appended to the list, and an error event keeps
                    // its exception, a later one replacing an earlier one.
                    discovery.PublishEvent += (sender, e) =>
                    {
                        if (e.EventArgs is AssetDataCollectedEventArgs data)
                        {
                            collected.Add(data.AssetData.ToDevice());
                        }
                        else if (e.EventArgs is OperationErrorEventArgs failure)
                        {
                            error = failure.Exception;
                        }
                    };
                    // The discovery settings are read from DiscoveryConfiguration.xml in the
                    // product configuration folder; a missing file throws and fails the step.
                    string xml = File.ReadAllText(Path.Combine(configuration.Product.ConfigurationPath, "DiscoveryConfiguration.xml"));
                    ((ITaskActionExecutionHandler)discovery).Execute(xml, new CancellationTokenSource());
                    // A recorded error fails the step even when some devices were collected;
                    // otherwise each device prints as "address (make model)".
                    return error == null
                        ? string.Join(", ", collected.Select(d => $"{d.IPAddress} ({d.Make} {d.Model})"))
                        : throw error;
                });

                var filter = new DeviceAcceptanceFilter();
                // Filtering runs outside Step so that accepted stays available to the post step;
                // the step below only reports the outcome.
                var accepted = collected.Where(filter.AcceptDevice).ToList();
                // For example, 3 collected and 2 accepted, with one device carrying a
                // FilteredReason, prints "2 of 3 accepted; <address> dropped: <reason>".
                Step("Filter devices", () => $"{accepted.Count} of {collected.Count} accepted" + string.Concat(collected.Where(d => d.FilteredReason != null).Select(d => $"; {d.IPAddress} dropped: {d.FilteredReason}")));

                Step("Post devices", () =>
                {
                    // The channel uses the agents URL, the certificate validation setting and the
                    // username and password taken from the loaded registration.
                    var channel = new ChannelManager<IMetersAndAlertsService>(configuration.Communication.ServerAgentsUrl,
                        configuration.Communication.EnforceCertificateValidation, registration.Username, registration.Password, false);
                    // PostDevices returns the devices to requeue and reports its error messages
                    // through the out list.
                    var requeued = new DeviceBatchPoster("Example", 2, registration.AgentGuid, channel).PostDevices(accepted, out List<string> errors);
                    // Any error fails the step; the message gives how many devices are to be
                    // retried, followed by all errors joined with "; ".
                    return errors.Count == 0 ? $"{accepted.Count} posted" : throw new InvalidOperationException($"{requeued.Count} to retry: " + string.Join("; ", errors));
                });

                Step("Push to the MFP client", () =>
                {
                    var mfp = new MfpClientIntegration();
                    // The changed flag is only reported when the MFP client is installed;
                    // otherwise the step prints that no client is installed.
                    mfp.PushToMfpServiceIfInstalled(registration, configuration.Communication, out bool changed);
                    return mfp.IsMfpClientInstalled ? (changed ? "pushed" : "no changes") : "no MFP client installed";
                });
                return 0;
            }
            catch (StepFailedException)
            {
                return 1;
            }
        }

        /// <summary>
        /// Runs the action and prints "name: result"; any exception is printed as "name failed:
        /// message" and rethrown as StepFailedException, which carries neither the original
        /// exception nor its stack.
        /// </summary>
        private static void Step(string name, Func<string> action)
        {
            try
            {
                Console.WriteLine($"{name}: {action()}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"{name} failed: {e.Message}");
                throw new StepFailedException();
            }
        }

        /// <summary>
        /// Marks a failure that has already been printed, so Main can stop without reporting it
        /// again.
        /// </summary>
        private sealed class StepFailedException : Exception
        {
        }
    }
}
