/*
 * Sends each family of DSP commands through ManageDSP and ConnDSP to one played device of model
 * 102. Each test then checks the value in that device's scene and, where it matters, the host
 * tables in DSPdata. Most sends go through Answered, so an assertion runs only after the device's
 * answer has moved the response counter. Toggle commands are sent twice, because each call flips a
 * state rather than setting it. One test replaces the server to get another model, and the
 * firmware test waits on device modes instead of the counter.
 */
using System;
using System.IO;
using DSPcore.lib;
using Xunit;
using static DSPcore.lib.kStruct;

namespace DSP.Tests
{
    /// <summary>
    /// One test per command family: the stand-in's scene takes the value and the answer raises
    /// the counters the editors poll.
    /// </summary>
    public class CommandTests : StandTest
    {
        /// <summary>
        /// One device, model 102 with submodel 0; every test addresses it as index 0 in the DSPdata
        /// tables.
        /// </summary>
        public CommandTests() : base((102, 0))
        {
        }

        /// <summary>
        /// Runs a command and waits for its answer.
        /// </summary>
        private static void Answered(Action send)
        {
            // The counter is read before the send. If it were read after, a quick answer could
            // already have moved it, and the wait would then hold until some later answer.
            int res = DSPdata.DeviceAr[0].Response.RESupdate;
            send();
            Stand.Wait(() => DSPdata.DeviceAr[0].Response.RESupdate != res);
        }

        [Fact]
        public void PhaseAndSystemMuteToggle()
        {
            // INPUT_PHASE flips the polarity, so this call reverts input 1 and the second call
            // restores normal. SYS_MUTE toggles the same way.
            Answered(() => ManageDSP.INPUT_PHASE(In(1)));
            Assert.Equal((byte)kPHASE.DSP_PHASE_REVERT, dev.Scene.InputData[1].pol);
            Answered(() => ManageDSP.SYS_MUTE(0));
            Assert.Equal(kMUTE.DSP_MUTE, dev.Scene.System.sys_mute);
            // System mute is checked on both sides: in the device's scene and in the host's status
            // copy.
            Assert.Equal(kMUTE.DSP_MUTE, DSPdata.arrDevice[0].DSPstatus.sys_mute);
            Answered(() => ManageDSP.INPUT_PHASE(In(1)));
            Assert.Equal((byte)kPHASE.DSP_PHASE_NORMAL, dev.Scene.InputData[1].pol);
            Answered(() => ManageDSP.SYS_MUTE(0));
            Assert.Equal(kMUTE.DSP_UNMUTE, dev.Scene.System.sys_mute);
        }

        [Fact]
        public void EqCrossoverAndDelayReachTheDevice()
        {
            // The value is set only in the host table, and SEND_EQ carries it for band 3 of input
            // 0, with EQ_GAIN naming the field.
            DSPdata.arrDevice[0].InputData[0].EQ[3].gain = 450;
            Answered(() => ManageDSP.SEND_EQ(In(0), 3, EQ_CMD.EQ_GAIN));
            Assert.Equal(450, dev.Scene.InputData[0].EQ[3].gain);
            // REScmd holds the command of the last answer, and here it must convert to the input
            // EQ module type.
            Assert.Equal(MODULE_TYPE.INPUT_EQ, ModuleTypeConverter(DSPdata.DeviceAr[0].REScmd));

            // The view writes 8000 into the stored crossover of output 1, and OUTPUT_XOVER sends
            // it as the low-pass frequency.
            XoverView xov = new XoverView(Out(1), 9);
            xov.LPFfreq = 8000;
            Answered(() => ManageDSP.OUTPUT_XOVER(Out(1), EQ_CMD.LPFFREQ));
            Assert.Equal(8000, dev.Scene.OutputData[1].xover.LPFfreq);

            DSPdata.arrDevice[0].OutputData[2].delay.time = 1250;
            Answered(() => ManageDSP.DELAY_SEND(Out(2)));
            Assert.Equal(1250, dev.Scene.OutputData[2].delay.time);
        }

