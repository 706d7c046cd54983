// Stand-in for the maker's ElteLix.AssetManagement library (not available): data contract base
// classes and a channel manager whose channels make the HTTP calls their WebInvoke/WebGet
// attributes describe, with JSON bodies and basic authentication. Mono's WebChannelFactory cannot
// write JSON request bodies, so the calls are made here; HTTP errors reach the caller as WCF
// reports them.
namespace ElteLix.AssetManagement.Library.Communications
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Runs InitializeDefaultValues on construction and before deserialization, so members that a
    /// message leaves out keep their defaults.
    /// </summary>
    [DataContract]
    public abstract class BaseDataContract
    {
        protected BaseDataContract()
        {
            this.InitializeDefaultValues();
        }

        protected virtual void InitializeDefaultValues()
        {
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.InitializeDefaultValues();
        }
    }

    public static class BaseContract
    {
        public static T FromXml<T>(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }

        public static T FromJson<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }

    public class ChannelManager<T> where T : class
    {
        private readonly bool enforceCertificateValidation;
        private readonly string username;
        private readonly string password;
        private readonly bool useProxy;

        public ChannelManager(string baseUrl, bool enforceCertificateValidation, string username, string password, bool useProxy)
        {
            this.BaseUri = new Uri(baseUrl.TrimEnd('/') + "/");
            this.enforceCertificateValidation = enforceCertificateValidation;
            this.username = username;
            this.password = password;
            this.useProxy = useProxy;
        }

        public Uri BaseUri { get; }

        public T GetChannel() => (T)new HttpChannel(this).GetTransparentProxy();

        /// <summary>
        /// Channels hold no connection between calls, so there is nothing to keep.
        /// </summary>
        public void PoolChannel(T channel)
        {
        }

        private sealed class HttpChannel : RealProxy
        {
            private readonly ChannelManager<T> manager;

            public HttpChannel(ChannelManager<T> manager)
                : base(typeof(T))
            {
                this.manager = manager;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                try
                {
                    return new ReturnMessage(this.Send((MethodInfo)call.MethodBase, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }

            private object Send(MethodInfo method, object[] args)
            {
                var invoke = method.GetCustomAttribute<WebInvokeAttribute>();
                var get = method.GetCustomAttribute<WebGetAttribute>();
                string template = invoke?.UriTemplate ?? get?.UriTemplate ?? method.Name;
                string httpMethod = invoke?.Method ?? "GET";
                object body = null;
                Type bodyType = null;
                var parameters = method.GetParameters();
                for (int i = 0; i < parameters.Length; i++)
                {
                    string placeholder = "{" + parameters[i].Name + "}";
                    if (template.Contains(placeholder))
                    {
                        template = template.Replace(placeholder, Uri.EscapeDataString(Convert.ToString(args[i]) ?? string.Empty));
                    }
                    else
                    {
                        body = args[i];
                        bodyType = parameters[i].ParameterType;
                    }
                }

                var request = (HttpWebRequest)WebRequest.Create(new Uri(this.manager.BaseUri, template));
                request.Method = httpMethod;
                request.Accept = "application/json";
                request.KeepAlive = false;
                if (!this.manager.useProxy)
                {
                    request.Proxy = null;
                }

                if (!this.manager.enforceCertificateValidation)
                {
                    request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                }

                if (this.manager.username != null)
                {
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(this.manager.username + ":" + this.manager.password));
                }

                if (bodyType != null)
                {
                    request.ContentType = "application/json";
                    using (var stream = request.GetRequestStream())
                    {
                        new DataContractJsonSerializer(bodyType).WriteObject(stream, body);
                    }
                }
                else if (httpMethod != "GET")
                {
                    request.ContentLength = 0;
                }

                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    {
                        if (method.ReturnType == typeof(void))
                        {
                            return null;
                        }

                        var content = new MemoryStream();
                        stream.CopyTo(content);
                        content.Position = 0;
                        return content.Length == 0 ? null : new DataContractJsonSerializer(method.ReturnType).ReadObject(content);
                    }
                }
                catch (WebException e) when (e.Response is HttpWebResponse response)
                {
                    throw new ProtocolException(string.Format("The remote server returned an unexpected response: ({0}) {1}.", (int)response.StatusCode, response.StatusDescription), e);
                }
                catch (WebException e)
                {
                    throw new EndpointNotFoundException("There was no endpoint listening at " + request.RequestUri + ".", e);
                }
            }
        }
    }
}
