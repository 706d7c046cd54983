/*
 * Sends devices to the meters-and-alerts service in fixed-size batches over pooled channels and
 * sorts failed batches by cause. A batch the server answers with 400 Bad Request counts as
 * rejected and can be dumped to a file. Any other failure keeps the batch for a later retry, and
 * only those retry devices are returned. Each successful batch reports its device count,
 * serialized size and duration to instrumentation.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Common.DeviceProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.ServiceModel;
    using AssetManagement.Library;
    using AssetManagement.Library.Communications;
    using AssetManagement.Library.Instrumentation;
    using Contracts;
    using Contracts.DeviceInformation;
    using Instrumentation;
    using Logging;

    public sealed class DeviceBatchPoster
    {
        private readonly string agentGuid;
        private readonly ChannelManager<IMetersAndAlertsService> channelManager;
        private readonly string sourceName;

        private const int DefaultBatchSize = 100;

        /// <summary>
        /// Initializes a new instance of the DeviceBatchPoster class.
        /// </summary>
        public DeviceBatchPoster(
            string sourceName,
            string agentGuid,
            ChannelManager<IMetersAndAlertsService> channelManager)
            : this(sourceName, DefaultBatchSize, agentGuid, channelManager)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DeviceBatchPoster class.
        /// </summary>
        public DeviceBatchPoster(
            string sourceName,
            int batchSize,
            string agentGuid,
            ChannelManager<IMetersAndAlertsService> channelManager)
        {
            ArgumentValidator.ValidateArgumentNotNullOrEmpty(nameof(sourceName), sourceName);
            ArgumentValidator.ValidateArgumentNotNullOrEmpty(nameof(agentGuid), agentGuid);
            ArgumentValidator.ValidateArgumentNotNull(nameof(channelManager), channelManager);

            this.agentGuid = agentGuid;
            // Goes through the setter, so an out-of-range value is logged and the field keeps its
            // initializer value of 100.
            this.BatchSize = batchSize;
            this.sourceName = sourceName;
            this.channelManager = channelManager;
        }

        private readonly IInstrumentation instrumentation = new InstrumentationHandler(DeviceReportingPerformanceCounter.Instance);

        private int batchSize = DefaultBatchSize;

        /// <summary>
        /// Determines whether rejected data will be saved to a file.
        /// </summary>
        public bool DumpRejectedData
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or set the batch size to send in each request.
        /// The initial batch size is 100.
        /// </summary>
        public int BatchSize
        {
            get
            {
                return this.batchSize;
            }

            set
            {
                // Valid sizes are 1 to 32766. Rejecting zero and negative values also keeps the
                // posting loop moving forward.
                if (value > 0 && value < 32767)
                {
                    this.batchSize = value;
                }
                else
                {
                    Logger.LogError("[DeviceBatchPoster] (SetBatchSize) New batch size {0} for '{1}' is out of range. Value will not be changed.", value, this.sourceName);
                }
            }
        }

        /// <summary>
        /// Sends a batch of devices to the server.
        /// </summary>
        /// <remarks>
        /// Rejected devices are saved to a dump location and are not included in the returned devices.
        /// </remarks>
        public IList<Device> PostDevices(List<Device> devices)
        {
            List<string> unused;
            // The per-batch error messages are discarded.
            return this.PostDevices(devices, out unused);
        }

        /// <summary>
        /// Sends a batch of devices to the server.
        /// </summary>
        /// <remarks>
        /// Rejected devices are saved to a dump location and are not included in the returned devices.
        /// </remarks>
        public IList<Device> PostDevices(List<Device> devices, out List<string> errorMessages)
        {
            Logger.Log("[DeviceBatchPoster] (PostDevices) Sending collected data ({0} devices from '{1}') to the server at '{2}' in batches of {3}...", devices.Count, this.sourceName, this.channelManager.BaseUri, this.batchSize);

            // Receives one message for each failed batch.
            errorMessages = new List<string>();
            var rejectedDevices = new List<Device>();
            var requeueDevices = new List<Device>();

            int successCount = 0;

            // For example, 250 devices with a batch size of 100 give batches at indexes 0, 100 and
            // 200 holding 100, 100 and 50 devices.
            for (int index = 0; index < devices.Count; index += this.batchSize)
            {
                Device[] batch = new Device[Math.Min(devices.Count - index, this.batchSize)];
                devices.CopyTo(index, batch, 0, batch.Length);

                try
                {
                    // Milliseconds are measured from before the channel is fetched until after the
                    // call returns and the channel is pooled.
                    int duration = Environment.TickCount;

                    var channel = this.channelManager.GetChannel();
                    channel.UpdateDevices(this.agentGuid, batch);
                    // The channel goes back to the pool only after a successful call; a channel
                    // whose call threw is not pooled.
                    this.channelManager.PoolChannel(channel);

                    // Because the steps below are still inside the try, an exception from
                    // serializing or reporting sends this batch through the catch as well, after
                    // it has already been counted here.
                    successCount += batch.Length;

                    duration = Math.Abs(Environment.TickCount - duration);
                    long dataSize;
                    // The size is the byte length of a JSON serialization of the batch, computed
                    // locally after the call.
                    using (var stream = new MemoryStream())
                    {
                        new DataContractJsonSerializer(batch.GetType()).WriteObject(stream, batch);
                        dataSize = stream.Position;
                    }

                    this.instrumentation.Report("Devices sent per batch", batch.Length);
                    this.instrumentation.Report("Size of data transferred", dataSize);
                    this.instrumentation.Report("Duration of sending", duration);
                }
                catch (Exception e)
                {
                    Logger.LogError("[DeviceBatchPoster] (PostDevices) Failed to batch post {0} devices. {1}", batch.Length, e.Message);
                    errorMessages.Add(e.Message);

                    // A 400 (Bad Request) means a device has been rejected by the server.
                    HttpStatusCode? statusCode = null;
                    if (e is ProtocolException)
                    {
                        // A status code is found only when the ProtocolException wraps a
                        // WebException that has an HttpWebResponse. Every other failure leaves it
                        // null, and the batch is requeued.
                        statusCode = (e.InnerException as WebException)?.Response is HttpWebResponse response ? response.StatusCode : default(HttpStatusCode?);
                    }

                    if (statusCode == HttpStatusCode.BadRequest)
                    {
                        rejectedDevices.AddRange(batch);
                    }
                    else
                    {
                        requeueDevices.AddRange(batch);
                    }
                }
            }

            // A dump is written only when some batch was rejected and dumping is turned on. The
            // file name includes the source name and a timestamp tag.
            if (rejectedDevices.Count > 0 && this.DumpRejectedData)
            {
                string tag = Utility.ToTaggedFilename(DateTime.Now);
                Utility.DumpDevices(rejectedDevices, string.Format(CultureInfo.InvariantCulture, "PostingDevicesRejected_{0}_{1}.txt", this.sourceName, tag));
            }

            Logger.Log("[DeviceBatchPoster] (PostDevices) Successfully sent {0} devices to server with {1} devices rejected and {2} devices scheduled to retry later.", successCount, rejectedDevices.Count, requeueDevices.Count);

            // Sent and rejected devices are left out, so the list is empty when no batch failed
            // for a reason other than Bad Request.
            return requeueDevices;
        }
    }
}
