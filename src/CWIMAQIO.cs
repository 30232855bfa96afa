/*
 * Exposes a native image I/O library to .NET as static methods that pass each call straight
 * through to an export of imaqio.dll and return its Int32 status unchanged. Open hands back a
 * session ID through its out parameter, and every other method except GetErrorText takes that ID
 * as its first argument. PulseCreate likewise yields a pulse ID that PulseStart, PulseStop and
 * PulseDispose take. The class holds no state of its own, so the caller keeps both IDs and decides
 * the call order. Nothing here throws on failure: callers compare the returned code with
 * ErrorCodes.IMAQIO_ERR_GOOD and may pass it to GetErrorText for a message.
 */
using System;
using System.Runtime.InteropServices;


namespace NationalInstruments.CWIMAQControls
{
    /// <summary>
    /// Used only through static members; no instance is ever needed.
    /// </summary>
    public class CWIMAQIO
    {

        #region members

        #region enumerations

        /// <summary>
        /// Each enum here has an explicit int base, so its values cross the P/Invoke boundary as
        /// plain 32-bit integers. Their numeric values are what the native side receives, so
        /// renumbering a member changes what the library sees.
        /// </summary>
        [Guid("A15AF419-3BBA-4db1-B91E-5E039B3EEEAE")]
        public enum IMAQIOSignalState:int
        {
            IMAQIO_SIGNAL_STATE_RISING   = 0,
            IMAQIO_SIGNAL_STATE_FALLING  = 1, 
            IMAQIO_SIGNAL_STATE_HIGH     = 2, 
            IMAQIO_SIGNAL_STATE_LOW      = 3, 
            IMAQIO_SIGNAL_STATE_HI_Z     = 4
        };

        /// <summary>
        /// The two values start at 4 rather than 0, so a default(IMAQIOTimebase) of 0 names no
        /// member here.
        /// </summary>
        [Guid("DF928472-504A-4c7a-A0AE-C907E4E58E3F")]
        public enum IMAQIOTimebase:int
        {
            IMAQIO_TIMEBASE_ENCODER_TICKS = 4,
            IMAQIO_TIMEBASE_MICROSECONDS = 5
        };

        [Guid("35302EB6-9A1F-4de4-89A4-9B59EB11371F")]
        public enum IMAQIOSignalType:int
        {
            IMAQIO_SIGNAL_EXTERNAL    = 0,
            IMAQIO_SIGNAL_RTSI        = 1, 
            IMAQIO_SIGNAL_ISO_IN      = 2,
            IMAQIO_SIGNAL_ISO_OUT     = 3, 
            IMAQIO_SIGNAL_STATUS      = 4,
            IMAQIO_SIGNAL_TTL_IN      = 5, 
            IMAQIO_SIGNAL_TTL_OUT     = 6
        };

        [Guid("0933CD12-25EB-4ede-AAF8-4F545FF276D0")]
        public enum IMAQIOPolarity:int
        {
            IMAQIO_POLARITY_HIGH_TRUE = 0,
            IMAQIO_POLARITY_LOW_TRUE  = 1
        };

        /// <summary>
        /// Numbering starts at 1, so 0, the default for an uninitialised field of this type, names
        /// no member.
        /// </summary>
        [Guid("B11B6D0A-6FEE-4c12-9853-748B2D904C46")]
        public enum IMAQIOPulseMode:int
        {
            IMAQIO_PULSE_MODE_TRAIN       = 1,
            IMAQIO_PULSE_MODE_SINGLE      = 2,
            IMAQIO_PULSE_MODE_SINGLE_REARM= 3
        };

        [Guid("1DC0AC78-0D3E-4fb5-95D3-7809CB6FBE7B")]
        public enum IMAQIOAttribute:int
        {
            IMAQIO_ATTRIBUTE_PRODUCT_SELECT_CURRENT   = 0,
            IMAQIO_ATTRIBUTE_PRODUCT_SELECT_LATCHED   = 1,
            IMAQIO_ATTRIBUTE_QUADRATURE_ENCODER = 2,
            IMAQIO_ATTRIBUTE_WATCHDOG_STATUS          = 3,
            IMAQIO_ATTRIBUTE_ISOPOWER_PRESENT = 4
        };

        [Guid("6943F111-CFDF-4e2b-92F9-4560154E2899")]
        public enum IMAQIOExpirationAction:int
        {
            IMAQIO_EXPIRATION_ACTION_INDICATOR_ONLY = 0,
            IMAQIO_EXPIRATION_ACTION_ASSERT_TTL_OUT_0 = 1,
            IMAQIO_EXPIRATION_ACTION_SHUTDOWN = 2
        };

