// Stand-in for nopCommerce, the host program that loads this plug-in (no registry serves it).
// The web framework types that the plug-in's controller and model use, on ASP.NET Core MVC.
using System;
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }
}

namespace Nop.Web.Framework.Controllers
{
    /// <summary>
    /// Base controller of plug-ins; its notifications reach the view through TempData
    /// </summary>
    public abstract class BasePluginController : Controller
    {
        protected virtual IActionResult AccessDeniedView()
        {
            return StatusCode(403);
        }

        protected virtual void SuccessNotification(string message, bool persistForTheNextRequest = true)
        {
            AddNotification("nop.notifications.success", message);
        }

        protected virtual void ErrorNotification(string message, bool persistForTheNextRequest = true)
        {
            AddNotification("nop.notifications.error", message);
        }

        private void AddNotification(string key, string message)
        {
            TempData[key] = TempData.Peek(key) is string earlier ? earlier + "\n" + message : message;
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>
    /// Marks admin pages; the example has one admin, so it lets every request in
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAdminAttribute : Attribute
    {
    }
}

namespace Nop.Web.Framework.Models
{
    public class BaseNopModel
    {
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>
    /// Display name taken from the locale resource of the given key
    /// </summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public override string DisplayName
        {
            get { return EngineContext.Current.Resolve<ILocalizationService>().GetResource(ResourceKey); }
        }
    }
}
