// Stand-in for the CrowdWisdom LMS SOAP 1.1 service: the operations that the proxy in
// Zallevia.LMS/src/Services/IntegrationService.cs calls, with state in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OutsideServices
{
    public class CrowdWisdomService
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Service = "http://ws.mycrowdwisdom.com/integration/";
        private readonly HashSet<string> m_oSessions = new HashSet<string>();

        public string Username = "zallevia";
        public string Password = "cw-secret";
        public string SystemId = "ZAL-1";

        /// <summary>Published products by id: each element of the product record by name (price also as "currency").</summary>
        public Dictionary<string, Dictionary<string, string>> Products { get; } = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>Subscriptions: the checkout record's elements, and the transactionID they came with.</summary>
        public List<Dictionary<string, string>> Subscriptions { get; } = new List<Dictionary<string, string>>();

        public Reply Handle(string body)
        {
            XElement call = XDocument.Parse(body).Descendants(Soap + "Body").Elements().First();
            string Arg(string name) => call.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            List<Dictionary<string, string>> records = call.Elements().Where(e => e.Name.LocalName == "records").Select(Fields).ToList();
            switch (call.Name.LocalName)
            {
                case "diConnect":
                    return Answer("diConnect", "vendorToken", Connect(Arg("vendorUsername"), Arg("vendorPass"), Arg("systemID")));
                case "publishProduct":
                    return Answer("publishProduct", "publishProductResult", Session(Arg("systemId"), Arg("sessionToken")) ??
                        Publish(Fields(call.Elements().First(e => e.Name.LocalName == "record"))));
                case "subscribeNotification":
                    return Answer("subscribeNotification", "subscribeNotificationResult", Session(Arg("systemID"), Arg("vendorToken")) ??
                        Subscribe(Arg("transactionID"), records));
                case "unsubscribeNotification":
                    return Answer("unsubscribeNotification", "unSubscribeNotificationResult", Session(Arg("systemID"), Arg("vendorToken")) ??
                        Unsubscribe(records));
                default:
                    return new Reply(500, new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Soap + "Fault",
                        new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Unknown operation " + call.Name.LocalName))))).ToString(), "text/xml; charset=utf-8");
            }
        }

        private string Connect(string username, string password, string systemId)
        {
            if (username != Username || password != Password || systemId != SystemId)
                return "error.authentication";
            string token = Guid.NewGuid().ToString("N");
            m_oSessions.Add(token);
            return token;
        }

        /// <summary>Null for a valid session of this system, else the error code.</summary>
        private string Session(string systemId, string token)
        {
            return systemId == SystemId && token != null && m_oSessions.Contains(token) ? null : "error.session";
        }

        private string Publish(Dictionary<string, string> record)
        {
            if (string.IsNullOrEmpty(record.ContainsKey("id") ? record["id"] : null))
                return "error.product.invalid";
            Products[record["id"]] = record;
            return "success: product " + record["id"] + " published";
        }

        private string Subscribe(string transactionId, List<Dictionary<string, string>> records)
        {
            if (records.Any(r => !r.ContainsKey("productId") || !Products.ContainsKey(r["productId"])))
                return "error.product.unknown";
            foreach (Dictionary<string, string> record in records)
            {
                record["transactionID"] = transactionId;
                Subscriptions.Add(record);
            }
            return "success: " + records.Count + " subscribed";
        }

        /// <summary>Removes the customer's subscription to the product of each record.</summary>
        private string Unsubscribe(List<Dictionary<string, string>> records)
        {
            List<Dictionary<string, string>> found = records.Select(r => Subscriptions.FirstOrDefault(s =>
                r.ContainsKey("customerId") && r.ContainsKey("productId") && s["customerId"] == r["customerId"] && s["productId"] == r["productId"])).ToList();
            if (found.Any(s => s == null))
                return "error.subscription.unknown";
            found.ForEach(s => Subscriptions.Remove(s));
            return "success: " + found.Count + " unsubscribed";
        }

        private static Dictionary<string, string> Fields(XElement record)
        {
            Dictionary<string, string> fields = record.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
            foreach (XAttribute attribute in record.Elements().SelectMany(e => e.Attributes()).Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None))
                fields[attribute.Name.LocalName] = attribute.Value;
            return fields;
        }

        private static Reply Answer(string operation, string element, string value)
        {
            XDocument answer = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", new XElement(Service + (operation + "Response"), new XElement(element, value)))));
            return new Reply(200, answer.Declaration + answer.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        }
    }
}
