namespace GALMEZA.CommonModels
{
    /// <summary>
    /// Kind of a hardware device; written to the devices file by name.
    /// </summary>
    public enum HardwareDeviceType
    {
        UnknownDevice,
        Veneno,
        VenenoPro,
        Veneno32Pro,
        Jupiter,
        StateMachineController,
        XOC,
        Leviathan,
        Rigel,
        Aquarius,
        GenericUart,
        VisionLamp,
        Spectrum,
        Scanner,
        ChromaSense,
        Auriga,
        DarkWizard,
        Helios,
        Mantis,
        VenenoModules
    }
}