        /// <summary>
        /// Holds a single member, which SetShutdownState and the other signal methods cannot take
        /// because they use IMAQIOSignalType instead.
        /// </summary>
        [Guid("47FDCFC8-3F3F-4884-A15C-9F60C7F82299")]
        public enum IMAQIOStatusSignal:int
        {
            IMAQIO_STATUS_SIGNAL_IMMEDIATE = 0
        };

        [Guid("926263F9-8D63-40e5-A7F8-BEC10257463C")]
        public enum IMAQIOChangeDetectMode:int
        {
            IMAQIO_CHANGE_DETECT_ANY_EDGE = 0,
            IMAQIO_CHANGE_DETECT_RISING_EDGE = 1,
            IMAQIO_CHANGE_DETECT_FALLING_EDGE = 2
        };

        /// <summary>
        /// Status codes the wrappers return; IMAQIO_ERR_GOOD is 0 and every listed error is
        /// negative. The errors run in steps of one, for example DEVICE_NOT_FOUND at -1074266112
        /// and DEVICE_IN_USE one higher at -1074266111.
        /// </summary>
        [Guid("5A5A88C1-7139-4072-8324-6732E228805E")]
        public class ErrorCodes
        {
            public const int IMAQIO_ERR_GOOD = 0;
            public const int IMAQIO_ERR_DEVICE_NOT_FOUND = -1074266112;
            public const int IMAQIO_ERR_DEVICE_IN_USE = -1074266111;
            public const int IMAQIO_ERR_BAD_POINTER = -1074266110;
            public const int IMAQIO_ERR_OUT_OF_MEMORY = -1074266109;
            public const int IMAQIO_ERR_BITSTREAM_NOT_FOUND = -1074266108;
            public const int IMAQIO_ERR_ERROR_TEXT_TOO_SHORT = -1074266107;
            public const int IMAQIO_ERR_INTERNAL_ERROR = -1074266106;
            public const int IMAQIO_ERR_ERROR_NOT_FOUND = -1074266105;
            public const int IMAQIO_ERR_BAD_SESSION = -1074266104;
            public const int IMAQIO_ERR_PARAMETER_OUT_OF_RANGE = -1074266103;
            public const int IMAQIO_ERR_INSTALLATION_CORRUPT = -1074266102;
        };

        #endregion

        #region DLL imports

        /// <summary>
        /// CharSet.Ansi marshals deviceName as a narrow char string, and the out Int32 passes the
        /// address of sessionID so the native call can fill it in.
        /// </summary>
        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOOpen(string deviceName, out Int32 sessionID);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOClose(Int32 sessionID);

        /// <summary>
        /// The signal state comes back through the out parameter as a 32-bit value that is read as
        /// IMAQIOSignalState without checking that it names a defined member.
        /// </summary>
        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIORead(Int32 sessionID, IMAQIOSignalType signalType, Int32 signalNumber, out IMAQIOSignalState signalValue);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIODrive(Int32 sessionID, IMAQIOSignalType signalType, Int32 signalNumber, IMAQIOSignalState signalValue);

        /// <summary>
        /// P/Invoke binds these arguments by position, so their order and types must match the
        /// native export exactly; the new pulse's handle comes back through pulseID.
        /// </summary>
        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOPulseCreate(Int32 sessionID,
            IMAQIOTimebase DelayTimebase,
            Int32 Delay,
            IMAQIOTimebase WidthTimebase,
            Int32 Width,
            IMAQIOSignalType triggerSignalType,
            Int32 triggerSignalNumber,
            IMAQIOPolarity triggerSignalPolarity,
            IMAQIOSignalType outputSignalType,
            Int32 outputSignalNumber,
            IMAQIOPolarity outputSignalPolarity,
            IMAQIOPulseMode pulseMode,
            out Int32 pulseID);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOPulseStart(Int32 sessionID, Int32 pulseID);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOPulseStop(Int32 sessionID, Int32 pulseID);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOPulseDispose(Int32 sessionID, Int32 pulseID);




        /// <summary>
        /// Attribute values travel as a bare Int32 whatever the attribute, so the caller interprets
        /// the number.
        /// </summary>
        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOGetAttribute(Int32 sessionID, IMAQIOAttribute attribute, out Int32 val);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOSetAttribute(Int32 sessionID, IMAQIOAttribute attribute, Int32 val);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOWatchdogConfigure(Int32 sessionID, Int32 timeout, IMAQIOExpirationAction expirationAction);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOWatchdogArm(Int32 sessionID);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOWatchdogClear(Int32 sessionID);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOWatchdogWhack(Int32 sessionID);