        [Fact]
        public void LimitersDynamicsAndPitchShiftReachTheDevice()
        {
            // The enable parameter toggles the RMS limiter's bypass: it is 0 after the first send
            // and 1 after the second.
            Answered(() => ManageDSP.OUTPUT_LIMIT(Out(0), Limiter_Param_Type.enable));
            Assert.Equal(0, dev.Scene.OutputData[0].rms_limit.bypass);
            Answered(() => ManageDSP.OUTPUT_LIMIT(Out(0), Limiter_Param_Type.enable));
            Assert.Equal(1, dev.Scene.OutputData[0].rms_limit.bypass);

            Limiter_EXP_DATA peak = new Limiter_EXP_DATA(Out(3), LimiterType.Peak);
            // Setting Threshold on the peak-limiter view sends at once, so the assignment itself
            // is the command that Answered waits on.
            Answered(() => peak.Threshold = -12);
            Assert.Equal(-12, dev.Scene.Output_Dynamic_Peak[3].threshold);

            DSPdata.arrDevice[0].AFS[1].val = 250;
            // The bypass command carries the whole pitch-shift entry, so the 250 set beforehand
            // arrives together with bypass 0.
            Answered(() => ManageDSP.PITCH_SHIFT(In(1), DataStruct.Pitch_ShiftCmd.PITCHSHIFT_BYPASS));
            Assert.Equal(250, dev.Scene.AFS[1].val);
            Assert.Equal(0, dev.Scene.AFS[1].bypass);
        }

        [Fact]
        public void PairLinkCopiesTheChosenChannel()
        {
            // Output 1 holds -900 before linking. Afterward output 0 holds -900 as well, so the
            // link copies the chosen channel onto its partner.
            DSPdata.arrDevice[0].OutputData[1].Gain = -900;
            Answered(() => ManageDSP.OUTPUT_LINK_PARAM(Out(0), 2, true));
            // The Link flags may land after the first answer, so the test waits for both instead
            // of asserting at once.
            Stand.Wait(() => dev.Scene.OutputData[0].Link == 1 && dev.Scene.OutputData[1].Link == 1);
            Assert.Equal(-900, dev.Scene.OutputData[0].Gain);
            Assert.Equal(new[] { 1 }, ManageDSP.GetChannelLink(Out(0)));

            // Sending 0 for output 1 undoes the pair, and the wait expects both flags back at 0.
            Answered(() => ManageDSP.OUTPUT_LINK_PARAM(Out(1), 0, true));
            Stand.Wait(() => dev.Scene.OutputData[0].Link == 0 && dev.Scene.OutputData[1].Link == 0);
        }

        [Fact]
        public void MatrixPortAndSourceRoutingReachTheDevice()
        {
            // Flipping input 1 on output 3's matrix sets bit 3 of input 1's SendTO on the device,
            // and a fresh Matrix_DATA reads it back.
            Answered(() => new Matrix_DATA(Out(3)).FlipMTX(1));
            Assert.True(TConvert.GetUBit(dev.Scene.InputData[1].SendTO, 3));
            Assert.True(new Matrix_DATA(Out(3)).SendTO[1]);

            // The mask with bits 0 and 2 set arrives whole and is stored unchanged as output 0's
            // SendTO.
            Answered(() => ManageDSP.OUTPUT_SEND_PORT(Out(0), 0b101, 0, 2, true));
            Assert.Equal((UInt64)0b101, dev.Scene.OutputData[0].SendTO);

            Answered(() => new Device_Source_DATA(Out(2)).SourceSEL = 4);
            Assert.Equal(4, dev.Scene.OutputData[2].input_select);
        }

        [Fact]
        public void ChannelAndDeviceNamesReachTheDevice()
        {
            // The name counter is read before the rename and must differ afterward, which shows
            // the name answer was counted.
            int names = DSPdata.DeviceAr[0].Response.DevResNameCount;
            Answered(() => ManageDSP.OUTPUT_STRIP(Out(1), "SUB L"));
            Assert.Equal("SUB L", kStruct.trimChartoString(dev.Scene.OutputData[1].name));
            Assert.Equal("SUB L", DSPdata.arrDetail[0].Output_name[1].Name_String);
            Assert.NotEqual(names, DSPdata.DeviceAr[0].Response.DevResNameCount);

            // The device name is sent under header index 0 and kept in the scene's Identity.
            Answered(() => ManageDSP.SET_DEVICE_NAME(new tag_module_header(0), "Stage Rack"));
            Assert.Equal("Stage Rack", dev.Scene.Identity.Name);
        }

