/*
 * Runs the CWIMAQIO calls against board img0 and compares each returned status with the ErrorCodes
 * constants, plus the values read back through out parameters. xUnit builds a new instance for
 * each test, so every test gets a fresh session from the constructor and loses it in Dispose.
 * Several tests need a set order of calls: configure before arm, create before start, set before
 * query. The watchdog tests sleep so that a short timeout can expire before its effect is read.
 */
using System;
using System.Threading;
using Xunit;
using static NationalInstruments.CWIMAQControls.CWIMAQIO;
using static NationalInstruments.CWIMAQControls.CWIMAQIO.ErrorCodes;
using static NationalInstruments.CWIMAQControls.CWIMAQIO.IMAQIOAttribute;
using static NationalInstruments.CWIMAQControls.CWIMAQIO.IMAQIOExpirationAction;
using static NationalInstruments.CWIMAQControls.CWIMAQIO.IMAQIOSignalState;
using static NationalInstruments.CWIMAQControls.CWIMAQIO.IMAQIOSignalType;

namespace Tests
{
    /// <summary>
    /// One test a job, each on a session of img0 that the constructor opens and Dispose closes; the
    /// driver's stand-in keeps its boards for the whole test process.
    /// </summary>
    public class CWIMAQIOTests : IDisposable
    {
        /// <summary>
        /// Assigned through the out argument of Open in the constructor, which is allowed for a
        /// readonly field.
        /// </summary>
        private readonly Int32 sessionID;

        public CWIMAQIOTests()
        {
            // A failed open fails the test before its body runs.
            Assert.Equal(IMAQIO_ERR_GOOD, Open("img0", out sessionID));
        }

        public void Dispose()
        {
            // The status is ignored because OpenAndClose has already closed this session, and a
            // second Close returns IMAQIO_ERR_BAD_SESSION.
            Close(sessionID);
        }

        [Fact]
        public void OpenAndClose()
        {
            Int32 otherSessionID;
            Assert.Equal(IMAQIO_ERR_GOOD, Close(sessionID));
            // Closing an already closed session is reported as an error rather than passing
            // silently.
            Assert.Equal(IMAQIO_ERR_BAD_SESSION, Close(sessionID));
            Assert.Equal(IMAQIO_ERR_DEVICE_NOT_FOUND, Open("img9", out otherSessionID));
        }

        [Fact]
        public void DriveAndRead()
        {
            IMAQIOSignalState level;
            Assert.Equal(IMAQIO_ERR_GOOD, Drive(sessionID, IMAQIO_SIGNAL_TTL_OUT, 1, IMAQIO_SIGNAL_STATE_HIGH));
            // HI_Z is a level that can be driven and read back, as well as HIGH.
            Assert.Equal(IMAQIO_ERR_GOOD, Drive(sessionID, IMAQIO_SIGNAL_TTL_OUT, 2, IMAQIO_SIGNAL_STATE_HI_Z));
            Assert.Equal(IMAQIO_ERR_GOOD, Read(sessionID, IMAQIO_SIGNAL_TTL_OUT, 1, out level));
            Assert.Equal(IMAQIO_SIGNAL_STATE_HIGH, level);
            Assert.Equal(IMAQIO_ERR_GOOD, Read(sessionID, IMAQIO_SIGNAL_TTL_OUT, 2, out level));
            Assert.Equal(IMAQIO_SIGNAL_STATE_HI_Z, level);
            Assert.Equal(IMAQIO_ERR_PARAMETER_OUT_OF_RANGE, Read(sessionID, IMAQIO_SIGNAL_TTL_OUT, 8, out level));
        }

