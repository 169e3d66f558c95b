namespace Zallevia.PayPal.Models
{
    /// <summary>
    /// Answer of the oauth2 token call; token_type and access_token make the Authorization header
    /// of every later call.
    /// </summary>
    public class oAuthResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
    }
}
