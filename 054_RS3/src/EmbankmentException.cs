using System;

namespace RS3
{
    /// <summary> Used to distinguish exceptions thrown by the Embankment module </summary>
    public class EmbankmentException : Exception
    {
        /// <summary> Defines Embankment exception types</summary>
        public enum EmbankmentExceptionTypes
        {
            /// <summary>
            /// Each value selects one fixed message in Message; a new value needs a matching case
            /// there, or reading Message throws NotImplementedException.
            /// </summary>
            LEFT_EMBANKMENT_TOO_NARROW, RIGHT_EMBANKMENT_TOO_NARROW, BASE_WIDTH_TOO_SMALL,
            POLYGON_OPERATION_FAILED, INVALID_STAGE, INVALID_RAIL
        }

        private EmbankmentExceptionTypes _errorCode;
        private string _sourceName;


        /// <summary> Constructor for Embankment exception </summary>
        /// <param name="errorCode"> type of the embankment exception </param>
        /// <param name="sourceName"> name of the source of the exception </param>
        public EmbankmentException(EmbankmentExceptionTypes errorCode, string sourceName)
        {
            // Only the code and source name are stored; no inner exception or base message is set,
            // so Message is the only text this exception carries.
            _errorCode = errorCode;
            _sourceName = sourceName;
        }

        /// <summary> Displays a user facing message for exceptions local to the embankment module </summary>
        public override string Message
        {
            get
            {
                string errorMessage;
                switch (_errorCode)
                {
                    case EmbankmentExceptionTypes.LEFT_EMBANKMENT_TOO_NARROW:
                        errorMessage = "Left angle is too small";
                        break;
                    case EmbankmentExceptionTypes.RIGHT_EMBANKMENT_TOO_NARROW:
                        errorMessage = "Right angle is too small";
                        break;
                    case EmbankmentExceptionTypes.BASE_WIDTH_TOO_SMALL:
                        errorMessage = "Base width too small";
                        break;
                    case EmbankmentExceptionTypes.POLYGON_OPERATION_FAILED:
                        errorMessage = "Polygon operations failed";
                        break;
                    case EmbankmentExceptionTypes.INVALID_STAGE:
                        errorMessage = "Invalid stage";
                        break;
                    case EmbankmentExceptionTypes.INVALID_RAIL:
                        errorMessage = "Invalid rail";
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // The result reads "Error on <source>: <text>", for example "Error on Embankment
                // 1: Base width too small".
                return "Error on " + _sourceName + ": " + errorMessage;
            }
        }
    }
}
