using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// Mute button of a channel; an unmuted channel offers "mute". A press toggles the mute
    /// through ManageDSP and raises evnMuteChange.
    /// </summary>
    public class MuteModule : ChannelSwitch
    {
        public event ctrDataChange evnMuteChange;

        protected override void ShowState()
        {
            byte mute = isInput ? ManageDSP.InputStore(modData)[modData.chindex].Mute : ManageDSP.OutputStore(modData)[modData.chindex].Mute;
            cmdSwitch.Tag = (kMUTE)mute == kMUTE.DSP_UNMUTE ? "mute" : "un_mute";
        }

        protected override void Switch()
        {
            if (isInput)
            {
                ManageDSP.INPUT_MUTE(modData);
            }
            else
            {
                ManageDSP.OUTPUT_MUTE(modData);
            }
            evnMuteChange?.Invoke(chLink, isInput ? MODULE_TYPE.INPUT_MUTE : MODULE_TYPE.MUTE);
        }
    }
}
