/*
 * Enums for the PC/SC context scope, what happens to the card when a handle is released, the
 * sharing mode used when connecting, and which file information to request. Each value carries a
 * Description attribute for display. IpcscWrapper takes these settings as nuint, so callers cast
 * the enum values.
 */
using System.ComponentModel;

namespace libPCSC
{
    public enum SCARD_CardScope
    {
        [Description("...")]
        SCARD_SCOPE_USER = 0,
        [Description("...")]
        SCARD_SCOPE_TERMINAL = 1,
        [Description("...")]
        SCARD_SCOPE_SYSTEM = 2
    }// End enum

    /// <summary>
    /// Fits the dwDisposition parameter of IpcscWrapper.Disconnect and EndTransAction once cast to
    /// nuint.
    /// </summary>
    public enum SCARD_Disposition
    {
        [Description("Karte bleibt in unverändertem Zustand.")]
        SCARD_LEAVE_CARD = 0x000,
        [Description("Es wird ein Kartenreset durchgeführt.")]
        SCARD_RESET_CARD = 0x001,
        [Description("...")]
        SCARD_UNPOWER_CARD = 0x002,
        [Description("...")]
        SCARD_EJECT_CARD = 0x003
    }// End enum

    public enum SCARD_ShareMode
    {
        [Description("Die Karte wird exclusiv belegt.")]
        SCARD_SHARE_EXCLUSIVE = 0x0001,
        [Description("Die Karte wird im shared Modus belegt.")]
        SCARD_SHARE_SHARED = 0x0002,
        [Description("...")]
        SCARD_SHARE_DIRECT = 0x0003
    }

    /// <summary>
    /// The values differ only in bits 0x04 and 0x08, giving four two-bit codes: 0x00, 0x04, 0x08
    /// and 0x0C.
    /// </summary>
    public enum eFileInfo
    {
        [Description("File Control Information.")]
        FileInfo_FCI = 0x00,
        [Description("File Control Parameters.")]
        FileInfo_FCP = 0x04,
        [Description("FMD.")]
        FileInfo_FMD = 0x08,
        [Description("No File Info.")]
        FileInfo_NONE = 0x0C
    }
}// End namespace
