using System;
using Autofac;

namespace Plugin.Sdk.Attributes
{
    /// <summary>
    /// Компонент, который создается при запуске плагина.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Фоновый обработчик.
    /// </summary>
    public interface IWorker
    {
    }

    /// <summary>
    /// Used as the PIN for AuthenticateByPin whenever ICredentials is resolved.
    /// </summary>
    public interface IGeneralConstantsService
    {
        string IikoUserPin { get; }
    }
}

namespace Plugin.Sdk.Wpf
{
    /// <summary>
    /// Static, so one container serves the whole process. It stays null until
    /// BraleriaKitchenPlugin's constructor sets it.
    /// </summary>
    public static class PluginContext
    {
        /// <summary>
        /// Контейнер плагина.
        /// </summary>
        public static IContainer Container { get; set; }
    }
}
