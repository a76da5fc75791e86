using System.ComponentModel;

namespace libPCSC
{
    /// <summary>
    /// This enum contains all of the known smart card return values from
    /// winscard.reg.
    /// </summary>
    public enum PCSC_RETURN : long
    {
        /// <summary>
        /// No error.
        /// </summary>
        [Description("No error.")]
        SCARD_S_SUCCESS = 0x00000000,

        /// <summary>
        /// An internal consistency check failed.
        /// </summary>
        [Description("An internal consistency check failed.")]
        SCARD_F_INTERNAL_ERROR = 0x80100001,

        /// <summary>
        /// The action was cancelled by an SCardCancel request.
        /// </summary>
        [Description("The action was cancelled by an SCardCancel request.")]
        SCARD_E_CANCELLED = 0x80100002,

        /// <summary>
        /// The supplied handle was invalid. 
        /// </summary>
        [Description("The supplied handle was invalid. ")]
        SCARD_E_INVALID_HANDLE = 0x80100003,

        /// <summary>
        /// One or more of the supplied parameters could not be properly
        /// interpreted.
        /// </summary>
        [Description("One or more of the supplied parameters could not be properly interpreted.")]
        SCARD_E_INVALID_PARAMETER = 0x80100004,

        /// <summary>
        /// Registry startup information is missing or invalid.
        /// </summary>
        [Description("Registry startup information is missing or invalid.")]
        SCARD_E_INVALID_TARGET = 0x80100005,

        /// <summary>
        /// Not enough memory available to complete this command.
        /// </summary>
        [Description("Not enough memory available to complete this command.")]
        SCARD_E_NO_MEMORY = 0x80100006,

        /// <summary>
        /// An internal consistency timer has expired.
        /// </summary>
        [Description("An internal consistency timer has expired.")]
        SCARD_F_WAITED_TOO_LONG = 0x80100007,

        /// <summary>
        /// The data buffer to receive returned data is too small for the
        /// returned data.
        /// </summary>
        [Description("The data buffer to receive returned data is too small for the returned data.")]
        SCARD_E_INSUFFICIENT_BUFFER = 0x80100008,

        /// <summary>
        /// The specified reader name is not recognized.
        /// </summary>
        [Description("The specified reader name is not recognized.")]
        SCARD_E_UNKNOWN_READER = 0x80100009,

        /// <summary>
        /// The user-specified timeout value has expired.
        /// </summary>
        [Description("The user-specified timeout value has expired.")]
        SCARD_E_TIMEOUT = 0x8010000A,

        /// <summary>
        /// The smart card cannot be accessed because of other connections
        /// outstanding.
        /// </summary>
        [Description("The smart card cannot be accessed because of other connections outstanding.")]
        SCARD_E_SHARING_VIOLATION = 0x8010000B,

        /// <summary>
        /// The operation requires a Smart Card, but no Smart Card is currently in the device.
        /// </summary>
        [Description("The operation requires a Smart Card, but no Smart Card is currently in the device.")]
        SCARD_E_NO_SMARTCARD = 0x8010000C,

        /// <summary>
        /// The specified smart card name is not recognized.
        /// </summary>
        [Description("The specified smart card name is not recognized.")]
        SCARD_E_UNKNOWN_CARD = 0x8010000D,

        /// <summary>
        /// The system could not dispose of the media in the requested manner.
        /// </summary>
        [Description("The system could not dispose of the media in the requested manner.")]
        SCARD_E_CANT_DISPOSE = 0x8010000E,

        /// <summary>
        /// The requested protocols are incompatible with the protocol currently
        /// in use with the smart card.
        /// </summary>
        [Description("The requested protocols are incompatible with the protocol currently in use with the smart card.")]
        SCARD_E_PROTO_MISMATCH = 0x8010000F,

        /// <summary>
        /// The reader or smart card is not ready to accept commands.
        /// </summary>
        [Description("The reader or smart card is not ready to accept commands.")]
        SCARD_E_NOT_READY = 0x80100010,

        /// <summary>
        /// One or more of the supplied parameters values could not be properly
        /// interpreted.
        /// </summary>
        [Description("One or more of the supplied parameters values could not be properly interpreted.")]
        SCARD_E_INVALID_VALUE = 0x80100011,

        /// <summary>
        /// The action was cancelled by the system, presumably to log off or
        /// shut down.
        /// </summary>
        [Description("The action was cancelled by the system, presumably to log off or shut down.")]
        SCARD_E_SYSTEM_CANCELLED = 0x80100012,

