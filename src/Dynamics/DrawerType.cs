/*
 * Three compressor drawer kinds with fixed values zero through two.
 */
namespace DSP.Controls.Dynamics
{
    public enum DrawerType
    { 
        Comp0DB=0,
        Comp18DB=1,
        Comp24DB=2,
    }
}
