/*
 * Byte-backed dialog results from zero to eight, including send directions and H_ variants.
 */
namespace DSP.Controls.WindowsUI
{
    public enum ResultMessage : byte
    { 
        yes=0,
        no=1,
        ok=2,
        cancel=3,
        apply=4,
        sendAB=5,
        sendBA=6,
        H_yes=7,
        H_ok=8,
    }
}
