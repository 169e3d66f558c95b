namespace Zallevia.PayPal.Models
{
    /// <summary>
    /// HATEOAS links of a gateway answer; none of their fields are read.
    /// </summary>
    public class Link
    {
    }

    public class Link1
    {
    }
}