        [Fact]
        public void Pulses()
        {
            Int32 pulseID;
            // Takes two timebase and value pairs, an input signal and line with its polarity, an
            // output signal and line with its polarity, and a mode. The new pulse is returned
            // through pulseID.
            Assert.Equal(IMAQIO_ERR_GOOD, PulseCreate(sessionID,
                IMAQIOTimebase.IMAQIO_TIMEBASE_ENCODER_TICKS, 10,
                IMAQIOTimebase.IMAQIO_TIMEBASE_MICROSECONDS, 5,
                IMAQIO_SIGNAL_TTL_IN, 0, IMAQIOPolarity.IMAQIO_POLARITY_HIGH_TRUE,
                IMAQIO_SIGNAL_TTL_OUT, 0, IMAQIOPolarity.IMAQIO_POLARITY_LOW_TRUE,
                IMAQIOPulseMode.IMAQIO_PULSE_MODE_TRAIN, out pulseID));
            Assert.Equal(IMAQIO_ERR_GOOD, PulseStart(sessionID, pulseID));
            Assert.Equal(IMAQIO_ERR_GOOD, PulseStop(sessionID, pulseID));
            Assert.Equal(IMAQIO_ERR_GOOD, PulseDispose(sessionID, pulseID));
            // A disposed pulse ID is reported as out of range, not as a bad session.
            Assert.Equal(IMAQIO_ERR_PARAMETER_OUT_OF_RANGE, PulseStart(sessionID, pulseID));
        }

        [Fact]
        public void Attributes()
        {
            Int32 val;
            // Both attributes are set before either is read, so each read also checks that the
            // other set did not overwrite it.
            Assert.Equal(IMAQIO_ERR_GOOD, SetAttribute(sessionID, IMAQIO_ATTRIBUTE_PRODUCT_SELECT_CURRENT, 5));
            Assert.Equal(IMAQIO_ERR_GOOD, SetAttribute(sessionID, IMAQIO_ATTRIBUTE_QUADRATURE_ENCODER, 7));
            Assert.Equal(IMAQIO_ERR_GOOD, GetAttribute(sessionID, IMAQIO_ATTRIBUTE_PRODUCT_SELECT_CURRENT, out val));
            Assert.Equal(5, val);
            Assert.Equal(IMAQIO_ERR_GOOD, GetAttribute(sessionID, IMAQIO_ATTRIBUTE_QUADRATURE_ENCODER, out val));
            Assert.Equal(7, val);
        }

        [Fact]
        public void Watchdog()
        {
            Int32 status;
            IMAQIOSignalState level;
            // A long timeout followed by a whack right after arming keeps the status at 0.
            Assert.Equal(IMAQIO_ERR_GOOD, WatchdogConfigure(sessionID, 60000, IMAQIO_EXPIRATION_ACTION_INDICATOR_ONLY));
            Assert.Equal(IMAQIO_ERR_GOOD, WatchdogArm(sessionID));
            Assert.Equal(IMAQIO_ERR_GOOD, WatchdogWhack(sessionID));
            Assert.Equal(IMAQIO_ERR_GOOD, GetAttribute(sessionID, IMAQIO_ATTRIBUTE_WATCHDOG_STATUS, out status));
            Assert.Equal(0, status);

            Assert.Equal(IMAQIO_ERR_GOOD, WatchdogConfigure(sessionID, 1, IMAQIO_EXPIRATION_ACTION_ASSERT_TTL_OUT_0));
            Assert.Equal(IMAQIO_ERR_GOOD, WatchdogArm(sessionID));
            Thread.Sleep(100);
            Assert.Equal(IMAQIO_ERR_GOOD, GetAttribute(sessionID, IMAQIO_ATTRIBUTE_WATCHDOG_STATUS, out status));
            Assert.Equal(1, status);
            Assert.Equal(IMAQIO_ERR_GOOD, Read(sessionID, IMAQIO_SIGNAL_TTL_OUT, 0, out level));
            Assert.Equal(IMAQIO_SIGNAL_STATE_HIGH, level);

            // Clearing returns the status to 0 after an expiry.
            Assert.Equal(IMAQIO_ERR_GOOD, WatchdogClear(sessionID));
            Assert.Equal(IMAQIO_ERR_GOOD, GetAttribute(sessionID, IMAQIO_ATTRIBUTE_WATCHDOG_STATUS, out status));
            Assert.Equal(0, status);
        }

