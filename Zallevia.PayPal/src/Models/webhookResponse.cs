namespace Zallevia.PayPal.Models
{
    /// <summary>
    /// A webhook notification as the gateway posts it.
    /// </summary>
    public class webhookResponse
    {
        public string event_type { get; set; }
        public Resource resource { get; set; }
    }
}
