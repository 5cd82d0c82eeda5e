using System;
using System.IO;
using DSPcore.lib;
using DSPstub;
using Xunit;
using static DSPcore.lib.kStruct;

namespace DSP.Tests
{
    /// <summary>
    /// The editors' tool commands as the main window runs them, against the stand-in.
    /// </summary>
    public class ToolTests : IDisposable
    {
        private DeviceServer server;
        private StubDevice dev;

        public ToolTests()
        {
            server = Stand.Start((101, 0));
            dev = server.Devices[0];
            Stand.Load(0);
        }

        public void Dispose()
        {
            server.Stop();
        }

        private static tag_module_header Out(int ch)
        {
            return new tag_module_header(0, ch, 0, IOside.Output);
        }

        [Fact]
        public void CopyPasteMovesSettingsButNotTheName()
        {
            DSPdata.arrDevice[0].OutputData[0].Gain = -450;
            DSPdata.arrDevice[0].OutputData[0].EQ[2].gain = 300;
            ManageDSP.CopyChannel(Out(0));
            ManageDSP.PasteChannel(Out(5));
            Stand.Wait(() => dev.Scene.OutputData[5].Gain == -450);
            Assert.Equal(300, dev.Scene.OutputData[5].EQ[2].gain);
            Assert.Equal("OUT 6", trimChartoString(dev.Scene.OutputData[5].name));
        }

        [Fact]
        public void ResetRestoresTheDefaults()
        {
            DSPdata.arrDevice[0].InputData[1].gain = 600;
            ManageDSP.GAIN_SEND(new tag_module_header(0, 1, 0, IOside.Input));
            Stand.Wait(() => dev.Scene.InputData[1].gain == 600);
            ManageDSP.ResetChannel(new tag_module_header(0, 1, 0, IOside.Input));
            Stand.Wait(() => dev.Scene.InputData[1].gain == 0);
        }

        [Fact]
        public void ChannelAndEqFilesRoundTrip()
        {
            string ch = Path.GetTempFileName();
            string eq = Path.GetTempFileName();
            DSPdata.arrDevice[0].OutputData[3].delay.time = 800;
            DSPdata.arrDevice[0].OutputData[3].EQ[0].freq = 63;
            ManageDSP.SaveChannelFile(Out(3), ch);
            ManageDSP.SaveEQFile(Out(0), eq);
            DSPdata.arrDevice[0].OutputData[3].EQ[0].freq = 5000;

            ManageDSP.LoadChannelFile(Out(7), ch);
            ManageDSP.LoadEQFile(Out(0), eq);
            File.Delete(ch);
            File.Delete(eq);
            Stand.Wait(() => dev.Scene.OutputData[7].delay.time == 800);
            Stand.Wait(() => dev.Scene.OutputData[3].EQ[0].freq == 63);
        }

        [Fact]
        public void CrossoverPasteTakesOnlyTheCopiedSide()
        {
            DSPdata.arrDevice[0].OutputData[0].xover.HPFfreq = 80;
            DSPdata.arrDevice[0].OutputData[0].xover.LPFfreq = 2000;
            ManageDSP.CopyXover(Out(0), MODULE_TYPE.HPF);
            ManageDSP.PasteXover(Out(1));
            Stand.Wait(() => dev.Scene.OutputData[1].xover.HPFfreq == 80);
            Assert.Equal(20000, dev.Scene.OutputData[1].xover.LPFfreq);
        }
    }
}
