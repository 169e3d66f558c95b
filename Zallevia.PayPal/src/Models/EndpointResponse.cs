/*
 * Shapes of the JSON bodies that the endpoint returns: ErrorClass for failures, and SuccessClass
 * with its nested token types for successes.
 */
using Newtonsoft.Json;

namespace Zallevia.PayPal.Models
{
    public class EndpointResponse
    {
        public class ErrorClass
        {
            public string status = "failure";
            public string error = string.Empty;
            public ErrorClass(string err)
            {
                error = err;
            } // ErrorClass constructor
            /// <summary>
            /// An empty error takes the new text as is; otherwise it is added on a new line, so "a"
            /// then "b" gives "a\nb".
            /// </summary>
            public void AppendError(string err)
            {
                if (error.Length == 0)
                {
                    error = err;
                }
                else
                {
                    error += "\n" + err;
                }
            } // AppendError function
        } // ErrorClass


        /// <summary>
        /// Null fields are left out, so only what an action set appears next to status.
        /// </summary>
        [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
        public class SuccessClass
        {
            public authTokenResponse token;
            public createPaymentResponse response;
            public savedTokenResponse tokens;
            public Payment_Tokens new_token;
            public string status = "success";
        }

        public class authTokenResponse
        {
            public string accessToken { get; set; }
            public string client_token { get; set; }
            public string client_id { get; set; }
            public string auth_type { get; set; }
        }

        public class clientTokenResponse
        {
            public string client_token { get; set; }
            public int expires_in { get; set; }
        }
    }    
}