        [Fact]
        public void Shutdown()
        {
            IMAQIOSignalState level;
            int shutdownEnabled;
            // The first overload stores the shutdown level, and the out overload reads it back.
            Assert.Equal(IMAQIO_ERR_GOOD, SetShutdownState(sessionID, IMAQIO_SIGNAL_TTL_OUT, 3, IMAQIO_SIGNAL_STATE_HIGH));
            Assert.Equal(IMAQIO_ERR_GOOD, SetShutdownState(sessionID, IMAQIO_SIGNAL_TTL_OUT, 3, out level));
            Assert.Equal(IMAQIO_SIGNAL_STATE_HIGH, level);
            Assert.Equal(IMAQIO_ERR_GOOD, EnableShutdown(sessionID, 1));
            Assert.Equal(IMAQIO_ERR_GOOD, QueryShutdown(sessionID, out shutdownEnabled));
            Assert.Equal(1, shutdownEnabled);

            Assert.Equal(IMAQIO_ERR_GOOD, WatchdogConfigure(sessionID, 1, IMAQIO_EXPIRATION_ACTION_SHUTDOWN));
            Assert.Equal(IMAQIO_ERR_GOOD, WatchdogArm(sessionID));
            Thread.Sleep(100);
            Assert.Equal(IMAQIO_ERR_GOOD, Read(sessionID, IMAQIO_SIGNAL_TTL_OUT, 3, out level));
            Assert.Equal(IMAQIO_SIGNAL_STATE_HIGH, level);
        }

        [Fact]
        public void ErrorText()
        {
            String notFoundText;
            String badSessionText;
            String unknownText;
            Assert.Equal(IMAQIO_ERR_GOOD, GetErrorText(IMAQIO_ERR_DEVICE_NOT_FOUND, out notFoundText));
            Assert.Equal(IMAQIO_ERR_GOOD, GetErrorText(IMAQIO_ERR_BAD_SESSION, out badSessionText));
            // The pattern needs one or more characters from space to tilde, which is printable
            // ASCII only.
            Assert.Matches("^[ -~]+$", notFoundText);
            Assert.Matches("^[ -~]+$", badSessionText);
            Assert.NotEqual(notFoundText, badSessionText);
            // An unknown code gives a status of its own and a null text.
            Assert.Equal(IMAQIO_ERR_ERROR_NOT_FOUND, GetErrorText(12345, out unknownText));
            Assert.Null(unknownText);
        }

        [Fact]
        public void ChangeDetection()
        {
            Int32 changed;
            Assert.Equal(IMAQIO_ERR_GOOD, ChangeDetectConfigure(sessionID, IMAQIO_SIGNAL_TTL_OUT, 4, IMAQIOChangeDetectMode.IMAQIO_CHANGE_DETECT_RISING_EDGE, 0));
            Assert.Equal(IMAQIO_ERR_GOOD, Drive(sessionID, IMAQIO_SIGNAL_TTL_OUT, 4, IMAQIO_SIGNAL_STATE_HIGH));
            Assert.Equal(IMAQIO_ERR_GOOD, ChangeDetectQuery(sessionID, IMAQIO_SIGNAL_TTL_OUT, 4, out changed));
            Assert.Equal(1, changed);
            Assert.Equal(IMAQIO_ERR_GOOD, ChangeDetectReset(sessionID, IMAQIO_SIGNAL_TTL_OUT, 4));
            Assert.Equal(IMAQIO_ERR_GOOD, ChangeDetectQuery(sessionID, IMAQIO_SIGNAL_TTL_OUT, 4, out changed));
            Assert.Equal(0, changed);
            Assert.Equal(IMAQIO_ERR_GOOD, Drive(sessionID, IMAQIO_SIGNAL_TTL_OUT, 4, IMAQIO_SIGNAL_STATE_LOW));
            Assert.Equal(IMAQIO_ERR_GOOD, ChangeDetectQuery(sessionID, IMAQIO_SIGNAL_TTL_OUT, 4, out changed));
            Assert.Equal(0, changed);
        }
    }
}
