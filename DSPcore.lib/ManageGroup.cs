using System;
using System.IO;
using System.Text.Json;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;

namespace DSPcore.lib
{
    /// <summary>
    /// Groups of devices of one model that are edited together. arrGroupDevice is indexed by
    /// GroupID; entry 0 stands for "no group". A group keeps its own channel data, and every
    /// command on it goes to each member device.
    /// </summary>
    public static class ManageGroup
    {
        #region Records

        public const int MaxGroup = 32;
        public const int MaxMember = 64;

        public struct tag_Member
        {
            public string MACstring;
        }

        public struct tag_Group
        {
            public int ID;
            public GROUP_STATUS Status;
            public string Name;
            public string Detail;
            public string Type;
            public Device_Model ModelData;
            public byte SubModel;
            public int MemberCount;
            public tag_Member[] MemberData;
            public tag_InputData[] InputData;
            public tag_OutputData[] OutputData;
            public tag_afs[] AFS;
            public tag_dynamic[] Output_Dynamic_RMS;
            public tag_dynamic[] Output_Dynamic_Peak;
            public DSPdata.tag_Parameter Parameter;

            /// <summary>
            /// The members' rows show the new name too.
            /// </summary>
            public void SetGroupName(string name)
            {
                Name = name;
                for (int i = 0; i < DSPdata.DeviceCount; i++)
                {
                    if (DSPdata.arrDevice[i].Parameter.GroupID == ID)
                    {
                        DSPdata.arrDevice[i].devGroupName = name;
                    }
                }
            }

            public void SetGroupDetail(string detail)
            {
                Detail = detail;
            }

            /// <summary>
            /// A new model sizes the group's channel data to it, with defaults.
            /// </summary>
            public void SetGroupModel(int modelID)
            {
                if (ModelData != null && ModelData.ID == modelID)
                {
                    return;
                }
                ModelData = ModelByID(modelID);
                InputData = DSPdata.NewArray<tag_InputData>(DSPdata.InputRecords(ModelData.Input_port));
                OutputData = DSPdata.NewArray<tag_OutputData>(ModelData.Output_port);
                AFS = DSPdata.NewArray<tag_afs>(Math.Max(ModelData.Input_port, ModelData.Output_port));
                Output_Dynamic_RMS = DSPdata.NewArray<tag_dynamic>(ModelData.Output_port);
                Output_Dynamic_Peak = DSPdata.NewArray<tag_dynamic>(ModelData.Output_port);
                arrFIRgroupData[ID].OutputFIRdata = DSPdata.NewArray<tag_fir>(ModelData.Output_port);
            }

            /// <summary>
            /// Members leave and the slot is freed.
            /// </summary>
            public void DeleteGroup()
            {
                for (int i = MemberCount - 1; i >= 0; i--)
                {
                    editDeviceGroupSelect(MemberData[i].MACstring, 0, Transfer_TYPE.DeviceMACremove);
                }
                arrGroupDevice[ID] = NewGroup(ID);
                UpdateCount();
            }

            /// <summary>
            /// Adds every known device that is set to this group and is not yet a member.
            /// </summary>
            public void GroupMemberReset()
            {
                for (int i = 0; i < DSPdata.DeviceCount; i++)
                {
                    if (DSPdata.arrDevice[i].Parameter.GroupID == ID && MemberIndex(ID, DSPdata.arrDevice[i].devMACstring) < 0)
                    {
                        arrGroupDevice[ID].MemberData[arrGroupDevice[ID].MemberCount].MACstring = DSPdata.arrDevice[i].devMACstring;
                        arrGroupDevice[ID].MemberCount++;
                        DSPdata.arrDevice[i].devGroupName = arrGroupDevice[ID].Name;
                    }
                }
                MemberCount = arrGroupDevice[ID].MemberCount;
            }
        }

        #endregion

        #region Tables

        public static DSPdata.tag_FIRdata[] arrFIRgroupData = DSPdata.NewArray<DSPdata.tag_FIRdata>(MaxGroup);
        public static tag_Group[] arrGroupDevice = NewTable();

