/*
 * Plain data holders: notifications with a list of receivers, waiter sessions, order and sous-chef
 * list snapshots that each carry a revision number and an XML form, order renewal times, payment
 * sums, and a section wrapper. The constructors only set defaults. DateTime fields take the local
 * time at construction, counts and sums take zero, and most strings and references take null.
 * Section is the one type that implements a platform interface, and it does so by forwarding to a
 * wrapped section.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Resto.Front.Api.V4.Data.Security;

namespace SmartPlugin
{
    public class Notification
    {
        public Notification()
        {
            Type = null;
            Msg = null;
            Waiterid = null;
            Waitername = null;
            Table = null;
            Section = null;
            // The local time is stamped when the object is built, so this records when the
            // notification was created.
            DateTime = DateTime.Now;
            // Received starts as an empty list, not null, so callers can add to it without first
            // creating it.
            Received = new List<string> { };
        }
        public string Type { get; set; }
        public string Msg { get; set; }
        public string Waiterid { get; set; }
        public string Waitername { get; set; }
        public string Table { get; set; }
        public string Section { get; set; }
        public DateTime DateTime;
        public List<string> Received { get; set; }
    }
    public class WaiterCredentials
    {
        public WaiterCredentials()
        {
            Credentials = null;
            // Connected is stamped with the local time when the credentials object is built.
            Connected = DateTime.Now;
            Waiter = null;
            Pin = null;
        }
        public ICredentials Credentials { get; set; }
        public IUser Waiter { get; set; }
        public string Pin { get; set; }
        public DateTime Connected;
    }

    public class OrdersList
    {
        public OrdersList()
        {
            Id = null;
            State = null;
            TableId = null;
            WaiterId = null;
            SectionId = null;
            WaiterName = null;
            GuestCnt = 0;
            ProdCnt = 0;
            Sum = 0;
            OpenTime = DateTime.Now;
            Revision = 0;
            OrderXml = null;
            IsBanquetOrder = false;
            // BanquetTime is filled in even though IsBanquetOrder is false, so only the flag shows
            // whether this time applies.
            BanquetTime = DateTime.Now;
        }
        public string Id { get; set; }
        public string State { get; set; }
        public string TableId { get; set; }
        public string WaiterId { get; set; }
        public string WaiterName { get; set; }
        public string SectionId { get; set; }
        public int GuestCnt { get; set; }
        public int ProdCnt { get; set; }
        public DateTime OpenTime { get; set; }
        public decimal Sum { get; set; }
        public int Revision { get; set; }
        public bool IsBanquetOrder { get; set; }
        public DateTime BanquetTime { get; set; }
        public XElement OrderXml { get; set; }
    }
    public class SousChefElem
    {
        public SousChefElem()
        {
            SectionName = null;
            TableNumber = null;
            OrderId = null;
            // OrderNumber is the only string here that starts as an empty string; the other fields
            // start as null.
            OrderNumber = "";
            OrderProductId = null;
            ProductName = null;
        }
        public string SectionName { get; set; }
        public string TableNumber { get; set; }
        public string OrderId { get; set; }
        public string OrderNumber { get; set; }
        public string OrderProductId { get; set; }
        public string ProductName { get; set; }
    }
    public class SousChefList
    {
        public SousChefList()
        {
            WaiterId = null;
            // SousChefElems starts as an empty list, so an unfilled list reads as having no items
            // rather than as null.
            SousChefElems = new List<SousChefElem> { };
            Revision = 0;
            SousChefXml = null;
        }
        public string WaiterId { get; set; }
        public List<SousChefElem> SousChefElems { get; set; }
        public int Revision { get; set; }
        public XElement SousChefXml { get; set; }
    }
    public class OrdRenewTime
    {
        public OrdRenewTime()
        {
            Order = null;
            // NextRenewTime starts at the construction time, so a new entry holds a time no later
            // than any later reading of DateTime.Now.
            NextRenewTime = DateTime.Now;
        }
        public Resto.Front.Api.V4.Data.Orders.IOrder Order { get; set; }
        public DateTime NextRenewTime { get; set; }
    }
    public class PaySum
    {
        public PaySum()
        {
            Sum = 0;
            Type = null;
        }
        public decimal Sum { get; set; }
        public Resto.Front.Api.V4.Data.Payments.IPaymentType Type { get; set; }
    }

    /// <summary>
    /// All three fields are left null by the constructor; ProdMsZipped is a compressed copy of
    /// ProdXml, so it must be rebuilt whenever ProdXml changes. As an IRestaurantSection it hands
    /// on to RestaurantSection.
    /// </summary>
    public class Section : Resto.Front.Api.V4.Data.Organization.Sections.IRestaurantSection
    {
        public Section()
        {
        }
        /// <summary>
        /// Id, Name and Tables are read through RestaurantSection on each access, so they throw
        /// NullReferenceException until that field has been set.
        /// </summary>
        public Guid Id { get { return RestaurantSection.Id; } }
        public string Name { get { return RestaurantSection.Name; } }
        public List<Resto.Front.Api.V4.Data.Organization.Sections.ITable> Tables { get { return RestaurantSection.Tables; } }
        public Resto.Front.Api.V4.Data.Organization.Sections.IRestaurantSection RestaurantSection;
        public System.Xml.Linq.XElement ProdXml;
        public System.IO.MemoryStream ProdMsZipped;
    }
}
