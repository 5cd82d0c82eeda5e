namespace DSP.Controls.Knob
{
    /// <summary>
    /// The gain slider on its side, MaxDBvalue at the left down to -60 dB at the right, as the
    /// scale labels of GainSliderHor run. Unlike the upright one it reports every change of
    /// dbValue, also one set from code: GainSliderHor moves it from code on a scale-label
    /// double-click, and guards its own refresh with RESupdate.
    /// </summary>
    public class KnobSliderHor : KnobSlider
    {
        public KnobSliderHor()
        {
            horizontal = true;
            reportSet = true;
        }
    }
}
