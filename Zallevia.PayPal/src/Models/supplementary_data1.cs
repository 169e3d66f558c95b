/*
 * Airline itinerary data: for each airline entry, a ticket, a passenger and a list of flight legs.
 */
namespace Zallevia.PayPal.Models
{
    public class Supplementary_Data1
    {
        public Airline1[] airline { get; set; }
    }

    /// <summary>
    /// Each entry pairs one ticket and one passenger with any number of flight legs.
    /// </summary>
    public class Airline1
    {
        public Ticket1 ticket { get; set; }
        public Passenger1 passenger { get; set; }
        public Flight_Leg_Details1[] flight_leg_details { get; set; }
    }

    public class Ticket1
    {
        public string number { get; set; }
        public string issue_date { get; set; }
        public string issuing_carrier_code { get; set; }
        public string travel_agency_name { get; set; }
        public string travel_agency_code { get; set; }
    }

    public class Passenger1
    {
        public Name1 name { get; set; }
        /// <summary>
        /// Date of birth is kept as a string, not parsed into a DateTime.
        /// </summary>
        public string date_of_birth { get; set; }
        public string country_code { get; set; }
    }

    public class Name1
    {
        public string full_name { get; set; }
    }

    public class Flight_Leg_Details1
    {
        /// <summary>
        /// flight_number is the only numeric field here; dates, times, airports and codes are all
        /// strings and are passed through as text.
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
}
