// The start: a short console example that does the host's part, firing the parts' code as the
// host would, on the stand-ins in stubs/.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Zallevia.Applications.OrderEntry.Payments;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.Framework.DataServices;
using Zallevia.Integrations;
using Zallevia.Integrations.Interface;
using Zallevia.Integrations.Utilities;
using Zallevia.PayPal;
using Zallevia.PayPal.Endpoint;
using Zallevia.Services.Framework.Endpoints;

namespace ZalleviaHost
{
    public static class Program
    {
        /// <summary>
        /// Returns the process exit code: 0 when the chosen action succeeds, 1 when it fails or
        /// finds nothing, and 2 after printing usage for a missing or unknown action. The
        /// integration, authorize and capture actions need a second argument, and the integration
        /// and authorize actions parse it as a long, so a missing or non-numeric one throws instead
        /// of giving a code.
        /// </summary>
        public static int Main(string[] args)
        {
            // The application and the data access are built from the same credentials instance.
            UserCredentials credentials = new UserCredentials();
            ZalleviaApplication app = new ZalleviaApplication(credentials);
            DataAction data = new DataAction(credentials);
            // With no arguments the switch sees the empty string and falls through to the usage
            // text.
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "integration":
                    IIntegrationSystem system = Helpers.GetIntegrationSystem(app, data, long.Parse(args[1]));
                    // A null connector for the given ID is reported and exits with 1.
                    if (system == null)
                    {
                        Console.WriteLine("No integration system " + args[1]);
                        return 1;
                    }
                    Console.WriteLine("Class: " + system.GetType().FullName);
                    // The cast requires the connector to derive from IntegrationSystemBase, where
                    // attributes is read; a class that only implements IIntegrationSystem would
                    // throw InvalidCastException here.
                    foreach (KeyValuePair<string, string> attribute in ((IntegrationSystemBase)system).attributes)
                        Console.WriteLine("  " + attribute.Key + " = " + attribute.Value);
                    return 0;
                case "component":
                    return RunComponent(app, args);
                case "authorize":
                    return Authorize(app, data, long.Parse(args[1]));
                case "capture":
                    return Capture(app, data, args[1]);
                case "serve":
                    // The port defaults to 8086 when none is given.
                    return Serve(args.Length > 1 ? int.Parse(args[1]) : 8086);
                default:
                    Console.WriteLine("usage: ZalleviaHost integration <IntegrationSystemID>");
                    Console.WriteLine("       ZalleviaHost component <ClassName> [Name=Value ...]   (GEObject=<Entity>:<ID> loads that record)");
                    Console.WriteLine("       ZalleviaHost authorize <PaymentID> | capture <ProcessorRefNumber> | serve [port]");
                    return 2;
            }
        }

