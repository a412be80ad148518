// Stand-in for the workflow engine's assemblies: the proxy factory and the security token that
// it hands the service client to.
using System;
using System.Net;
using System.Web.Services.Protocols;
using LogicBase.Core.Security;

namespace LogicBase.Core.Security
{
    public interface IProxySecurityProvider
    {
        void Secure(object proxy);
    }
}

namespace LogicBase.Core.Utilities
{
    public static class ProxyFactory
    {
        public static object GetProxy(Type proxyType, IProxySecurityProvider securityProvider)
        {
            object proxy = Activator.CreateInstance(proxyType);
            if (securityProvider != null)
            {
                securityProvider.Secure(proxy);
            }
            return proxy;
        }
    }
}

namespace LogicBase.Components.Default.Security
{
    public class ProxySecurityToken : IProxySecurityProvider
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public void Secure(object proxy)
        {
            ((WebClientProtocol)proxy).Credentials = new NetworkCredential(UserName, Password);
        }
    }
}