        /// <summary>
        /// The group table seen as objects to act on.
        /// </summary>
        public static tag_Group[] GroupAr
        {
            get { return arrGroupDevice; }
        }

        /// <summary>
        /// Entries 0..groupCount-1 may be in use.
        /// </summary>
        public static int groupCount = 1;

        private static tag_Group NewGroup(int id)
        {
            tag_Group g = new tag_Group();
            g.ID = id;
            g.Status = id == 0 ? GROUP_STATUS.ENABLE : GROUP_STATUS.DISABLE;
            g.Name = id == 0 ? "No Group" : "";
            g.Detail = "";
            g.Type = "";
            g.MemberData = new tag_Member[MaxMember];
            g.Parameter = new DSPdata.tag_Parameter() { GroupID = (byte)id };
            g.SetGroupModel(0);
            return g;
        }

        private static tag_Group[] NewTable()
        {
            tag_Group[] table = new tag_Group[MaxGroup];
            for (int i = 0; i < MaxGroup; i++)
            {
                table[i] = NewGroup(i);
            }
            return table;
        }

        private static void UpdateCount()
        {
            groupCount = 1;
            for (int i = 1; i < MaxGroup; i++)
            {
                if (arrGroupDevice[i].Status == GROUP_STATUS.ENABLE)
                {
                    groupCount = i + 1;
                }
            }
        }

        public static void Clear()
        {
            arrGroupDevice = NewTable();
            arrFIRgroupData = DSPdata.NewArray<DSPdata.tag_FIRdata>(MaxGroup);
            groupCount = 1;
        }

        /// <summary>
        /// The group that has a MAC among its members, 0 none.
        /// </summary>
        public static int GroupOfMAC(string mac)
        {
            for (int g = 1; g < MaxGroup; g++)
            {
                if (MemberIndex(g, mac) >= 0)
                {
                    return g;
                }
            }
            return 0;
        }

        /// <summary>
        /// The group a device reports being in, when this program has that group; else the
        /// device's group here. A difference offers the device to join it.
        /// </summary>
        public static int ReportedGroup(int dev, int reported)
        {
            if (reported < MaxGroup && arrGroupDevice[reported].Status == GROUP_STATUS.ENABLE)
            {
                return reported;
            }
            return DSPdata.arrDevice[dev].Parameter.GroupID;
        }

