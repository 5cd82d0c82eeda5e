/*
 * Declares the panel's data-change event and the PropertyChanged plumbing. SendGain raises the
 * event with the linked channels after a gain send.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DSP.Controls.Device;

public partial class NorneRoOutputEditor
{
    public delegate void ctrDataChange(int[] link, DSPcore.lib.kStruct.MODULE_TYPE modType);

    public event ctrDataChange evnDataChange;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
