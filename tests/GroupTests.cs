/*
 * Exercises ManageGroup's static group table with no device connected: creating, editing and
 * deleting groups, moving a member MAC, round-tripping a group file and reading group data through
 * a module header. The constructor stops the connection and clears the device and group tables so
 * each test starts empty.
 */
using System.IO;
using DSPcore.lib;
using Xunit;
using static DSPcore.lib.kStruct;

namespace DSP.Tests
{
    public class GroupTests
    {
        public GroupTests()
        {
            ConnDSP.Stop();
            DSPdata.Clear();
            ManageGroup.Clear();
        }

        [Fact]
        public void GroupIsCreatedEditedAndDeleted()
        {
            int g = ManageGroup.AddNewGroup("Stage", "left side", "", 101);
            // The first new group gets index 1 while groupCount becomes 2, so slot 0 is counted
            // too.
            Assert.Equal(1, g);
            Assert.Equal(2, ManageGroup.groupCount);
            Assert.Equal(8, ManageGroup.arrGroupDevice[g].OutputData.Length);

            ManageGroup.GroupAr[g].SetGroupName("Front");
            // Changing the model resizes OutputData: model 101 gives 8 outputs here and 102 gives
            // 4.
            ManageGroup.GroupAr[g].SetGroupModel(102);
            Assert.Equal("Front", ManageGroup.arrGroupDevice[g].Name);
            Assert.Equal(4, ManageGroup.arrGroupDevice[g].OutputData.Length);

            // Deleting keeps the slot but marks it DISABLE and lowers groupCount.
            ManageGroup.GroupAr[g].DeleteGroup();
            Assert.Equal(GROUP_STATUS.DISABLE, ManageGroup.arrGroupDevice[g].Status);
            Assert.Equal(1, ManageGroup.groupCount);
        }

        [Fact]
        public void MemberMovesBetweenGroupsAndIsRemovedByMac()
        {
            int a = ManageGroup.AddNewGroup("A", "", "", 101);
            int b = ManageGroup.AddNewGroup("B", "", "", 101);
            ManageGroup.editDeviceGroupSelect("02:00:00:00:00:01", a, Transfer_TYPE.SYSTEM_BUFFER);
            // Selecting the MAC into b takes it out of a, leaving a with no members.
            ManageGroup.editDeviceGroupSelect("02:00:00:00:00:01", b, Transfer_TYPE.SYSTEM_BUFFER);
            Assert.Equal(0, ManageGroup.arrGroupDevice[a].MemberCount);
            Assert.Equal("02:00:00:00:00:01", ManageGroup.arrGroupDevice[b].MemberData[0].MACstring);

            // DeviceMACremove removes the MAC from group b although group 0 is passed.
            ManageGroup.editDeviceGroupSelect("02:00:00:00:00:01", 0, Transfer_TYPE.DeviceMACremove);
            Assert.Equal(0, ManageGroup.arrGroupDevice[b].MemberCount);
        }

        [Fact]
        public void GroupFileRoundTripKeepsGroupsMembersAndData()
        {
            int g = ManageGroup.AddNewGroup("Hall", "", "", 102);
            ManageGroup.editDeviceGroupSelect("02:00:00:00:00:07", g, Transfer_TYPE.SYSTEM_BUFFER);
            ManageGroup.arrGroupDevice[g].OutputData[2].Gain = -650;
            string path = Path.GetTempFileName();
            ManageGroup.SaveGroupFile(path);

            // Clearing before loading means the asserts can only pass from the file; the group
            // returns at the same index g.
            ManageGroup.Clear();
            ManageGroup.LoadGroupFile(path);
            File.Delete(path);

            Assert.Equal("Hall", ManageGroup.arrGroupDevice[g].Name);
            Assert.Equal(102, ManageGroup.arrGroupDevice[g].ModelData.ID);
            Assert.Equal(1, ManageGroup.arrGroupDevice[g].MemberCount);
            Assert.Equal(-650, ManageGroup.arrGroupDevice[g].OutputData[2].Gain);
            Assert.Equal(2, ManageGroup.groupCount);
        }

        [Fact]
        public void HeaderWithGroupIdReadsTheGroupStore()
        {
            int g = ManageGroup.AddNewGroup("G", "", "", 102);
            ManageGroup.arrGroupDevice[g].OutputData[1].Link = 1;
            ManageGroup.arrGroupDevice[g].OutputData[3].Link = 1;
            // The third header argument picks group g; channel 1 shares Link 1 with channel 3, and
            // only channel 3 is returned.
            Assert.Equal(new[] { 3 }, ManageDSP.GetChannelLink(new tag_module_header(0, 1, g, IOside.Output)));
            // The group's port count follows its model 102, giving 4.
            Assert.Equal(4, DSPdata.GetOutputPort(new tag_module_header(0, 0, g)));
        }
    }
}
