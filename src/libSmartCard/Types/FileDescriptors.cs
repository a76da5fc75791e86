using System;
using System.Runtime.InteropServices;

namespace libSmartCard.Types
{
    /// <summary>
    /// Values match the life cycle byte read from the card, so the gaps, such as 0x02, must stay.
    /// </summary>
    [ComVisible(true)]
    public enum LifeCycleStatus
    {
        [System.ComponentModel.Description("Unknown State")]
        Unknown = 0x00,
        [System.ComponentModel.Description("Creation State")]
        CreationState = 0x01,
        [System.ComponentModel.Description("Initialisation State")]
        IinitialisationState = 0x03,
        [System.ComponentModel.Description("Operational Deactivated")]
        OperationalDeactivated = 0x04,
        [System.ComponentModel.Description("Operational Activated")]
        OperationalActivated = 0x05,
        [System.ComponentModel.Description("Termination State")]
        TerminationState = 0x0C
    } // End enum

    /// <summary>
    /// Unknown is -1 so that it cannot clash with any real type code, DataFile being 0.
    /// </summary>
    [ComVisible(true)]
    public enum InternalFileType
    {
        [System.ComponentModel.Description("Unknown Internal File Type")]
        Unknown = -1,
        [System.ComponentModel.Description("Data File")]
        DataFile = 0,
        [System.ComponentModel.Description("EF_ATR File")]
        EF_ATR = 0x01,
        [System.ComponentModel.Description("EF_GDO File")]
        EF_GDO = 0x02,
        [System.ComponentModel.Description("EF_TranslateDO File")]
        EF_TranslateDO = 0x03,
        [System.ComponentModel.Description("EF_Key File")]
        EF_Key = 0x04,
        [System.ComponentModel.Description("EF_KeyD File")]
        EF_KeyD = 0x05,
        [System.ComponentModel.Description("EF_PWD File")]
        EF_PWD = 0x06,
        [System.ComponentModel.Description("EF_PWDD File")]
        EF_PWDD = 0x07,
        [System.ComponentModel.Description("EF_CERTD File")]
        EF_CERTD = 0x08,
        [System.ComponentModel.Description("EF_DO File")]
        EF_DO = 0x09,
        [System.ComponentModel.Description("EF_FCI File")]
        EF_FCI = 0x0A,
        [System.ComponentModel.Description("EF_Rule File")]
        EF_Rule = 0x0B,
        [System.ComponentModel.Description("EF_SE File")]
        EF_SE = 0x0C
    }// End enum

    /// <summary>
    /// Values are the low bits of the file descriptor byte read from the card.
    /// </summary>
    [ComVisible(true)]
    public enum FileDescriptor : int
    {
        /// <summary>
        /// File Descriptor TransparentEF
        /// </summary>
        Transparent = 0x01,
        /// <summary>
        /// File Descriptor LinearEF Fixed
        /// </summary>
        LinearFixed = 0x02,
        /// <summary>
        /// File Descriptor LinearEF Fixed TLV
        /// </summary>
        LinearFixedTLV = 0x03,
        /// <summary>
        /// File Descriptor LinearEF Variable
        /// </summary>
        LinearVariable = 0x04,
        /// <summary>
        /// File descriptor LinearEF Variable TLV
        /// </summary>
        LinearVariableTLV = 0x05,
        /// <summary>
        /// Zyklisch, fixed Length. Keine Records-Länge.
        /// </summary>
        ZyklischFixed = 0x06,
        /// <summary>
        /// Zyklisch, fixed length. TLV.
        /// </summary>
        ZyklischFixedTLV = 0x07,
        /// <summary>
        /// Linear Variable mit Datenlänge im ersten Byte.
        /// </summary>
        LinearVariableLocal = 0x14
    };//End enum
}// End namespace
