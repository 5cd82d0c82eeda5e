/*
 * Builds a WPF panel that shows one block for each analog and digital input and output port of a
 * device, and keeps those blocks refreshed. The constructor gets the port counts and digital types
 * from a port descriptor built from the module header. For each port it creates a block with its
 * own header, subscribes to the block's data-change event and adds the block to the input or
 * output stack. The UpdateData overloads, UpdateVU and BlockDataChange then walk the block arrays
 * using those same counts, so they rely on the constructor having filled the arrays to match.
 * Digital ports of the 4-pin type are shifted by four, both in the block header and in the level
 * arrays.
 */
using DSPcore.lib;

using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.Device
{
    public partial class PortView : UserControl
    {
        /// <summary>
        /// Header passed to the constructor. Its DeviceID picks the device entry in
        /// DSPdata.arrDevice for the level readings, and its GroupID and DeviceID together choose
        /// where subModel is read from.
        /// </summary>
        private kStruct.tag_module_header moddata;
        /// <summary>
        /// Port descriptor built from the header. Its four counts bound every loop in this class,
        /// and its two digital types set the digital offsets.
        /// </summary>
        private kStruct.tag_Device_Port DevicePort;

        /// <summary>
        /// Offset added to each digital port index, set to 4 for the 4-pin digital type and
        /// otherwise left at 0. For example, with the 4-pin type, digital input block 2 uses port
        /// index 6 in its header and level entry 6 in UpdateVU.
        /// </summary>
        private int InputDigitalExtra;
        private int OutputDigitalExtra;

        /// <summary>
        /// The sub-model is read from the group table when the header carries a group, otherwise
        /// from the device table, indexed by GroupID and DeviceID.
        /// </summary>
        private byte subModel
        {
            get
            {
                if (moddata.GroupID > 0)
                {
                    //کنترل های گروه بندی شده
                    return ManageGroup.arrGroupDevice[moddata.GroupID].SubModel;
                }
                else
                {
                    return DSPdata.arrDevice[moddata.DeviceID].DeviceDetail.SubModel;
                }
            }
        }

        /// <summary>
        /// The arrays start empty so they are never null. Each one is replaced only when its count
        /// is above zero, which keeps every array length equal to the count the loops use.
        /// </summary>
        private ControlBlock.BlockPort[] PortBlockInputAnalog = new ControlBlock.BlockPort[0];
        private ControlBlock.BlockPort[] PortBlockInputDante = new ControlBlock.BlockPort[0];
        private ControlBlock.BlockPort[] PortBlockOutputAnalog = new ControlBlock.BlockPort[0];
        private ControlBlock.BlockPort[] PortBlockOutputDante = new ControlBlock.BlockPort[0];



        /// <summary>
        /// Builds only the XAML content. No port blocks are created, so all four arrays stay empty.
        /// </summary>
        public PortView()
        {
            InitializeComponent();
        }

        public PortView(kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            moddata = hdr;

            DevicePort = new kStruct.tag_Device_Port(moddata);

            // The offsets must be set before the loops below, because the digital headers add them
            // to the port index.
            if (DevicePort.PortInputDigitalType == kStruct.DigitalPortType.DIGITAL_INPUT_4PIN) InputDigitalExtra = 4;
            if (DevicePort.PortOutputDigitalType == kStruct.DigitalPortType.DIGITAL_OUTPUT_4PIN) OutputDigitalExtra = 4;
            // Empties the input stack before the input blocks are appended to it. Output blocks go
            // into stkPortOut instead.
            stkPort.Children.Clear();

            if (DevicePort.PortInputAnalogNum > 0)
            {
                PortBlockInputAnalog = new ControlBlock.BlockPort[DevicePort.PortInputAnalogNum];
                for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
                {
                    // Analog headers carry the raw port index i with the device id, a zero and the
                    // side.
                    kStruct.tag_module_header h = new kStruct.tag_module_header(moddata.DeviceID, i, 0, IOside.INPUT_ANALOG);
                    PortBlockInputAnalog[i] = new ControlBlock.BlockPort(h, DataStruct.PortType.Analog);
                    PortBlockInputAnalog[i].evnDataChange += BlockDataChange;
                    stkPort.Children.Add(PortBlockInputAnalog[i]);

                    // Advances the shared progress counter once for each block created, across all
                    // four loops.
                    kStruct.ProcBar.INCtab();
                }
            }
            if (DevicePort.PortInputDigitalNum > 0)
            {
                PortBlockInputDante = new ControlBlock.BlockPort[DevicePort.PortInputDigitalNum];
                for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
                {
                    // The digital index is shifted by the offset. With a 4-pin input type, i = 0
                    // becomes port 4.
                    kStruct.tag_module_header h = new kStruct.tag_module_header(moddata.DeviceID, i + InputDigitalExtra, 0, IOside.INPUT_DIGITAL);
                    // The block type for digital ports comes from converting the descriptor's
                    // digital type, while analog blocks are always created as Analog.
                    PortBlockInputDante[i] = new ControlBlock.BlockPort(h, TConvert.PortTypeConverter(DevicePort.PortInputDigitalType));
                    PortBlockInputDante[i].evnDataChange += BlockDataChange;
                    stkPort.Children.Add(PortBlockInputDante[i]);

                    kStruct.ProcBar.INCtab();
                }
            }
            if (DevicePort.PortOutputAnalogNum > 0)
            {
                PortBlockOutputAnalog = new ControlBlock.BlockPort[DevicePort.PortOutputAnalogNum];
                for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
                {
                    kStruct.tag_module_header h = new kStruct.tag_module_header(moddata.DeviceID, i, 0, IOside.OUTPUT_ANALOG);
                    PortBlockOutputAnalog[i] = new ControlBlock.BlockPort(h, DataStruct.PortType.Analog);
                    PortBlockOutputAnalog[i].evnDataChange += BlockDataChange;
                    // Output blocks are added to the output stack in the same order: analog first,
                    // then digital.
                    stkPortOut.Children.Add(PortBlockOutputAnalog[i]);

                    kStruct.ProcBar.INCtab();
                }
            }
            if (DevicePort.PortOutputDigitalNum > 0)
            {
                PortBlockOutputDante = new ControlBlock.BlockPort[DevicePort.PortOutputDigitalNum];
                for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
                {
                    // Output digital headers get the same shift, using the output offset.
                    kStruct.tag_module_header h = new kStruct.tag_module_header(moddata.DeviceID, i + OutputDigitalExtra, 0, IOside.OUTPUT_DIGITAL);
                    PortBlockOutputDante[i] = new ControlBlock.BlockPort(h, TConvert.PortTypeConverter(DevicePort.PortOutputDigitalType));
                    PortBlockOutputDante[i].evnDataChange += BlockDataChange;
                    stkPortOut.Children.Add(PortBlockOutputDante[i]);

                    kStruct.ProcBar.INCtab();
                }
            }
        }

        /// <summary>
        /// Refreshes every block, in this order: input analog, input digital, output analog, output
        /// digital.
        /// </summary>
        public void UpdateData()
        {
            for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
            {
                PortBlockInputAnalog[i].UpdateData();
            }
            for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
            {
                PortBlockInputDante[i].UpdateData();
            }
            for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
            {
                PortBlockOutputAnalog[i].UpdateData();
            }
            for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
            {
                PortBlockOutputDante[i].UpdateData();
            }
        }

        /// <summary>
        /// Same walk as the plain overload, but it passes the module type on to each block's
        /// UpdateData.
        /// </summary>
        public void UpdateData(kStruct.MODULE_TYPE mtype)
        {
            for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
            {
                PortBlockInputAnalog[i].UpdateData(mtype);
            }
            for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
            {
                PortBlockInputDante[i].UpdateData(mtype);
            }
            for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
            {
                PortBlockOutputAnalog[i].UpdateData(mtype);
            }
            for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
            {
                PortBlockOutputDante[i].UpdateData(mtype);
            }
        }

        /// <summary>
        /// Refreshes only the blocks of the given side. Any other IOside value refreshes nothing.
        /// </summary>
        public void UpdateData(IOside side)
        {
            if (side == IOside.INPUT_ANALOG)
            {
                for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
                {
                    PortBlockInputAnalog[i].UpdateData();
                }
            }
            else if (side == IOside.INPUT_DIGITAL)
            {
                for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
                {
                    PortBlockInputDante[i].UpdateData();
                }
            }
            else if (side == IOside.OUTPUT_ANALOG)
            {
                for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
                {
                    PortBlockOutputAnalog[i].UpdateData();
                }
            }
            else if (side == IOside.OUTPUT_DIGITAL)
            {
                for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
                {
                    PortBlockOutputDante[i].UpdateData();
                }
            }
        }

        /// <summary>
        /// Pushes the current meter levels from the device's level store into each block.
        /// </summary>
        public void UpdateVU()
        {
            for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
            {
                // Analog level entries are indexed directly by port index.
                sbyte value = DSPdata.arrDevice[moddata.DeviceID].DSPlevel.INPUT_ANALOG_PORT_level[i];
                PortBlockInputAnalog[i].UpdateVU(value);
            }

            for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
            {
                sbyte value = DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OUTPUT_ANALOG_PORT_level[i];
                PortBlockOutputAnalog[i].UpdateVU(value);
            }

            for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
            {
                // Digital level entries are read at i plus the offset, the same index written into
                // the block's header. For example, with the 4-pin offset, block 0 shows entry 4.
                sbyte value = DSPdata.arrDevice[moddata.DeviceID].DSPlevel.INPUT_DIGITAL_PORT_level[i + InputDigitalExtra];
                PortBlockInputDante[i].UpdateVU(value);
            }

            for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
            {
                sbyte value = DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OUTPUT_DIGITAL_PORT_level[i + OutputDigitalExtra];
                PortBlockOutputDante[i].UpdateVU(value);
            }
        }

        #region EventHandle
        /// <summary>
        /// Handles a change raised by any block. It gets the channel indexes, the module type and
        /// the side of the change.
        /// </summary>
        private void BlockDataChange(int[] chl, kStruct.MODULE_TYPE mod, IOside side)
        {
            // For ALL or DEVICE changes, the channel list is ignored and every block of the
            // changed direction is refreshed. That covers both analog and digital, so an analog
            // input change also refreshes the digital inputs.
            if (mod == kStruct.MODULE_TYPE.ALL || mod == kStruct.MODULE_TYPE.DEVICE)
            {
                if (side == IOside.INPUT_ANALOG || side == IOside.INPUT_DIGITAL)
                {
                    for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
                    {
                        PortBlockInputAnalog[i].UpdateData(mod);
                    }
                    for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
                    {
                        PortBlockInputDante[i].UpdateData(mod);
                    }
                }
                else if (side == IOside.OUTPUT_ANALOG || side == IOside.OUTPUT_DIGITAL)
                {
                    for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
                    {
                        PortBlockOutputAnalog[i].UpdateData(mod);
                    }
                    for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
                    {
                        PortBlockOutputDante[i].UpdateData(mod);
                    }
                }
            }
            else
            {
                // For any other module type, only the listed channels are refreshed, and an empty
                // list refreshes nothing.
                if (chl.Length > 0)
                {
                    if (side == IOside.INPUT_ANALOG || side == IOside.INPUT_DIGITAL)
                    {
                        for (int i = 0; i < chl.Length; i++)
                        {
                            if (side == IOside.INPUT_ANALOG)
                            {
                                // Analog channel indexes are used directly as block indexes, so a
                                // channel of 3 refreshes the fourth analog block.
                                PortBlockInputAnalog[chl[i]].UpdateData(mod);
                            }
                            else
                            {
                                // A port's links are indexes of its own side's store, so a digital
                                // index includes the 4-pin offset, which is taken off to get the
                                // digital block index. For example, with an offset of 4, channel 4
                                // maps to digital block 0. Digital blocks are only refreshed when
                                // subModel is above 0.
                                if (subModel > 0) PortBlockInputDante[chl[i] - InputDigitalExtra].UpdateData(mod);
                            }
                        }
                    }
                    else if (side == IOside.OUTPUT_ANALOG || side == IOside.OUTPUT_DIGITAL)
                    {
                        for (int i = 0; i < chl.Length; i++)
                        {
                            if (side == IOside.OUTPUT_ANALOG)
                            {
                                PortBlockOutputAnalog[chl[i]].UpdateData(mod);
                            }
                            else
                            {
                                // Same mapping as the input side. Channel index minus the output
                                // offset gives the digital output block. For example, with an
                                // offset of 4, channel 5 maps to digital block 1.
                                if (subModel > 0) PortBlockOutputDante[chl[i] - OutputDigitalExtra].UpdateData(mod);
                            }
                        }
                    }

                }
            }
        }
        #endregion EventHandle
    }
}
