using System.IO;
using DSPcore.lib;
using Xunit;
using static DSPcore.lib.kStruct;

namespace DSP.Tests
{
    /// <summary>
    /// The editors' tool commands as the main window runs them, against the stand-in.
    /// </summary>
    public class ToolTests : StandTest
    {
        /// <summary>
        /// One device of model 101; StandTest's constructor runs the search and waits for its
        /// scene.
        /// </summary>
        public ToolTests() : base((101, 0))
        {
        }

        [Fact]
        public void EqCopyPasteReachesTheChannelAndItsLink()
        {
            DSPdata.arrDevice[0].OutputData[0].EQ[2].gain = 300;
            // Outputs 4 and 5 share Link value 2, so pasting onto 4 is expected to reach 5 as
            // well.
            DSPdata.arrDevice[0].OutputData[4].Link = 2;
            DSPdata.arrDevice[0].OutputData[5].Link = 2;
            ManageDSP.CopyPart(Out(0), MODULE_TYPE.MOD_EQ);
            // A MOD_GEQ paste after an EQ copy precedes the real EQ paste; afterwards output 4
            // must hold the EQ gain yet keep its channel gain at 0.
            ManageDSP.PastePart(Out(4), MODULE_TYPE.MOD_GEQ);
            ManageDSP.PastePart(Out(4), MODULE_TYPE.MOD_EQ);
            Stand.Wait(() => dev.Scene.OutputData[5].EQ[2].gain == 300);
            Assert.Equal(300, dev.Scene.OutputData[4].EQ[2].gain);
            Assert.Equal(0, dev.Scene.OutputData[4].Gain);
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
            // Changed after saving, so the file still holds 63 and the device's output 3 is
            // expected to end at 63.
            DSPdata.arrDevice[0].OutputData[3].EQ[0].freq = 5000;

            // A channel file saved from output 3 is loaded onto output 7, carrying the 800 delay
            // across.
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
            ManageDSP.CopyPart(Out(0), MODULE_TYPE.HPF);
            // Copying HPF marks the HPF side in the copy buffer; the paste sets only HPF, so
            // output 1's LPF stays 20000 rather than 2000.
            Assert.True(ManageDSP.tmp_DSP_Param.HPF_enable);
            ManageDSP.PastePart(Out(1), MODULE_TYPE.HPF);
            Stand.Wait(() => dev.Scene.OutputData[1].xover.HPFfreq == 80);
            Assert.Equal(20000, dev.Scene.OutputData[1].xover.LPFfreq);
        }

        [Fact]
        public void FirFileRoundTrip()
        {
            string path = Path.GetTempFileName();
            // The blank line is skipped on load, giving two taps, and saving writes only those two
            // values back.
            File.WriteAllLines(path, new[] { "0.5", "", "-0.25" });
            ManageDSP.LoadFIRFile(Out(2), path);
            Stand.Wait(() => dev.FIR[2].Length == 2);
            Assert.Equal(-0.25f, dev.FIR[2][1]);
            ManageDSP.SaveFIRFile(Out(2), path);
            Assert.Equal(new[] { "0.5", "-0.25" }, File.ReadAllLines(path));
            File.Delete(path);
        }
    }
}