        /// <summary>
        /// An internal communications error has been detected.
        /// </summary>
        [Description("An internal communications error has been detected.")]
        SCARD_F_COMM_ERROR = 0x80100013,

        /// <summary>
        /// An internal error has been detected, but the source is unknown.
        /// </summary>
        [Description("An internal error has been detected, but the source is unknown.")]
        SCARD_F_UNKNOWN_ERROR = 0x80100014,

        /// <summary>
        /// An ATR obtained from the registry is not a valid ATR string.
        /// </summary>
        [Description("An ATR obtained from the registry is not a valid ATR string.")]
        SCARD_E_INVALID_ATR = 0x80100015,

        /// <summary>
        /// An attempt was made to end a non-existent transaction.
        /// </summary>
        [Description("An attempt was made to end a non-existent transaction.")]
        SCARD_E_NOT_TRANSACTED = 0x80100016,

        /// <summary>
        /// The specified reader is not currently available for use.
        /// </summary>
        [Description("The specified reader is not currently available for use.")]
        SCARD_E_READER_UNAVAILABLE = 0x80100017,

        /// <summary>
        /// The reader cannot communicate with the card, due to ATR string
        /// configuration conflicts.
        /// </summary>
        [Description("The reader cannot communicate with the card, due to ATR string configuration conflicts.")]
        SCARD_W_UNSUPPORTED_CARD = 0x80100065,

        /// <summary>
        /// The smart card is not responding to a reset.
        /// </summary>
        [Description("The smart card is not responding to a reset.")]
        SCARD_W_UNRESPONSIVE_CARD = 0x80100066,

        /// <summary>
        /// Power has been removed from the smart card, so that further
        /// communication is not possible.
        /// </summary>
        [Description("Power has been removed from the smart card, so that further communication is not possible.")]
        SCARD_W_UNPOWERED_CARD = 0x80100067,

        /// <summary>
        /// The smart card has been reset, so any shared state information is
        /// invalid.
        /// </summary>
        [Description("The smart card has been reset, so any shared state information is invalid.")]
        SCARD_W_RESET_CARD = 0x80100068,

        /// <summary>
        /// The smart card has been removed, so further communication is not
        /// possible.
        /// </summary>
        [Description("The smart card has been removed, so further communication is not possible.")]
        SCARD_W_REMOVED_CARD = 0x80100069,

        /// <summary>
        /// The PCI Receive buffer was too small.
        /// </summary>
        [Description("The PCI Receive buffer was too small.")]
        SCARD_E_PCI_TOO_SMALL = 0x80100019,

        /// <summary>
        /// The reader driver does not meet minimal requirements for support.
        /// </summary>
        [Description("The reader driver does not meet minimal requirements for support.")]
        SCARD_E_READER_UNSUPPORTED = 0x8010001A,

        /// <summary>
        /// The reader driver did not produce a unique reader name.
        /// </summary>
        [Description("The reader driver did not produce a unique reader name.")]
        SCARD_E_DUPLICATE_READER = 0x8010001B,

        /// <summary>
        /// The smart card does not meet minimal requirements for support.
        /// </summary>
        [Description("The smart card does not meet minimal requirements for support.")]
        SCARD_E_CARD_UNSUPPORTED = 0x8010001C,

        /// <summary>
        /// The Smart card resource manager is not running.
        /// </summary>
        [Description("The Smart card resource manager is not running.")]
        SCARD_E_NO_SERVICE = 0x8010001D,

        /// <summary>
        /// The Smart card resource manager has shut down.
        /// </summary>
        [Description("The Smart card resource manager has shut down.")]
        SCARD_E_SERVICE_STOPPED = 0x8010001E,

        /// <summary>
        /// Cannot find a smart card reader.
        /// </summary>
        [Description("Cannot find a smart card reader.")]
        SCARD_E_NO_READERS_AVAILABLE = 0x8010002E,

        /// <summary>
        /// Card inserted.
        /// </summary>
        [Description("Card inserted.")]
        SCARD_W_INSERTED_CARD = 0x8010006a,

        /// <summary>
        /// Feature not supported
        /// </summary>
        [Description("Feature not supported")]
        SCARD_E_UNSUPPORTED_FEATURE = 0x8010001F,

    }// End enum
}// End namespace