        /// <summary>
        /// The message comes back as a COM BSTR, which the marshaler turns into a managed String
        /// and then frees, so the caller owns no native memory afterwards.
        /// </summary>
        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOGetErrorTextVB(int errorCode, [MarshalAs(UnmanagedType.BStr)]out String errorMessage);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOSetShutdownState(Int32 sessionID, IMAQIOSignalType signalType, Int32 signalNumber, IMAQIOSignalState value);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOGetShutdownState(Int32 sessionID, IMAQIOSignalType signalType, Int32 signalNumber, out IMAQIOSignalState value);

        /// <summary>
        /// The flag is a plain int rather than bool, so the value passes through without bool
        /// marshaling.
        /// </summary>
        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOEnableShutdown(Int32 sessionID, int enableShutdown);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOQueryShutdown(Int32 sessionID, out int shutdownEnabled);


        /// <summary>
        /// filter is passed through as an Int32 with no range check on this side.
        /// </summary>
        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOChangeDetectConfigure(Int32 sessionID, IMAQIOSignalType triggerType, Int32 triggerNumber, IMAQIOChangeDetectMode detectMode, Int32 filter);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOChangeDetectQuery(Int32 sessionID, IMAQIOSignalType triggerType, Int32 triggerNumber, out Int32 changed);