        /// <summary>
        /// Fires a process component as the host's pipeline does: creates it from its assembly
        /// (the first two parts of its name), sets its properties, then calls Config and Run.
        /// </summary>
        private static int RunComponent(ZalleviaApplication app, string[] args)
        {
            string className = args[1];
            // The assembly is the first two dot-separated parts of the class name:
            // Zallevia.LMS.ProcessInteractionRecordPC gives Zallevia.LMS. A name with fewer than
            // two parts makes string.Join throw ArgumentOutOfRangeException.
            string assemblyName = string.Join(".", className.Split('.'), 0, 2);
            // The created object must implement IProcessComponent, or the cast throws
            // InvalidCastException.
            IProcessComponent component = (IProcessComponent)app.CreateInstanceFromRepository(className, assemblyName, className);
            // One ClientAddress collects every clientInput.* argument; it stays null when there
            // are none, and no clientInput property is added then.
            ClientAddress clientInput = null;
            for (int i = 2; i < args.Length; i++)
            {
                // Splits at the first '=', so a value may itself contain '=': Name=a=b sets Name
                // to a=b. An argument with no '=' gives IndexOf -1, and Substring throws.
                string name = args[i].Substring(0, args[i].IndexOf('='));
                string value = args[i].Substring(name.Length + 1);
                if (name == "GEObject" || name == "GE")
                {
                    // Splits at the last colon, so GEObject=Orders:42 loads entity Orders with
                    // record ID 42; the part after the colon must parse as a long.
                    int colon = value.LastIndexOf(':');
                    component.Properties.AddProperty(name, app.GetEntityObject(value.Substring(0, colon), long.Parse(value.Substring(colon + 1))));
                }
                else if (name.StartsWith("clientInput."))
                {
                    clientInput = clientInput ?? new ClientAddress();
                    // The text after the prefix must name a ClientAddress property exactly, case
                    // included; otherwise GetProperty returns null and SetValue throws. Only
                    // string properties can be set this way, since the value is a string.
                    typeof(ClientAddress).GetProperty(name.Substring("clientInput.".Length)).SetValue(clientInput, value);
                    // Added again after each field; every addition refers to the one object being
                    // filled, so it ends up holding every clientInput field given.
                    component.Properties.AddProperty("clientInput", clientInput);
                }
                else
                    component.Properties.AddProperty(name, value);
            }
            // Config runs only after every property is set, and Run follows it; an exception from
            // Config is not caught.
            component.Config(app);
            string result;
            // An exception from Run is turned into a FAILURE (message) result, so it is printed
            // and gives exit code 1 like any other failed result.
            try
            {
                result = component.Run();
            }
            catch (Exception ex)
            {
                result = "FAILURE (" + ex.Message + ")";
            }
            Console.WriteLine(className + ": " + result);
            // Only the exact string SUCCESS counts; anything else exits with 1 and skips the save
            // below.
            if (result != "SUCCESS")
                return 1;
            // A web caller that handed in its order (GE) saves it afterwards.
            (component.Properties.GetProperty("GE") as ZalleviaGenericEntityBase)?.Save(false);
            return 0;
        }

        /// <summary>The web caller's address object (clientInput.Name=Value arguments).</summary>
        public class ClientAddress
        {
            public string Line1 { get; set; }
            public string Line2 { get; set; }
            public string City { get; set; }
            public string StateProvince { get; set; }
            public string PostalCode { get; set; }
            public string Country { get; set; }
        }

