// Stand-in program for what is not this program: the DSP devices and the network-audio (Dnet)
// devices, played on this machine's loopback.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DSPstub
{
    public static class Program
    {
        /// <summary>
        /// DSPstub [--port N] --device MODEL[:SUBMODEL] ... [--dnet COUNT] [--dnet-port P]
        /// Plays each device on 127.0.0.1:N (default 50100) and COUNT Dnet devices on
        /// 127.0.0.1:P (default 50200) until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = 50100;
            int dnetPort = 50200;
            int dnetCount = 0;
            List<(ushort, byte)> devices = new List<(ushort, byte)>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--device")
                {
                    string[] m = args[i + 1].Split(':');
                    devices.Add((ushort.Parse(m[0]), m.Length > 1 ? byte.Parse(m[1]) : (byte)0));
                }
                else if (args[i] == "--dnet")
                {
                    dnetCount = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--dnet-port")
                {
                    dnetPort = int.Parse(args[i + 1]);
                }
            }
            DeviceServer server = new DeviceServer(port, devices);
            server.Start();
            Console.WriteLine("DSP devices on 127.0.0.1:" + server.Port + ": " + devices.Count);
            if (dnetCount > 0)
            {
                DnetServer dnet = new DnetServer(dnetPort, dnetCount);
                dnet.Start();
                Console.WriteLine("Dnet devices on 127.0.0.1:" + dnet.Port + ": " + dnetCount);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
