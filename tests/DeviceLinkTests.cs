/*
 * Runs the core against two played devices, models 101 and 102, on loopback. The tests cover
 * discovery, scene loading, single sends, links, groups, going offline and preset recall. Tests
 * that need other devices stop server and start a new set in its place. After sending, some steps
 * wait on the response counter and others wait directly on the played scene or on host state,
 * since not every change moves a counter.
 */
using System;
using System.IO;
using DSPcore.lib;
using Xunit;
using static DSPcore.lib.kStruct;

namespace DSP.Tests
{
    /// <summary>
    /// The core against the device stand-in on loopback.
    /// </summary>
    public class DeviceLinkTests : StandTest
    {
        public DeviceLinkTests() : base((101, 0), (102, 0))
        {
        }

        [Fact]
        public void SearchFindsBothDevicesWithTheirModels()
        {
            // The host indexes follow the order in which the models were given: 101 at 0 and 102
            // at 1.
            Assert.Equal(101, DSPdata.arrDevice[0].ModelData.ID);
            Assert.Equal(102, DSPdata.arrDevice[1].ModelData.ID);
            Assert.Equal("127.0.0.1", DSPdata.arrDevice[1].devIPstring);
            Assert.Equal(DEV_MODE.ONLINE, DSPdata.arrDevice[1].dev_Mode);
        }

        [Fact]
        public void SearchLoadsTheScenesIntoTheTables()
        {
            // Scenes load during the search, including names and the four-output table of model
            // 102. Preset names carry a two-digit number before the name.
            Assert.Equal("OUT 3", DSPdata.arrDetail[1].Output_name[2].Name_String);
            Assert.Equal(4, DSPdata.arrDevice[1].OutputData.Length);
            Assert.Equal("01Preset 1", DSPdata.arrDetail[1].Preset_name[0].Name_String);
        }

        [Fact]
        public void GainSendChangesTheDeviceAndRaisesTheResponse()
        {
            // The counter is read before GAIN_SEND so the answer cannot be missed, and RESch then
            // names the channel it was for.
            int res = DSPdata.DeviceAr[0].Response.RESupdate;
            // Device 0, channel 2, group 0, output side.
            tag_module_header hdr = new tag_module_header(0, 2, 0, IOside.Output);
            DSPdata.arrDevice[0].OutputData[2].Gain = -1200;
            ManageDSP.GAIN_SEND(hdr);
            Stand.Wait(() => DSPdata.DeviceAr[0].Response.RESupdate != res);
            Assert.Equal(-1200, dev.Scene.OutputData[2].Gain);
            Assert.Equal(MODULE_TYPE.GAIN, ModuleTypeConverter(DSPdata.DeviceAr[0].REScmd));
            Assert.Equal(2, DSPdata.DeviceAr[0].Response.RESch);
        }

        [Fact]
        public void StripMuteTogglesTheChannelAndItsLinkedChannels()
        {
            // Outputs 0 and 1 are linked only in the host table. Muting the strip of output 0 then
            // reaches both, while output 2 stays unmuted.
            DSPdata.arrDevice[0].OutputData[0].Link = 1;
            DSPdata.arrDevice[0].OutputData[1].Link = 1;
            HA_DATA strip = new HA_DATA(Out(0));
            strip.Mute = kMUTE.DSP_MUTE;
            Stand.Wait(() => dev.Scene.OutputData[1].Mute == (byte)kMUTE.DSP_MUTE);
            Assert.Equal((byte)kMUTE.DSP_MUTE, dev.Scene.OutputData[0].Mute);
            Assert.Equal((byte)kMUTE.DSP_UNMUTE, dev.Scene.OutputData[2].Mute);
            Assert.Equal("un_mute", strip.MuteStyle);
        }

        [Fact]
        public void UnlinkedPortNoLongerFollowsItsFormerPartner()
        {
            // Analog input ports 0 and 1 are linked, then port 0 unlinks. After the refresh,
            // muting port 1 must leave port 0 unmuted.
            Port_DATA port1 = new Port_DATA(new tag_module_header(0, 0, 0, IOside.INPUT_ANALOG));
            Port_DATA port2 = new Port_DATA(new tag_module_header(0, 1, 0, IOside.INPUT_ANALOG));
            port1.Link = 1;
            port2.Link = 1;
            port2.UpdateLink();
            port1.Link = 0;
            // The port view's refresh of every block on the side after a link change.
            port2.UpdateLink();
            port2.Mute = kMUTE.DSP_MUTE;
            Stand.Load(0);
            Assert.Equal((byte)kMUTE.DSP_MUTE, dev.Scene.PortInputAnalog[1].Mute);
            Assert.Equal((byte)kMUTE.DSP_UNMUTE, dev.Scene.PortInputAnalog[0].Mute);
        }

