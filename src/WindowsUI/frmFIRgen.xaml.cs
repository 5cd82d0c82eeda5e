using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// frmFIRgen.xaml 的互動邏輯
    /// </summary>
    public partial class frmFIRgen : Window
    {
        public event FIRdataEvent? evnFIRdata;
        public delegate void FIRdataEvent(double[] FirData);

        /// <summary>
        /// The header closes and minimizes the window; it has no maximize (NoResize).
        /// </summary>
        public frmFIRgen()
        {
            InitializeComponent();
            frmHeader.maxButton = CMDButtonType.Hidden;
            frmHeader.evnExit += frmHeader_evnExit;
            frmHeader.evnMinisize += frmHeader_evnMinisize;
        }

        /// <summary>
        /// ResutData holds the first generator's output; resData's lower half (0 to 511) holds the
        /// sum, and its upper half stays zero.
        /// </summary>
        private double[] ResutData = new double[512];
        private double[] resData = new double[1024];

        private void frmHeader_evnExit()
        {
            this.Close();
        }

        private void frmHeader_evnMinisize()
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void FIRgen_evnDataChange(double[] genData)
        {
            int m = genData.Length;
            // Input is capped at 512; a shorter input leaves zeros past its end.
            if (m > 512) m = 512;
            System.Array.Clear(ResutData);
            for (int i = 0; i < m; i++)
            {
                ResutData[i] = genData[i];
            }
            if(evnFIRdata != null)
                evnFIRdata(ResutData);
        }

        private void FIRgen_evnDataChange_1(double[] Coef)
        {
            int m = Coef.Length;
            if (m > 512) m = 512;
            ResutData.CopyTo(resData, 0);
            for (int i = 0; i < m; i++)
            {
                // Example: ResutData[0] = 0.2 and Coef[0] = 0.1 give resData[0] of about 0.3.
                resData[i] = ResutData[i] + Coef[i];
            }
            if (evnFIRdata != null)
                evnFIRdata(resData);
        }
    }
}
