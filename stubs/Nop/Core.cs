// Stand-in for nopCommerce, the host program that loads this plug-in (no registry serves it).
// Only the core types and members that the plug-in and its example call, in plain form.
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;

namespace Nop.Core
{
    /// <summary>
    /// Error raised by nopCommerce code
    /// </summary>
    public class NopException : Exception
    {
        public NopException(string messageFormat, params object[] args)
            : base(string.Format(messageFormat, args))
        {
        }
    }

    /// <summary>
    /// Answers the store's location from the current request
    /// </summary>
    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
        string GetStoreHost(bool useSsl);
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string GetStoreHost(bool useSsl)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            if (request == null || !request.Host.HasValue)
                return "";
            return (useSsl ? "https://" : "http://") + request.Host.Value + "/";
        }

        public string GetStoreLocation(bool? useSsl = null)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            return GetStoreHost(useSsl ?? (request != null && request.IsHttps)) + (request?.PathBase.Value ?? "").TrimStart('/');
        }
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>
    /// Marks a class whose properties are stored as settings
    /// </summary>
    public interface ISettings
    {
    }
}

namespace Nop.Core.Infrastructure
{
    /// <summary>
    /// Resolves services from the host's container
    /// </summary>
    public class NopEngine
    {
        private readonly IServiceProvider _serviceProvider;

        public NopEngine(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public T Resolve<T>()
        {
            var scope = _serviceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices;
            return (scope ?? _serviceProvider).GetService<T>();
        }
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; private set; }

        public static void Create(IServiceProvider serviceProvider)
        {
            Current = new NopEngine(serviceProvider);
        }
    }

    /// <summary>
    /// A plug-in's registration of its own services
    /// </summary>
    public interface IDependencyRegistrar
    {
        void Register(IServiceCollection services);
    }
}

namespace Nop.Core.Plugins
{
    /// <summary>
    /// What the host knows of a plug-in (read from its plugin.json)
    /// </summary>
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public bool Installed { get; set; }
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        void Install();
        void Uninstall();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }

        public virtual string GetConfigurationPageUrl()
        {
            return null;
        }

        public virtual void Install()
        {
            PluginDescriptor.Installed = true;
        }

        public virtual void Uninstall()
        {
            PluginDescriptor.Installed = false;
        }
    }
}
