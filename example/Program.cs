using System;
using static NationalInstruments.CWIMAQControls.CWIMAQIO;

namespace Example
{
    /// <summary>
    /// Opens the board named by the first argument (img0 when there is none), drives TTL_OUT line 0
    /// HIGH, reads it back, prints the level and closes the board.
    /// </summary>
    public class Program
    {
        public static Int32 Main(string[] args)
        {
            Int32 sessionID;
            IMAQIOSignalState level;
            Check(Open(args.Length > 0 ? args[0] : "img0", out sessionID));
            Check(Drive(sessionID, IMAQIOSignalType.IMAQIO_SIGNAL_TTL_OUT, 0, IMAQIOSignalState.IMAQIO_SIGNAL_STATE_HIGH));
            Check(Read(sessionID, IMAQIOSignalType.IMAQIO_SIGNAL_TTL_OUT, 0, out level));
            Console.WriteLine(level);
            Check(Close(sessionID));
            return 0;
        }

        /// <summary>
        /// A status below 0 is printed as its text and ends the program with exit code 1.
        /// </summary>
        private static void Check(Int32 status)
        {
            if (status < 0)
            {
                String errorText;
                GetErrorText(status, out errorText);
                Console.WriteLine(errorText);
                Environment.Exit(1);
            }
        }
    }
}
