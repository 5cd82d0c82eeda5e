/*
 * Shows a window that lays out an array of title and content pairs as a two-column grid built in
 * code. The array constructor adds two columns, the first fixed at 150 units, then gives each
 * DetailData one 20-unit row with a bold title on the left, red when Hilight is set, and its plain
 * content on the right. The parameterless constructor loads only the XAML layout and leaves both
 * TextBlock arrays null. The exit handler closes the window, and holding the left button on the
 * border drags it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for frmDetail.xaml
    /// </summary>
    public partial class frmDetail : Window
    {
        private TextBlock[] txtTitle;
        private TextBlock[] txtContent;

        public frmDetail()
        {
            InitializeComponent();
        }

        public frmDetail(DetailData[] DataDetail)
        {
            InitializeComponent();
            // An empty array gives two columns and no rows; a null array throws here on Length.
            int count = DataDetail.Length;
            txtTitle = new TextBlock[count];
            txtContent = new TextBlock[count];

            grdDetail.ColumnDefinitions.Add(new ColumnDefinition());
            grdDetail.ColumnDefinitions.Add(new ColumnDefinition());
            grdDetail.ColumnDefinitions[0].Width = new GridLength(150d);

            for (int i = 0; i < count; i++)
            {
                grdDetail.RowDefinitions.Add(new RowDefinition());
                // Rows are indexed by i, so each new row gets its 20-unit height only if grdDetail
                // starts with no rows.
                grdDetail.RowDefinitions[i].Height = new GridLength(20d);

                txtTitle[i] = new TextBlock();
                txtTitle[i].Text = DataDetail[i].Title;
                txtTitle[i].FontWeight = FontWeights.Bold;
                if (DataDetail[i].Hilight)
                {
                    txtTitle[i].Foreground = Brushes.Red;
                }
                Grid.SetRow(txtTitle[i], i);
                Grid.SetColumn(txtTitle[i], 0);

                txtContent[i] = new TextBlock();
                txtContent[i].Text = DataDetail[i].Content;
                Grid.SetRow(txtContent[i], i);
                Grid.SetColumn(txtContent[i], 1);

                grdDetail.Children.Add(txtTitle[i]);
                grdDetail.Children.Add(txtContent[i]);
            }
        }

        private void FormHeader_evnExit()
        {
            Close();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only called while the left button is down, which it requires.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        public struct DetailData
        {
            public string Title;
            public string Content;
            public bool Hilight;

            /// <summary>
            /// Hilight defaults to false, so the title keeps the default text color.
            /// </summary>
            public DetailData(string title, string content)
            {
                Title = title;
                Content = content;
                Hilight = false;
            }

            public DetailData(string title, string content, bool hilight)
            {
                Title = title;
                Content = content;
                Hilight = hilight;
            }
        }
    }
}
