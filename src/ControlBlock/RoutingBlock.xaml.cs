/*
 * Code-behind only loads the control's XAML-defined content and adds no logic.
 */
using System.Windows.Controls;

namespace DSP.Controls.ControlBlock;

public partial class RoutingBlock : UserControl
{
    public RoutingBlock()
    {
        InitializeComponent();
    }
}
