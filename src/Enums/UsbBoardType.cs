namespace GALMEZA.Hardware.Enums
{
    /// <summary>
    /// Kinds of USB boards.
    /// </summary>
    public enum UsbBoardType
    {
        Unknown,
        Auriga,
        DarkWizard,
        Helios,
        Mantis,
        VenenoModule
    }
}
