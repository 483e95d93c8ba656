using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.Data.Organization.Sections;

namespace SmartPlugin
{
    internal static class OrderHelper
    {
        /// <summary>
        /// The order as the host holds it now, looked up by its Id.
        /// </summary>
        public static IOrder GetOrder(IOrder order)
        {
            return Plugin.OperationService.TryGetOrderById(order.Id);
        }

        /// <summary>
        /// The order's table, or null for an order with none.
        /// </summary>
        public static ITable GetTable(IOrder order)
        {
            return GetOrder(order).Tables.FirstOrDefault();
        }
    }

    internal static class Threads
    {
        /// <summary>
        /// The section whose tables hold the table; null for a null table or one in no section.
        /// </summary>
        public static IRestaurantSection GetSectionByTable(ITable table)
        {
            if (table == null || Plugin.Sections == null) return null;
            return Plugin.Sections.FirstOrDefault(section => section.Tables.Any(t => t.Id == table.Id));
        }

        /// <summary>
        /// Rebuilds Plugin.AllOrders from the host's orders. State is "NewOrder" for an open order
        /// whose bill is not printed, and the status name otherwise.
        /// </summary>
        public static void OrdersListRebuild(bool log)
        {
            List<OrdersList> orders = Plugin.OperationService.GetOrders().Select(order => new OrdersList
            {
                TableId = order.Tables.Select(table => table.Id.ToString()).FirstOrDefault(),
                State = order.Status == OrderStatus.New ? "NewOrder" : order.Status.ToString()
            }).ToList();
            Plugin.AllOrders = orders;
            if (log) Plugin.Log.InfoFormat("Orders list rebuilt: {0}", orders.Count);
        }
    }
}
