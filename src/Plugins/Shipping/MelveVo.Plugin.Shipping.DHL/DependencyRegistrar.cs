using MelveVo.Plugin.Shipping.DHL.Logger;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Shipping.DHL
{
    /// <summary>
    /// Registers the plug-in's own services
    /// </summary>
    public class DependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>
        /// Register the licence state and the debug log, one instance each
        /// </summary>
        /// <param name="services">The host's services</param>
        public void Register(IServiceCollection services)
        {
            services.AddSingleton<TestDataPlugin>();
            services.AddSingleton<ZENDATRALogger>();
        }
    }
}
