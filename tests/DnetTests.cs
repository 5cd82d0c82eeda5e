using System;
using System.Collections.Generic;
using DSPcore.lib;
using DSPstub;
using Xunit;
using static DSPcore.lib.kStruct;

namespace DSP.Tests
{
    /// <summary>
    /// The Dnet service against the Dnet stand-in on loopback, with the calls the map makes.
    /// </summary>
    public class DnetTests : IDisposable
    {
        private DnetServer server;

        public DnetTests()
        {
            // Resetting before the server starts means the static Dnet tables begin every test
            // empty instead of holding the previous test's devices.
            Dnet.Stop();
            Dnet.Clear();
            // Port 0 lets the server pick a free port, which is read back from server.Port; 3 is
            // the device count the constructor waits for.
            server = new DnetServer(0, 3);
            server.Start();
            pgmConfig.SearchIP = "127.0.0.1";
            pgmConfig.DnetPort = server.Port;
            Dnet.Search();
            Stand.Wait(() => Dnet.DnetDevices.Length == 3);
        }

        public void Dispose()
        {
            Dnet.Stop();
            server.Stop();
        }

        [Fact]
        public void DevicesAndChannelsAppearWithMovingLevels()
        {
            Dnet.tag_DnetDevice dev = Dnet.DnetDevices[Dnet.SearchDeviceName("DNET-02")];
            Assert.Equal("DNET-02", dev.ConstName);
            Assert.Equal(8, dev.txChanNum);
            Assert.Equal(8, dev.rxChanNum);
            // Display names are 1-based over 0-based arrays: index 7 is "RX 8", and "TX 6" is
            // found at index 5.
            Assert.Equal("RX 8", dev.rxChanData[7].DisplayName);
            Assert.Equal(5, Dnet.SearchTXchName(Dnet.SearchDeviceName("DNET-02"), "TX 6"));
            Assert.Equal("02:00:00:00:01:02", dev.MacString);
            // Levels keep changing, so the test waits for any value other than the snapshot rather
            // than a fixed number.
            byte level = dev.txChanData[0].Level;
            Stand.Wait(() => dev.txChanData[0].Level != level);
            Assert.InRange(dev.WaitingCount, 0, 10);
        }

        [Fact]
        public void DroppedSubscriptionShowsOnTheReceivingChannelUntilUndone()
        {
            List<(DeviceStatus, int)> events = new List<(DeviceStatus, int)>();
            // The list is locked because events may be raised off the test thread while Stand.Wait
            // reads it.
            Dnet.NotifyDnetData log = (sta, id) => { lock (events) { events.Add((sta, id)); } };
            Dnet.evnDnetData += log;
            Dnet.DnetDevices[1].CheckList.CreateUI = true;

            // A drag from TX channel 2 of device 0 dropped on RX channel 3 of device 1.
            Assert.True(Dnet.dnet_Set_Subscription(new tag_module_header(0, 2, 0, IOside.TX), new tag_module_header(1, 3, 0, IOside.RX)));
            Dnet.tag_RXchannel rx = Dnet.DnetDevices[1].rxChanData[3];
            // Source channel index 2 shows on the receiver as its display name "TX 3".
            Stand.Wait(() => rx.ReciveFromCH == "TX 3");
            Assert.Equal(Dnet.DnetDevices[0].DeviceNameDisplay, rx.ReciveDevice);
            // Device 1, the receiving side, is expected to report ReSetSubscribe.
            Stand.Wait(() => { lock (events) { return events.Contains((DeviceStatus.ReSetSubscribe, 1)); } });
            Dnet.evnDnetData -= log;
            Stand.Wait(() => rx.Level > 0);

            // The same drag started on the receiving side, then undone.
            Assert.True(Dnet.dnet_Set_Subscription(new tag_module_header(2, 0, 0, IOside.RX), new tag_module_header(1, 7, 0, IOside.TX)));
            // Here the RX header comes first, so either order is accepted; TX index 7 of device 1
            // appears as "TX 8".
            Stand.Wait(() => Dnet.DnetDevices[2].rxChanData[0].ReciveFromCH == "TX 8");
            Dnet.dnet_Set_UNsubscription(new tag_module_header(2, 0));
            // Unsubscribing must clear both the service's table and the server's own subscription
            // record.
            Stand.Wait(() => Dnet.DnetDevices[2].rxChanData[0].ReciveDevice == "");
            Assert.Equal("", server.Devices[2].Subscriptions[0].Device);
        }

        [Fact]
        public void SubscriptionNeedsATransmitAndAReceiveChannelOfTwoDevices()
        {
            // Two TX sides, two RX sides, and both sides on device 1 must each return false.
            Assert.False(Dnet.dnet_Set_Subscription(new tag_module_header(0, 0, 0, IOside.TX), new tag_module_header(1, 0, 0, IOside.TX)));
            Assert.False(Dnet.dnet_Set_Subscription(new tag_module_header(0, 0, 0, IOside.RX), new tag_module_header(1, 0, 0, IOside.RX)));
            Assert.False(Dnet.dnet_Set_Subscription(new tag_module_header(1, 0, 0, IOside.TX), new tag_module_header(1, 1, 0, IOside.RX)));
        }

        [Fact]
        public void RenamesStick()
        {
            Dnet.tag_DnetDevice dev = Dnet.DnetDevices[0];
            // The name command is prefixed with the last two MAC bytes in hex and '!': for bytes
            // 0x01 and 0x02, BitConverter gives "01-02", so the argument becomes "0102!Stage
            // Left".
            string mac5 = BitConverter.ToString(new byte[] { dev.devInfo.MAC[4], dev.devInfo.MAC[5] }).Replace("-", "");
            Dnet.dnet_set_device_name(0, mac5 + '!' + "Stage Left");
            // Channel arguments are 1-based: TX 2 lands in txChanData[1], and RX 4, addressed by
            // IP string, lands in rxChanData[3].
            Dnet.dnet_set_tx_channel_name(0, 2, "1!Kick");
            Dnet.dnet_set_rx_channel_name(Dnet.DnetDevices[0].ipString, 4, "3!Vocal");
            Stand.Wait(() => Dnet.DnetDevices[0].rxChanData[3].DisplayName == "Vocal");
            Assert.Equal("Kick", Dnet.DnetDevices[0].txChanData[1].DisplayName);
            Assert.Equal("Stage Left", Dnet.DnetDevices[0].DeviceNameDisplay);
            // The lookup matches the new display name, while ConstName keeps the name the device
            // was found with.
            Assert.Equal(0, Dnet.SearchDeviceName("Stage Left"));
            Assert.Equal("DNET-01", Dnet.DnetDevices[0].ConstName);
        }

        [Fact]
        public void SilentDeviceCountsUnansweredPolls()
        {
            // With no replies, WaitingCount should climb past the 0 to 10 range seen while the
            // server answers.
            server.Stop();
            Stand.Wait(() => Dnet.DnetDevices[0].WaitingCount > 10);
        }

        [Fact]
        public void PositionIsKeptPerDevice()
        {
            // Position is keyed by DevicePosID, not the array index, so it survives Clear and a
            // new Search.
            Dnet.SetPos(Dnet.DnetDevices[1].DevicePosID, 40, 25);
            Dnet.Clear();
            Dnet.Search();
            Stand.Wait(() => Dnet.DnetDevices.Length == 3);
            int id = Dnet.SearchDeviceName("DNET-02");
            Assert.Equal(40, Dnet.GetPos(Dnet.DnetDevices[id].DevicePosID).X);
            Assert.Equal(25, Dnet.GetPos(Dnet.DnetDevices[id].DevicePosID).Y);
        }
    }
}
