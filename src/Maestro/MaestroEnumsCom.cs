using System;

namespace Maestro
{
    #region non-device COM specific enums
    public enum EnumComPortStates
    {
        Unassigned,
        ConnectRetryWaitEnter,
        ConnectRetryWait,
        ConnectAttempt,
        Connected
    };
    public enum EnumComPortNotifications
    {
        ComPortGotConnected = 1,
        ComPortNotFound,
        ComPortUnavailable,
        ComPortClosed,
        ComPortRemoved,
        ComPortNotFunctioning,
        ComPortTimeout,
        ComPortOldFirmwareLockout,
        ComPortInternalErrorFound,
        ComPortWrongDeviceConnected,
        AsyncStatusReceived,
        AsyncWarningReceived,
        AsyncAlertReceived,
        AsyncInternalErrorReceived,
        AsyncSyntaxErrorReceived,
        AsyncVerifyReceived,
        /// <summary>
        /// Unified ComPortShare catch, so that if possible Maestro
        /// can continue to work even through a COM Exception
        /// </summary>
        ComException
    }
    #endregion
}
