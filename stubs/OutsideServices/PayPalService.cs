// Stand-in for the PayPal REST API: the calls of Zallevia.PayPal (oauth2 token, client token,
// orders, authorizations, captures, vault payment tokens), with state in memory.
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
    public class PayPalService
    {
        private readonly HashSet<string> m_oAccessTokens = new HashSet<string>();
        private int m_iNextId = 1000;

        public string ClientId = "zallevia-client";
        public string Secret = "pp-secret";
        /// <summary>How long an authorization can be captured; reauthorizing starts it again.</summary>
        public TimeSpan AuthorizationLifetime = TimeSpan.FromDays(3);
        /// <summary>Card numbers whose issuer asks the payer to authenticate: an order paid with one waits in PAYER_ACTION_REQUIRED.</summary>
        public HashSet<string> CardsNeedingPayerAction { get; } = new HashSet<string>();

        public Dictionary<string, JObject> Orders { get; } = new Dictionary<string, JObject>();
        public Dictionary<string, JObject> Authorizations { get; } = new Dictionary<string, JObject>();
        public Dictionary<string, JObject> Captures { get; } = new Dictionary<string, JObject>();
        public Dictionary<string, JObject> Refunds { get; } = new Dictionary<string, JObject>();
        public Dictionary<string, JObject> VaultTokens { get; } = new Dictionary<string, JObject>();

        public Reply Handle(string method, string path, string authorization, string body, NameValueCollection query)
        {
            Match match;
            if (method == "POST" && path == "v1/oauth2/token")
                return Token(authorization, query);
            // Access tokens issued here are kept for the life of the process and never expire,
            // even though expires_in is reported. PayPal rejects an access token once its lifetime
            // has passed.
            if (authorization == null || !authorization.StartsWith("Bearer ") || !m_oAccessTokens.Contains(authorization.Substring(7)))
                return Error(401, "AUTHENTICATION_FAILURE", "Authentication failed due to invalid authentication credentials or a missing Authorization header.");
            if (method == "POST" && path == "v1/identity/generate-token")
                return Json(200, new JObject { ["client_token"] = Guid.NewGuid().ToString("N"), ["expires_in"] = 3600 });
            if (method == "POST" && path == "v2/checkout/orders")
                return CreateOrder(JObject.Parse(body));
            if ((match = Regex.Match(path, "^v2/checkout/orders/([^/]+)(?:/([a-z-]+))?$")).Success)
            {
                if (!Orders.TryGetValue(match.Groups[1].Value, out JObject order))
                    return NotFound();
                string action = match.Groups[2].Value;
                if (method == "PATCH" && action == string.Empty)
                    return Patch(order, JArray.Parse(body));
                if (method == "POST" && action == "confirm-payment-source")
                    return Confirm(order, JObject.Parse(body).SelectToken("payment_source.card") as JObject);
                if (method == "POST" && (action == "authorize" || action == "capture"))
                {
                    if ((string)order["status"] != "APPROVED")
                        return Error(422, "UNPROCESSABLE_ENTITY", "The order has not been approved.", "ORDER_NOT_APPROVED");
                    if (!((string)order["intent"]).Equals(action == "authorize" ? "AUTHORIZE" : "CAPTURE"))
                        return Error(422, "UNPROCESSABLE_ENTITY", "The action does not match the order's intent.", "ACTION_DOES_NOT_MATCH_INTENT");
                    return Json(201, Complete(order));
                }
            }
            if (method == "POST" && (match = Regex.Match(path, "^v2/payments/authorizations/([^/]+)/(capture|reauthorize|void)$")).Success)
                return AuthorizationAction(match.Groups[1].Value, match.Groups[2].Value, body);
            if (method == "POST" && (match = Regex.Match(path, "^v2/payments/captures/([^/]+)/refund$")).Success)
                return Refund(match.Groups[1].Value, body);
            if (path == "v3/vault/payment-tokens" && method == "POST")
            {
                JObject request = JObject.Parse(body);
                JObject card = Card(request.SelectToken("payment_source.card") as JObject, out Reply error);
                return error ?? Json(201, Vault(card, (string)request.SelectToken("payment_source.customer.id")));
            }
            if (path == "v3/vault/payment-tokens" && method == "GET")
                return Json(200, new JObject
                {
                    ["customer"] = new JObject { ["id"] = query["customer_id"] },
                    ["payment_tokens"] = new JArray(VaultTokens.Values.Where(t => (string)t["customer"]["id"] == query["customer_id"]))
                });
            if (method == "DELETE" && (match = Regex.Match(path, "^v3/vault/payment-tokens/([^/]+)$")).Success)
                return VaultTokens.Remove(match.Groups[1].Value) ? new Reply(204, string.Empty) : NotFound();
            return NotFound();
        }

        private Reply Token(string authorization, NameValueCollection query)
        {
            // grant_type is read only from the query string, because the host hands this service
            // the query and not the form-encoded body. PayPal takes grant_type in the form-encoded
            // request body.
            if (authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(ClientId + ":" + Secret)) || query["grant_type"] != "client_credentials")
                return Json(401, new JObject { ["error"] = "invalid_client", ["error_description"] = "Client Authentication failed" });
            string token = "A21" + Guid.NewGuid().ToString("N");
            m_oAccessTokens.Add(token);
            return Json(200, new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["app_id"] = "APP-" + ClientId, ["expires_in"] = 32400 });
        }

        private Reply CreateOrder(JObject request)
        {
            JObject order = new JObject
            {
                ["id"] = NextId("ORD"),
                ["intent"] = request["intent"],
                ["status"] = "CREATED",
                ["purchase_units"] = new JArray(((JArray)request["purchase_units"]).Select(u => new JObject
                {
                    ["reference_id"] = (string)u["reference_id"] ?? "default",
                    ["invoice_id"] = u["invoice_id"],
                    ["amount"] = u["amount"]
                }))
            };
            JObject card = request.SelectToken("payment_source.card") as JObject;
            if (card != null)
            {
                Reply error = Confirm(order, card);
                if (error.Status != 200)
                    return error;
                if (CardsNeedingPayerAction.Contains((string)card["number"]))
                    order["status"] = "PAYER_ACTION_REQUIRED";
                else
                    Complete(order);
            }
            Orders[(string)order["id"]] = order;
            return Json(201, order);
        }

        /// <summary>Attaches the card to the order, vaulting it when the card asks for it.</summary>
        private Reply Confirm(JObject order, JObject card)
        {
            JObject result = Card(card, out Reply error);
            if (error != null)
                return error;
            if ((string)card.SelectToken("attributes.vault.store_in_vault") == "ON_SUCCESS")
            {
                JObject token = Vault(result, (string)card.SelectToken("attributes.customer.id"));
                result["attributes"] = new JObject { ["vault"] = new JObject { ["id"] = token["id"], ["status"] = "VAULTED", ["customer"] = token["customer"] } };
            }
            order["payment_source"] = new JObject { ["card"] = result };
            order["status"] = "APPROVED";
            return Json(200, order);
        }

        /// <summary>Authorizes or captures the first purchase unit, as the order's intent says.</summary>
        private JObject Complete(JObject order)
        {
            JObject unit = (JObject)order["purchase_units"][0];
            JObject payment = new JObject { ["id"] = NextId((string)order["intent"] == "AUTHORIZE" ? "AUTH" : "CAP"), ["amount"] = unit["amount"], ["invoice_id"] = unit["invoice_id"] };
            if ((string)order["intent"] == "AUTHORIZE")
            {
                payment["status"] = "CREATED";
                payment["expiration_time"] = DateTime.UtcNow.Add(AuthorizationLifetime);
                Authorizations[(string)payment["id"]] = payment;
                unit["payments"] = new JObject { ["authorizations"] = new JArray(payment) };
            }
            else
            {
                payment["status"] = "COMPLETED";
                Captures[(string)payment["id"]] = payment;
                unit["payments"] = new JObject { ["captures"] = new JArray(payment) };
            }
            order["status"] = "COMPLETED";
            return order;
        }

        private static Reply Patch(JObject order, JArray operations)
        {
            foreach (JToken operation in operations)
            {
                Match path = Regex.Match((string)operation["path"], "^/purchase_units/@reference_id=='([^']*)'/([a-z_]+)$");
                JToken unit = path.Success ? order["purchase_units"].FirstOrDefault(u => (string)u["reference_id"] == path.Groups[1].Value) : null;
                if (unit == null)
                    return Error(422, "UNPROCESSABLE_ENTITY", "The patch path is not supported.", "INVALID_PATCH_PATH");
                unit[path.Groups[2].Value] = operation["value"];
            }
            return new Reply(204, string.Empty);
        }

        private Reply AuthorizationAction(string id, string action, string body)
        {
            if (!Authorizations.TryGetValue(id, out JObject authorization))
                return NotFound();
            string status = (string)authorization["status"];
            if (status == "VOIDED" || status == "CAPTURED")
                return Error(422, "UNPROCESSABLE_ENTITY", "The authorization has been " + status.ToLower() + ".", "AUTHORIZATION_" + status);
            if (action == "void")
            {
                authorization["status"] = "VOIDED";
                return new Reply(204, string.Empty);
            }
            if (action == "reauthorize")
            {
                authorization["expiration_time"] = DateTime.UtcNow.Add(AuthorizationLifetime);
                return Json(201, new JObject { ["id"] = id, ["status"] = "CREATED", ["expiration_time"] = authorization["expiration_time"] });
            }
            if ((DateTime)authorization["expiration_time"] < DateTime.UtcNow)
                return Error(422, "AUTHORIZATION_EXPIRED", "The authorization has expired. Reauthorize it before capturing.");
            JObject request = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            JObject capture = new JObject
            {
                ["id"] = NextId("CAP"), ["status"] = "COMPLETED", ["amount"] = request["amount"] as JObject ?? authorization["amount"],
                ["invoice_id"] = request["invoice_id"], ["final_capture"] = request["final_capture"]
            };
            Captures[(string)capture["id"]] = capture;
            // Any capture marks the authorization CAPTURED, whatever final_capture says, so it
            // cannot be captured again. PayPal leaves a partly captured authorization open as
            // PARTIALLY_CAPTURED for further captures unless final_capture is true.
            authorization["status"] = "CAPTURED";
            return Json(201, capture);
        }

        private Reply Refund(string captureId, string body)
        {
            if (!Captures.TryGetValue(captureId, out JObject capture))
                return NotFound();
            JObject request = JObject.Parse(body);
            decimal refunded = Refunds.Values.Where(r => (string)r["capture_id"] == captureId).Sum(r => (decimal)r["amount"]["value"]);
            decimal amount = (decimal?)request.SelectToken("amount.value") ?? (decimal)capture["amount"]["value"] - refunded;
            if (amount + refunded > (decimal)capture["amount"]["value"])
                return Error(422, "UNPROCESSABLE_ENTITY", "The refund amount is more than the captured amount left.", "REFUND_AMOUNT_EXCEEDED");
            JObject refund = new JObject
            {
                ["id"] = NextId("REF"), ["status"] = "COMPLETED", ["capture_id"] = captureId, ["invoice_id"] = request["invoice_id"],
                ["amount"] = new JObject { ["currency_code"] = capture["amount"]["currency_code"], ["value"] = amount.ToString("0.00") }
            };
            Refunds[(string)refund["id"]] = refund;
            return Json(201, refund);
        }

        private JObject Vault(JObject card, string customerId)
        {
            JObject token = new JObject
            {
                ["id"] = NextId("VT"),
                ["customer"] = new JObject { ["id"] = customerId ?? NextId("CUST") },
                ["payment_source"] = new JObject { ["card"] = new JObject { ["last_digits"] = card["last_digits"], ["brand"] = card["brand"], ["expiry"] = card["expiry"] } }
            };
            VaultTokens[(string)token["id"]] = token;
            return token;
        }

        /// <summary>
        /// The card as PayPal describes it back: a vaulted card by its vault_id, else a new card
        /// that must pass the Luhn check and not be expired.
        /// </summary>
        private JObject Card(JObject card, out Reply error)
        {
            error = null;
            if (card == null)
            {
                error = Error(422, "UNPROCESSABLE_ENTITY", "A payment source is required.", "MISSING_REQUIRED_PARAMETER", "/payment_source");
                return null;
            }
            if ((string)card["vault_id"] != null)
            {
                if (VaultTokens.TryGetValue((string)card["vault_id"], out JObject token))
                    return (JObject)token["payment_source"]["card"].DeepClone();
                error = Error(422, "UNPROCESSABLE_ENTITY", "The vault token is not valid.", "INVALID_PAYMENT_TOKEN", "/payment_source/card/vault_id");
                return null;
            }
            string number = ((string)card["number"] ?? string.Empty).Replace(" ", string.Empty);
            if (!Luhn(number))
                error = Error(422, "UNPROCESSABLE_ENTITY", "The requested action could not be performed, semantically incorrect, or failed business validation.",
                    "CARD_NUMBER_INVALID", "/payment_source/card/number");
            else if (!DateTime.TryParseExact((string)card["expiry"], "yyyy-MM", null, System.Globalization.DateTimeStyles.None, out DateTime expiry) || expiry.AddMonths(1) <= DateTime.UtcNow)
                error = Error(422, "UNPROCESSABLE_ENTITY", "The requested action could not be performed, semantically incorrect, or failed business validation.",
                    "CARD_EXPIRED", "/payment_source/card/expiry", (string)card["expiry"]);
            if (error != null)
                return null;
            return new JObject { ["last_digits"] = number.Substring(number.Length - 4), ["brand"] = Brand(number), ["type"] = "CREDIT", ["expiry"] = card["expiry"] };
        }

        private static bool Luhn(string number)
        {
            if (number.Length < 12 || !number.All(char.IsDigit))
                return false;
            int sum = number.Reverse().Select((c, i) => (c - '0') * (i % 2 == 1 ? 2 : 1)).Sum(d => d > 9 ? d - 9 : d);
            return sum % 10 == 0;
        }

        private static string Brand(string number)
        {
            if (number.StartsWith("4")) return "VISA";
            if (Regex.IsMatch(number, "^(5[1-5]|2[2-7])")) return "MASTERCARD";
            if (Regex.IsMatch(number, "^3[47]")) return "AMEX";
            if (Regex.IsMatch(number, "^(6011|65)")) return "DISCOVER";
            if (number.StartsWith("35")) return "JCB";
            return "UNKNOWN";
        }

        private string NextId(string prefix) => prefix + (m_iNextId++) + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();

        private static Reply NotFound() => Error(404, "RESOURCE_NOT_FOUND", "The specified resource does not exist.");

        /// <summary>PayPal's error shape: name, message and, for a failed business rule, details.</summary>
        private static Reply Error(int status, string name, string message, string issue = null, string field = null, string value = null)
        {
            JObject error = new JObject { ["name"] = name, ["message"] = message, ["debug_id"] = Guid.NewGuid().ToString("N").Substring(0, 13) };
            if (issue != null)
                error["details"] = new JArray(new JObject { ["issue"] = issue, ["field"] = field, ["value"] = value, ["description"] = message, ["location"] = "body" });
            return Json(status, error);
        }

        private static Reply Json(int status, JObject body) => new Reply(status, body.ToString(Formatting.None));
    }
}
