/*
 * Covers the agent's shared utilities: JSON round trips, encrypted files, device dumps, local
 * protection of strings, file and folder helpers, time-tagged file names, enum display names,
 * named shutdown events, safe-handle access, single-instance enforcement and service-name checks.
 * Each test uses names made unique for it or paths under the environment's data folder, so tests
 * in the shared collection do not collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ElteLix.ManagedPrintServices.Client.Agent.Common;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation;
using Xunit;

namespace ElteLix.ManagedPrintServices.Client.Agent.Tests
{
    [Collection("Agent")]
    public class UtilityTests
    {
        private readonly AgentEnvironment environment;

        public UtilityTests(AgentEnvironment environment)
        {
            this.environment = environment;
        }

        [Fact]
        public void FilesRoundTripPlainAndEncrypted()
        {
            var devices = new List<Device> { new Device { IPAddress = "127.0.1.10", MacAddress = "00:11:22:33:44:55", Model = "LaserJet" } };
            Assert.Equal("LaserJet", Utility.FromJson<List<Device>>(Utility.ToJson(devices))[0].Model);

            string encrypted = Path.Combine(this.environment.DataPath, "encrypted.json");
            // Saving with encrypt leaves no readable model name in the file, and loading with
            // fileEncrypted recovers the devices.
            Utility.SaveToFile(devices, encrypted, encrypt: true);
            Assert.DoesNotContain("LaserJet", File.ReadAllText(encrypted));
            Assert.Equal("127.0.1.10", Utility.LoadFromFile<List<Device>>(encrypted, fileEncrypted: true)[0].IPAddress);

            // DumpDevices takes only a file name and writes into the Diagnostics folder under the
            // data path, where the next line reads the file back.
            Utility.DumpDevices(devices, "dump.txt");
            Assert.Equal("00:11:22:33:44:55", Utility.GetDevicesFromFile(Path.Combine(this.environment.DataPath, "Diagnostics", "dump.txt"))[0].MacAddress);

            string protectedText = Utility.LocalProtect("password");
            Assert.NotEqual("password", protectedText);
            Assert.Equal("password", Utility.LocalUnprotect(protectedText));

            // The read-only attribute does not stop TryDeleteFile, which reports success and
            // removes the file.
            File.SetAttributes(encrypted, FileAttributes.ReadOnly);
            Assert.True(Utility.TryDeleteFile(encrypted));
            Assert.False(File.Exists(encrypted));
            string folder = Path.Combine(this.environment.DataPath, "a", "b");
            // Both missing levels, a and b, are created in one call.
            Assert.True(Utility.EnsureFolderCreated(folder));
            Assert.True(Directory.Exists(folder));
        }

        [Fact]
        public void TaggedFileNamesRoundTripAsUtc()
        {
            var time = new DateTime(2020, 1, 31, 13, 45, 0, DateTimeKind.Utc);
            string name = Utility.ToTaggedFilename(time) + ".json";
            // The name holds the UTC time as year-month-day, then T, then hour-minute-second, with
            // hyphens in place of the colons that Windows file names cannot contain.
            Assert.Equal("2020-01-31T13-45-00.json", name);
            // Parsing ignores the extension and gives back the original UTC time.
            Assert.Equal(time, Utility.FromTaggedFilename(name));
            // Text that is not a tagged time gives null rather than an exception.
            Assert.Null(Utility.FromTaggedFilename("not-a-time.json"));
        }

        [Fact]
        public void AgentStatesHaveDisplayNames()
        {
            Assert.Equal("Requires Attention", Utility.GetAttributeValue<DisplayNameAttribute, string>(AgentState.RequiresAttention));
            // An undefined enum value has no attribute, so the lookup gives null.
            Assert.Null(Utility.GetAttributeValue<DisplayNameAttribute, string>((AgentState)99));
        }

        [Fact]
        public void SignalledShutdownEventRunsTheAction()
        {
            // A unique event name keeps this test from seeing signals meant for any other run.
            string name = "AgentTestsShutdown" + Guid.NewGuid().ToString("N");
            using (var ran = new ManualResetEventSlim())
            using (new ShutdownEventHandler(name, () => ran.Set()))
            {
                // Signalling the named event runs the action, and Wait allows up to 5 seconds for
                // that.
                ShutdownEventHandler.SignalShutdown(name);
                Assert.True(ran.Wait(5000));
            }
        }

        [Fact]
        public void SafeHandleIsAccessedOnlyWhileOpen()
        {
            // With ownsHandle false, closing the wrapper never releases the made-up value 42 as a
            // real handle.
            var handle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(new IntPtr(42), false);
            IntPtr seen = IntPtr.Zero;
            Assert.True(Utility.AccessSafeHandle(handle, raw => seen = raw));
            Assert.Equal(new IntPtr(42), seen);

            handle.Close();
            // Once the handle is closed, AccessSafeHandle returns false without calling the
            // action, which would otherwise throw.
            Assert.False(Utility.AccessSafeHandle(handle, raw => throw new InvalidOperationException()));
        }

        [Fact]
        public void SecondInstanceIsNotTheOnlyOne()
        {
            string name = "AgentTestsInstance" + Guid.NewGuid().ToString("N");
            using (var first = new ApplicationInstanceEnforcer(name, name, false))
            {
                Assert.True(first.IsOnlyInstance);
                bool otherIsOnlyInstance = true;
                // The second enforcer uses the same names on another thread, and Join makes its
                // result visible before the assert.
                var second = new Thread(() =>
                {
                    using (var other = new ApplicationInstanceEnforcer(name, name, false))
                    {
                        otherIsOnlyInstance = other.IsOnlyInstance;
                    }
                });
                second.Start();
                second.Join();
                Assert.False(otherIsOnlyInstance);
            }
        }

        [Fact]
        public void ServiceOperationsRefuseAnEmptyServiceName()
        {
            // An empty service name is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => ServiceOperations.GetServiceDescription(""));
        }
    }
}
