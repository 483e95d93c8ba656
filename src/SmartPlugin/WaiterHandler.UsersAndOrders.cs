/*
 * Serialises the point-of-sale users and the open orders into XML and writes each document to the
 * class's clientStream as a 4-byte length followed by the XML bytes. SendUsersList and SendOrders
 * each read from SmartPlugin.Plugin.OperationService and build an XElement tree. Each tree is
 * saved to a MemoryStream before anything is written, so the length is known before the first byte
 * goes out. Both methods catch and log their own errors, and SendOrders also reports the outcome
 * through its returned string.
 */
namespace SmartPlugin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Xml.Linq;
    using Resto.Front.Api.V3.Data.Orders;
    using Resto.Front.Api.V3.Data.Security;
    using wPtoSPX7jrPMX54epX;

    internal partial class WaiterHandler
    {
        /// <summary>
        /// Sends every user from GetUsers plus three fixed entries; errors are only logged, so the
        /// caller gets no sign of failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendUsersList()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                try
                {
                    // One of two log texts is picked by comparing ServLang with entry 174.
                    SmartPlugin.Plugin.Log.Info(SmartPlugin.Plugin.ServLang == YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(174) ? YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20416) : YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20350));

                    List<IUser> users = SmartPlugin.Plugin.OperationService.GetUsers();

                    var xml = new XElement(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20480));

                    foreach (var user in users)
                    {
                        // The first and third attributes both carry user.Id; a null Name becomes
                        // an empty string because XAttribute rejects a null value.
                        xml.Add(new XElement(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20492),
                            new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20508),
                                user.Id.ToString()),
                            new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20520), user.Name ?? ""),
                            new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20532),
                                user.Id.ToString())));
                    }

                    // Three fixed elements follow the users, each with the same value in both of
                    // its first two attributes and a different attribute set from the user
                    // elements.
                    xml.Add(new XElement(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20544),
                        new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20508),
                            YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20564)),
                        new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20572),
                            YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20564)),
                        new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20520), YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20592))));
                    xml.Add(new XElement(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20544),
                        new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20508),
                            YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20644)),
                        new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20572),
                            YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20644)),
                        new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20520), YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20652))));
                    xml.Add(new XElement(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20544),
                        new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20508),
                            YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20710)),
                        new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20572),
                            YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20710)),
                        new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20520), YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(14266))));

                    xml.Save(memoryStream);
                    // The prefix is the body length as a 4-byte int in the platform's byte order,
                    // so the client reads 4 bytes and then exactly that many more.
                    clientStream.Write(BitConverter.GetBytes((int)memoryStream.Length), 0, 4);
                    // GetBuffer returns the whole internal array, which is usually longer than the
                    // data, so only Length bytes are sent; the rest would be trailing bytes the
                    // prefix does not count.
                    clientStream.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                }
                catch (Exception e)
                {
                    // Nothing is resent: a second body with no prefix, or after part of the first,
                    // would break the client's framing.
                    SmartPlugin.Plugin.Log.Error(SmartPlugin.Plugin.ServLang == YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(174) ? "Не смог отправить список пользователей." : "Couldn't send the users list.", e);
                }
            }
        }

        /// <summary>
        /// Sends the open dine-in orders as XML and returns an empty string on success, or an entry
        /// naming the failed stage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string SendOrders()
        {
            var st = "";
            SmartPlugin.Plugin.Log.Info(SmartPlugin.Plugin.ServLang == YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(174) ? YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20788) : YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20718));
            List<IOrder> orders = null;
            try
            {
                // If this throws, st holds entry 20858 and the null check below returns it unsent;
                // a null result without an exception returns the empty string.
                orders = SmartPlugin.Plugin.OperationService.GetOrders();
            }
            catch
            {
                st = YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20858);
            }

            if (orders == null)
                return st;

            using (var memoryStream = new MemoryStream())
            {
                try
                {
                    st = YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20872);

                    // The sort is in place, so orders are sent in CompareOrders order.
                    orders.Sort(Orders.Comparers.EntityComparers.CompareOrders);

                    var xmlresult = new XElement(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20886));
                    foreach (var order in orders)
                    {
                        // Orders are skipped if null, a delivery, or set to a Type other than
                        // Common; an order with a null Type is kept.
                        if (order == null || order is IDeliveryOrder || (order.Type != null && order.Type.OrderServiceType != OrderServiceTypes.Common))
                            continue;

                        var products = SmartPlugin.Plugin.OperationService.GetProductsByOrder(order);
                        // Each order's products are sorted in place by Product.Code.
                        products.Sort((x, y) =>
                        {
                            return x.Product.Code.CompareTo(y.Product.Code);
                        });
                        var xmlProducts = new XElement(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20902));
                        foreach (var xElement in products.Select(x =>
                        {
                            var xmlproduct = new XElement(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20928),
                                new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20838), x.Product.Code),
                                new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20846), x.Amount.ToString()),
                                new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20894), x.Weight.ToString()));
                            return xmlproduct;
                        }))
                        {
                            xmlProducts.Add(xElement);
                        }

                        // A null result puts entry 13862 in the guest attribute instead of a
                        // count.
                        var guests = SmartPlugin.Plugin.OperationService.TryGetGuestsByOrder(order);

                        // The open-time attribute joins the unpadded hour, entry 21014 and the
                        // minute formatted with entry 21020; an order opened at 9:05 starts with
                        // "9", not "09".
                        xmlresult.Add(new XElement(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20918),
                            new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20932),
                                order == null ? "" : order.Number.ToString()),
                            new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20946),
                                order.Waiter == null ? "" : order.Waiter.Id.ToString()),
                            new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20962), order.Id.ToString()),
                            new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20978), guests == null ? YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(13862) : guests.Count.ToString()),
                            new XAttribute(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(20994),
                                order.OpenTime.Hour + YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(21014) + string.Format(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(21020), order.OpenTime.Minute)),
                            xmlProducts));
                    }

                    xmlresult.Save(memoryStream);
                    // In debug mode the same tree is also written to the file named by entry
                    // 21036, replacing it on each call.
                    if (SmartPlugin.Plugin.DebugMode)
                        xmlresult.Save(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(21036));

                    // A failed body write is not retried: part of it may already be sent, so it goes
                    // to the catch below.
                    clientStream.Write(BitConverter.GetBytes((int)memoryStream.Length), 0, 4);
                    clientStream.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);

                    memoryStream.Close();
                    memoryStream.Dispose();

                    // The empty string is the success signal for the caller.
                    st = "";
                }
                catch (Exception e)
                {
                    // A failure in building, saving or writing sets entry 21060, even when the
                    // prefix has already been sent.
                    st = YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(21060);
                    SmartPlugin.Plugin.Log.Error(
                        DNJKtwQggifS4X1IIj.BJyMjXyNCGRNYoDrpZ.KwdX5Gc053(YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(21074),
                            YRrFPPWTFJAC1Glfmr.Rp6rjKIb9A(15482)), e);
                }

                return st;
            }
        }
    }
}
