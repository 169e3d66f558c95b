/*
 * Carries the outcome of an LMS call: a success flag, a message, the outgoing request text, an
 * external record ID, and extra key/value data for ProcessResponse to write onto the interaction.
 */
using System.Collections.Generic;

namespace Zallevia.LMS.Classes
{
    public class ResponseBase
    {
        public virtual bool success { get; set; }
        public virtual string message { get; set; }
        public virtual string request { get; set; }
        public virtual string externalID { get; set; }
        public virtual Dictionary<string, string> extraData { get; set; }

        /// <summary>
        /// Starts as a failure with empty strings and an empty extraData, so callers can add to
        /// extraData without a null check. externalID stays null until set.
        /// </summary>
        public ResponseBase()
        {
            success = false;
            message = string.Empty;
            request = string.Empty;
            extraData = new Dictionary<string, string>();
        }

        public ResponseBase(bool inSuccess, string inMessage, string inRequest)
        {
            success = inSuccess;
            message = inMessage;
            request = inRequest;
            extraData = new Dictionary<string, string>();
        }
    }
}
