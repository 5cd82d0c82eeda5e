using System;
using System.Threading;
using DSPcore.lib;
using DSPstub;
using Xunit;
using static DSPcore.lib.kStruct;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DSP.Tests
{
    /// <summary>
    /// Empty core tables, and the device stand-in on a free loopback port with the program's
    /// search pointed at it.
    /// </summary>
    public static class Stand
    {
        public static DeviceServer Start(params (ushort, byte)[] models)
        {
            ConnDSP.Stop();
            DSPdata.Clear();
            ManageGroup.Clear();
            DeviceServer server = new DeviceServer(0, models);
            server.Start();
            kStruct.pgmConfig.SearchIP = "127.0.0.1";
            kStruct.pgmConfig.DevicePort = server.Port;
            ConnDSP.Search();
            Wait(() => DSPdata.DeviceCount == models.Length);
            return server;
        }

        /// <summary>
        /// Waits up to 3 s for a condition; fails the test when it stays false.
        /// </summary>
        public static void Wait(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(3);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Loads a device's scene and waits for it.
        /// </summary>
        public static void Load(int id)
        {
            byte scene = DSPdata.arrDevice[id].SceneLoaded;
            ConnDSP.LoadScene(id);
            Wait(() => DSPdata.arrDevice[id].SceneLoaded != scene);
        }
    }

    /// <summary>
    /// A test against the device stand-in playing models, with device 0's scene loaded.
    /// </summary>
    public abstract class StandTest : IDisposable
    {
        protected DeviceServer server;
        protected StubDevice dev;

        protected StandTest(params (ushort, byte)[] models)
        {
            server = Stand.Start(models);
            dev = server.Devices[0];
            Stand.Load(0);
        }

        public void Dispose()
        {
            server.Stop();
        }

        protected static tag_module_header In(int ch)
        {
            return new tag_module_header(0, ch, 0, IOside.Input);
        }

        protected static tag_module_header Out(int ch)
        {
            return new tag_module_header(0, ch, 0, IOside.Output);
        }
    }
}
