/*
 * Shows a device's signal routing as four columns of BlockModule controls on grdRouting (input
 * ports, DSP inputs, DSP outputs, output ports) joined by Line shapes. The header constructor
 * sizes everything from tag_Device_Port: CreateLine allocates the lines and routing arrays, then
 * UpdateBlock creates, measures and places the blocks. UpdateDSPdata copies routing and link state
 * from DSPdata, pushes links to the blocks and redraws lines from block margins. A left drag
 * between blocks, or a right-click on a line, edits the local routing, sends it through ManageDSP,
 * raises evnConnectChange and redraws. BrakeVU mutes UpdateVU during relayout.
 */
using DSP.Controls.ControlBlock;
using DSPcore.lib;
using static DSPcore.lib.kStruct;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DSP.Controls.Device
{
    public partial class RoutingView : UserControl
    {

        /// <summary>
        /// Widest block in each column, taken from ActualWidth; 0 means the column has no blocks or
        /// they were not yet measured. UpdateBlock and TargetWidth count only columns whose width
        /// is above 0, and CreateBlock recomputes a width only while it is still 0.
        /// </summary>
        private double ipsWidth = 0; // = CreateInputSourceBlock()
        private double ipDSPWidth = 0; // = CreateInputDSPblock()
        private double opDSPWidth = 0; // = CreateOutputDSPblock()
        private double opPortWidth = 0; // = CreateOutputPortBlock()

        /// <summary>
        /// DeviceID indexes DSPdata.arrDevice and arrDetail throughout this class, GroupID selects
        /// the group table in subModel, and the header is handed unchanged to the ManageDSP calls
        /// that send routing changes.
        /// </summary>
        public tag_module_header moddata;
        /// <summary>
        /// Port and DSP channel counts derived from moddata; every array and loop in this class is
        /// sized by these counts, so they must not change after the constructor.
        /// </summary>
        tag_Device_Port DevicePort;

        /// <summary>
        /// Set to 4 when the matching digital port type is Tributary. It skips that many leading
        /// entries of the digital port and level arrays, and shifts both the device's input_select
        /// numbering and the output port index sent to ManageDSP.
        /// </summary>
        int InputDigitalExtra = 0;
        int OutputDigitalExtra = 0;


        /// <summary>
        /// One BlockModule per column entry, in column order. An index into each array is the
        /// block's ChannelIndex and the same index the routing and link arrays below use.
        /// </summary>
        private BlockModule[] inputSources = new BlockModule[] { };
        BlockModule[] inputDSP = new BlockModule[] { };
        BlockModule[] outputDSP = new BlockModule[] { };
        BlockModule[] outputPort = new BlockModule[] { };
        /// <summary>
        /// Line shapes for the three link stages. inputSourcesLine is read at index i for DSP input
        /// i; inputDSPLine at i * DSPoutputNum + j; outputDSPLine at i * TotalOutputPort + j, where
        /// j is the destination block. Each line's Tag holds that same index for the right-click
        /// handlers.
        /// </summary>
        Line[] inputSourcesLine = new Line[] { };
        Line[] inputDSPLine = new Line[] { };
        Line[] outputDSPLine = new Line[] { };

        /// <summary>
        /// Guards CreateLine so the lines and routing arrays are built only once per control.
        /// </summary>
        bool isLineCreated = false;
        const byte ColorAlpha = 255;
        /// <summary>
        /// Palette for the DSP-stage lines, picked by source row in CreateLine and filled by
        /// CreateLineColor. DragLineBrush colors the drag preview line.
        /// </summary>
        Color[] SourceLineBrush;
        Color DragLineBrush;
        /// <summary>
        /// True while blocks or lines are being laid out; UpdateVU returns at once while it is set,
        /// so meters do not touch blocks being moved.
        /// </summary>
        bool BrakeVU = false;

        /// <summary>
        /// Routing state mirrored from the device. inputDSPsource[i] is the input port feeding DSP
        /// input i, 255 meaning none. inputDSPsendTO[i] and outputDSPsendTO[i] are per-destination
        /// flag sets read with GetUBit and written with SetUBit, the index naming the DSP output or
        /// output port.
        /// </summary>
        byte[] inputDSPsource = new byte[] { };
        UInt64[] inputDSPsendTO = new UInt64[] { };
        UInt64[] outputDSPsendTO = new UInt64[] { };

        /// <summary>
        /// Link values per block, in the same order as the block arrays; UpdateLink hands them to
        /// each block. The block creators allocate them, so GetDSPdata must not run before the
        /// blocks exist.
        /// </summary>
        byte[] inputSourceLink = new byte[] { };
        byte[] inputDSPLink = new byte[] { };
        byte[] outputDSPLink = new byte[] { };
        byte[] outputPortLink = new byte[] { };

        /// <summary>
        /// Drag endpoints: each column has a left-half value and an _R right-half value.
        /// ArrangeMatrix compares the numeric values to put the leftmost column first, so the
        /// declaration order must follow the column order.
        /// </summary>
        private enum BlockType : byte
        {
            NON_BLOCK,
            INPUT_SOURCE,
            INPUT_SOURCE_R,
            INPUT_DSP,
            INPUT_DSP_R,
            OUTPUT_DSP,
            OUTPUT_DSP_R,
            OUTPUT_PORT,
            OUTPUT_PORT_R
        }

        /// <summary>
        /// With ArrangeTOP false each column spreads its blocks over MaxBlock * BlockHeight; with
        /// true every column stacks fixed BlockHeight rows from the top.
        /// </summary>
        private int BlockHeight = 75;
        private bool ArrangeTOP = false;
        /// <summary>
        /// Index of the block where the current drag started, -1 when none.
        /// </summary>
        private int SelectedIndex = -1;
        /// <summary>
        /// Largest block count of any column built so far; it sets TargetHeight so every column
        /// spans the same total height.
        /// </summary>
        private int MaxBlock = 0;

        /// <summary>
        /// Counted up by the BlockUpdateState setter; once it passes 3 the lines are redrawn, and
        /// UpdateLine sets it back to 0.
        /// </summary>
        private byte BlockStateCount = 0;
        private bool _BlockUpdateState = false;

        /// <summary>
        /// Drag preview line: CheckMouseOverBlock sets its start at the grabbed block edge and
        /// MouseMove moves its end with the pointer.
        /// </summary>
        Line tmpLine = new Line();

        /// <summary>
        /// Inset in pixels from a block's left or right edge where lines attach, used alike by the
        /// drag preview and the drawn routes.
        /// </summary>
        int gap = 3;


        /// <summary>
        /// isTouched is true between a handled left MouseDown and the next MouseUp; selStart and
        /// selEnd record which column and side the drag began and ended on.
        /// </summary>
        bool isTouched = false;
        BlockType selStart;
        BlockType selEnd;



        public RoutingView()
        {
            this.InitializeComponent();
            CreateLine();
            UpdateBlock();
        }

        public RoutingView(tag_module_header hdr)
        {
            this.InitializeComponent();

            moddata = hdr;
            DevicePort = new tag_Device_Port(moddata);

            if (DevicePort.PortInputDigitalType == DigitalPortType.Tributary) InputDigitalExtra = 4;
            if (DevicePort.PortOutputDigitalType == DigitalPortType.Tributary) OutputDigitalExtra = 4;

            // ProcBar.INCtab is called once per construction step and once per block created,
            // advancing a progress display while the control is built.
            ProcBar.INCtab();
            // CreateLine must come before UpdateBlock: it allocates inputDSPsource and the SendTO
            // arrays, and the lines it adds to grdRouting first sit beneath the blocks added
            // afterward, since later Grid children render on top.
            CreateLine();
            ProcBar.INCtab();
            UpdateBlock();
            ProcBar.INCtab();
            ProcBar.INCtab();

            // Clearing Starting stops the layout methods from advancing ProcBar on every later
            // relayout.
            Starting = false;
        }


        /// <summary>
        /// evnEdit relays a block's own evnEdit through BlockEvn; evnConnectChange fires after each
        /// routing change sent to ManageDSP, with a module type and a channel index.
        /// </summary>
        public event EventTransfer evnEdit;
        public event EventTransfer evnConnectChange;
        public delegate void EventTransfer(MODULE_TYPE mod, int chindex);


        /// <summary>
        /// Takes the sub-model from the group table when GroupID is above 0, otherwise from the
        /// device's detail entry.
        /// </summary>
        private byte subModel
        {
            get
            {
                if (moddata.GroupID > 0) return ManageGroup.arrGroupDevice[moddata.GroupID].SubModel;
                else return DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].DeviceDetail.SubModel;
            }
        }


        /// <summary>
        /// Copies routing and link state from DSPdata into the local arrays. It writes into arrays
        /// sized by CreateLine and by the block creators, so it needs both to have run with the
        /// current counts.
        /// </summary>
        private void GetDSPdata()
        {
            int link = 0;



            // Outputs are read even when the device has no DSP inputs.
            if (DevicePort.DSPinputNum > 0 || DevicePort.DSPoutputNum > 0)
            {
                for (int i = 0; i < DevicePort.DSPinputNum; i++)
                {
                    inputDSPsendTO[i] = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].InputData[i].SendTO;
                    // The device numbers sources from 1 after the digital extra offset, the
                    // reverse of ArrangeMatrix. Example: input_select 3 with InputDigitalExtra 0
                    // gives port 2; input_select 0 gives -1, which the unchecked cast turns into
                    // 255, so no source line is drawn.
                    int sr = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].InputData[i].input_select - 1 - InputDigitalExtra;
                    inputDSPsource[i] = (byte)sr;
                    inputDSPLink[i] = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].InputData[i].Link;
                }
                for (int i = 0; i < DevicePort.DSPoutputNum; i++)
                {
                    outputDSPsendTO[i] = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].OutputData[i].SendTO;
                    outputDSPLink[i] = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].OutputData[i].Link;
                }
            }
            // Port links are packed analog first, then digital, matching block order. Digital
            // reads start at InputDigitalExtra: with 4 analog, 2 digital and extra 4, slots 4 and
            // 5 take PortInputDigital[4] and [5].
            link = 0;
            for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
            {
                inputSourceLink[link] = DSPcore.lib.DSPdata.arrDetail[moddata.DeviceID].PortInputAnalog[i].Link;
                link++;
            }
            for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
            {
                inputSourceLink[link] = DSPcore.lib.DSPdata.arrDetail[moddata.DeviceID].PortInputDigital[i + InputDigitalExtra].Link;
                link++;
            }
            // Same packing for output ports, with digital reads offset by OutputDigitalExtra.
            link = 0;
            for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
            {
                outputPortLink[link] = DSPcore.lib.DSPdata.arrDetail[moddata.DeviceID].PortOutputAnalog[i].Link;
                link++;
            }
            for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
            {
                outputPortLink[link] = DSPcore.lib.DSPdata.arrDetail[moddata.DeviceID].PortOutputDigital[i + OutputDigitalExtra].Link;
                link++;
            }
        }

        /// <summary>
        /// Refreshes from device data in the order read, push links to blocks, redraw lines; call
        /// it only after blocks and lines exist.
        /// </summary>
        public void UpdateDSPdata()
        {
            GetDSPdata();
            UpdateLink();
            UpdateLine();
        }

        /// <summary>
        /// Runs the block updates through Dispatcher.Invoke because the blocks belong to the UI
        /// thread, so this may be called from any thread.
        /// </summary>
        private void UpdateLink()
        {
            Dispatcher.Invoke(
                () =>
                {
                    for (int i = 0; i < DevicePort.TotalInputPort; i++)
                        inputSources[i].UpdateLink(inputSourceLink[i]);

                    for (int i = 0; i < DevicePort.DSPinputNum; i++)
                        inputDSP[i].UpdateLink(inputDSPLink[i]);

                    for (int i = 0; i < DevicePort.DSPoutputNum; i++)
                        outputDSP[i].UpdateLink(outputDSPLink[i]);

                    for (int i = 0; i < DevicePort.TotalOutputPort; i++)
                        outputPort[i].UpdateLink(outputPortLink[i]);
                }
            );
        }

        /// <summary>
        /// Each column is built and measured only while its width is still 0. A newly added block
        /// has ActualWidth 0 until WPF lays it out, so a width can stay 0 after the first call;
        /// later calls ask again, and the length check in each helper keeps blocks from being added
        /// twice.
        /// </summary>
        private void CreateBlock()
        {
            if (this.ipsWidth == 0) this.ipsWidth = CreateInputSourceBlock();
            if (this.ipDSPWidth == 0) this.ipDSPWidth = CreateInputDSPblock();
            if (this.opDSPWidth == 0) this.opDSPWidth = CreateOutputDSPblock();
            if (this.opPortWidth == 0) this.opPortWidth = CreateOutputPortBlock();

        }

        /// <summary>
        /// Creates one block per input port when the count differs, then returns the widest block.
        /// ChannelIndex is the overall position while ChannelNum restarts per port type: with 4
        /// analog, 2 digital and 2 extension ports, i = 5 is digital channel 1 and i = 6 is
        /// extension channel 0.
        /// </summary>
        private double CreateInputSourceBlock()
        {
            double tWidth = 0;

            if (inputSources.Length != DevicePort.TotalInputPort)
            {//Create Block only on new data input

                Array.Resize(ref inputSources, DevicePort.TotalInputPort);
                // The link array is reallocated together with the blocks so its indexes keep
                // matching.
                inputSourceLink = new byte[DevicePort.TotalInputPort];

                for (int i = 0; i < DevicePort.TotalInputPort; i++)
                {
                    inputSources[i] = new BlockModule();
                    inputSources[i].HorizontalAlignment = HorizontalAlignment.Left;
                    inputSources[i].VerticalAlignment = VerticalAlignment.Top;
                    inputSources[i].evnEdit += BlockEvn;

                    inputSources[i].ChannelIndex = i;
                    if (i < DevicePort.PortInputAnalogNum)
                    {
                        inputSources[i].ChannelNum = i;
                        inputSources[i].PortType = DataStruct.PortType.Analog;
                    }
                    else if (i < DevicePort.PortInputAnalogNum + DevicePort.PortInputDigitalNum)
                    {
                        inputSources[i].ChannelNum = i - DevicePort.PortInputAnalogNum;
                        inputSources[i].PortType = TConvert.PortTypeConverter(DevicePort.PortInputDigitalType);
                    }
                    else if (i < DevicePort.TotalInputPort)
                    {
                        inputSources[i].ChannelNum = i - DevicePort.PortInputAnalogNum - DevicePort.PortInputDigitalNum;
                        inputSources[i].PortType = TConvert.PortTypeConverter(DevicePort.PortInputDigitalExtType);
                    }

                    inputSources[i].ModuleType = MODULE_TYPE.MOD_INPUT_PORT;

                    grdRouting.Children.Add(inputSources[i]);
                    // Right after Children.Add this width is usually still 0; the loop below
                    // measures again over all blocks, including ones created on an earlier call.
                    if (tWidth < inputSources[i].ActualWidth) tWidth = inputSources[i].ActualWidth;

                    ProcBar.INCtab();
                }
                // MaxBlock only grows, so the longest column ever built sets the layout height for
                // all columns.
                if (MaxBlock < DevicePort.TotalInputPort) MaxBlock = DevicePort.TotalInputPort;

            }

            if (DevicePort.TotalInputPort > 0)
            {
                for (int i = 0; i < DevicePort.TotalInputPort; i++)
                {
                    if (tWidth < inputSources[i].ActualWidth) tWidth = inputSources[i].ActualWidth;
                }
            }
            return tWidth;
        }

        /// <summary>
        /// Same pattern for DSP inputs. DirectPort is set on every DSP input block when the device
        /// has no input ports, so the column to their left is empty.
        /// </summary>
        private double CreateInputDSPblock()
        {
            double tWidth = 0;

            if (inputDSP.Length != DevicePort.DSPinputNum)
            {//Create Block only on new data input

                bool bDirect = !(DevicePort.TotalInputPort > 0);

                Array.Resize(ref inputDSP, (int)DevicePort.DSPinputNum);
                inputDSPLink = new byte[(int)DevicePort.DSPinputNum];

                for (int i = 0; i < DevicePort.DSPinputNum; i++)
                {
                    inputDSP[i] = new BlockModule();
                    inputDSP[i].HorizontalAlignment = HorizontalAlignment.Left;
                    inputDSP[i].VerticalAlignment = VerticalAlignment.Top;
                    inputDSP[i].evnEdit += BlockEvn;

                    inputDSP[i].DirectPort = bDirect;
                    inputDSP[i].ChannelIndex = i;
                    inputDSP[i].ChannelNum = i;

                    inputDSP[i].ModuleType = MODULE_TYPE.MOD_INPUT_SRC_MATRIX;

                    grdRouting.Children.Add(inputDSP[i]);
                    if (tWidth < inputDSP[i].ActualWidth) tWidth = inputDSP[i].ActualWidth;

                    ProcBar.INCtab();
                }
                if (MaxBlock < DevicePort.DSPinputNum) MaxBlock = DevicePort.DSPinputNum;
            }
            if (DevicePort.DSPinputNum > 0)
            {
                for (int i = 0; i < DevicePort.DSPinputNum; i++)
                {
                    if (tWidth < inputDSP[i].ActualWidth) tWidth = inputDSP[i].ActualWidth;
                }
            }
            return tWidth;
        }

        /// <summary>
        /// Same for DSP outputs; DirectPort is set when there are no output ports to their right.
        /// </summary>
        private double CreateOutputDSPblock()
        {
            double tWidth = 0;

            if (outputDSP.Length != DevicePort.DSPoutputNum)
            {//Create Block only on new data input

                bool bDirect = !(DevicePort.TotalOutputPort > 0);

                Array.Resize(ref outputDSP, (int)DevicePort.DSPoutputNum);
                outputDSPLink = new byte[(int)DevicePort.DSPoutputNum];

                for (int i = 0; i < DevicePort.DSPoutputNum; i++)
                {
                    outputDSP[i] = new BlockModule();
                    outputDSP[i].HorizontalAlignment = HorizontalAlignment.Left;
                    outputDSP[i].VerticalAlignment = VerticalAlignment.Top;
                    outputDSP[i].evnEdit += BlockEvn;

                    outputDSP[i].DirectPort = bDirect;
                    outputDSP[i].ChannelIndex = i;
                    outputDSP[i].ChannelNum = i;

                    outputDSP[i].ModuleType = MODULE_TYPE.MOD_OUTPUT_DST_MATRIX;

                    grdRouting.Children.Add(outputDSP[i]);
                    if (tWidth < outputDSP[i].ActualWidth) tWidth = outputDSP[i].ActualWidth;

                    ProcBar.INCtab();
                }
                if (MaxBlock < DevicePort.DSPoutputNum) MaxBlock = DevicePort.DSPoutputNum;
            }
            if (DevicePort.DSPoutputNum > 0)
            {
                for (int i = 0; i < DevicePort.DSPoutputNum; i++)
                {
                    if (tWidth < outputDSP[i].ActualWidth) tWidth = outputDSP[i].ActualWidth;
                }
            }
            return tWidth;
        }

        /// <summary>
        /// Same as CreateInputSourceBlock for output ports, with analog, digital and extension
        /// channel numbering restarting per type.
        /// </summary>
        private double CreateOutputPortBlock()
        {
            double tWidth = 0;

            if (outputPort.Length != DevicePort.TotalOutputPort)
            {//Create Block only on new data input

                Array.Resize(ref outputPort, DevicePort.TotalOutputPort);
                outputPortLink = new byte[DevicePort.TotalOutputPort];

                for (int i = 0; i < DevicePort.TotalOutputPort; i++)
                {
                    outputPort[i] = new BlockModule();
                    outputPort[i].HorizontalAlignment = HorizontalAlignment.Left;
                    outputPort[i].VerticalAlignment = VerticalAlignment.Top;
                    outputPort[i].evnEdit += BlockEvn;

                    outputPort[i].ChannelIndex = i;
                    if (i < DevicePort.PortOutputAnalogNum)
                    {
                        outputPort[i].ChannelNum = i;
                        outputPort[i].PortType = DataStruct.PortType.Analog;
                    }
                    else if (i < DevicePort.PortOutputAnalogNum + DevicePort.PortOutputDigitalNum)
                    {
                        outputPort[i].ChannelNum = i - DevicePort.PortOutputAnalogNum;
                        outputPort[i].PortType = TConvert.PortTypeConverter(DevicePort.PortOutputDigitalType);
                    }
                    else if (i < DevicePort.TotalOutputPort)
                    {
                        outputPort[i].ChannelNum = i - DevicePort.PortOutputAnalogNum - DevicePort.PortOutputDigitalNum;
                        outputPort[i].PortType = TConvert.PortTypeConverter(DevicePort.PortOutputDigitalExtType);
                    }

                    outputPort[i].ModuleType = MODULE_TYPE.MOD_OUTPUT_PORT;

                    grdRouting.Children.Add(outputPort[i]);
                    if (tWidth < outputPort[i].ActualWidth) tWidth = outputPort[i].ActualWidth;

                    ProcBar.INCtab();
                }
                if (MaxBlock < DevicePort.TotalOutputPort) MaxBlock = DevicePort.TotalOutputPort;
            }
            if (DevicePort.TotalOutputPort > 0)
            {
                for (int i = 0; i < DevicePort.TotalOutputPort; i++)
                {
                    if (tWidth < outputPort[i].ActualWidth) tWidth = outputPort[i].ActualWidth;
                }
            }
            return tWidth;
        }


        /// <summary>
        /// CreateLine picks an entry per source row, so all lines leaving one DSP input, or one DSP
        /// output, share a color; the drag line is plain white.
        /// </summary>
        private void CreateLineColor()
        {
            DragLineBrush = Color.FromArgb(255, 255, 255, 255);

            SourceLineBrush = new Color[33];
            SourceLineBrush[0] = Color.FromArgb(255, 255, 50, 50);
            SourceLineBrush[1] = Color.FromArgb(255, 0, 140, 255);
            SourceLineBrush[2] = Color.FromArgb(255, 255, 202, 50);
            SourceLineBrush[3] = Color.FromArgb(255, 255, 0, 255);
            SourceLineBrush[4] = Color.FromArgb(255, 28, 255, 97);
            SourceLineBrush[5] = Color.FromArgb(255, 58, 110, 165);
            SourceLineBrush[6] = Color.FromArgb(255, 255, 100, 100);
            SourceLineBrush[7] = Color.FromArgb(255, 50, 255, 180);
            SourceLineBrush[8] = Color.FromArgb(255, 100, 100, 227);
            SourceLineBrush[9] = Color.FromArgb(255, 233, 100, 100);
            SourceLineBrush[10] = Color.FromArgb(255, 233, 252, 227);
            SourceLineBrush[11] = Color.FromArgb(255, 140, 252, 227);
            SourceLineBrush[12] = Color.FromArgb(255, 110, 110, 227);
            SourceLineBrush[13] = Color.FromArgb(255, 233, 25, 227);
            SourceLineBrush[14] = Color.FromArgb(255, 233, 252, 30);
            SourceLineBrush[15] = Color.FromArgb(255, 233, 252, 227);
            SourceLineBrush[16] = Color.FromArgb(255, 20, 252, 227);
            SourceLineBrush[17] = Color.FromArgb(255, 100, 252, 100);
            SourceLineBrush[18] = Color.FromArgb(255, 233, 100, 227);
            SourceLineBrush[19] = Color.FromArgb(255, 233, 252, 50);
            SourceLineBrush[20] = Color.FromArgb(255, 233, 140, 227);
            SourceLineBrush[21] = Color.FromArgb(255, 140, 50, 227);
            SourceLineBrush[22] = Color.FromArgb(255, 233, 70, 100);
            SourceLineBrush[23] = Color.FromArgb(255, 90, 252, 30);
            SourceLineBrush[24] = Color.FromArgb(255, 233, 30, 100);
            SourceLineBrush[25] = Color.FromArgb(255, 100, 200, 227);
            SourceLineBrush[26] = Color.FromArgb(255, 100, 50, 100);
            SourceLineBrush[27] = Color.FromArgb(255, 233, 90, 227);
            SourceLineBrush[28] = Color.FromArgb(255, 233, 252, 90);
            SourceLineBrush[29] = Color.FromArgb(255, 90, 252, 227);
            SourceLineBrush[30] = Color.FromArgb(255, 233, 252, 227);
            SourceLineBrush[31] = Color.FromArgb(255, 28, 163, 97);
            SourceLineBrush[32] = Color.FromArgb(255, 0, 255, 0);

        }

        /// <summary>
        /// Builds every line hidden, plus the routing arrays GetDSPdata and ArrangeMatrix write
        /// into; runs once per control because of isLineCreated.
        /// </summary>
        private void CreateLine()
        {
            if (isLineCreated) return;

            CreateLineColor();

            tmpLine = new Line();
            tmpLine.Stroke = new SolidColorBrush(DragLineBrush);
            tmpLine.StrokeThickness = 3;
            tmpLine.Visibility = Visibility.Hidden;
            grdRouting.Children.Add(tmpLine);

            byte LineThick = 5;

            // One line for each possible pairing of adjacent columns. Example: 8 input ports, 4
            // DSP inputs, 6 DSP outputs and 6 output ports give 32, 24 and 36 lines.
            int inputLineCount = DevicePort.TotalInputPort * DevicePort.DSPinputNum;
            int dspInputLineCount = DevicePort.DSPinputNum * DevicePort.DSPoutputNum;
            int dspOutputLineCount = DevicePort.DSPoutputNum * DevicePort.TotalOutputPort;

            Array.Resize(ref inputSourcesLine, inputLineCount);
            Array.Resize(ref inputDSPLine, dspInputLineCount);
            Array.Resize(ref outputDSPLine, dspOutputLineCount);

            inputDSPsource = new byte[(int)DevicePort.DSPinputNum];
            inputDSPsendTO = new UInt64[(int)DevicePort.DSPinputNum];
            outputDSPsendTO = new UInt64[(int)DevicePort.DSPoutputNum];

            for (int i = 0; i < DevicePort.DSPinputNum; i++)
            {
                // 255 marks a DSP input with no source; UpdateDSPsourceLine hides the line for any
                // value not below TotalInputPort.
                inputDSPsource[i] = 255;
            }

            for (int i = 0; i < inputLineCount; i++)
            {
                inputSourcesLine[i] = new Line();
                inputSourcesLine[i].Stroke = System.Windows.Media.Brushes.Orange;
                inputSourcesLine[i].StrokeThickness = LineThick;
                inputSourcesLine[i].Tag = i;
                // Right-clicking a line removes its route. Hidden elements take no mouse input in
                // WPF, so only drawn routes can be clicked.
                inputSourcesLine[i].MouseRightButtonDown += new MouseButtonEventHandler(SourceLine_MouseRightButtonDown);
                inputSourcesLine[i].Visibility = Visibility.Hidden;
                grdRouting.Children.Add(inputSourcesLine[i]);

            }
            {
                int ColorIndex = 0;
                int DestSource = 0;
                for (int i = 0; i < dspInputLineCount; i++)
                {
                    if (DestSource > DevicePort.DSPoutputNum - 1)
                    {
                        DestSource = 0;
                        ColorIndex++;
                    }


                    DestSource++;

                    inputDSPLine[i] = new Line();
                    inputDSPLine[i].Stroke = new SolidColorBrush(SourceLineBrush[ColorIndex]);
                    inputDSPLine[i].StrokeThickness = LineThick;
                    inputDSPLine[i].Tag = i;
                    inputDSPLine[i].MouseRightButtonDown += new MouseButtonEventHandler(InputLine_MouseRightButtonDown);
                    inputDSPLine[i].Visibility = Visibility.Hidden;
                    grdRouting.Children.Add(inputDSPLine[i]);

                }
            }
            {
                // Same wrap on TotalOutputPort, giving one color per DSP output row.
                int ColorIndex = 0;
                int DestSource = 0;
                for (int i = 0; i < dspOutputLineCount; i++)
                {
                    if (DestSource > DevicePort.TotalOutputPort - 1)
                    {
                        DestSource = 0;
                        ColorIndex++;
                    }

                    DestSource++;

                    outputDSPLine[i] = new Line();
                    outputDSPLine[i].Stroke = new SolidColorBrush(SourceLineBrush[ColorIndex]);
                    outputDSPLine[i].StrokeThickness = LineThick;
                    outputDSPLine[i].Tag = i;
                    outputDSPLine[i].MouseRightButtonDown += new MouseButtonEventHandler(OutputLine_MouseRightButtonDown);
                    outputDSPLine[i].Visibility = Visibility.Hidden;
                    grdRouting.Children.Add(outputDSPLine[i]);

                }
            }

            isLineCreated = true;
        }


        /// <summary>
        /// Pushes the latest levels from DSPdata to each block, skipped while BrakeVU is set.
        /// Digital levels are indexed past the analog ports and shifted by the digital extra
        /// offset: with 4 analog ports and InputDigitalExtra 4, block 4 reads
        /// INPUT_DIGITAL_PORT_level[4].
        /// </summary>
        public void UpdateVU()
        {

            if (BrakeVU) return;

            if (DevicePort.TotalInputPort > 0)
            {
                for (int i = 0; i < DevicePort.TotalInputPort; i++)
                {
                    sbyte lvl = 0;
                    if (i < DevicePort.PortInputAnalogNum)
                    {
                        lvl = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].DSPlevel.INPUT_ANALOG_PORT_level[i];
                    }
                    else
                    {
                        lvl = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].DSPlevel.INPUT_DIGITAL_PORT_level[i - DevicePort.PortInputAnalogNum + InputDigitalExtra];
                    }
                    inputSources[i].UpdateVU(lvl);
                }
            }

            if (DevicePort.DSPinputNum > 0)
            {
                for (int i = 0; i < DevicePort.DSPinputNum; i++)
                {
                    sbyte lvl = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].DSPlevel.INPUT_AFLlevel[i];
                    inputDSP[i].UpdateVU(lvl);
                }
            }
            if (DevicePort.DSPoutputNum > 0)
            {
                for (int i = 0; i < DevicePort.DSPoutputNum; i++)
                {
                    sbyte lvl = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OUTPUT_AFLlevel[i];
                    // DSP output blocks also receive the OutputLimit value alongside their level.
                    sbyte limit = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OutputLimit[i];
                    outputDSP[i].UpdateVU(lvl, limit);
                }
            }

            if (DevicePort.TotalOutputPort > 0)
            {
                for (int i = 0; i < DevicePort.TotalOutputPort; i++)
                {
                    sbyte lvl = 0;
                    if (i < DevicePort.PortOutputAnalogNum)
                    {
                        lvl = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OUTPUT_ANALOG_PORT_level[i];
                    }
                    else
                    {
                        lvl = DSPcore.lib.DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OUTPUT_DIGITAL_PORT_level[i - DevicePort.PortOutputAnalogNum + OutputDigitalExtra];
                    }
                    outputPort[i].UpdateVU(lvl);
                }
            }
        }




        /// <summary>
        /// True only while the header constructor runs; the layout methods advance ProcBar only
        /// while it is set.
        /// </summary>
        private bool Starting = true;

        #region POS

        /// <summary>
        /// Width that fits every non-empty column with 200 pixels of room each. Example: widths
        /// 120, 150, 150 and 0 give 3 columns of 150 + 200, so 1050.
        /// </summary>
        private double TargetWidth
        {
            get
            {
                int cnt = 0;
                if (this.ipsWidth > 0) cnt++;
                if (this.ipDSPWidth > 0) cnt++;
                if (this.opDSPWidth > 0) cnt++;
                if (this.opPortWidth > 0) cnt++;

                double colWidth = this.ipsWidth;
                if (this.ipDSPWidth > colWidth) colWidth = ipDSPWidth;
                if (this.opDSPWidth > colWidth) colWidth = opDSPWidth;
                if (this.opPortWidth > colWidth) colWidth = opPortWidth;

                return (colWidth + 200) * cnt;
            }
        }

        /// <summary>
        /// Example: MaxBlock 8 gives 8 * 75 = 600 pixels for every column.
        /// </summary>
        private double TargetHeight
        {
            get
            {
                return MaxBlock * BlockHeight;
            }
        }


        /// <summary>
        /// Splits ActualWidth evenly between non-empty columns and centers each column's widest
        /// block in its slot, slots placed left to right. Example: width 1000 with four columns
        /// gives slots of 250; an input column 100 wide gets left margin 75, a DSP input column 150
        /// wide gets 250 + 50 = 300.
        /// </summary>
        public async void UpdateBlock()
        {
            BrakeVU = true;

            CreateBlock();

            int cntWidth = 0;
            if (this.ipsWidth > 0) cntWidth++;
            if (this.ipDSPWidth > 0) cntWidth++;
            if (this.opDSPWidth > 0) cntWidth++;
            if (this.opPortWidth > 0) cntWidth++;

            if (cntWidth == 0) return;

            double colWidth = this.ActualWidth / cntWidth;

            double cntMargin = 0;

            double ipsMargin = 0;
            double ipDSPMargin = 0;
            double opDSPMargin = 0;
            double opPortMargin = 0;


            if (this.ipsWidth > 0)
            {
                ipsMargin = (colWidth - ipsWidth) / 2;
                cntMargin += colWidth;
            }
            if (this.ipDSPWidth > 0)
            {
                double ipdsp = colWidth - this.ipDSPWidth;
                ipdsp /= 2;
                ipDSPMargin = cntMargin + ipdsp;
                cntMargin += colWidth;
            }
            if (this.opDSPWidth > 0)
            {
                double odsp = colWidth - this.opDSPWidth;
                odsp /= 2;
                opDSPMargin = cntMargin + odsp;
                cntMargin += colWidth;
            }
            if (this.opPortWidth > 0)
            {
                double opp = colWidth - this.opPortWidth;
                opp /= 2;
                opPortMargin = cntMargin + opp;
                cntMargin += colWidth;
            }


            if (Starting) ProcBar.INCtab();


            // Each awaited column sets BlockUpdateState, whose setter redraws lines once its
            // counter passes 3; starting from 0 with all four columns present, the fourth update
            // triggers UpdateLine after every block has its margin.
            if (this.ipsWidth > 0) BlockUpdateState = await UpdateInputSourceBlock(ipsMargin);
            if (this.ipDSPWidth > 0) BlockUpdateState = await UpdateInputDSPblock(ipDSPMargin);
            if (this.opDSPWidth > 0) BlockUpdateState = await UpdateOutputDSPblock(opDSPMargin);
            if (this.opPortWidth > 0) BlockUpdateState = await UpdateOutputPortBlock(opPortMargin);

            // Meters resume only once the last column is placed.
            BrakeVU = false;
        }

        /// <summary>
        /// Task.Run only hops back through Dispatcher.Invoke, so the layout runs on the UI thread
        /// and the await lets other UI work run between columns. Rows get TargetHeight / count,
        /// never less than the tallest block, and each block is centered in its row. Example: 600
        /// and 4 inputs give rows of 150; a 60-pixel block at i = 2 gets top 300 + 45 = 345.
        /// </summary>
        private async Task<bool> UpdateInputSourceBlock(double leftMargin)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    double maxHeightSource = 0;
                    if (DevicePort.TotalInputPort > 0)
                    {
                        for (int i = 0; i < DevicePort.TotalInputPort; i++)
                        {
                            if (maxHeightSource < inputSources[i].ActualHeight) maxHeightSource = inputSources[i].ActualHeight;
                        }

                        double Targetheight = 0;
                        if (ArrangeTOP == true)
                        {
                            Targetheight = BlockHeight;
                        }
                        else
                        {
                            Targetheight = TargetHeight / DevicePort.TotalInputPort;
                        }

                        if (Targetheight < maxHeightSource) Targetheight = maxHeightSource;


                        for (int i = 0; i < DevicePort.TotalInputPort; i++)
                        {
                            double extraTop = Targetheight - inputSources[i].ActualHeight;
                            extraTop /= 2;

                            inputSources[i].Margin = new Thickness(leftMargin, i * Targetheight + extraTop, 0, 0);
                        }
                    }

                    if (Starting) ProcBar.INCtab();

                });
            });
            return true;
        }

        /// <summary>
        /// Same row layout as UpdateInputSourceBlock, applied to the DSP input blocks.
        /// </summary>
        private async Task<bool> UpdateInputDSPblock(double leftMargin)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    double maxHeightDSP = 0;
                    if (DevicePort.DSPinputNum > 0)
                    {
                        for (int i = 0; i < DevicePort.DSPinputNum; i++)
                        {
                            if (maxHeightDSP < inputDSP[i].ActualHeight) maxHeightDSP = inputDSP[i].ActualHeight;
                        }
                    }
                    double Targetheight = 0;
                    if (ArrangeTOP == true)
                    {
                        Targetheight = BlockHeight;
                    }
                    else
                    {
                        Targetheight = TargetHeight / DevicePort.DSPinputNum;
                    }

                    if (Targetheight < maxHeightDSP) Targetheight = maxHeightDSP;

                    for (int i = 0; i < DevicePort.DSPinputNum; i++)
                    {
                        double extraTop = Targetheight - inputDSP[i].ActualHeight;
                        extraTop /= 2;

                        inputDSP[i].Margin = new Thickness(leftMargin, i * Targetheight + extraTop, 0, 0);
                    }

                    if (Starting) ProcBar.INCtab();
                });
            });
            return true;
        }

        /// <summary>
        /// Same row layout, applied to the DSP output blocks.
        /// </summary>
        private async Task<bool> UpdateOutputDSPblock(double leftMargin)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    double maxHeightDSP = 0;
                    if (DevicePort.DSPoutputNum > 0)
                    {
                        for (int i = 0; i < DevicePort.DSPoutputNum; i++)
                        {
                            if (maxHeightDSP < outputDSP[i].ActualHeight) maxHeightDSP = outputDSP[i].ActualHeight;
                        }
                    }
                    double Targetheight = 0;
                    if (ArrangeTOP == true)
                    {
                        Targetheight = BlockHeight;
                    }
                    else
                    {
                        Targetheight = TargetHeight / DevicePort.DSPoutputNum;
                    }

                    if (Targetheight < maxHeightDSP) Targetheight = maxHeightDSP;

                    for (int i = 0; i < DevicePort.DSPoutputNum; i++)
                    {
                        double extraTop = Targetheight - outputDSP[i].ActualHeight;
                        extraTop /= 2;

                        outputDSP[i].Margin = new Thickness(leftMargin, i * Targetheight + extraTop, 0, 0);
                    }

                    if (Starting) ProcBar.INCtab();

                });
            });
            return true;
        }

        /// <summary>
        /// Same row layout, applied to the output port blocks.
        /// </summary>
        private async Task<bool> UpdateOutputPortBlock(double leftMargin)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    double maxHeightPort = 0;
                    if (DevicePort.TotalOutputPort > 0)
                    {
                        for (int i = 0; i < DevicePort.TotalOutputPort; i++)
                        {
                            if (maxHeightPort < outputPort[i].ActualHeight) maxHeightPort = outputPort[i].ActualHeight;
                        }
                    }
                    double Targetheight = 0;
                    if (ArrangeTOP == true)
                    {
                        Targetheight = BlockHeight;
                    }
                    else
                    {
                        Targetheight = TargetHeight / DevicePort.TotalOutputPort;
                    }

                    if (Targetheight < maxHeightPort) Targetheight = maxHeightPort;

                    for (int i = 0; i < DevicePort.TotalOutputPort; i++)
                    {
                        double extraTop = Targetheight - outputPort[i].ActualHeight;
                        extraTop /= 2;

                        outputPort[i].Margin = new Thickness(leftMargin, i * Targetheight + extraTop, 0, 0);
                    }

                    if (Starting) ProcBar.INCtab();

                });
            });
            return true;
        }

        /// <summary>
        /// Setting true counts a finished column, and past 3 the lines are redrawn. The count
        /// carries over between UpdateBlock calls and is cleared only by UpdateLine, so with fewer
        /// than four columns the redraw comes on a later call.
        /// </summary>
        private bool BlockUpdateState
        {
            get
            {
                return _BlockUpdateState;
            }
            set
            {
                _BlockUpdateState = value;

                if (value) BlockStateCount++; 
                if (BlockStateCount > 3) UpdateLine();
            }
        }
        #endregion


        /// <summary>
        /// Blocks sit by Margin with Left/Top alignment, so Margin gives their grid position.
        /// Returns -1 outside the block (edges excluded), chindex on the left half, chindex + 1 on
        /// the right half, and moves tmpLine's start to that edge, inset by gap, at mid-height.
        /// Example: left 100, width 80: x = 130 returns chindex, x = 150 returns chindex + 1.
        /// </summary>
        private int CheckMouseOverBlock(BlockModule movBlock, Point epx, int chindex)
        {
            int RetVal = -1;
            Thickness Px = movBlock.Margin;
            if (epx.X > Px.Left && epx.X < Px.Left + movBlock.ActualWidth && epx.Y > Px.Top && epx.Y < Px.Top + movBlock.ActualHeight)
            {
                if (epx.X < Px.Left + movBlock.ActualWidth / 2)
                {
                    RetVal = chindex;
                    tmpLine.X1 = Px.Left + gap;
                    tmpLine.Y1 = Px.Top + movBlock.ActualHeight / 2;
                    tmpLine.X2 = epx.X;
                    tmpLine.Y2 = epx.Y;
                }
                else
                {
                    RetVal = chindex + 1;
                    tmpLine.X1 = Px.Left + movBlock.ActualWidth - gap;
                    tmpLine.Y1 = Px.Top + movBlock.ActualHeight / 2;
                    tmpLine.X2 = epx.X;
                    tmpLine.Y2 = epx.Y;
                }
            }
            return RetVal;
        }

        #region MOUSE_EVENT
        /// <summary>
        /// Starts a drag on a left press: scans columns left to right, and the first block hit sets
        /// SelectedIndex and selStart with its side, then the scan stops. The preview line is shown
        /// even when no block is hit; MouseMove moves its end only while SelectedIndex is set.
        /// </summary>
        private void grdRouting_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed) return;
            // isTouched keeps a second press from restarting the drag before MouseUp.
            if (isTouched) return;
            isTouched = true;

            Point epx = e.GetPosition(grdRouting);

            SelectedIndex = -1;
            selStart = BlockType.NON_BLOCK;
            tmpLine.Visibility = Visibility.Visible;

            for (int i = 0; i < DevicePort.TotalInputPort; i++)
            {
                int tmpIndex = CheckMouseOverBlock(inputSources[i], epx, i);
                if (tmpIndex >= 0)
                {
                    SelectedIndex = i;
                    if (tmpIndex == i)
                    {
                        selStart = BlockType.INPUT_SOURCE;
                        break;
                    }
                    else
                    {
                        selStart = BlockType.INPUT_SOURCE_R;
                        break;
                    }
                }
            }
            if (SelectedIndex >= 0) return;
            for (int i = 0; i < DevicePort.DSPinputNum; i++)
            {
                int tmpIndex = CheckMouseOverBlock(inputDSP[i], epx, i);
                if (tmpIndex >= 0)
                {
                    SelectedIndex = i;
                    if (tmpIndex == i)
                    {
                        selStart = BlockType.INPUT_DSP;
                        break;
                    }
                    else
                    {
                        selStart = BlockType.INPUT_DSP_R;
                        break;
                    }
                }
            }
            if (SelectedIndex >= 0) return;

            for (int i = 0; i < DevicePort.DSPoutputNum; i++)
            {
                int tmpIndex = CheckMouseOverBlock(outputDSP[i], epx, i);
                if (tmpIndex >= 0)
                {
                    SelectedIndex = i;
                    if (tmpIndex == i)
                    {
                        selStart = BlockType.OUTPUT_DSP;
                        break;
                    }
                    else
                    {
                        selStart = BlockType.OUTPUT_DSP_R;
                        break;
                    }
                }
            }
            if (SelectedIndex >= 0) return;

            for (int i = 0; i < DevicePort.TotalOutputPort; i++)
            {
                int tmpIndex = CheckMouseOverBlock(outputPort[i], epx, i);
                if (tmpIndex >= 0)
                {
                    SelectedIndex = i;
                    if (tmpIndex == i)
                    {
                        selStart = BlockType.OUTPUT_PORT;
                        break;
                    }
                    else
                    {
                        selStart = BlockType.OUTPUT_PORT_R;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Ends a drag and searches only the column the start can link to: an input port, or a DSP
        /// output's left side, goes to a DSP input; a DSP input's left side to an input port; a DSP
        /// input's right side or an output port to a DSP output; a DSP output's right side to an
        /// output port. The target is recorded by its left-side type.
        /// </summary>
        private void grdRouting_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!isTouched) return;

            int startIndex = SelectedIndex;
            int endIndex = -1;

            selEnd = BlockType.NON_BLOCK;
            isTouched = false;
            SelectedIndex = -1;
            // Drag state is cleared before the early return, so a press that hit no block still
            // ends cleanly.
            tmpLine.Visibility = Visibility.Collapsed;


            if (selStart == BlockType.NON_BLOCK) return;

            Point epx = e.GetPosition(grdRouting);

            if (selStart == BlockType.INPUT_SOURCE_R || selStart == BlockType.INPUT_SOURCE || selStart == BlockType.OUTPUT_DSP)
            {
                for (int i = 0; i < DevicePort.DSPinputNum; i++)
                {
                    int tmpIndex = CheckMouseOverBlock(inputDSP[i], epx, i);
                    if (tmpIndex >= 0)
                    {
                        selEnd = BlockType.INPUT_DSP;
                        endIndex = i;
                        break;
                    }
                }
            }
            else if (selStart == BlockType.INPUT_DSP)
            {
                for (int i = 0; i < DevicePort.TotalInputPort; i++)
                {
                    int tmpIndex = CheckMouseOverBlock(inputSources[i], epx, i);
                    if (tmpIndex >= 0)
                    {
                        selEnd = BlockType.INPUT_SOURCE;
                        endIndex = i;
                        break;
                    }
                }
            }
            else if (selStart == BlockType.INPUT_DSP_R || selStart == BlockType.OUTPUT_PORT || selStart == BlockType.OUTPUT_PORT_R)
            {
                for (int i = 0; i < DevicePort.DSPoutputNum; i++)
                {
                    int tmpIndex = CheckMouseOverBlock(outputDSP[i], epx, i);
                    if (tmpIndex >= 0)
                    {
                        selEnd = BlockType.OUTPUT_DSP;
                        endIndex = i;
                        break;
                    }
                }
            }
            else if (selStart == BlockType.OUTPUT_DSP_R)
            {
                for (int i = 0; i < DevicePort.TotalOutputPort; i++)
                {
                    int tmpIndex = CheckMouseOverBlock(outputPort[i], epx, i);
                    if (tmpIndex >= 0)
                    {
                        selEnd = BlockType.OUTPUT_PORT;
                        endIndex = i;
                        break;
                    }
                }
            }

            if (selEnd != BlockType.NON_BLOCK)
                ArrangeMatrix(selStart, startIndex, selEnd, endIndex);

        }

        /// <summary>
        /// While dragging, the preview line follows the pointer, and the scroll viewer scrolls one
        /// line when the pointer comes within 5 pixels of the control's top or bottom.
        /// </summary>
        private void grdRouting_MouseMove(object sender, MouseEventArgs e)
        {
            if (isTouched)
            {
                Point epx = e.GetPosition(grdRouting);
                if (SelectedIndex >= 0)
                {
                    tmpLine.X2 = epx.X;
                    tmpLine.Y2 = epx.Y;
                }

                Point curPoint = e.GetPosition(this);
                if (curPoint.Y >= this.ActualHeight - 5) scv.LineDown();
                if (curPoint.Y <= 5) scv.LineUp();
            }

        }
        #endregion

        /// <summary>
        /// Orders the two ends by BlockType value so sel1 is the left column, then applies the
        /// change for that pair and redraws. Example: a drag from output port 2 to DSP output 1
        /// gives sel1 OUTPUT_DSP with source 1 and sel2 OUTPUT_PORT with source 2, so flag 2 of
        /// outputDSPsendTO[1] is flipped.
        /// </summary>
        private void ArrangeMatrix(BlockType selA, int sourceA, BlockType selB, int sourceB)
        {
            BlockType sel1, sel2;
            int source1, source2;
            if (selB > selA)
            {
                sel1 = selA;
                source1 = sourceA;
                sel2 = selB;
                source2 = sourceB;
            }
            else
            {
                sel1 = selB;
                source1 = sourceB;
                sel2 = selA;
                source2 = sourceA;
            }

            if (sel1 == BlockType.INPUT_SOURCE || sel1 == BlockType.INPUT_SOURCE_R)
            {
                if (sel2 == BlockType.INPUT_DSP)
                {
                    // A port replaces any earlier source of this DSP input. Port k is sent as k +
                    // 1 + InputDigitalExtra, the numbering GetDSPdata reverses; the right-click
                    // handler sends 0 to clear a source.
                    inputDSPsource[source2] = (byte)source1;
                    ManageDSP.INPUT_SOURCE(new tag_module_header(moddata.DeviceID, source2, moddata.GroupID, IOside.INPUT_DSP), (byte)(source1 + 1 + InputDigitalExtra));
                    if (evnConnectChange != null) evnConnectChange(MODULE_TYPE.MOD_INPUT_PORT, source2);
                }
            }
            else if (sel1 == BlockType.INPUT_DSP || sel1 == BlockType.INPUT_DSP_R)
            {
                if (sel2 == BlockType.OUTPUT_DSP)
                {
                    // Dropping onto an existing route removes it and onto a missing one adds it;
                    // the updated flag set and the new state (!bRes) go to ManageDSP together.
                    bool bRes = TConvert.GetUBit(inputDSPsendTO[source1], (byte)source2);
                    if (bRes)
                    {
                        inputDSPsendTO[source1] = DSPcore.lib.TConvert.SetUBit(inputDSPsendTO[source1], (byte)source2, false);
                    }
                    else
                    {
                        inputDSPsendTO[source1] = DSPcore.lib.TConvert.SetUBit(inputDSPsendTO[source1], (byte)source2, true);
                    }
                    ManageDSP.OUTPUT_MATRIX(moddata, inputDSPsendTO[source1], source1, source2, !bRes);
                    tag_module_header modData = new tag_module_header(moddata.DeviceID, source2, 0, IOside.OUTPUT_DSP);
                    if (evnConnectChange != null) evnConnectChange(MODULE_TYPE.MOD_OUTPUT_DST_MATRIX, source2);
                }
            }
            else if (sel1 == BlockType.OUTPUT_DSP || sel1 == BlockType.OUTPUT_DSP_R)
            {
                if (sel2 == BlockType.OUTPUT_PORT || sel2 == BlockType.OUTPUT_PORT_R)
                {
                    bool bRes = TConvert.GetUBit(outputDSPsendTO[source1], (byte)source2);
                    if (bRes)
                    {
                        outputDSPsendTO[source1] = DSPcore.lib.TConvert.SetUBit(outputDSPsendTO[source1], (byte)source2, false);
                    }
                    else
                    {
                        outputDSPsendTO[source1] = DSPcore.lib.TConvert.SetUBit(outputDSPsendTO[source1], (byte)source2, true);
                    }
                    // The port index sent is shifted by OutputDigitalExtra, and evnConnectChange
                    // here reports the DSP output index, not the port.
                    ManageDSP.OUTPUT_SEND_PORT(moddata, outputDSPsendTO[source1], source1, source2 + OutputDigitalExtra, !bRes);
                    tag_module_header modData = new tag_module_header(moddata.DeviceID, source2, 0, IOside.OUTPUT_DSP);
                    if (evnConnectChange != null) evnConnectChange(MODULE_TYPE.MOD_OUTPUT_PORT, source1);
                }
            }

            UpdateLine();

        }

        /// <summary>
        /// Redraws all three link stages from current block margins and routing arrays, one line at
        /// a time on the UI thread, with meters muted. Being async void, it returns to its caller
        /// at the first await, before drawing ends.
        /// </summary>
        private async void UpdateLine()
        {
            // Clearing the count here means four more column updates are needed before
            // BlockUpdateState redraws on its own.
            BlockStateCount = 0;
            BrakeVU = true;
            //Draw Source->DSP Link
            if (DevicePort.TotalInputPort > 0)
            {
                for (int i = 0; i < DevicePort.DSPinputNum; i++)
                {
                    await UpdateDSPsourceLine(i);
                }
            }

            //Draw DSP input -> DSP Output
            for (int i = 0; i < DevicePort.DSPinputNum; i++)
            {
                for (int j = 0; j < DevicePort.DSPoutputNum; j++)
                {
                    await UpdateInputDSPLine(i,j);
                }
            }

            //Draw DSP output -> Port Output
            if (DevicePort.TotalOutputPort > 0)
            {
                for (int i = 0; i < DevicePort.DSPoutputNum; i++)
                {
                    for (int j = 0; j < DevicePort.TotalOutputPort; j++)
                    {
                        await UpdateOutputDSPLine(i, j);
                    }
                }
            }
            BrakeVU = false;
        }

        /// <summary>
        /// Draws from the right edge of DSP input i's source port to the left edge of DSP input i,
        /// both at mid-height and inset by gap, matching the drag anchors in CheckMouseOverBlock;
        /// 255 or any index past the ports hides the line.
        /// </summary>
        private async Task<bool> UpdateDSPsourceLine(int i)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (inputDSPsource[i] < DevicePort.TotalInputPort)
                    {
                        inputSourcesLine[i].Visibility = Visibility.Visible;

                        inputSourcesLine[i].X1 = inputSources[inputDSPsource[i]].Margin.Left + inputSources[inputDSPsource[i]].ActualWidth - gap;
                        inputSourcesLine[i].Y1 = inputSources[inputDSPsource[i]].Margin.Top + inputSources[inputDSPsource[i]].ActualHeight / 2;
                        inputSourcesLine[i].X2 = inputDSP[i].Margin.Left + gap;
                        inputSourcesLine[i].Y2 = inputDSP[i].Margin.Top + inputDSP[i].ActualHeight / 2;
                    }
                    else
                        inputSourcesLine[i].Visibility = Visibility.Hidden;
                });
            });
            return true;
        }

        private async Task<bool> UpdateInputDSPLine(int i, int j)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    int DestIndex = i * DevicePort.DSPoutputNum + j;

                    if (TConvert.GetUBit(inputDSPsendTO[i], (byte)j))
                    {
                        inputDSPLine[DestIndex].Visibility = Visibility.Visible;
                        inputDSPLine[DestIndex].X1 = inputDSP[i].Margin.Left + inputDSP[i].ActualWidth - gap;
                        inputDSPLine[DestIndex].Y1 = inputDSP[i].Margin.Top + inputDSP[i].ActualHeight / 2;
                        inputDSPLine[DestIndex].X2 = outputDSP[j].Margin.Left + gap;
                        inputDSPLine[DestIndex].Y2 = outputDSP[j].Margin.Top + outputDSP[j].ActualHeight / 2;
                    }
                    else
                        inputDSPLine[DestIndex].Visibility = Visibility.Hidden;
                });
            });

            return true;
        }

        /// <summary>
        /// Same for DSP output i to output port j, with line index i * TotalOutputPort + j.
        /// </summary>
        private async Task<bool> UpdateOutputDSPLine(int i, int j)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    int DestIndex = i * DevicePort.TotalOutputPort + j;

                    if (TConvert.GetUBit(outputDSPsendTO[i], (byte)j))
                    {
                        outputDSPLine[DestIndex].Visibility = Visibility.Visible;
                        outputDSPLine[DestIndex].X1 = outputDSP[i].Margin.Left + outputDSP[i].ActualWidth - gap;
                        outputDSPLine[DestIndex].Y1 = outputDSP[i].Margin.Top + outputDSP[i].ActualHeight / 2;
                        outputDSPLine[DestIndex].X2 = outputPort[j].Margin.Left + gap;
                        outputDSPLine[DestIndex].Y2 = outputPort[j].Margin.Top + outputPort[j].ActualHeight / 2;
                    }
                    else
                        outputDSPLine[DestIndex].Visibility = Visibility.Hidden;
                });
            });
            return true;
        }



        /// <summary>
        /// Tag is the DSP input index; the source is cleared locally to 255 and sent to the device
        /// as 0, then lines are redrawn.
        /// </summary>
        private void SourceLine_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int lineIndex = (int)((Line)sender).Tag;
            byte sourceIndex = inputDSPsource[lineIndex];

            int columnCount = DevicePort.DSPinputNum;

            inputDSPsource[lineIndex] = 255;
            ManageDSP.INPUT_SOURCE(new tag_module_header(moddata.DeviceID, lineIndex, moddata.GroupID, IOside.INPUT_DSP), 0);
            if (evnConnectChange != null) evnConnectChange(MODULE_TYPE.MOD_INPUT_PORT, lineIndex);
            UpdateLine();
        }

        /// <summary>
        /// Splits the Tag back: tmpDestIndex holds the DSP input and tmpSourceIndex the DSP output.
        /// With DSPoutputNum 4, Tag 9 gives input 2 and output 1. Only visible lines take clicks,
        /// so the flag is set here and the toggle removes the route.
        /// </summary>
        private void InputLine_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int lineIndex = (int)((Line)sender).Tag;
            int tmpDestIndex = lineIndex / DevicePort.DSPoutputNum;
            int tmpSourceIndex = lineIndex % DevicePort.DSPoutputNum;



            bool bRes = TConvert.GetUBit(inputDSPsendTO[tmpDestIndex], (byte)tmpSourceIndex);
            if (bRes)
            {
                inputDSPsendTO[tmpDestIndex] = DSPcore.lib.TConvert.SetUBit(inputDSPsendTO[tmpDestIndex], (byte)tmpSourceIndex, false);
            }
            else
            {
                inputDSPsendTO[tmpDestIndex] = DSPcore.lib.TConvert.SetUBit(inputDSPsendTO[tmpDestIndex], (byte)tmpSourceIndex, true);
            }
            ManageDSP.OUTPUT_MATRIX(moddata, inputDSPsendTO[tmpDestIndex], tmpDestIndex, tmpSourceIndex, !bRes);
            tag_module_header modData = new tag_module_header(moddata.DeviceID, tmpSourceIndex, 0, IOside.INPUT_DSP);

            if (evnConnectChange != null) evnConnectChange(MODULE_TYPE.MOD_OUTPUT_DST_MATRIX, tmpSourceIndex);
            UpdateLine();
        }

        /// <summary>
        /// Tag / TotalOutputPort is the DSP output and the remainder the output port: with 6 ports,
        /// Tag 13 gives DSP output 2 and port 1. Sending mirrors the output case in ArrangeMatrix.
        /// </summary>
        private void OutputLine_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int lineIndex = (int)((Line)sender).Tag;
            int tmpSourceIndex = lineIndex / DevicePort.TotalOutputPort;
            int tmpDestIndex = lineIndex % DevicePort.TotalOutputPort;

            bool bRes = TConvert.GetUBit(outputDSPsendTO[tmpSourceIndex], (byte)tmpDestIndex);
            if (bRes)
            {
                outputDSPsendTO[tmpSourceIndex] = DSPcore.lib.TConvert.SetUBit(outputDSPsendTO[tmpSourceIndex], (byte)tmpDestIndex, false);
            }
            else
            {
                outputDSPsendTO[tmpSourceIndex] = DSPcore.lib.TConvert.SetUBit(outputDSPsendTO[tmpSourceIndex], (byte)tmpDestIndex, true);
            }
            ManageDSP.OUTPUT_SEND_PORT(moddata, outputDSPsendTO[tmpSourceIndex], tmpSourceIndex, tmpDestIndex + OutputDigitalExtra, !bRes);
            tag_module_header modData = new tag_module_header(moddata.DeviceID, tmpDestIndex, 0, IOside.OUTPUT_DSP);

            if (evnConnectChange != null) evnConnectChange(MODULE_TYPE.MOD_OUTPUT_PORT, tmpSourceIndex);
            UpdateLine();

        }

        /// <summary>
        /// Forwards a block's edit request unchanged to evnEdit.
        /// </summary>
        private void BlockEvn(MODULE_TYPE mod, int chindex)
        {
            if (evnEdit != null) evnEdit(mod, chindex);
        }

        /// <summary>
        /// Each resize spreads the columns over the new ActualWidth; lines follow through the
        /// BlockUpdateState counter.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBlock();
        }

        /// <summary>
        /// Queues UpdateBlock on the UI thread. UpdateBlock is async void, so the returned task
        /// completes once it reaches its first await, not after all columns are placed.
        /// </summary>
        public async Task<bool> UpdateTaskPOS()
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    UpdateBlock();
                });
            });
            return true;
        }

        /// <summary>
        /// Debounce state for UpdateBlockPos: SendCount counts requests since the last relayout,
        /// and tmrCount counts quiet ticks, 0 meaning no timer is running.
        /// </summary>
        System.Threading.Timer TickTimmer;
        bool SendingSize = false;
        int SendCount = 0;
        int tmrCount = 0;
        /// <summary>
        /// Requests a relayout without running it at once. The first call starts a one-second timer
        /// whose first tick is immediate; later calls only raise SendCount, so many calls within
        /// one tick lead to a single UpdateBlock and UpdateLine.
        /// </summary>
        public void UpdateBlockPos()
        {
            SendCount++;
            if (tmrCount == 0)
            {
                tmrCount++;
                TickTimmer = new System.Threading.Timer(s => Dispatcher.Invoke(() => tmrTick(s)), null, 0, 1000);
            }
        }

        /// <summary>
        /// Runs on the UI thread, where the timer sends it: the relayout touches the blocks and
        /// UpdateBlockPos shares the counters. SendingSize stops an overlapping tick from starting
        /// a second relayout while one is running.
        /// </summary>
        private void tmrTick(object timState)
        {
            // Pending requests are served together by one relayout, then the counter is cleared.
            if (SendCount > 0)
            {
                if (!SendingSize)
                {
                    SendingSize = true;
                    UpdateBlock();
                    UpdateLine();
                    SendingSize = false;
                    SendCount = 0;
                }
            }
            else
            {
                // tmrCount starts at 1 and each tick with nothing pending raises it, so the fourth
                // quiet tick disposes the timer and resets it to 0, letting the next
                // UpdateBlockPos start a new one. Busy ticks leave tmrCount alone, so quiet ticks
                // need not be consecutive.
                if (tmrCount > 3)
                {
                    TickTimmer.Dispose();
                    tmrCount = 0;
                }
                else
                    tmrCount++;
            }

        }



    }
}