        [Fact]
        public void FirCoefficientsAndBypassGoBothWays()
        {
            // This call is made without Answered, and the test expects the coefficients in
            // arrFIRdata as soon as it returns, the first one being 1.
            ConnDSP.GET_FIR_DATA(0, IOside.Output, 1, true);
            Assert.Equal(1f, DSPdata.arrFIRdata[0].OutputFIRdata[1].fir_coefs[0]);

            // The two coefficients replace the host table and reach the device's FIR store for
            // output 1 unchanged.
            DSPdata.arrFIRdata[0].OutputFIRdata[1].fir_coefs = new float[] { 0.5f, 0.25f };
            Answered(() => ManageDSP.OUTPUT_FIR_SEND(Out(1)));
            Assert.Equal(new float[] { 0.5f, 0.25f }, dev.FIR[1]);

            // FIR_SEND flips the FIR bypass on each call even though BYPASS_NONE is passed both
            // times: it reads 0 after the first call and 1 after the second.
            Answered(() => ManageDSP.FIR_SEND(Out(1), kBYPASS.BYPASS_NONE));
            Assert.Equal(0, dev.Scene.OutputData[1].FirBypass);
            Answered(() => ManageDSP.FIR_SEND(Out(1), kBYPASS.BYPASS_NONE));
            Assert.Equal(1, dev.Scene.OutputData[1].FirBypass);
        }

        [Fact]
        public void AmplifierWithoutInputStripsKeepsItsModeInInputZero()
        {
            // Model 113 is needed here, so the shared server is stopped and replaced, and the new
            // one is kept in server.
            server.Stop();
            server = Stand.Start((113, 0));
            tag_module_header amp = new tag_module_header(0);
            // The mode is written into input 0 of InputStore before AMP_MODE, because the device
            // keeps it in input 0's input_select.
            ManageDSP.InputStore(amp)[0].input_select = (byte)InputMode.Parallel;
            Answered(() => ManageDSP.AMP_MODE(amp, InputMode.Parallel));
            Assert.Equal((byte)InputMode.Parallel, server.Devices[0].Scene.InputData[0].input_select);
            ManageDSP.InputStore(amp)[0].input_select = (byte)InputMode.Bridge;
            Answered(() => ManageDSP.AMP_MODE(amp, InputMode.Bridge));
            // Reloading device 0 into the host shows the Bridge mode comes back in input 0.
            Stand.Load(0);
            Assert.Equal((byte)InputMode.Bridge, DSPdata.arrDevice[0].InputData[0].input_select);
        }

        [Fact]
        public void WholeDataReachesTheDevice()
        {
            // Two values in different blocks change only in the host, and a single
            // SendCurrentDataToDevice delivers both.
            DSPdata.arrDevice[0].OutputData[3].peak_limit.threshold = -6;
            DSPdata.arrDevice[0].InputData[1].gain = 300;
            Answered(() => ManageDSP.SendCurrentDataToDevice(new tag_module_header(0)));
            Assert.Equal(-6, dev.Scene.OutputData[3].peak_limit.threshold);
            Assert.Equal(300, dev.Scene.InputData[1].gain);
        }

        [Fact]
        public void FirmwareRunsTheDeviceThroughItsUpdateStates()
        {
            // A 10000-byte temp file is sent as firmware and deleted once SendFirmware returns.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[10000]);
            ConnDSP.SendFirmware(0, path);
            File.Delete(path);
            // Right after the send the version still reads 1.0.0. The device then passes
            // ENDREBOOT, then ONLINE, and then reports 1.1.0.
            Assert.Equal("1.0.0", DSPdata.DeviceAr[0].strFirmwareVersion);
            Stand.Wait(() => DSPdata.arrDevice[0].dev_Mode == DEV_MODE.ENDREBOOT);
            Stand.Wait(() => DSPdata.arrDevice[0].dev_Mode == DEV_MODE.ONLINE);
            Stand.Wait(() => DSPdata.DeviceAr[0].strFirmwareVersion == "1.1.0");
        }
    }
}
