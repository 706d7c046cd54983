// Stand-in for the maker's ElteLix.AssetManagement library (not available): instrumentation that
// keeps each counter's value in memory, where a caller can read it, instead of in Windows
// performance counters.
namespace ElteLix.AssetManagement.Library.Instrumentation
{
    using ElteLix.AssetManagement.Library.Utility;

    public interface IInstrumentation
    {
        void Report(string eventSource, long value, string instanceName = null, object extraTag = null);
    }

    public class InstrumentationHandler : IInstrumentation
    {
        private readonly PerformanceCounterPublisher publisher;

        public InstrumentationHandler(PerformanceCounterPublisher publisher)
        {
            this.publisher = publisher;
        }

        public void Report(string eventSource, long value, string instanceName = null, object extraTag = null)
        {
            this.publisher.Report(eventSource, value, instanceName, extraTag);
        }
    }
}

namespace ElteLix.AssetManagement.Library.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    public abstract class PerformanceCounterPublisher
    {
        private readonly Dictionary<string, long> values = new Dictionary<string, long>();
        private readonly HashSet<string> counterNames;

        protected PerformanceCounterPublisher(string categoryName, string categoryHelp, bool multiInstance)
        {
            this.CategoryName = categoryName;
            this.MultiInstance = multiInstance;
            this.counterNames = new HashSet<string>(this.CreateCounters().Select(counter => counter.CounterName));
        }

        public string CategoryName { get; }

        public bool MultiInstance { get; }

        public abstract void Report(string eventSource, long value, string instanceName, object extraTag = null);

        protected abstract CounterCreationData[] CreateCounters();

        /// <summary>
        /// The counter's current value for an instance (null for a single-instance set).
        /// </summary>
        public long GetCounterValue(string counterName, string instanceName = null)
        {
            lock (this.values)
            {
                return this.values.TryGetValue(Key(counterName, instanceName), out long value) ? value : 0;
            }
        }

        protected void SetCounterValue(string counterName, long value, string instanceName)
        {
            lock (this.values)
            {
                this.values[this.CheckedKey(counterName, instanceName)] = value;
            }
        }

        protected void IncrementCounterBy(string counterName, long value, string instanceName, bool createInstance)
        {
            lock (this.values)
            {
                string key = this.CheckedKey(counterName, instanceName);
                if (this.values.TryGetValue(key, out long current) || createInstance)
                {
                    this.values[key] = current + value;
                }
            }
        }

        private string CheckedKey(string counterName, string instanceName)
        {
            if (!this.counterNames.Contains(counterName))
            {
                throw new InvalidOperationException("Counter '" + counterName + "' is not in the set '" + this.CategoryName + "'.");
            }

            return Key(counterName, this.MultiInstance ? instanceName : null);
        }

        private static string Key(string counterName, string instanceName) => counterName + "\n" + instanceName;
    }
}
