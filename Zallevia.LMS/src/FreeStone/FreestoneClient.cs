/*
 * Wraps a REST API that uses HTTP basic authentication. Each public call builds a RestRequest for
 * one endpoint, fills URL segments, form parameters or a JSON body, and passes it to Execute.
 * Execute creates a RestClient for ServiceUrl, forces JSON format with an Accept header, and runs
 * the request. Any exception thrown while running it comes back as a RestResponse carrying the
 * exception, so callers inspect ErrorException instead of catching. The calls cover products and
 * seminars, customers, and orders that grant or revoke a product for a customer.
 */
using System;
using RestSharp;
using System.Collections.Generic;
using RestSharp.Authenticators;

namespace Zallevia.LMS.FreeStone
{
    public class FreestoneClient
    {
        public virtual string ServiceUrl { get; private set; }
        public virtual string Username { get; private set; }
        public virtual string Password { get; private set; }

        /// <summary>
        /// Stores the endpoint root and credentials, and nothing is contacted here. The setters are
        /// private, so new credentials need a new instance.
        /// </summary>
        public FreestoneClient(string serviceUrl, string userName, string password)
        {
            ServiceUrl = serviceUrl;
            Username = userName;
            Password = password;
        }

        /** Product-related calls **/ 

        public virtual IRestResponse FullSeminarTopicGet(string seminarId)
        {
            var request = new RestRequest("seminar/{id}/topics/full_seminar", Method.GET);
            // AddUrlSegment fills the {id} placeholder, so seminar "42" requests
            // seminar/42/topics/full_seminar relative to ServiceUrl.
            request.AddUrlSegment("id", seminarId);
            return this.Execute(request);
        }

        public virtual IRestResponse TopicGet(string topicId)
        {
            var request = new RestRequest("topic/{id}", Method.GET);
            request.AddUrlSegment("id", topicId);
            return this.Execute(request);
        }

        public virtual IRestResponse ProductPost(Dictionary<string, Object> product)
        {
            var request = new RestRequest("product", Method.POST);
            // The dictionary's keys and values are serialized as the JSON request body.
            request.AddJsonBody(product);
            return this.Execute(request);
        }

        public virtual IRestResponse SeminarPost(Dictionary<string, Object> seminar)
        {
            var request = new RestRequest("seminar", Method.POST);
            request.AddJsonBody(seminar);
            return this.Execute(request);
        }

        public virtual IRestResponse SeminarPut(Dictionary<string, Object> seminar)
        {
            var request = new RestRequest("seminar/{id}", Method.PUT);
            // The dictionary must hold an ID key, whose value becomes the path segment and is also
            // sent in the body. A missing key throws KeyNotFoundException before any request is
            // built.
            request.AddUrlSegment("id", seminar["ID"].ToString());
            request.AddJsonBody(seminar);
            return this.Execute(request);
        }

        /** Customer calls **/ 

        public virtual IRestResponse CustomerByExternalIdGet(string externalId)
        {
            var request = new RestRequest("customer/by_external_id/{external_id}", Method.GET);
            request.AddUrlSegment("external_id", externalId);
            return this.Execute(request);
        }

        public virtual IRestResponse CustomerCreatePost(Dictionary<string, Object> customer)
        {
            var request = new RestRequest("customer", Method.POST);
            request.AddJsonBody(customer);
            return this.Execute(request);
        }

        public virtual IRestResponse CustomerUpdatePut(Dictionary<string, Object> customer)
        {
            var request = new RestRequest("customer/{id}", Method.PUT);
            // Like SeminarPut, the ID entry both addresses the customer in the path and travels in
            // the JSON body.
            request.AddUrlSegment("id", customer["ID"].ToString());
            request.AddJsonBody(customer);
            return this.Execute(request);
        }


        /** Order calls (used to assign a product to a customer) **/

        public virtual IRestResponse ExternalOrderPost(string customerId, string productCode)
        {
            var request = new RestRequest("order/external_order", Method.POST);
            // No JSON body is set here, so RestSharp sends these as GetOrPost parameters, which go
            // in the POST body.
            request.AddParameter("customer_id", customerId);
            request.AddParameter("product_code", productCode);
            return this.Execute(request);
        }

        public virtual IRestResponse RevokeOrderPut(string orderId)
        {
            var request = new RestRequest("order/{order_id}/revoke", Method.PUT);
            request.AddUrlSegment("order_id", orderId);
            return this.Execute(request);
        }
        
        /** Executes a request using RestSharp method and credentials **/
        public virtual IRestResponse Execute(IRestRequest request)
        {
            // A fresh client and authenticator are created on every call from the stored
            // ServiceUrl, Username and Password.
            var client = new RestClient(this.ServiceUrl);
            client.Authenticator = new HttpBasicAuthenticator(this.Username, this.Password);

            // Set here so every endpoint method gets JSON formatting and the Accept header without
            // repeating it. This modifies the request object passed in.
            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Accept", "application/json");

            try
            {
                return client.Execute(request);
            }
            catch (Exception e)
            {
                // The fallback response has no content, and ErrorException and ErrorMessage carry
                // the failure for the caller to check.
                var response = new RestResponse();
                response.ErrorException = e;
                response.ErrorMessage = e.Message;
                return response;
            }
        }
    }
}
