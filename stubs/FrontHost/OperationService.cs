// Stand-in for the front-of-house host: an in-memory operation service over a restaurant data
// file, doing what each call says and raising the order-change notification on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using System.Xml.Linq;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.Data.Organization;
using Resto.Front.Api.V4.Data.Organization.Sections;
using Resto.Front.Api.V4.Data.Payments;
using Resto.Front.Api.V4.Data.Security;

namespace FrontHost
{
    public class User : IUser
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Pin { get; set; }
    }

    public class Credentials : ICredentials
    {
        public User User { get; set; }
    }

    public class Restaurant : IRestaurant
    {
        public string CompanyName { get; set; }
    }

    public class Section : IRestaurantSection
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<ITable> Tables { get; } = new List<ITable>();
    }

    public class Table : ITable
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
    }

    public class Guest : IOrderItemGuest
    {
        public string Name { get; set; }
    }

    public class Item : IOrderItemProduct
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
    }

    public class PaymentType : IPaymentType
    {
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime OpenTime { get; set; }
        public decimal Discount { get; set; }
        public decimal FullSum { get { return Items.Sum(item => item.Price * item.Amount); } }
        public decimal ResultSum { get { return FullSum - Discount; } }
        public IUser Waiter { get; set; }
        public List<ITable> Tables { get; } = new List<ITable>();
        public List<IOrderItemGuest> Guests { get; } = new List<IOrderItemGuest>();
        public List<Item> Items { get; } = new List<Item>();
        public List<IPaymentItem> Payments { get; } = new List<IPaymentItem>();
    }

    public class OperationService : IOperationService, INotificationService
    {
        private readonly object sync = new object();
        private readonly Subject<IOrder> orderChanged = new Subject<IOrder>();
        public Restaurant Restaurant = new Restaurant();
        public readonly List<Section> Sections = new List<Section>();
        public readonly List<User> Users = new List<User>();
        public readonly List<PaymentType> PaymentTypes = new List<PaymentType>();
        public readonly List<Order> Orders = new List<Order>();
        public readonly List<string> ErrorMessages = new List<string>();

        public IObservable<IOrder> OrderChanged
        {
            get { return orderChanged; }
        }

        /// <summary>
        /// Reads a data file: a Restaurant element holding Section (with Table), User, PaymentType
        /// and Order (with Guest, Item and Payment) elements.
        /// </summary>
        public static OperationService Load(string path)
        {
            XElement root = XElement.Load(path);
            OperationService service = new OperationService();
            service.Restaurant.CompanyName = (string)root.Attribute("CompanyName");
            foreach (XElement s in root.Elements("Section"))
            {
                Section section = new Section { Id = (Guid)s.Attribute("Id"), Name = (string)s.Attribute("Name") };
                section.Tables.AddRange(s.Elements("Table").Select(t => new Table { Id = (Guid)t.Attribute("Id"), Number = (int)t.Attribute("Number") }));
                service.Sections.Add(section);
            }
            service.Users.AddRange(root.Elements("User").Select(u => new User { Id = (Guid)u.Attribute("Id"), Name = (string)u.Attribute("Name"), Pin = (string)u.Attribute("Pin") }));
            service.PaymentTypes.AddRange(root.Elements("PaymentType").Select(p => new PaymentType { Name = (string)p.Attribute("Name"), Kind = (PaymentTypeKind)Enum.Parse(typeof(PaymentTypeKind), (string)p.Attribute("Kind")) }));
            foreach (XElement o in root.Elements("Order"))
            {
                Order order = new Order
                {
                    Id = (Guid)o.Attribute("Id"),
                    Number = (int)o.Attribute("Number"),
                    Status = (OrderStatus)Enum.Parse(typeof(OrderStatus), (string)o.Attribute("Status")),
                    OpenTime = (DateTime?)o.Attribute("OpenTime") ?? DateTime.Now,
                    Discount = (decimal?)o.Attribute("Discount") ?? 0,
                    Waiter = service.Users.FirstOrDefault(u => u.Id == ((Guid?)o.Attribute("Waiter") ?? Guid.Empty))
                };
                ITable table = service.TryGetTableById((Guid?)o.Attribute("Table") ?? Guid.Empty);
                if (table != null) order.Tables.Add(table);
                order.Guests.AddRange(o.Elements("Guest").Select(g => new Guest { Name = (string)g.Attribute("Name") }));
                order.Items.AddRange(o.Elements("Item").Select(i => new Item { Name = (string)i.Attribute("Name"), Price = (decimal)i.Attribute("Price"), Amount = (decimal?)i.Attribute("Amount") ?? 1 }));
                order.Payments.AddRange(o.Elements("Payment").Select(p => new PaymentItem { Type = service.PaymentTypes.First(t => t.Name == (string)p.Attribute("Type")), Sum = (decimal)p.Attribute("Sum") }));
                service.Orders.Add(order);
            }
            return service;
        }

        public IRestaurant GetHostRestaurant()
        {
            return Restaurant;
        }

        public List<IRestaurantSection> GetRestaurantSections()
        {
            return Sections.Cast<IRestaurantSection>().ToList();
        }

        public List<IOrder> GetOrders()
        {
            lock (sync) return Orders.Cast<IOrder>().ToList();
        }

        public IOrder TryGetOrderById(Guid id)
        {
            lock (sync) return Orders.FirstOrDefault(o => o.Id == id);
        }

        public ITable TryGetTableById(Guid id)
        {
            return Sections.SelectMany(s => s.Tables).FirstOrDefault(t => t.Id == id);
        }

        public IUser TryGetUserById(Guid id)
        {
            return Users.FirstOrDefault(u => u.Id == id);
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            User user = Users.FirstOrDefault(u => u.Pin == pin);
            if (user == null) throw new UnauthorizedAccessException("Wrong PIN code.");
            return new Credentials { User = user };
        }

        public IUser GetUser(ICredentials credentials)
        {
            return Check(credentials).User;
        }

        public List<IOrderItemGuest> GetGuestsByOrder(IOrder order)
        {
            lock (sync) return ((Order)order).Guests.ToList();
        }

        public List<IOrderItemProduct> GetProductsByOrder(IOrder order)
        {
            lock (sync) return ((Order)order).Items.Cast<IOrderItemProduct>().ToList();
        }

        public List<IPaymentItem> GetPaymentsByOrder(IOrder order)
        {
            lock (sync) return ((Order)order).Payments.ToList();
        }

        public List<IPaymentType> GetPaymentTypes()
        {
            return PaymentTypes.Cast<IPaymentType>().ToList();
        }

        public IOrderItemGuest AddOrderGuest(string name, IOrder order, ICredentials credentials)
        {
            Check(credentials);
            Guest guest = new Guest { Name = name };
            lock (sync) ((Order)order).Guests.Add(guest);
            orderChanged.OnNext(order);
            return guest;
        }

        public void DeleteOrderGuest(IOrder order, IOrderItemGuest guest, ICredentials credentials)
        {
            Check(credentials);
            lock (sync) ((Order)order).Guests.Remove(guest);
            orderChanged.OnNext(order);
        }

        public IPaymentItem AddPaymentItem(decimal sum, object additionalData, IPaymentType paymentType, IOrder order, ICredentials credentials)
        {
            Check(credentials);
            PaymentItem payment = new PaymentItem { Type = paymentType, Sum = sum };
            lock (sync) ((Order)order).Payments.Add(payment);
            orderChanged.OnNext(order);
            return payment;
        }

        public void AddErrorMessage(string message)
        {
            lock (sync) ErrorMessages.Add(message);
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[message to staff] {0}", message));
        }

        private static Credentials Check(ICredentials credentials)
        {
            Credentials result = credentials as Credentials;
            if (result == null) throw new UnauthorizedAccessException("No credentials.");
            return result;
        }
    }
}
