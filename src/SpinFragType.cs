/// <summary>
/// Spin-field kinds from zero to seven, covering EQ, delay units and HA_Gain.
/// </summary>
public enum SpinFragType
{ 
    EQ_QV=0,
    EQ_Gain=1,
    EQ_Freq=2,
    
    Delay_Ms=3,
    Delay_Meter=4,
    Delay_Feet=5,

    OtherType=6,

    HA_Gain=7
}
