/*
 * Answers a client request for the open order on a table and streams that order to the client over
 * the shared clientStream, one record per write. The request starts with a 36-character table GUID
 * followed by a guest count and the main delimiter. If no suitable order exists, one is created
 * with that many guests. Each record is followed by a blocking read of up to 256 bytes of reply
 * before the next record goes out: first the order header with its discounts, then the guests,
 * then each non-storno item with its modifiers. The return value is a final stop marker or an
 * error text.
 */
using SmartPlugin.Net;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using Resto.Front.Api;
using Resto.Front.Api.V3;
using Resto.Front.Api.V3.Data.Common;
using Resto.Front.Api.V3.Data.Organization;
using Resto.Front.Api.V3.Data.Organization.Sections;
using Resto.Front.Api.V3.Data.Orders;
using Resto.Front.Api.V3.Data.Payments;
using Resto.Front.Api.V3.Etl.Configuration;
using Resto.Front.Api.V3.Events;
using Resto.Front.Api.V3.Exceptions;
using Resto.Front.Api.V3.Data.Assortment;

using System.Net.Sockets;


namespace SmartPlugin
{
    #region SmartPlugin

    internal partial class WaiterHandler
    {

        #region OrdRe

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string OrdRe(string strin)
        {
            string res = "";
            try
            {
                // The log language follows ServLang ("1" picks the RES texts), but every string
                // sent to the client uses the ENG resources. A request shorter than 36 characters
                // makes Substring throw, and the outer handler turns that into title_err plus the
                // message.
                SmartPlugin.Plugin.Log.InfoFormat(SmartPlugin.Plugin.ServLang == "1" ? OrdReRES.inf_cli_cmd.Text : OrdReENG.inf_cli_cmd.Text, waiter.Name, strin.Substring(0, 36));
                ITable tbl = SmartPlugin.Plugin.OperationService.GetTableById(new Guid(strin.Substring(0, 36)));
                if (tbl != null)
                {                       
                    // If GetTableById returns null, res stays empty and the method returns an
                    // empty string without touching the stream.
                    var orders = SmartPlugin.Plugin.OperationService.GetOrders();
                    int IndOrder = -1;
                    // The loop keeps the last match, not the first: if the orders at indexes 1 and
                    // 4 both qualify, IndOrder ends as 4. A match is a non-delivery order on this
                    // table whose type is null or Common and whose lowercased status equals
                    // neither run_str text.
                    for (int p = 0; p < orders.Count; p++)
                    {
                        if (tbl.Id == orders[p].GetTable().Id && !(orders[p] is IDeliveryOrder) && (orders[p].Type == null || orders[p].Type.OrderServiceType == OrderServiceType.Common) && orders[p].Status.ToString().ToLower() != OrdReENG.run_str.Text && orders[p].Status.ToString().ToLower() != OrdReRES.run_str.Text)
                        {
                            IndOrder = p;
                        }
                    }
                    // This is the sentinel that stays in res when no order is found or created. It
                    // is checked after the try block.
                    res = OrdReENG.err_not_ord.Text;
                    try
                    {
                        string tres = strin.Substring(36);
                        // The guest count is parsed here even when an existing order is reused. If
                        // the main delimiter is missing, IndexOf gives -1, Substring throws, and
                        // the inner catch reports the error.
                        tres = tres.Substring(0, tres.IndexOf(OrdReENG.main_delm.Text));
                        IOrder myorder = null;
                        if (IndOrder >= 0)
                        {
                            myorder = orders[IndOrder];
                        }
                        else
                        {
                            SmartPlugin.Plugin.Log.InfoFormat(SmartPlugin.Plugin.ServLang == "1" ? OrdReRES.inf_new_ord.Text : OrdReENG.inf_new_ord.Text, waiter.Name, strin.Substring(0, 36));
                            var editSession = SmartPlugin.Plugin.OperationService.CreateEditSession();
                            var orderStub = editSession.CreateOrder(tbl);
                            // A request whose count text is "3" adds three guests. A count that is
                            // not a number throws in Convert.ToInt32 before anything is submitted.
                            for (int it = 0; it < Convert.ToInt32(tres); it++)
                            {
                                var g = editSession.AddOrderGuest(null, orderStub);
                            }
                            var submitted = SmartPlugin.Plugin.OperationService.SubmitChanges(credentials, editSession);
                            // SubmitChanges does not hand back the order here, so the order list
                            // is read again and the same filter locates the new order.
                            var orders2 = SmartPlugin.Plugin.OperationService.GetOrders();
                            int IndOrder2 = -1;
                            for (int p = 0; p < orders2.Count; p++)
                            {
                                if (tbl.Id == orders2[p].GetTable().Id && !(orders2[p] is IDeliveryOrder) && (orders2[p].Type == null || orders2[p].Type.OrderServiceType == OrderServiceType.Common) && orders2[p].Status.ToString().ToLower() != OrdReENG.run_str.Text && orders2[p].Status.ToString().ToLower() != OrdReRES.run_str.Text)
                                {
                                    IndOrder2 = p;
                                }
                            }
                            if (IndOrder2 >= 0)
                            {
                                myorder = orders2[IndOrder2];
                            }
                        }
                        if (myorder != null)
                        {
                            // The header fields are joined with the delimiter, and the trailing
                            // empty element leaves a delimiter at the end.
                            res = string.Join(OrdReENG.main_delm.Text, new string[]{myorder.Id.ToString(),myorder.Number.ToString(),myorder.OpenTime.ToString(OrdReENG.time_str.Text),myorder.Status.ToString(),myorder.Waiter.Id.ToString(),myorder.ResultSum.ToString(SmartPlugin.Plugin.culture),myorder.FullSum.ToString(SmartPlugin.Plugin.culture),""});
                            // Each discount appends three more fields (type id, sum, comment),
                            // each preceded by the delimiter. An order with two discounts
                            // therefore gains six fields after the header.
                            res = myorder.Discounts.Aggregate(res, (current, s) => current + (OrdReENG.main_delm.Text + s.DiscountType.Id + OrdReENG.main_delm.Text + s.Sum + OrdReENG.main_delm.Text + s.Comment));
                            byte[] data = System.Text.Encoding.UTF8.GetBytes(res);
                            clientStream.Write(data, 0, data.Length);
                            byte[] responsedata = new byte[256];
                            // The reply text is read only to wait for the client. Its content does
                            // not change what is sent next.
                            int bytes = clientStream.Read(responsedata, 0, responsedata.Length);
                            string rnd = System.Text.Encoding.UTF8.GetString(responsedata, 0, bytes);
                            var guests = SmartPlugin.Plugin.OperationService.GetGuestsByOrder(myorder);
                            // Guests are sent in the order given by the API's guest comparer, one
                            // formatted record per guest.
                            guests.Sort(Orders.Comparers.EntityComparers.CompareOrderItemGuests);
                            foreach (var t in guests)
                            {
                                res = string.Format(OrdReENG.itm_guest_str.Text, t.Id, t.Name);
                                data = System.Text.Encoding.UTF8.GetBytes(res);
                                clientStream.Write(data, 0, data.Length);
                                responsedata = new byte[256];
                             bytes = clientStream.Read(responsedata, 0, responsedata.Length);
                                rnd = System.Text.Encoding.UTF8.GetString(responsedata, 0, bytes);
                            }
                            var pos = SmartPlugin.Plugin.OperationService.GetProductsByOrder(myorder);
                            // Items are grouped by the Id of their product's category group.
                            // Storno items are then filtered out and never sent.
                            pos.Sort((x, y) => x.Product.CategoryGroup.Id.CompareTo(y.Product.CategoryGroup.Id));
                            foreach (var po in pos.Where(po => po.Status != OrderItemStatus.Storno))
                            {
                                // Cooking start, cooking finish, print and serve times are each
                                // sent as an empty field when they have no value, so the field
                                // count per item stays fixed.
                                res = OrdReENG.itm_str.Text + OrdReENG.main_delm.Text + (po.Product == null ? "" : po.Product.Name) + OrdReENG.main_delm.Text + (po.Guest == null ? "" : po.Guest.Id.ToString()) + OrdReENG.main_delm.Text + po.Id + OrdReENG.main_delm.Text + po.Cost + OrdReENG.main_delm.Text + po.Price + OrdReENG.main_delm.Text + po.Amount + OrdReENG.main_delm.Text + (!po.CookingStartTime.HasValue ? "" : po.CookingStartTime.Value.ToString(OrdReENG.time_str.Text)) + OrdReENG.main_delm.Text + (!po.CookingFinishTime.HasValue ? "" : po.CookingFinishTime.Value.ToString(OrdReENG.time_str.Text)) + OrdReENG.main_delm.Text + (!po.PrintTime.HasValue ? "" : po.PrintTime.Value.ToString(OrdReENG.time_str.Text)) + OrdReENG.main_delm.Text + (!po.ServeTime.HasValue ? "" : po.ServeTime.Value.ToString(OrdReENG.time_str.Text)) + OrdReENG.main_delm.Text + po.Deleted + OrdReENG.main_delm.Text + "";
                                data = System.Text.Encoding.UTF8.GetBytes(res);
                                clientStream.Write(data, 0, data.Length);
                                responsedata = new byte[256];
                                bytes = clientStream.Read(responsedata, 0, responsedata.Length);
                                rnd = System.Text.Encoding.UTF8.GetString(responsedata, 0, bytes);
                                var modifiers = SmartPlugin.Plugin.OperationService.GetSimpleModifiersByProduct(po.Product);
                                var gmodifiers = SmartPlugin.Plugin.OperationService.GetGroupModifiersByProduct(po.Product);
                                // The assigned modifiers of this item are the source for the
                                // actual id, cost, price and amount. The product's simple and
                                // group modifiers only describe what may be attached.
                                var products = SmartPlugin.Plugin.OperationService.GetAssignedModifiersByOrderItemProduct(po);
                                // One record is sent for every item in every group modifier of the
                                // product, whether or not that modifier was chosen.
                                foreach (var mo in gmodifiers)
                                   foreach (var gmo in mo.Items)
                                    {
                                        res = string.Join(OrdReENG.main_delm.Text, new object[]{OrdReENG.itm_smod.Text, po.Id, mo.ProductGroup.Id, mo.ProductGroup.Name, mo.MinimumAmount, mo.MaximumAmount, gmo.DefaultAmount, gmo.DefaultAmount, gmo.Product.Id, gmo.Product.Name, ""});
                                        int pr = 0;
                                        while (pr < products.Count && products[pr].Product.Id != gmo.Product.Id) pr++;
                                            if (pr < products.Count)
                                            {
                                                // The amount is divided per portion: an assigned
                                                // amount of 4 on an item with amount 2 is sent as 2.
                                                res += string.Join(OrdReENG.main_delm.Text, new object[] {po.Guest == null ? "" : po.Guest.Id.ToString(), products[pr].Id, products[pr].Cost, products[pr].Price, products[pr].Amount / po.Amount, ""});
                                            }
                                        else
                                             res += OrdReENG.void_str.Text;
                                     data = System.Text.Encoding.UTF8.GetBytes(res);
                                        clientStream.Write(data, 0, data.Length);
                                        responsedata = new byte[256];
                                        bytes = clientStream.Read(responsedata, 0, responsedata.Length);
                                        rnd = System.Text.Encoding.UTF8.GetString(responsedata, 0, bytes);

                                    }
                                // Simple modifiers follow the same pattern as group items but
                                // carry no group id or name. The found or void fields are appended
                                // the same way.
                                foreach (var mo in modifiers)
                                {
                                    res = string.Join(OrdReENG.main_delm.Text, new object[] {OrdReENG.itm_smod.Text, po.Id, mo.MinimumAmount, mo.MaximumAmount, mo.Product.Id, mo.Product.Name, ""});
                                    int pr = 0;
                                    while (pr < products.Count && products[pr].Product.Id != mo.Product.Id) pr++;
                                    if (pr < products.Count)
                                    {
                                        res += string.Join(OrdReENG.main_delm.Text, new object[] {po.Guest == null ? "" : po.Guest.Id.ToString(), products[pr].Id, products[pr].Cost, products[pr].Price, products[pr].Amount / po.Amount, ""});
                                    }
                                    else
                                            res += OrdReENG.void_str.Text;
                                     data = System.Text.Encoding.UTF8.GetBytes(res);
                                        clientStream.Write(data, 0, data.Length);
                                        responsedata = new byte[256];
                                        bytes = clientStream.Read(responsedata, 0, responsedata.Length);
                                        rnd = System.Text.Encoding.UTF8.GetString(responsedata, 0, bytes);
                                }
                                bool t1 = false;
                                // Assigned modifiers whose product is a gift certificate each get
                                // a record tagged with rel_str. It carries the guest, id, cost,
                                // price and per-portion amount.
                                foreach (var its in products.Where(its => its.Product.Type == ProductType.GIFTCERTIFICATE))
 
                                {
                                  res = OrdReENG.itm_smod.Text + OrdReENG.main_delm.Text + po.Id + OrdReENG.main_delm.Text + OrdReENG.rel_str.Text + OrdReENG.main_delm.Text + its.Product.Id + OrdReENG.main_delm.Text + its.Product.Name + OrdReENG.main_delm.Text +  (po.Guest == null ? "" : po.Guest.Id.ToString()) + OrdReENG.main_delm.Text + its.Id + OrdReENG.main_delm.Text + its.Cost + OrdReENG.main_delm.Text + its.Price + OrdReENG.main_delm.Text + its.Amount / po.Amount + OrdReENG.main_delm.Text + ""; 
                                  data = System.Text.Encoding.UTF8.GetBytes(res);
                                   clientStream.Write(data, 0, data.Length);
                                   responsedata = new byte[256];
                                   bytes = clientStream.Read(responsedata, 0, responsedata.Length);
                                   rnd = System.Text.Encoding.UTF8.GetString(responsedata, 0, bytes);
                                   t1 = true; 
                                }
                                // When no gift-certificate record was sent, a single
                                // itm_smod/itm_smod1 record is sent instead. Each item therefore
                                // ends with at least one record of one of these two kinds.
                                if (!t1)
                                {
                                    res = OrdReENG.itm_smod.Text + po.Id + OrdReENG.itm_smod1.Text;
                                    data = System.Text.Encoding.UTF8.GetBytes(res);
                                    clientStream.Write(data, 0, data.Length);
                                    responsedata = new byte[256];
                                    bytes = clientStream.Read(responsedata, 0, responsedata.Length);
                                    rnd = System.Text.Encoding.UTF8.GetString(responsedata, 0, bytes);
                                }
                            }
                            // This value is reached only after every record has been written. It
                            // becomes the method's return value.
                            res = OrdReENG.stop_str.Text;
                        }
                    }
                    catch (Exception ex)
                    {
                        // This handler catches every failure inside the order exchange, including
                        // socket errors from the writes and reads. The partly sent stream is then
                        // followed by an error text returned to the caller.
                        res = OrdReENG.title_err.Text +ex.Message;
                        SmartPlugin.Plugin.Log.Error(OrdReENG.title_err.Text,ex);
                    }
                    // If res still holds the sentinel, no order was found or created, and an error
                    // text ending in the delimiter is returned instead.
                    if (res == OrdReENG.err_not_ord.Text)
                    {
                        res = OrdReENG.title_err.Text + OrdReENG.main_delm.Text;
                        SmartPlugin.Plugin.Log.Error(OrdReENG.title_err.Text);
                    }
                }
            }
            catch (SocketException e)
            {
                // This catches only socket errors raised outside the inner try, since that try
                // already handles every Exception thrown inside it.
                res = OrdReENG.err_str.Text + e.Message;
                SmartPlugin.Plugin.Log.Error(OrdReENG.serr_str.Text,e);
            }
            catch (Exception ex)
            {
                res = OrdReENG.title_err.Text + ex.Message;
                SmartPlugin.Plugin.Log.Error(OrdReENG.title_err.Text, ex);
            }
            return res;
        }
        #endregion
    }

    #endregion
}
