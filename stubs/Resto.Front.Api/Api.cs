// Stand-in for the host's plugin API: only the types and members that the plugin calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.Data.Organization;
using Resto.Front.Api.V4.Data.Organization.Sections;
using Resto.Front.Api.V4.Data.Payments;
using Resto.Front.Api.V4.Data.Security;

namespace Resto.Front.Api.V4
{
    /// <summary>A plugin the host creates when it loads it and disposes when it unloads it.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>What the host hands a plugin before it creates it.</summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
    }

    public interface INotificationService
    {
        IObservable<IOrder> OrderChanged { get; }
    }

    public interface IOperationService
    {
        IRestaurant GetHostRestaurant();
        List<IRestaurantSection> GetRestaurantSections();
        List<IOrder> GetOrders();
        IOrder TryGetOrderById(Guid id);
        ITable TryGetTableById(Guid id);
        IUser TryGetUserById(Guid id);
        ICredentials AuthenticateByPin(string pin);
        IUser GetUser(ICredentials credentials);
        List<IOrderItemGuest> GetGuestsByOrder(IOrder order);
        List<IOrderItemProduct> GetProductsByOrder(IOrder order);
        List<IPaymentItem> GetPaymentsByOrder(IOrder order);
        List<IPaymentType> GetPaymentTypes();
        IOrderItemGuest AddOrderGuest(string name, IOrder order, ICredentials credentials);
        void DeleteOrderGuest(IOrder order, IOrderItemGuest guest, ICredentials credentials);
        IPaymentItem AddPaymentItem(decimal sum, object additionalData, IPaymentType paymentType, IOrder order, ICredentials credentials);
        void AddErrorMessage(string message);
    }
}

namespace Resto.Front.Api.V4.Attributes
{
    /// <summary>The licence module the host checks when it loads the plugin.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; private set; }
    }
}
