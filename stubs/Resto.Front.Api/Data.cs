// Stand-in for the host's plugin API: the data interfaces, with only the members that the plugin reads.
using System;
using System.Collections.Generic;
using Resto.Front.Api.V4.Data.Organization.Sections;
using Resto.Front.Api.V4.Data.Security;

namespace Resto.Front.Api.V4.Data.Security
{
    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.V4.Data.Organization
{
    public interface IRestaurant
    {
        string CompanyName { get; }
    }

    public interface IOrderType
    {
    }
}

namespace Resto.Front.Api.V4.Data.Organization.Sections
{
    public interface IRestaurantSection
    {
        Guid Id { get; }
        string Name { get; }
        List<ITable> Tables { get; }
    }

    public interface ITable
    {
        Guid Id { get; }
        int Number { get; }
    }
}

namespace Resto.Front.Api.V4.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        DateTime OpenTime { get; }
        decimal FullSum { get; }
        decimal ResultSum { get; }
        IUser Waiter { get; }
        List<ITable> Tables { get; }
    }

    public interface IOrderItemGuest
    {
    }

    public interface IOrderItemProduct
    {
    }
}

namespace Resto.Front.Api.V4.Data.Payments
{
    public enum PaymentTypeKind
    {
        Cash,
        Card,
        External
    }

    public interface IPaymentType
    {
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    public interface IPaymentItem
    {
        IPaymentType Type { get; }
    }
}

namespace Resto.Front.Api.V4.Data.Brd
{
    public interface IReserve
    {
    }

    public interface IClient
    {
    }
}

namespace Resto.Front.Api.V4.Data.Assortment
{
    public interface IProductGroup
    {
    }

    public interface IProduct
    {
    }

    public interface IChildModifier
    {
    }
}