        private static int MemberIndex(int group, string mac)
        {
            for (int i = 0; i < arrGroupDevice[group].MemberCount; i++)
            {
                if (string.Equals(arrGroupDevice[group].MemberData[i].MACstring, mac, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        #region Edit

        /// <summary>
        /// Puts a new group in the first free slot and returns its ID, 0 when the table is full.
        /// </summary>
        public static int AddNewGroup(string name, string detail, string type, int modelID)
        {
            for (int i = 1; i < MaxGroup; i++)
            {
                if (arrGroupDevice[i].Status != GROUP_STATUS.ENABLE)
                {
                    arrGroupDevice[i] = NewGroup(i);
                    arrGroupDevice[i].Status = GROUP_STATUS.ENABLE;
                    arrGroupDevice[i].Name = name;
                    arrGroupDevice[i].Detail = detail;
                    arrGroupDevice[i].Type = type;
                    arrGroupDevice[i].SetGroupModel(modelID);
                    UpdateCount();
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Moves a device, named by MAC, into groupID (0: out of any group). SYSTEM_BUFFER gives
        /// the device the group's data, DEVICE_BUFFER gives the group the device's data.
        /// DeviceMACremove takes the MAC out of every group.
        /// </summary>
        public static void editDeviceGroupSelect(string mac, int groupID, Transfer_TYPE trans)
        {
            for (int g = 1; g < MaxGroup; g++)
            {
                int m = MemberIndex(g, mac);
                if (m >= 0)
                {
                    for (int i = m; i < arrGroupDevice[g].MemberCount - 1; i++)
                    {
                        arrGroupDevice[g].MemberData[i] = arrGroupDevice[g].MemberData[i + 1];
                    }
                    arrGroupDevice[g].MemberCount--;
                    arrGroupDevice[g].MemberData[arrGroupDevice[g].MemberCount].MACstring = null;
                }
            }
            if (trans == Transfer_TYPE.DeviceMACremove)
            {
                groupID = 0;
            }
            if (groupID > 0)
            {
                arrGroupDevice[groupID].MemberData[arrGroupDevice[groupID].MemberCount].MACstring = mac;
                arrGroupDevice[groupID].MemberCount++;
            }

            int dev = DSPdata.SearchIDFromMAC(mac);
            if (dev < 0)
            {
                return;
            }
            DSPdata.arrDevice[dev].Parameter.GroupID = (byte)groupID;
            DSPdata.arrDevice[dev].devGroupName = groupID > 0 ? arrGroupDevice[groupID].Name : "";
            DSPdata.DeviceAr[dev].GroupCheck = groupID;
            if (groupID > 0)
            {
                if (trans == Transfer_TYPE.DEVICE_BUFFER)
                {
                    CopyDeviceToGroup(dev, groupID);
                }
                else
                {
                    ManageDSP.SendCurrentDataToDevice(new tag_module_header(dev, 0, groupID));
                }
            }
            ManageDSP.SetDSPgroup(dev, groupID);
        }

        /// <summary>
        /// The group takes a copy of a device's channel data.
        /// </summary>
        public static void CopyDeviceToGroup(int dev, int groupID)
        {
            arrGroupDevice[groupID].InputData = TConvert.Clone(DSPdata.arrDevice[dev].InputData);
            arrGroupDevice[groupID].OutputData = TConvert.Clone(DSPdata.arrDevice[dev].OutputData);
            arrGroupDevice[groupID].AFS = TConvert.Clone(DSPdata.arrDevice[dev].AFS);
            arrGroupDevice[groupID].Output_Dynamic_RMS = TConvert.Clone(DSPdata.arrDetail[dev].Output_Dynamic_RMS);
            arrGroupDevice[groupID].Output_Dynamic_Peak = TConvert.Clone(DSPdata.arrDetail[dev].Output_Dynamic_Peak);
            arrGroupDevice[groupID].SubModel = DSPdata.arrDevice[dev].DeviceDetail.SubModel;
        }

        #endregion

        #region Group file

        private class tag_GroupFile
        {
            public tag_Group[] Groups { get; set; }
            public DSPdata.tag_FIRdata[] FIR { get; set; }
        }

        /// <summary>
        /// Writes every group, its members and its data to a file.
        /// </summary>
        public static void SaveGroupFile(string path)
        {
            tag_GroupFile file = new tag_GroupFile() { Groups = arrGroupDevice, FIR = arrFIRgroupData };
            File.WriteAllText(path, JsonSerializer.Serialize(file, TConvert.JsonOption));
        }

        /// <summary>
        /// Replaces the group table with a file written by SaveGroupFile. Each device's scene is
        /// read again, so the group it reports is weighed against the loaded groups (GroupCheck).
        /// </summary>
        public static void LoadGroupFile(string path)
        {
            tag_GroupFile file = JsonSerializer.Deserialize<tag_GroupFile>(File.ReadAllText(path), TConvert.JsonOption);
            for (int i = 0; i < MaxGroup && i < file.Groups.Length; i++)
            {
                arrGroupDevice[i] = file.Groups[i];
                arrGroupDevice[i].ModelData = ModelByID(file.Groups[i].ModelData.ID);
                arrFIRgroupData[i] = file.FIR[i];
            }
            UpdateCount();
            for (int i = 0; i < DSPdata.DeviceCount; i++)
            {
                int g = GroupOfMAC(DSPdata.arrDevice[i].devMACstring);
                DSPdata.arrDevice[i].Parameter.GroupID = (byte)g;
                DSPdata.arrDevice[i].devGroupName = g > 0 ? arrGroupDevice[g].Name : "";
                ConnDSP.LoadScene(i);
            }
        }

        #endregion
    }
}
