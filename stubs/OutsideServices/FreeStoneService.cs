// Stand-in for the FreeStone LMS REST API: the calls of Zallevia.LMS/src/FreeStone/FreestoneClient.cs,
// with basic auth and state in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    public class FreeStoneService
    {
        private int m_iNextId = 100;

        public string Username = "zallevia";
        public string Password = "fs-secret";

        public Dictionary<string, JObject> Seminars { get; } = new Dictionary<string, JObject>();
        /// <summary>The full-seminar topic of each seminar, by seminar ID.</summary>
        public Dictionary<string, JObject> Topics { get; } = new Dictionary<string, JObject>();
        public Dictionary<string, JObject> Products { get; } = new Dictionary<string, JObject>();
        public Dictionary<string, JObject> Customers { get; } = new Dictionary<string, JObject>();
        public Dictionary<string, JObject> Orders { get; } = new Dictionary<string, JObject>();

        public Reply Handle(string method, string path, string authorization, string body, NameValueCollection form)
        {
            if (authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password)))
                return Message(401, "Unauthorized");
            Match match;
            if (method == "POST" && path == "seminar")
            {
                JObject seminar = Created(Seminars, body);
                JObject topic = new JObject { ["ID"] = NextId(), ["seminar_id"] = seminar["ID"], ["name"] = seminar["name"], ["type"] = "full_seminar" };
                Topics[(string)seminar["ID"]] = topic;
                return Json(201, new JObject { ["ID"] = seminar["ID"] });
            }
            if (method == "GET" && (match = Regex.Match(path, "^seminar/([^/]+)/topics/full_seminar$")).Success)
                return Topics.TryGetValue(match.Groups[1].Value, out JObject topic) ? Json(200, topic) : Message(404, "Seminar not found");
            if (method == "PUT" && (match = Regex.Match(path, "^seminar/([^/]+)$")).Success)
                return Updated(Seminars, match.Groups[1].Value, body);
            if (method == "POST" && path == "product")
            {
                JObject product = JObject.Parse(body);
                if (!Topics.Values.Any(t => (string)t["ID"] == (string)product["topic_id"]))
                    return Message(422, "Unknown topic_id");
                return Json(201, new JObject { ["ID"] = Created(Products, body)["ID"] });
            }
            if (method == "GET" && (match = Regex.Match(path, "^customer/by_external_id/([^/]+)$")).Success)
            {
                JObject customer = Customers.Values.FirstOrDefault(c => (string)c["external_id"] == match.Groups[1].Value);
                return customer == null ? Message(404, "Customer not found") : Json(200, customer);
            }
            if (method == "POST" && path == "customer")
            {
                JObject customer = JObject.Parse(body);
                if (string.IsNullOrEmpty((string)customer["email"]) || Customers.Values.Any(c => (string)c["email"] == (string)customer["email"]))
                    return Message(422, "A customer needs a unique email");
                return Json(201, new JObject { ["ID"] = Created(Customers, body)["ID"] });
            }
            if (method == "PUT" && (match = Regex.Match(path, "^customer/([^/]+)$")).Success)
                return Updated(Customers, match.Groups[1].Value, body);
            if (method == "POST" && path == "order/external_order")
            {
                string customerId = form["customer_id"], productCode = form["product_code"];
                if (!Customers.ContainsKey(customerId ?? string.Empty))
                    return Message(404, "Customer not found");
                if (!Products.Values.Any(p => (string)p["code"] == productCode))
                    return Message(404, "No product with code " + productCode);
                JObject order = new JObject { ["order_id"] = NextId(), ["customer_id"] = customerId, ["product_code"] = productCode, ["revoked"] = false };
                Orders[(string)order["order_id"]] = order;
                return Json(200, new JObject { ["order_id"] = order["order_id"] });
            }
            if (method == "PUT" && (match = Regex.Match(path, "^order/([^/]+)/revoke$")).Success)
            {
                if (!Orders.TryGetValue(match.Groups[1].Value, out JObject order))
                    return Message(404, "Order not found");
                order["revoked"] = true;
                return new Reply(204, string.Empty);
            }
            return Message(404, "Not found");
        }

        private string NextId() => (m_iNextId++).ToString();

        private JObject Created(Dictionary<string, JObject> store, string body)
        {
            JObject item = JObject.Parse(body);
            item["ID"] = NextId();
            store[(string)item["ID"]] = item;
            return item;
        }

        private static Reply Updated(Dictionary<string, JObject> store, string id, string body)
        {
            if (!store.TryGetValue(id, out JObject item))
                return Message(404, "Not found");
            foreach (JProperty property in JObject.Parse(body).Properties().Where(p => p.Name != "ID"))
                item[property.Name] = property.Value;
            return new Reply(204, string.Empty);
        }

        private static Reply Json(int status, JObject body) => new Reply(status, body.ToString(Formatting.None));

        private static Reply Message(int status, string message) => Json(status, new JObject { ["message"] = message });
    }
}