        [Fact]
        public void GroupCommandReachesEveryMember()
        {
            server.Stop();
            // Two devices of model 102 and one of model 101. The group is made for model 102, and
            // only the first two join it.
            server = Stand.Start((102, 0), (102, 0), (101, 0));
            int g = ManageGroup.AddNewGroup("Pair", "", "", 102);
            ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[0].devMACstring, g, Transfer_TYPE.SYSTEM_BUFFER);
            ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[1].devMACstring, g, Transfer_TYPE.SYSTEM_BUFFER);
            ManageGroup.arrGroupDevice[g].OutputData[3].xover.HPFfreq = 120;
            // The header carries the group number, so the crossover goes to every member, while
            // the third device, outside the group, still reads 20.
            ManageDSP.OUTPUT_XOVER(new tag_module_header(0, 3, g, IOside.Output), EQ_CMD.XOVER_HPF_FREQ);
            Stand.Wait(() => server.Devices[1].Scene.OutputData[3].xover.HPFfreq == 120);
            Assert.Equal(120, server.Devices[0].Scene.OutputData[3].xover.HPFfreq);
            Assert.Equal(g, server.Devices[1].Scene.Identity.GroupID);
            Assert.Equal(20, server.Devices[2].Scene.OutputData[3].xover.HPFfreq);
        }

        [Fact]
        public void DeviceInAGroupOfThisProgramIsOfferedToJoinIt()
        {
            int g = ManageGroup.AddNewGroup("Hall", "", "", 101);
            // Device 0 reports the group made here and device 1 reports 9. After the search only
            // device 0 is offered the group, and it stays unjoined until editDeviceGroupSelect.
            server.Devices[0].Scene.Identity.GroupID = g;
            server.Devices[1].Scene.Identity.GroupID = 9;
            ConnDSP.Search();
            Stand.Wait(() => DSPdata.DeviceAr[0].GroupCheck == g);
            Assert.Equal(0, DSPdata.arrDevice[0].Parameter.GroupID);
            Assert.Equal(0, DSPdata.DeviceAr[1].GroupCheck);

            ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[0].devMACstring, g, Transfer_TYPE.SYSTEM_BUFFER);
            Assert.Equal(g, DSPdata.arrDevice[0].Parameter.GroupID);
        }

        [Fact]
        public void GroupFileLoadedAfterASearchLeavesItsMemberJoined()
        {
            int g = ManageGroup.AddNewGroup("Hall", "", "", 101);
            ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[0].devMACstring, g, Transfer_TYPE.SYSTEM_BUFFER);
            Stand.Wait(() => dev.Scene.Identity.GroupID == g);
            // The file is saved while device 0 is a member. A fresh search followed by loading the
            // file must leave it joined, with GroupCheck set again.
            string path = Path.GetTempFileName();
            ManageGroup.SaveGroupFile(path);

            Stand.Search(2);
            ManageGroup.LoadGroupFile(path);
            File.Delete(path);
            Assert.Equal(g, DSPdata.arrDevice[0].Parameter.GroupID);
            Stand.Wait(() => DSPdata.DeviceAr[0].GroupCheck == g);
        }

        [Fact]
        public void StoppedDeviceGoesOffline()
        {
            // The offline timeout is shortened to 500 ms to keep the wait short, and set back to 3
            // seconds afterward because it is shared static state.
            ConnDSP.OfflineTime = TimeSpan.FromMilliseconds(500);
            server.Stop();
            Stand.Wait(() => DSPdata.arrDevice[0].dev_Mode == DEV_MODE.OFFLINE);
            ConnDSP.OfflineTime = TimeSpan.FromSeconds(3);
        }

        [Fact]
        public void IdentifyAndGpoReachTheDevice()
        {
            // Device index 0 turns identify on, and 255 turns it off.
            ConnDSP.DeviceIdentity = 0;
            Stand.Wait(() => dev.Scene.System.Identify == 1);
            ConnDSP.DeviceIdentity = 255;
            Stand.Wait(() => dev.Scene.System.Identify == 0);

            DSPdata.arrDevice[0].GPO[1] = 255;
            ManageDSP.SYS_SEND_GPO(0);
            Stand.Wait(() => dev.Scene.GPO[1] == 255);
        }

        [Fact]
        public void PresetRecallReloadsTheScene()
        {
            // Preset 3 is saved as Show before the gain changes to -300. Recall brings gain 0
            // back, and a change in SceneLoaded marks the reload.
            ManageDSP.PRESET_SAVE(0, 3, "Show");
            DSPdata.arrDevice[0].OutputData[0].Gain = -300;
            ManageDSP.GAIN_SEND(new tag_module_header(0, 0, 0, IOside.Output));
            Stand.Wait(() => dev.Scene.OutputData[0].Gain == -300);

            byte scene = DSPdata.arrDevice[0].SceneLoaded;
            ManageDSP.PRESET_RECALL(0, 3);
            Stand.Wait(() => DSPdata.arrDevice[0].SceneLoaded != scene);
            Assert.Equal(0, DSPdata.arrDevice[0].OutputData[0].Gain);
            Assert.Equal("03Show", DSPdata.arrDetail[0].Preset_name[0].Name_String);
        }
    }
}
