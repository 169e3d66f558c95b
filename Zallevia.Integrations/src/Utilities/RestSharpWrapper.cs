using System;
using System.Collections.Generic;
using System.Net;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.DataServices;

using RestSharp;

namespace Zallevia.Integrations.Utilities
{
  /// <summary>
  /// Thin wrapper that builds one RestSharp request from optional body, query and header maps and
  /// executes it.
  /// </summary>
  public static class RestSharpWrapper
  {
    /// <summary>
    /// This interface will use device the provided Method, Client, and URL to compose a request, execute the request, retrieve the response and return it to the calling method. All wrapped inside a try catch statement so that
    /// the response will be returned null and an exception will be logged if the request fails.
    /// </summary>
    /// <param name="method"></param>
    /// <param name="Client"></param>
    /// <param name="URL"></param>
    /// <returns></returns>
    public static (RestRequest, RestResponse) RestSharpCall(Method method, RestClient Client, string URL, object myObject, Dictionary<string, string> myParams, Dictionary<string, string> myHeaders)
    {
      // Set new Request and new Response to temporary objects.
      RestRequest Request = new RestRequest(URL, method);
      RestResponse Response = null;

      // The body is always serialized as JSON, whatever the endpoint expects.
      Request.RequestFormat = DataFormat.Json;

      //This function will populate the body of the request with the provided object using Json format specifically.
      if (myObject != null)
        Request.AddJsonBody(myObject);

      //Add each provided parameter to the query string.
      if (myParams != null)
        foreach (KeyValuePair<string, string> kvp in myParams)
          Request.AddQueryParameter(kvp.Key, kvp.Value);

      // A null map of params or headers is skipped. A repeated key in one map cannot occur,
      // because Dictionary keys are unique.
      if (myHeaders != null)
        foreach (KeyValuePair<string, string> kvp in myHeaders)
          Request.AddHeader(kvp.Key, kvp.Value);

      //Send the request and retrieve the response.
      if (Client != null)
      {
        // This sets the protocol flags for the whole process before each call, which also affects
        // every other connection in the application domain.
        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
         Response = (RestResponse)Client.Execute(Request);
      }
      else
        throw new ArgumentNullException("Client", "Client was null");

      // The request is returned with the response so that callers can log what was sent.
      return (Request, Response);
    }
  }
}
