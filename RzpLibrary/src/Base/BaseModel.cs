/*
 * Carries an operation's outcome. The parameterless constructor marks it ok, and the exception
 * constructor stores the exception and marks it as an error.
 */
using RzpLibrary.Enums;
using System.Xml.Serialization;
using static RzpLibrary.Enums.CSZUPEnums;

namespace RzpLibrary.Base
{
    public class BaseModel
    {
        /// <summary>
        /// Keeps the exception object out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public Exception? Error { get; set; }
        /// <summary>
        /// Joins the message and the inner exception's message with ", ", and gives an empty string
        /// when Error is null.
        /// </summary>
        public string ErrorInfo => (Error != null ? Error.Message + (Error.InnerException is not null ? ", " + Error.InnerException.Message : "") : "");
        public Result Result { get; set; }

        public BaseModel()
        {
            Result = Result.ok;
        }
        public BaseModel(Exception exp)
        {
            Error = exp;
            Result = Result.error;
        }
    }
}
