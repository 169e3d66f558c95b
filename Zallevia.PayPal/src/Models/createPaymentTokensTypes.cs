/*
 * Data shapes serialized with Newtonsoft.Json for creating a PayPal order and for reading vault,
 * customer and card-attribute data back. createPaymentRequest is the root: it holds the intent, an
 * Application_Context with return URLs and page preferences, the purchase units and the payment
 * source. Money is held as currency_code and value string pairs. Classes marked with the
 * JsonObject attribute drop null reference properties when written, while unmarked classes follow
 * the serializer's default settings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zallevia.PayPal.Models
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class createPaymentRequest
    {
        /// <summary>
        /// Plain text. Enums.intent names AUTHORIZE and CAPTURE, but nothing here restricts the
        /// string to those values.
        /// </summary>
        public string intent { get; set; }
        public Application_Context application_context { get; set; }
        public List<Purchase_Units> purchase_units { get; set; }
        public Payment_Source payment_source { get; set; }
    }
    /// <summary>
    /// Null members are omitted when written, so a request can carry only the customer, only the
    /// vault, only verification, or any mix.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Attributes
    {
        public Customer customer { get; set; }
        public Vault vault { get; set; }
        public Verification verification { get; set; }
    }
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Customer
    {
        public string id { get; set; }
        public string email_address { get; set; }
        public Phone phone { get; set; }
    }
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Phone
    {
        public string phone_type { get; set; }
        public PhoneNumber phone_number { get; set; }
    }
    public class PhoneNumber
    {
        public string national_number { get; set; }
    }

    /// <summary>
    /// store_in_vault is a string, not a bool, so the exact text set is sent; id, status, links and
    /// customer are filled from responses.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Vault
    {
        public string store_in_vault { get; set; }
        public Link[] links { get; set; }
        public string status { get; set; }
        public string id { get; set; }
        public Customer customer { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Application_Context
    {
        /// <summary>
        /// Non-nullable bool, so vault is always written even though the class drops null members;
        /// false goes out when it is not set.
        /// </summary>
        public bool vault { get; set; }
        public string return_url { get; set; }
        public string cancel_url { get; set; }
        public string brand_name { get; set; }
        public string locale { get; set; }
        public string landing_page { get; set; }
        public string shipping_preference { get; set; }
        public string user_action { get; set; }
        public Payment_Method payment_method { get; set; }
        public Preferred_Payment_Source preferred_payment_source { get; set; }
        /// <summary>
        /// Both fields of StoredPaymentSource are plain text and travel inside the application
        /// context, not inside the payment source.
        /// </summary>
        public StoredPaymentSource stored_payment_source { get; set; }
    }

    public class Payment_Method
    {
        public string payee_preferred { get; set; }
        public string standard_entry_class_code { get; set; }
    }

    public class Preferred_Payment_Source
    {
        public Token token { get; set; }
    }

    public class Token
    {
        public string type { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// Each part is its own class with the same currency_code and value pair, so amounts travel as
    /// strings, for example value "12.50"; nothing in these classes checks that the parts add up.
    /// </summary>
    public class Breakdown
    {
        public Item_Total item_total { get; set; }
        public Shipping shipping { get; set; }
        public Handling handling { get; set; }
        public Tax_Total tax_total { get; set; }
        public Shipping_Discount shipping_discount { get; set; }
        public Discount discount { get; set; }
    }

    public class Item_Total
    {
        /// <summary>
        /// Kept as text so the decimal value is sent exactly as given, with no rounding by a
        /// numeric type.
        /// </summary>
        public string currency_code { get; set; }
        public string value { get; set; }
    }

    public class Shipping
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }

    public class Handling
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }

    public class Tax_Total
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }

    public class Shipping_Discount
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }

    public class Discount
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }

    public class Display_Data
    {
        public string business_email { get; set; }
        public Business_Phone business_phone { get; set; }
        public string brand_name { get; set; }
    }

    public class Business_Phone
    {
        public string country_code { get; set; }
        public string national_number { get; set; }
        public string extension_number { get; set; }
    }

    /// <summary>
    /// Airline data: each Airline entry pairs one ticket and one passenger with a list of flight
    /// legs.
    /// </summary>
    public class Supplementary_Data
    {
        public List<Airline> airline { get; set; }
    }

    public class Airline
    {
        public Ticket ticket { get; set; }
        public Passenger passenger { get; set; }
        public List<Flight_Leg_Details> flight_leg_details { get; set; }
    }

    public class Ticket
    {
        public string number { get; set; }
        public string issue_date { get; set; }
        public string issuing_carrier_code { get; set; }
        public string travel_agency_name { get; set; }
        public string travel_agency_code { get; set; }
    }

    public class Passenger
    {
        public Name name { get; set; }
        public string date_of_birth { get; set; }
        public string country_code { get; set; }
    }

    public class Name
    {
        public string full_name { get; set; }
    }

    public class Flight_Leg_Details
    {
        /// <summary>
        /// The only numeric field of a leg, written as a JSON number; dates and times stay strings
        /// in whatever format the caller sets.
        /// </summary>
        public int flight_number { get; set; }
        public string carrier_code { get; set; }
        public string service_class { get; set; }
        public string departure_date { get; set; }
        public string departure_time { get; set; }
        public string departure_airport { get; set; }
        public string arrival_airport { get; set; }
        public string stopover_code { get; set; }
        public string fare_basis_code { get; set; }
    }

    /// <summary>
    /// Different from Shipping, which is a money pair; this one only wraps an Address.
    /// </summary>
    public class Shipping1
    {
        public Address address { get; set; }
    }

    public class Address
    {
        public string address_line_1 { get; set; }
        public string address_line_2 { get; set; }
        public string admin_area_2 { get; set; }
        public string admin_area_1 { get; set; }
        public string postal_code { get; set; }
        public string country_code { get; set; }
    }

    /// <summary>
    /// quantity is a string, so a count is sent as text such as "2"; unit_amount and tax are
    /// separate currency and value pairs.
    /// </summary>
    public class Item
    {
        public string name { get; set; }
        public string description { get; set; }
        public string sku { get; set; }
        public Unit_Amount unit_amount { get; set; }
        public Tax tax { get; set; }
        public string quantity { get; set; }
        public string category { get; set; }
    }

    public class Unit_Amount
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }

    public class Tax
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// amount uses Amount1, a different type from the Amount used in captures; selected is a bool
    /// and so is always written.
    /// </summary>
    public class Option
    {
        public string id { get; set; }
        public string label { get; set; }
        public string type { get; set; }
        public Amount1 amount { get; set; }
        public bool selected { get; set; }
    }

    public class StoredPaymentSource
    {
        public string payment_initiator { get; set; }
        public string payment_type { get; set; }
    }
}
