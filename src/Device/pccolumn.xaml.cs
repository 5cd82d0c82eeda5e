/*
 * Displays one row of the connected-PC list: the row number, and the name, IP and a status key
 * taken from ConnPC.PCdata at a given index. The status key is passed to labStatus as its
 * DataContext. UpdateData(pcID, ind) stores the index before numbering the row, so the tooltip
 * shows the same index.
 */
using DSPcore.lib;
using static DSPcore.lib.kStruct;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.Device
{
    public partial class pcColumn : UserControl
    {
        /// <summary>
        /// PCid is the index into ConnPC.PCdata. ROW is the displayed position.
        /// </summary>
        private int PCid;
        private int ROW;

        public pcColumn()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Index 3 displays as "3#".
        /// </summary>
        public void RowIND(int ind)
        {
            this.ROW = ind;
            tbxNo.Text = this.ROW.ToString() + "#";
            // PCid here is whatever the last UpdateData stored. The two-argument overload stores
            // it first.
            tbxNo.ToolTip = "PC Index = " + this.PCid.ToString();
        }

        public void UpdateData(int pcID)
        {
            PCid = pcID;
            tbxName.Text = ConnPC.PCdata[PCid].Name;
            tbxIP.Text = ConnPC.PCdata[PCid].ipString;

            // Index 0 is treated as this machine, so its status comes from MyPCdata. A master
            // shows "pc_master" and anything else shows "pc_my".
            if (PCid == 0)
            {
                if (ConnPC.MyPCdata.pcMode == PC_MODE.MASTER)
                {
                    labStatus.DataContext = "pc_master";
                }
                else
                {
                    labStatus.DataContext = "pc_my";
                }
            }
            else
            {
                // SLAVE and SLAVE_SEND both map to "pc_online". Any mode not listed here leaves
                // the previous DataContext in place.
                if (ConnPC.PCdata[pcID].pcMode == PC_MODE.SLAVE)
                {
                    labStatus.DataContext = "pc_online";
                }
                else if (ConnPC.PCdata[pcID].pcMode == PC_MODE.OFFLINE)
                {
                    labStatus.DataContext = "pc_offline";
                }
                else if (ConnPC.PCdata[pcID].pcMode == PC_MODE.MASTER)
                {
                    labStatus.DataContext = "pc_master";
                }
                else if (ConnPC.PCdata[pcID].pcMode == PC_MODE.SLAVE_SEND)
                {
                    labStatus.DataContext = "pc_online";
                }
            }
        }

        public void UpdateData(int pcID, int ind)
        {
            UpdateData(pcID);
            RowIND(ind);
        }
    }
}
