/*
 * Represents a registration failure as an error code. GetRegSys4Error maps an error identifier
 * string to a new exception carrying the matching code, and null or any unrecognized string maps
 * to UNKNOWN. No message is set, so callers read the Error field.
 */
using System;

namespace Ralbevel.Registration.RegSys4
{
    /// <summary>
    /// A custom exception to represent any error occurs during the registration process
    /// </summary>
    public class RegSys4Exception : Exception
    {
        public enum REGSYS4_ERRORCODES { UNKNOWN, LICENSE_ALREADY_EXISTS, NO_INTERNET_CONNECTION, TIME_STAMP, MAX_REGISTRATIONS_EXCEEDED, INVALID_SERIAL };

        public REGSYS4_ERRORCODES Error;

        private const string ROOT = "EMRegSys";
        private const string ROOT_RESULT = "registerSerialResult";
        /// <summary>
        /// Concatenated at compile time into the path of the error message element under the
        /// registerSerialResult node.
        /// </summary>
        private const string ERROR_MESSAGE_PATH = "/" + ROOT + "/" + ROOT_RESULT + "/errors/error/Message";


        public RegSys4Exception( REGSYS4_ERRORCODES error )
        {
            this.Error = error;
        }

        /// <summary>
        /// Leaves Error at its default, UNKNOWN, the enum's first member.
        /// </summary>
        public RegSys4Exception()
        {
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and no input string maps to INVALID_SERIAL.
        /// </summary>
        public static RegSys4Exception GetRegSys4Error( string msg )
        {
            if ( msg != null )
            {
                switch ( msg )
                {
                    case "E_LICENSE_ALREADY_EXISTS":
                        return new RegSys4Exception( REGSYS4_ERRORCODES.LICENSE_ALREADY_EXISTS );

                    case "E_INTERNET_CONNECTION_REQUIRED":
                        return new RegSys4Exception( REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION );

                    case "E_TIME_STAMP":
                        return new RegSys4Exception( REGSYS4_ERRORCODES.TIME_STAMP );

                    case "E_MAX_REGISTRATIONS_EXCEEDED":
                        return new RegSys4Exception( REGSYS4_ERRORCODES.MAX_REGISTRATIONS_EXCEEDED );
                }
            }
            return new RegSys4Exception( REGSYS4_ERRORCODES.UNKNOWN );
        }
    }
}