        /// <summary>
        /// The host's web routing: POST /&lt;action&gt; on 127.0.0.1 goes to PayPalEndpoints with the
        /// request's headers and body.
        /// </summary>
        private static int Serve(int port)
        {
            HttpListener listener = new HttpListener();
            // Bound to the loopback address, so only callers on this machine reach the endpoints.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("PayPal endpoints on http://127.0.0.1:" + port + "/<action>");
            // Requests are handled one at a time on this thread, and the loop has no exit, so the
            // method never returns a value normally.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                // The action name is the URL path with its slashes trimmed: POST /webhook gives
                // webhook, while /a/b keeps its inner slash as a/b. The HTTP method is not
                // checked, so any method reaches the endpoints. The body is read as UTF-8.
                ServiceRequestContext request = new ServiceRequestContext
                {
                    ControllerName = context.Request.Url.AbsolutePath.Trim('/'),
                    Content = new StringContent(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd())
                };
                // Each header is copied with all of its values under the name the request used.
                foreach (string header in context.Request.Headers.AllKeys)
                    request.Headers[header] = context.Request.Headers.GetValues(header);
                // A new PayPalEndpoints is created for each request, so nothing is kept on that
                // instance from one request to the next.
                ServiceResponse response = new PayPalEndpoints().ProcessRequest(request);
                // The endpoint reply's status code, media type and UTF-8 body are copied to the
                // HTTP response; closing it sends the response.
                byte[] body = Encoding.UTF8.GetBytes(response.Content.ReadAsString());
                context.Response.StatusCode = (int)response.StatusCode;
                context.Response.ContentType = response.Content.MediaType;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The payment screen's part: the gateway of the payment type's merchant account
        /// authorizes the payment (or captures, credits, saves the card), and an approved answer
        /// is recorded on the payment and as a payment authorization.
        /// </summary>
        private static int Authorize(ZalleviaApplication app, DataAction data, long paymentID)
        {
            PaymentsEntity payment = (PaymentsEntity)app.GetEntityObject("Payments", paymentID);
            // The payment type gives the tender type and merchant account, and its merchant
            // account gives AuthType. Rows[0] throws IndexOutOfRangeException when the join finds
            // no row, for example a payment type with no merchant account.
            DataRow type = data.GetDataTableParametrized("SELECT pt.TenderType, pt.MerchantAccountID, m.AuthType FROM PaymentTypes pt JOIN MerchantAccounts m ON m.ID = pt.MerchantAccountID WHERE pt.ID = @ID",
                CommandType.Text, data.GetDataParameter("@ID", payment.PaymentTypeID)).Rows[0];
            // The gateway is set up for that merchant account before any call is made.
            PayPalElectronicPayment gateway = Gateway(app, Convert.ToInt32(type["MerchantAccountID"]));
            // Enum.Parse is case-sensitive, so TenderType and AuthType must spell an enum member
            // exactly. For the amount, lines of 40.00 and 10.50 give 50.50 even when PaymentAmount
            // is 60; the sum is taken in decimal and then cast to double.
            ElectronicPaymentAuthorizationParams parameters = new ElectronicPaymentAuthorizationParams
            {
                Payment = payment,
                TenderType = (TenderTypes)Enum.Parse(typeof(TenderTypes), (string)type["TenderType"]),
                AuthorizationType = (AuthorizationTypes)Enum.Parse(typeof(AuthorizationTypes), (string)type["AuthType"]),
                // The amount applied to orders, or the payment's own amount when it has no lines.
                AmountToAuthorize = (double)(payment.PaymentLines.Count > 0 ? payment.PaymentLines.Sum(l => Convert.ToDecimal(l.GetValue("Amount"))) : payment.PaymentAmount),
                UseCVV2 = true,
                UseReferenceTransactions = true
            };
            // The outcome details are read afterwards from the gateway's Message, ReferenceNumber
            // and AuthCode properties, not from the returned result.
            ElectronicPaymentResults result = gateway.GetAuthorization(parameters);
            Print(result, gateway.Message, gateway.ReferenceNumber, gateway.AuthCode);
            // Any result other than Approved leaves the payment and the authorization records
            // untouched.
            if (result != ElectronicPaymentResults.Approved)
                return 1;
            // The auth code is saved on the payment before the authorization record is written.
            payment.CCAuthCode = gateway.AuthCode;
            payment.Save(false);
            // Credit takes precedence over the authorization type: a credit is recorded as Credit,
            // AuthCapture as Capture, and anything else as Authorization.
            string authorizationType = parameters.IsCredit ? "Credit" : parameters.AuthorizationType == AuthorizationTypes.AuthCapture ? "Capture" : "Authorization";
            // ZalleviaReferenceNumber is used when set, and ReferenceNumber when it is null or
            // empty. The amount is the authorized double converted back to decimal.
            RecordAuthorization(app, payment.RecordID, authorizationType, string.IsNullOrEmpty(gateway.ZalleviaReferenceNumber) ? gateway.ReferenceNumber : gateway.ZalleviaReferenceNumber, gateway.AuthCode, (decimal)parameters.AmountToAuthorize);
            return 0;
        }

        /// <summary>The payment screen's capture of an authorization, recorded as a capture of its payment.</summary>
        private static int Capture(ZalleviaApplication app, DataAction data, string processorRefNumber)
        {
            // Picks the newest authorization with this processor reference, the one with the
            // highest ID, together with its payment and that payment's tender type and merchant
            // account. No match makes Rows[0] throw IndexOutOfRangeException.
            DataRow authorization = data.GetDataTableParametrized("SELECT pa.PaymentID, pa.Amount, pt.TenderType, pt.MerchantAccountID FROM PaymentAuthorizations pa JOIN Payments p ON p.ID = pa.PaymentID " +
                "JOIN PaymentTypes pt ON pt.ID = p.PaymentTypeID WHERE pa.ProcessorRefNumber = @Ref ORDER BY pa.ID DESC LIMIT 1", CommandType.Text, data.GetDataParameter("@Ref", processorRefNumber)).Rows[0];
            PayPalElectronicPayment gateway = Gateway(app, Convert.ToInt32(authorization["MerchantAccountID"]));
            // Both start empty and are passed by ref; their values after the call are what gets
            // printed and recorded.
            string authCode = string.Empty, resultRefNum = string.Empty;
            // Asks for a capture of the full amount recorded on the authorization, converted to
            // double.
            ElectronicPaymentResults result = gateway.CapturePayment(new ElectronicPaymentCaptureParams
            {
                OriginalReferenceNumber = processorRefNumber,
                NewCaptureAmount = Convert.ToDouble(authorization["Amount"]),
                TenderType = (TenderTypes)Enum.Parse(typeof(TenderTypes), (string)authorization["TenderType"])
            }, ref authCode, ref resultRefNum);
            Print(result, gateway.Message, resultRefNum, authCode);
            if (result != ElectronicPaymentResults.Approved)
                return 1;
            // The capture is recorded against the authorization's payment with the capture's own
            // reference number and auth code, and the same amount. Unlike Authorize, the payment
            // row itself is not changed here.
            RecordAuthorization(app, Convert.ToInt64(authorization["PaymentID"]), "Capture", resultRefNum, authCode, Convert.ToDecimal(authorization["Amount"]));
            return 0;
        }

        /// <summary>
        /// Both Authorize and Capture get their gateway here: it is configured with the application
        /// first, then with the attributes of the given merchant account.
        /// </summary>
        private static PayPalElectronicPayment Gateway(ZalleviaApplication app, int merchantAccountID)
        {
            PayPalElectronicPayment gateway = new PayPalElectronicPayment();
            gateway.Config(app);
            gateway.getAndSetMerchantAttributes(merchantAccountID);
            return gateway;
        }

        /// <summary>
        /// Adds one authorization row for a payment. Sequence is one more than the highest Sequence
        /// in the whole table, not just this payment's rows, and 1 when the table is empty. The
        /// reference number goes into both ProcessorRefNumber and ReferenceNumber, and Capture
        /// later finds authorizations by ProcessorRefNumber.
        /// </summary>
        private static void RecordAuthorization(ZalleviaApplication app, long paymentID, string authorizationType, string referenceNumber, string authCode, decimal amount)
        {
            var record = app.GetEntityObject("PaymentAuthorizations", -1);
            record.SetValue("PaymentID", paymentID);
            record.SetValue("Sequence", new DataAction(app.UserCredentials).ExecuteScalarParametrized("SELECT COALESCE(MAX(Sequence), 0) + 1 FROM PaymentAuthorizations", CommandType.Text));
            record.SetValue("AuthorizationType", authorizationType);
            record.SetValue("ProcessorRefNumber", referenceNumber);
            record.SetValue("ReferenceNumber", referenceNumber);
            record.SetValue("AuthCode", authCode);
            record.SetValue("Amount", amount);
            record.Save(false);
        }

        /// <summary>
        /// A null message, reference number or code prints as nothing after its label, since string
        /// concatenation treats null as empty.
        /// </summary>
        private static void Print(ElectronicPaymentResults result, string message, string referenceNumber, string authCode)
        {
            Console.WriteLine("Result: " + result);
            Console.WriteLine("Message: " + message);
            Console.WriteLine("Reference number: " + referenceNumber);
            Console.WriteLine("Auth code: " + authCode);
        }
    }
}
