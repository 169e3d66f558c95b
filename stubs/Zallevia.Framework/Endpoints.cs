// Stand-in for the host platform's web endpoints and service credentials: the host routes a web
// request to a ServiceController by its action name. Not the host's code: only the members that
// the parts call.
using System;
using System.Collections.Generic;
using System.Text;
using Zallevia.Framework.DataServices;

namespace Zallevia.Services.Framework.Endpoints
{
    public abstract class ServiceController
    {
        public abstract ServiceResponse ProcessRequest(ServiceRequestContext context);
    }

    public class ServiceRequestContext
    {
        /// <summary>The action the request is routed by.</summary>
        public string ControllerName { get; set; }

        /// <summary>The request headers, each with its values as string[].</summary>
        public Dictionary<string, object> Headers { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public StringContent Content { get; set; } = new StringContent(string.Empty);
    }

    public class ServiceResponse
    {
        public enum ResponseStatusCode { Ok = 200, BadRequest = 400 }

        public ResponseStatusCode StatusCode { get; set; }

        public StringContent Content { get; set; }
    }

    public class StringContent
    {
        private readonly string m_sContent;

        public StringContent(string content) : this(content, Encoding.UTF8, "text/plain")
        {
        }

        public StringContent(string content, Encoding encoding, string mediaType)
        {
            m_sContent = content ?? string.Empty;
            MediaType = mediaType;
        }

        public string MediaType { get; }

        public string ReadAsString() => m_sContent;
    }
}

namespace Zallevia.Security.Provider.Factory
{
    public class ServiceCredentialContext
    {
        public UserCredentials ContextUserCredentials { get; set; }
    }

    /// <summary>The signed-in web user's context: sign-in is not rebuilt, so there is none.</summary>
    public class ServiceCredentialContainerFactory
    {
        public static ServiceCredentialContainerFactory Instance { get; } = new ServiceCredentialContainerFactory();

        public ServiceCredentialContext GetAuthenticatedContext() => null;
    }

    /// <summary>The credentials the host configures for web services that run without a signed-in user.</summary>
    public class ServiceApplicationCredentialFactory
    {
        public static ServiceApplicationCredentialFactory Instance { get; } = new ServiceApplicationCredentialFactory();

        public UserCredentials Credentials { get; set; } = new UserCredentials();

        public UserCredentials GetServiceApplicationCredentails(bool useCache) => Credentials;
    }
}
