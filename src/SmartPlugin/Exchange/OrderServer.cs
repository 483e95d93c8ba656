/*
 * Builds an XML snapshot of the terminal's dine-in orders and sends it, compressed and
 * length-prefixed, over the data port. SendOrders gets all saved orders from
 * Plugin.OperationService, sorts them, and nests an Order element for each kept order under an
 * Orders root tagged with restaurant, terminal group, server name and send time. Each Order holds
 * numbered discount elements, then one ProdPosWork element per product item, and each of those
 * holds one ModPosWork per assigned modifier. The XML is saved to memory, passed to
 * Utils.MemCompress, and written to dataPortUp as a 4-byte length followed by the compressed
 * bytes. The method returns a short status string that the caller can show or log.
 */
namespace SmartPlugin.Exchange {
    using Resto.Front.Api.V3.Data.Orders;
    using Resto.Front.Api.V3.Data.Organization;
    using Resto.Front.Api.V3.Data.Organization.Sections;
    using SmartPlugin.Common;
    using SmartPlugin.Sorting;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml.Linq;

    internal partial class OrderServer {

        /// <summary>
        /// Returns a status string: empty if GetOrders returns null without throwing, "Connect
        /// error" if it throws, "Convert Complite" after a full convert and send, "ERROR: Send
        /// data..." if writing fails, and "Connect error: Get Data..." if anything between sorting
        /// and building the XML throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string SendOrders() {
            // rt is overwritten as each stage starts, so the returned text shows the last stage
            // reached.
            string rt = "";
            // Log text is Russian only when Plugin.ServLang is exactly "ru", and English
            // otherwise.
            Plugin.Log.Info((Plugin.ServLang == "ru" ? server.Name + " запущен." : server.Name + " started."));
            List<IOrder> SavedOrders = null;
            try {
                // Any exception from the order query is swallowed here, so the caller sees only
                // the status text and nothing is logged.
                SavedOrders = Plugin.OperationService.GetOrders();
            } catch {
                rt = "Connect error";
            }
            // A null list ends the run before any XML is built or any data is sent.
            if (SavedOrders == null) {
                return rt;
            }
            try {
                // This status stays in place if an exception leaves the conversion block before
                // the finally below runs, but the outer catch then replaces it.
                rt = "Convert...";
                // The XML Order elements follow the order this comparer gives, because the loop
                // below walks the sorted list directly.
                SavedOrders.Sort(OrderComparer.CompareById);  // Сортируем заказы
                // Host restaurant and terminal group may be null, in which case the matching root
                // attributes are written as empty strings instead of being left out.
                IRestaurant restAssingedWS = Plugin.OperationService.GetHostRestaurant();              // Получаем ресторан WS
                ITerminalsGroup grpTermWS = Plugin.OperationService.GetHostTerminalsGroup();           // Получаем группу терминалов WS
                // Root attributes describe the sender. SndTime is formatted with Plugin.culture,
                // unlike the fixed ISO-like pattern used for the times inside each order.
                XElement xeOrders = new XElement("Orders",
                    new XAttribute("RestaurantName",            (restAssingedWS == null ? "" : restAssingedWS.CompanyName)),                    // Ресторан
                    new XAttribute("TerminalGroupName",         (grpTermWS == null ? "" : grpTermWS.Name)),                                     // Группа терминалов
                    new XAttribute("SrvName",                   (server == null ? "" : server.Name)),                                           // Имя сервера
                    new XAttribute("SndTime",                   DateTime.Now.ToString(Plugin.culture))                                          // Время отправки файла
                );                
                // This try has no catch, so a failure on any order skips the rest and goes to the
                // outer catch. Orders already added stay in xeOrders but are never sent.
                try {                    
                    foreach (IOrder iOrder in SavedOrders) {
                        // Only ordinary dine-in orders are exported. Null entries and delivery
                        // orders are skipped, as are orders whose Type is set to a service type
                        // other than Common. An order with a null Type is kept.
                        if (iOrder == null || iOrder is IDeliveryOrder || (iOrder.Type != null && iOrder.Type.OrderServiceType != OrderServiceType.Common)) {
                            continue;
                        }                        
                        // The section is found through the order's assigned table, and both
                        // SectionName and the table attributes fall back to empty strings when
                        // nothing is found.
                        IRestaurantSection grpSect = Threads.GetSectionByTable(Utils.GetAssignedTableByOrder(iOrder));
                        // TablesCount below is filled from the size of this guest list, and is
                        // empty when the list is null.
                        List<IOrderItemGuest> lGuest = Plugin.OperationService.GetGuestsByOrder(iOrder);
                        List<IOrderItemProduct> lProd = Plugin.OperationService.GetProductsByOrder(iOrder);
                        // Items are ordered by the Id of their parent order. List.Sort is not
                        // stable, so items that share a key keep no guaranteed relative order.
                        lProd.Sort((X, Y) => X.Order.Id.CompareTo(Y.Order.Id));  // Сортируем позиции заказа по ID Заказа
                        // Times use a fixed yyyy-MM-ddTHH:mm:ss pattern, so 5 March 14:07:09
                        // becomes 2024-03-05T14:07:09 whatever the culture. Sums go through
                        // Plugin.culture, so the decimal separator follows that culture. Order
                        // status names are mapped as New to Open, Closed to Close, Bill to Print
                        // and Deleted to Remove, and any other status gives an empty StatOrder.
                        XElement xeOrder = new XElement("Order",
                            new XAttribute("SectionName",                                       (grpSect == null ? "" : grpSect.Name)),                                 // Название секции
                            new XAttribute("TablesCount",                                       (lGuest == null ? "" : lGuest.Count.ToString())),                       // Количество гостей в заказе
                            new XAttribute("Id",                                                (iOrder.Id.ToString())),                                                // Id заказа (в базе, не является номером!)
                            new XAttribute("BillTime",                                          (!iOrder.BillTime.HasValue ? "" : iOrder.BillTime.Value.ToString("yyyy-MM-ddTHH:mm:ss"))), // Время пробития чека
                            new XAttribute("CloseTime",                                         (!iOrder.CloseTime.HasValue ? "" : iOrder.CloseTime.Value.ToString("yyyy-MM-ddTHH:mm:ss"))),// Время закрытия заказа
                            new XAttribute("OpenTime",                                          (iOrder.OpenTime.ToString("yyyy-MM-ddTHH:mm:ss"))),                     // Время открытия заказа
                            new XAttribute("ResultSum",                                         (iOrder == null ? "" : iOrder.FullSum.ToString(Plugin.culture))),              // Сумма
                            new XAttribute("IsBanquetOrder",                                    (iOrder == null ? "" : iOrder.IsBanquetOrder ? "Yes" : "No")),          // Банкет
                            new XAttribute("OrderNum",                                          (iOrder == null ? "" : iOrder.Number.ToString())),                      // Номер заказа 
                            new XAttribute("ProcessedPaymentsSum",                              (iOrder == null ? "" : iOrder.ProcessedPaymentsSum.ToString(Plugin.culture))), // Оплачено 
                            new XAttribute("ResSum",                                            (iOrder == null ? "" : iOrder.ResultSum.ToString(Plugin.culture))),            // К оплате
                            new XAttribute("CashierId",                                         (iOrder.Cashier == null ? "" : iOrder.Cashier.Id.ToString())),          // Id кассира
                            new XAttribute("CashierClose",                                      (iOrder.Cashier == null ? "" : (iOrder.Cashier.IsSessionOpen ? "Yes" : "No"))), // Смена кассира открыта
                            new XAttribute("CashierName",                                       (iOrder.Cashier == null ? "" : iOrder.Cashier.Name)),                   // Имя кассира
                            new XAttribute("StatOrder",                                         (iOrder == null ? "" : (iOrder.Status.ToString() == "New" ? "Open" :
                                                                                                                         (iOrder.Status.ToString() == "Closed" ? "Close" : 
                                                                                                                         (iOrder.Status.ToString() == "Bill" ? "Print" :
                                                                                                                         (iOrder.Status.ToString() == "Deleted" ? "Remove" : "")))))),            // Статус чека                                                            
                            new XAttribute("TableId",                                           (Utils.GetAssignedTableByOrder(iOrder) == null ? "" : Utils.GetAssignedTableByOrder(iOrder).Id.ToString())),// Id стола
                            new XAttribute("TableNum",                                          (Utils.GetAssignedTableByOrder(iOrder) == null ? "" : Utils.GetAssignedTableByOrder(iOrder).Number.ToString())),//Номер стола
                            new XAttribute("WaiterId",                                          (iOrder.Waiter == null ? "" : iOrder.Waiter.Id.ToString())),            // Id официанта
                            new XAttribute("WaiterClose",                                       (iOrder.Waiter == null ? "" : (iOrder.Waiter.IsSessionOpen ? "Yes" : "No"))),// Смена официанта открыта
                            new XAttribute("WaiterName",                                        (iOrder.Waiter == null ? "" : iOrder.Waiter.Name))                      // Имя официанта
                        );

                        // Discount elements are numbered from 1. For example, two discounts
                        // produce OrderDiscountID1 and OrderDiscountID2, each holding the discount
                        // type Id as text, or empty text when the type is null.
                        int q = 1;
                        // Discount elements are added before any product element, so each Order
                        // lists its discounts first.
                        foreach (IDiscountItem discon in iOrder.Discounts) {
                            xeOrder.Add(new XElement("OrderDiscountID" + (q++), (discon.DiscountType == null ? "" : discon.DiscountType.Id.ToString())));
                        }

                        // Product items are added in the order produced by the sort above.
                        foreach (IOrderItemProduct iop in lProd) {
                            // DeletedComment swaps each carriage return for a semicolon, so
                            // "a\r\nb" becomes "a;\nb" with the line feed kept. Item status names
                            // NotPrinted, Ordered, Cooking, CookingFinished and Served pass
                            // through unchanged, and any other status gives an empty string.
                            // ProdCategoryName falls back to a fixed Russian placeholder rather
                            // than an empty string when the category is null.
                            XElement prod1 = new XElement("ProdPosWork",
                            new XAttribute("Amount",                                            (iop == null ? "" : iop.Amount.ToString(Plugin.culture))),             // Кол-во товара
                            new XAttribute("CookingFinishTime",                                 (!iop.CookingFinishTime.HasValue ? "" : iop.CookingFinishTime.Value.ToString("yyyy-MM-ddTHH:mm:ss"))),      // Окончание приготовления
                            new XAttribute("CookingStartTime",                                  (!iop.CookingStartTime.HasValue ? "" : iop.CookingStartTime.Value.ToString("yyyy-MM-ddTHH:mm:ss"))),      // Начало приготовления
                            new XAttribute("Cost",                                              (iop == null ? "" : iop.Cost.ToString(Plugin.culture))),                   // Себестоимость
                            new XAttribute("Deleted",                                           (iop == null ? "" : (iop.Deleted ? "Yes" : "No"))),                 // Удалено             
                            new XAttribute("DeletedComment",                                    (iop.DeletionMethod == null ? "" : (iop.DeletionMethod.Comment.Replace("\r", ";")))),    // DeletedComment
                            new XAttribute("DeletedMethodGUID",                                 (iop.DeletionMethod == null ? "" : iop.DeletionMethod.Id)),         // Id причины удаления/отмены                 
                            new XAttribute("DeletedMethodType",                                 (iop.DeletionMethod == null ? "" : iop.DeletionMethod.RemovalType.Name)),        // Имя причины удаления/отмены                                  
                            new XAttribute("GuestId",                                           (iop.Guest == null ? "" : iop.Guest.Id.ToString())),                 // Id гостя позиции
                            new XAttribute("GuestName",                                         (iop.Guest == null ? "" : iop.Guest.Name)),                          // Имя гостя позиции
                            new XAttribute("Id",                                                (iop.Id.ToString())),                                                //    Id позиции
                            new XAttribute("Price",                                             (iop == null ? "" : iop.Price.ToString(Plugin.culture))),                   //Цена блюда                                  
                            new XAttribute("PrintTime",                                         (!iop.PrintTime.HasValue ? "" : iop.PrintTime.Value.ToString("yyyy-MM-ddTHH:mm:ss"))),        // Время печати                  
                            new XAttribute("ServeTime",                                         (!iop.ServeTime.HasValue ? "" : iop.ServeTime.Value.ToString("yyyy-MM-ddTHH:mm:ss"))),       // Время подачи
                            new XAttribute("StatOrder",                                         (iop == null ? "" : (iop.Status.ToString() == "NotPrinted" ? "NotPrinted" :
                                                                                                                         (iop.Status.ToString() == "Ordered" ? "Ordered" :
                                                                                                                         (iop.Status.ToString() == "Cooking" ? "Cooking" :
                                                                                                                         (iop.Status.ToString() == "CookingFinished" ? "CookingFinished" : (iop.Status.ToString() == "Served" ? "Served" : ""))))))),// Статус блюда
                            new XAttribute("FullProdName",                                      (iop.Product.FullName == null ? "" : iop.Product.FullName)),         //Полное имя блюда
                            new XAttribute("ProdName",                                          (iop.Product.Name == null ? "" : iop.Product.Name)),                 //Имя блюда
                            new XAttribute("ProdPrice",                                         (iop.Product == null ? "" : iop.Product.Price.ToString(Plugin.culture))),   //Цена блюда                                  
                            new XAttribute("ProductType",                                       (iop.Product == null ? "" : iop.Product.Type.ToString())),           // Тип товара
                            new XAttribute("ProdCategoryId",                                    (iop.Product.Category == null ? "" : iop.Product.Category.Id.ToString())),// Категория блюда Id
                            new XAttribute("ProdCategoryName",                                  (iop.Product.Category == null ? "Не указана" : iop.Product.Category.Name)),  // Категория блюда имя
                            new XAttribute("ProdId",                                            (iop.Product.Id.ToString())),                                       // Id блюда
                            new XAttribute("ProdActive",                                        (iop.Product == null ? "" : (iop.Product.IsActive ? "Yes" : "No")))// В системе
                            );

                            // Modifiers are fetched per product item, so each ModPosWork ends up
                            // nested inside the ProdPosWork of the item it is assigned to.
                            List<IOrderItemModifier> lMod = Plugin.OperationService.GetAssignedModifiersByOrderItemProduct(iop);
                            foreach (IOrderItemModifier iom in lMod) {
                                // Modifier attributes match the product ones, except that there
                                // are no time, guest or status fields and the DeletedComment is
                                // written without the carriage-return replacement.
                                prod1.Add(new XElement("ModPosWork",
                                new XAttribute("Amount",                                        (iom == null ? "" : iom.Amount.ToString(Plugin.culture))),                     // Кол-во товара
                                new XAttribute("Cost",                                          (iom == null ? "" : iom.Cost.ToString(Plugin.culture))),                       // Себестоимость
                                new XAttribute("Deleted",                                       (iom == null ? "" : (iom.Deleted ? "Yes" : "No"))),                     // Удалено             
                                new XAttribute("DeletedComment",                                (iom.DeletionMethod == null ? "" : iom.DeletionMethod.Comment)),        // DeletedComment
                                new XAttribute("DeletedMethodGUID",                             (iom.DeletionMethod == null ? "" : iom.DeletionMethod.Id)),             // Id причины удаления/отмены                 
                                new XAttribute("DeletedMethodType",                             (iom.DeletionMethod == null ? "" : iom.DeletionMethod.RemovalType.Name)),// Имя причины удаления/отмены                                   
                                new XAttribute("Id",                                            (iom == null ? "" : iom.Id.ToString())),                                    //    Id позиции
                                new XAttribute("Price",                                         (iom == null ? "" : iom.Price.ToString(Plugin.culture))),                          //Цена блюда                
                                new XAttribute("FullProdName",                                  (iom.Product.FullName == null ? "" : iom.Product.FullName)),         //Полное имя блюда
                                new XAttribute("ProdName",                                      (iom.Product.Name == null ? "" : iom.Product.Name)),                 //Имя блюда
                                new XAttribute("ProdPrice",                                     (iom.Product == null ? "" : iom.Product.Price.ToString(Plugin.culture))),   //Цена блюда                                  
                                new XAttribute("ProductType",                                   (iom.Product == null ? "" : iom.Product.Type.ToString())),           // Тип товара
                                new XAttribute("ProdCategoryId",                                (iom.Product.Category == null ? "" : iom.Product.Category.Id.ToString())),// Категория блюда Id
                                new XAttribute("ProdCategoryName",                              (iom.Product.Category == null ? "Не указана" : iom.Product.Category.Name)),  // Категория блюда имя
                                new XAttribute("ProdId",                                        (iom.Product.Id.ToString())),                                       // Id блюда
                                new XAttribute("ProdActive",                                    (iom.Product == null ? "" : (iom.Product.IsActive ? "Yes" : "No")))// В системе
                                ));
                            }
                            // The product element is attached only after all its modifiers are
                            // added, and it goes after this order's discount elements.
                            xeOrder.Add(prod1);
                        }
                        // The Order is added to the root only once it is complete, so an exception
                        // partway through an order leaves that order out of xeOrders.
                        xeOrders.Add(xeOrder);
                    }                        
                } finally {
                    // This runs whether or not conversion threw. When it did throw, the outer
                    // catch then overwrites this status.
                    rt = "Convert Complite";
                }
                
                try {
                    // The whole document is first serialized in memory, so its compressed size is
                    // known before anything is written to the port.
                    MemoryStream stm = new MemoryStream();
                    xeOrders.Save(stm);
                    MemoryStream stm_Zip = Utils.MemCompress("", "", stm);                            
                    // The frame header is the compressed length as a 4-byte int in the machine's
                    // byte order. For example, 300 bytes gives 2C 01 00 00 on a little-endian
                    // host, and the receiver reads exactly that many bytes next.
                    dataPortUp.Write(BitConverter.GetBytes((int)stm_Zip.Length), 0, 4);        
                    // GetBuffer returns the stream's whole backing array, which can be longer than
                    // the data, so only Length bytes are written after the header.
                    dataPortUp.Write(stm_Zip.GetBuffer(), 0, (int)stm_Zip.Length);
                    // The streams are closed only after both writes finish, because GetBuffer
                    // hands out the live array rather than a copy.
                    stm.Close();                
                    stm.Dispose();                              
                    stm_Zip.Close();
                    stm_Zip.Dispose();
                } catch (Exception e) {
                    // A failed send is logged with its exception. Any bytes already written to the
                    // port stay there, so the receiver may see a partial frame.
                    rt = "ERROR: Send data...";
                    Plugin.Log.Error(Utils.FormatError("Send data", "SendOrders"), e);
                }
            } catch (Exception e) {
                // Host lookups, sorting and XML building all report here, so this text also covers
                // conversion failures and not only connection problems.
                rt = "Connect error: Get Data...";
                Plugin.Log.Error(Utils.FormatError("Get data", "SendOrders"), e);
            }
            // The status reflects the last stage reached or the last catch that ran.
            return rt;
        }
    }
}