        [DllImport("imaqio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern Int32 imaqIOChangeDetectReset(Int32 sessionID, IMAQIOSignalType triggerType, Int32 triggerNumber);

        #endregion

        #endregion

        #region methods

        #region public methods

        /// <summary>
        /// Returns the native status code; sessionID is written by the native call and is what the
        /// other session methods take.
        /// </summary>
        public static Int32 Open(string deviceName, out Int32 sessionID)
        {
            return imaqIOOpen(deviceName, out sessionID);
        }

        /// <summary>
        /// After this call the caller should stop using sessionID; nothing here clears it.
        /// </summary>
        public static Int32 Close(Int32 sessionID)
        {
            return imaqIOClose(sessionID);
        }

        /// <summary>
        /// The status code is the return value and the read state comes back in val.
        /// </summary>
        public static Int32 Read(Int32 sessionID, IMAQIOSignalType signalType, Int32 signalNumber, out IMAQIOSignalState val)
        {
            return imaqIORead(sessionID, signalType, signalNumber, out val);
        }

        /// <summary>
        /// Passes the requested state through unchanged, HI_Z included.
        /// </summary>
        public static Int32 Drive(Int32 sessionID, IMAQIOSignalType signalType, Int32 signalNumber, IMAQIOSignalState val)
        {
            return imaqIODrive(sessionID, signalType, signalNumber, val);
        }

        /// <summary>
        /// The parameter list mirrors the extern one for one, so any change to one must be made to
        /// the other.
        /// </summary>
        public static Int32 PulseCreate(Int32 sessionID,
        IMAQIOTimebase DelayTimebase,
        Int32 Delay,
        IMAQIOTimebase WidthTimebase,
        Int32 Width,
        IMAQIOSignalType triggerSignalType,
        Int32 triggerSignalNumber,
        IMAQIOPolarity triggerSignalPolarity,
        IMAQIOSignalType outputSignalType,
        Int32 outputSignalNumber,
        IMAQIOPolarity outputSignalPolarity,
        IMAQIOPulseMode pulseMode,
        out Int32 pulseID)
        {
            // Arguments are forwarded in the same order they were received, and pulseID is filled
            // by the native call.
            return imaqIOPulseCreate(sessionID,
        DelayTimebase,
        Delay,
        WidthTimebase,
        Width,
        triggerSignalType,
        triggerSignalNumber,
        triggerSignalPolarity,
        outputSignalType,
        outputSignalNumber,
        outputSignalPolarity,
        pulseMode,
        out pulseID);    
        }

        /// <summary>
        /// pulseID should be a value produced by PulseCreate on the same session.
        /// </summary>
        public static Int32 PulseStart(Int32 sessionID, Int32 pulseID)
        {
            return imaqIOPulseStart(sessionID, pulseID);
        }

        /// <summary>
        /// Takes the same session and pulse pair as PulseStart.
        /// </summary>
        public static Int32 PulseStop(Int32 sessionID, Int32 pulseID)
        {
            return imaqIOPulseStop(sessionID, pulseID);
        }

        /// <summary>
        /// The pulse ID is passed on as is; this wrapper keeps no record of which pulses exist.
        /// </summary>
        public static Int32 PulseDispose(Int32 sessionID, Int32 pulseID)
        {
            return imaqIOPulseDispose(sessionID, pulseID);
        }

        /// <summary>
        /// Returns the status code; the attribute's value arrives in val as a raw Int32.
        /// </summary>
        public static Int32 GetAttribute(Int32 sessionID, IMAQIOAttribute attribute, out Int32 val)
        {
            return imaqIOGetAttribute(sessionID, attribute, out val);
        }

        /// <summary>
        /// val is passed as a raw Int32 with no conversion on this side.
        /// </summary>
        public static Int32 SetAttribute(Int32 sessionID, IMAQIOAttribute attribute, Int32 val)
        {
            return imaqIOSetAttribute(sessionID, attribute, val);
        }

        /// <summary>
        /// timeout goes through as an Int32 with no range check in this wrapper, and
        /// expirationAction as its integer value.
        /// </summary>
        public static Int32 WatchdogConfigure(Int32 sessionID, Int32 timeout, IMAQIOExpirationAction expirationAction)
        {
            return imaqIOWatchdogConfigure(sessionID, timeout, expirationAction);
        }

        /// <summary>
        /// The session's watchdog is passed straight to the native arm call.
        /// </summary>
        public static Int32 WatchdogArm(Int32 sessionID)
        {
            return imaqIOWatchdogArm(sessionID);
        }

        /// <summary>
        /// Like the other watchdog wrappers, takes only the session ID.
        /// </summary>
        public static Int32 WatchdogClear(Int32 sessionID)
        {
            return imaqIOWatchdogClear(sessionID);
        }

        /// <summary>
        /// Any status from the native whack call, error or not, is returned to the caller as is.
        /// </summary>
        public static Int32 WatchdogWhack(Int32 sessionID)
        {
            return imaqIOWatchdogWhack(sessionID);
        }

        /// <summary>
        /// Sets the state a signal is given on shutdown; pair it with EnableShutdown and
        /// QueryShutdown on the same session.
        /// </summary>
        public static Int32 SetShutdownState(Int32 sessionID, IMAQIOSignalType signalType, Int32 signalNumber, IMAQIOSignalState val)
        {
            return imaqIOSetShutdownState(sessionID, signalType, signalNumber, val);
        }

        /// <summary>
        /// Differs from the overload above only by the out modifier on val, and it calls
        /// imaqIOGetShutdownState, so it reads the stored state into val instead of setting it.
        /// </summary>
        public static Int32 SetShutdownState(Int32 sessionID, IMAQIOSignalType signalType, Int32 signalNumber, out IMAQIOSignalState val)
        {
            return imaqIOGetShutdownState(sessionID, signalType, signalNumber, out val);
        }

        /// <summary>
        /// enableShutdown goes through as a raw int, so any non-zero value reaches the native side
        /// unchanged.
        /// </summary>
        public static Int32 EnableShutdown(Int32 sessionID, int enableShutdown)
        {
            return imaqIOEnableShutdown(sessionID, enableShutdown);
        }

        /// <summary>
        /// The setting comes back as a raw int in shutdownEnabled.
        /// </summary>
        public static Int32 QueryShutdown(Int32 sessionID, out int shutdownEnabled)
        {
            return imaqIOQueryShutdown(sessionID, out shutdownEnabled);
        }

        /// <summary>
        /// Needs no session, so it can describe a failure from Open before any session exists.
        /// </summary>
        public static Int32 GetErrorText(int errorCode, out String errorText)
        {
            return imaqIOGetErrorTextVB(errorCode, out errorText);
        }

        /// <summary>
        /// filter is passed through as given, with no conversion here.
        /// </summary>
        public static Int32 ChangeDetectConfigure(Int32 sessionID, IMAQIOSignalType triggerType, Int32 triggerNumber, IMAQIOChangeDetectMode detectMode, Int32 filter)
        {
            return imaqIOChangeDetectConfigure(sessionID, triggerType, triggerNumber, detectMode, filter);
        }

        /// <summary>
        /// changed receives the native result as an Int32 and is not converted to bool here.
        /// </summary>
        public static Int32 ChangeDetectQuery(Int32 sessionID, IMAQIOSignalType triggerType, Int32 triggerNumber, out Int32 changed)
        {
            return imaqIOChangeDetectQuery(sessionID, triggerType, triggerNumber, out changed);
        }

        /// <summary>
        /// Takes the same trigger type and number used with ChangeDetectConfigure and
        /// ChangeDetectQuery.
        /// </summary>
        public static Int32 ChangeDetectReset(Int32 sessionID, IMAQIOSignalType triggerType, Int32 triggerNumber)
        {
            return imaqIOChangeDetectReset(sessionID, triggerType, triggerNumber);
        }

        #endregion

        #endregion
    }
}
