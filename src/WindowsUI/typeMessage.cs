namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Byte-backed message kinds, numbered 0 to 31 in order; new kinds must stay within 255.
    /// Existing numbers should not be reused or shifted, because each value selects the message to
    /// show and code may compare them numerically.
    /// </summary>
    public enum typeMessage:byte
    { 
        ResetEQ=0,
        LinkChannel=1,
        WifiPassError=2,
        WifiPassChange=3,
        WifiHostChange=4,
        WrongModelType=5,
        LoadInputFileError=6,
        LoadOutputFileError=7,
        Login=8,
        UsernamePasswordError=9,
        ClientIDerror=10,
        CustomMessage=11,
        ChangeNetworkInterface=12,
        RegisterCodeSuccess=13,
        RegisterCodeSuccesss=14,
        RevokeCodeSuccess=15,
        ErrorCodeInuse=16,
        ErrorRevoke=17,
        ErrorMultiPCdetect = 18,
        SavePresetSuccess=19,
        LoadPresetSuccess=20,
        LoadPresetFail=21,
        FactoryReset=22,
        FactoryResetSuccess=23,
        WrongFirmwareType=24,
        FirmwareFileError=25,
        UpdateFirmwareSuccess=26,
        UpdateFirmwareFail=27,
        BackupDataFail=28,
        PhantomPowerON = 29,
        JoinGroup=30,
        CONFIRM_PROGRAM=31

    }

    
}
