using System;
using System.Linq;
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
            DeviceServer server = new DeviceServer(0, models);
            server.Start();
            kStruct.pgmConfig.SearchIP = "127.0.0.1";
            kStruct.pgmConfig.DevicePort = server.Port;
            Search(models.Length);
            return server;
        }

        /// <summary>
        /// The program starts afresh and searches: empty tables, then count devices found, each
        /// with the scene the search loads.
        /// </summary>
        public static void Search(int count)
        {
            ConnDSP.Stop();
            DSPdata.Clear();
            ManageGroup.Clear();
            ConnDSP.Search();
            Wait(() => DSPdata.DeviceCount == count && DSPdata.arrDevice.Take(count).All(d => d.SceneLoaded > 0));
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
    /// A test against the device stand-in playing models, found by a search.
    /// </summary>
    public abstract class StandTest : IDisposable
    {
        protected DeviceServer server;
        protected StubDevice dev;

        protected StandTest(params (ushort, byte)[] models)
        {
            server = Stand.Start(models);
            dev = server.Devices[0];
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
