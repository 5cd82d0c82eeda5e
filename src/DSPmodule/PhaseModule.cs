/*
 * The ChannelSwitch base calls Switch and then ShowState on each press, so the button's Tag always
 * shows the polarity byte read back from the input or output store after ManageDSP has changed it.
 */
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// Polarity button of a channel. A press inverts it through ManageDSP and raises
    /// evnPhaseChange.
    /// </summary>
    public class PhaseModule : ChannelSwitch
    {
        public event ctrDataChange evnPhaseChange;

        protected override void ShowState()
        {
            byte pol = isInput ? ManageDSP.InputStore(modData)[modData.chindex].pol : ManageDSP.OutputStore(modData)[modData.chindex].pol;
            // Any stored value other than DSP_PHASE_NORMAL shows the inverted look.
            cmdSwitch.Tag = (kPHASE)pol == kPHASE.DSP_PHASE_NORMAL ? "phase_nor" : "phase_inv";
        }

        protected override void Switch()
        {
            if (isInput)
            {
                ManageDSP.INPUT_PHASE(modData);
            }
            else
            {
                ManageDSP.OUTPUT_PHASE(modData);
            }
            // The owner gets the linked channels with INPUT_PHASE or PHASE, by the module's side.
            evnPhaseChange?.Invoke(chLink, isInput ? MODULE_TYPE.INPUT_PHASE : MODULE_TYPE.PHASE);
        }
    }
}
