/*
 * Answers two waiter requests by writing UTF-8 records straight to clientStream and returning a
 * status string to the caller, not the data itself. SendSectionTables streams a header, one record
 * per table or open order of the requested section, a total record and, when needed, a sous-chef
 * file. SendSectionsList streams one record per non-deleted section. Both read the shared
 * Plugin.AllOrders list, and SendSectionTables also prunes deleted orders from it and reads
 * Plugin.SousChef. Exceptions in either method are turned into error strings and logged rather
 * than rethrown.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Resto.Framework.Common;
using Resto.Front.Api.V3.Data.Common;
using Resto.Front.Api.V3.Data.Organization.Sections;
using Resto.Front.Api.V3.Data.Security;
using Orders.Comparers;


namespace SmartPlugin
{
    internal partial class WaiterHandler
    {
        /// <summary>
        /// The section is keyed by the first 36 characters of request, and an optional revision
        /// number may follow between two Resources.jkdlf separators. When the section is not found,
        /// the initial send-error text is returned. On success the returned string is the last
        /// record built, the total record, since streaming the sous-chef file does not change it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string SendSectionTables(string request)
        {
            // Default answer, kept unchanged when Utils.GetSection finds no section.
            string answer = Utils.Decrypt(PluginResource.TcpServerSendTextError, Resources.jkdlf);
            // Captured once so the header record carries a single timestamp.
            DateTime dtNow = DateTime.Now;
            try
            {
                // The log template is chosen by Plugin.ServLang. A request shorter than 36
                // characters makes Substring throw ArgumentOutOfRangeException, and a null request
                // throws NullReferenceException; both land in the generic catch at the end.
                Plugin.Log.InfoFormat(Plugin.ServLang == Resources.rusLang ? Resources.GetMenuRus : Resources.GetMenuUzb, waiter.Name, request.Substring(0, 36));
                IRestaurantSection section = Utils.GetSection(request.Substring(0, 36));
                if (section != null)
                {
                    // Marker value: it survives to the check below only if no record was built,
                    // which happens when section.Tables is null.
                    answer = Resources.null_str;
                    try
                    {
                        // Sorts the section's own table list in place, so tables are streamed in
                        // EntityComparers.CompareTables order.
                        section.Tables.Sort(new Comparison<ITable>(EntityComparers.CompareTables));
                        if (section.Tables != null)
                        {
                            #region all total

                            // This sum covers every open order in Plugin.AllOrders that IsWaiterOrder
                            // accepts, not only orders on this section's tables.
                            decimal total = (from g in Plugin.AllOrders
                                where g.Deleted == false
                                where g.State != "CLOSED" && g.State != "DELETED"
                                where IsWaiterOrder(g)
                                select g.Sum).Sum();

                            #endregion

                            #region souschef

                            // souschef becomes true only when the file bytes must follow the total
                            // record; sousIndex is the Plugin.SousChef entry used for the header
                            // and the file.
                            bool souschef = false;
                            int sousIndex = -1;
                            try
                            {
                                int revis = -1;
                                // Trace with separator S: after the 36-character id, a remainder
                                // of "S12S" gives "12S" here and revis 12. With no second
                                // separator, Substring(0, -1) throws, the exception is swallowed,
                                // and revis stays -1, so no revision check happens.
                                if (request.IndexOf(Resources.jkdlf) >= 0)
                                {
                                    request = request.Substring(request.IndexOf(Resources.jkdlf) + 1);
                                    try
                                    {
                                        revis = Convert.ToInt32(request.Substring(0, request.IndexOf(Resources.jkdlf)));
                                    } catch (Exception) { } 
                                }
                                // Left at -1 when Plugin.SousChef is empty or IndexOf finds no
                                // entry.
                                if (Plugin.SousChef.Count > 0)  sousIndex = Plugin.SousChef.IndexOf(IsWaiterSousChef);
                                // Takes the file branch only when the client sent a revision that
                                // differs from the server's. With no entry the comparison is
                                // against -1, so any sent revision of 0 or more differs. For
                                // example, client 5 and server 7 sends the file, while client 7
                                // and server 7, or no revision at all, takes the else branch.
                                if (revis > -1 && revis != (sousIndex > -1 ? Plugin.SousChef[sousIndex].Revision : sousIndex))
                                {
                                    Plugin.Log.InfoFormat(Plugin.ServLang == Resources.rusLang ? Resources.SousChefFileRus : Resources.SousChefFileUzb, waiter.Name);
                                    // The header carries the revision and the byte length of Ms,
                                    // so the client can read exactly that many bytes after the
                                    // total record. The total is sent in hundredths: 125.50
                                    // becomes 12550.
                                    answer = string.Format(Encoding.UTF8.GetString(Utils.Decompress(PluginResource.whfj262)), waiter.Id, waiter.Name, dtNow,
                                        sousIndex > -1 ? Plugin.SousChef[sousIndex].Revision.ToString() : Resources.null_int, sousIndex > -1 ? Plugin.SousChef[sousIndex].Ms.Length.ToString() : Resources.null_int, Math.Round(total* 100));
                                    var bytesOrders = Encoding.UTF8.GetBytes(answer);
                                    clientStream.Write(bytesOrders, 0, bytesOrders.Length);
                                    // With no entry the header is still sent, filled with
                                    // Resources.null_int, but no file follows.
                                    if (sousIndex > -1) souschef = true;
                                }
                                else
                                {
                                    // Header without a file length, sent when no file will follow.
                                    answer = string.Format(Encoding.UTF8.GetString(Utils.Decompress(PluginResource.lnpdY263)), waiter.Id, waiter.Name, dtNow,
                                        sousIndex > -1 ? Plugin.SousChef[sousIndex].Revision.ToString() : Resources.null_int, Math.Round(total * 100));
                                    var bytesOrders = Encoding.UTF8.GetBytes(answer);
                                    clientStream.Write(bytesOrders, 0, bytesOrders.Length);
                                }
                            }
                            catch (Exception ex1)
                            {
                                // A sous-chef failure is logged but does not stop the table
                                // records below; this answer is then replaced by the total record
                                // unless a later step throws.
                                answer = Resources.SousChefError + ex1.Message;
                                Plugin.Log.Error(Utils.Decrypt(PluginResource.lnpd_2, Resources.okl), ex1);
                            }

                            #endregion

                            #region hall

                            // Permanently removes deleted orders from the shared list before
                            // orders are matched to tables.
                            Plugin.AllOrders.RemoveAll(o => o.Deleted == true);

                            foreach (var sectTable in section.Tables)
                            {
                                // Orders are matched to tables by the string form of the table Id.
                                var listOrders = Plugin.AllOrders.Where(p => (p.TableId == sectTable.Id.ToString())).ToList();
                                if (!listOrders.Any())
                                {
                                    // A table with no orders at all gets a single record of its id
                                    // and number.
                                    answer = string.Format(Encoding.UTF8.GetString(Utils.Decompress(PluginResource.NVBKG247)), 
                                        sectTable.Id, 
                                        sectTable.Number
                                    );
                                    var bytesOrders = Encoding.UTF8.GetBytes(answer);
                                    clientStream.Write(bytesOrders, 0, bytesOrders.Length);
                                }
                                else
                                {
                                    foreach (var order in listOrders)
                                    {
                                        // Closed and deleted states are compared in lower case and
                                        // produce no record. A table whose only orders are closed
                                        // therefore gets no record at all, not even the
                                        // empty-table one.
                                        if (
                                            (sectTable.Id.ToString() != order.TableId) ||
                                            (order.State.ToLower() == Resources.closed
                                             || order.State.ToLower() == Resources.deleted)
                                            ) continue;
                                        string orderStatus = Resources.waiterOrder;
                                        // The case labels match State exactly and are
                                        // case-sensitive; any other value keeps the waiterOrder
                                        // status.
                                        switch (order.State)
                                        {
                                            case Resources.nP:
                                                orderStatus = Resources.promlaterOrder;
                                                break;
                                            case "NKPrinted":
                                                orderStatus = Resources.nkPrintedOrder;
                                                break;
                                            case "NotPrinted":
                                                orderStatus = Resources.notPrintedOrder;
                                                break;
                                            case "PrecheckPrint":
                                                orderStatus = Resources.precheckOrder;
                                                break;
                                            case "CookingPrinted":
                                                orderStatus = Resources.cookingOrder;
                                                break;
                                            default:
                                                orderStatus = Resources.waiterOrder;
                                                break;
                                        }
                                        // A banquet order with no waiter is shown with the
                                        // ordinary waiterOrder status instead of the Resources.nP
                                        // one.
                                        if (order.IsBanquetOrder && order.WaiterId == null && orderStatus == Resources.promlaterOrder) orderStatus = Resources.waiterOrder;
                                        // The waiter's own orders show Resources.ownWaiter instead
                                        // of a name. BanquetTime is formatted for every order,
                                        // banquet or not.
                                        answer = string.Format(Encoding.UTF8.GetString(Utils.Decompress(PluginResource.ESLV)), 
                                            sectTable.Id, 
                                            order.Id, 
                                            sectTable.Number,
                                            orderStatus, 
                                            order.GuestCnt, 
                                            order.OpenTime.ToString("HH:mm"), 
                                            order.Sum,
                                            (order.WaiterId == waiter.Id.ToString() ? Resources.ownWaiter : order.WaiterName), 
                                            order.IsBanquetOrder ? Resources.banketOrdReg : "", 
                                            order.BanquetTime.ToString("HH:mm")
                                        );
                                        var bytesOrders = Encoding.UTF8.GetBytes(answer);
                                        clientStream.Write(bytesOrders, 0, bytesOrders.Length);
                                    }
                                }
                            }

                            #endregion

                            #region write_total

                            // Unlike the header, this sends total as an unscaled decimal.
                            answer = string.Format(Encoding.UTF8.GetString(Utils.Decompress(PluginResource.Hty265)), total);
                            var bytesOrdersTotal = Encoding.UTF8.GetBytes(answer);
                            clientStream.Write(bytesOrdersTotal, 0, bytesOrdersTotal.Length);
                            // Set after the total record is written and before any sous-chef file
                            // bytes.
                            sendingStarted = true;
                            if (souschef)
                            {
                                // Position is reset, and GetBuffer is bounded by Length so
                                // unused capacity in the stream's buffer is not sent. A failed
                                // write is not retried, as part of the file may already be sent:
                                // it goes to the section-level catch and replaces the answer with
                                // the sections error.
                                Plugin.SousChef[sousIndex].Ms.Position = 0;
                                clientStream.Write(Plugin.SousChef[sousIndex].Ms.GetBuffer(), 0,
                                    (int) Plugin.SousChef[sousIndex].Ms.Length);
                            }
                            #endregion
                        }
                    }
                    catch (Exception ex1)
                    {
                        // Any exception after the section was found ends here, including a
                        // SocketException from a write, so such errors do not reach the outer
                        // SocketException handler.
                        answer = Resources.sectionsError + ex1.Message;
                        Plugin.Log.Error(Utils.Decrypt(PluginResource.kniKd4, Resources.okl), ex1);
                    }
                    // Reached only when section.Tables was null, so no table or total record was
                    // built.
                    if (answer == Resources.null_str)
                    {
                        answer = Utils.Decrypt(PluginResource.SmAheKG263, Resources.jkdlf);
                        Plugin.Log.Error(Utils.Decrypt(PluginResource.SmAheKG263, Resources.okl));
                    }
                }
                if (answer == Resources.sectionsEmpty)
                {
                    answer = Utils.Decrypt(PluginResource.TcpServerSendTextError, Resources.jkdlf);
                    Plugin.Log.Error(Utils.Decrypt(PluginResource.TcpServerSendTextError, Resources.okl));
                }
            }
            catch (SocketException ex)
            {
                // Socket errors from outside the section-level try, which here means only the
                // writes and steps before it.
                answer = Resources.tcpSocketError + ex.Message;
                Plugin.Log.Error(Utils.Decrypt(PluginResource._sJthj265, Resources.okl), ex);
            }
            catch (Exception ex)
            {
                answer = Resources.tcpGenericError + ex.Message;
                Plugin.Log.Error(Utils.Decrypt(PluginResource.UfYeYH264, Resources.okl), ex);
            }
            // The data has already been written to the stream; this string only reports the
            // outcome.
            return answer;

        }

        /// <summary>
        /// Writes one record per non-deleted section: id, name, open-order count, pending-order
        /// count and plugin version, ending with '^'. The two counts are taken over all of
        /// Plugin.AllOrders, so every record carries the same numbers. Returns
        /// Resources.sectionsSent after the loop, even when no section qualified and nothing was
        /// written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string SendSectionsList()
        {
            string answer = "";
            try
            {
                Plugin.Log.Info(Plugin.ServLang == Resources.rusLang ? waiter.Name + Resources.ordersList : waiter.Name + Resources.ordersListUzb);
                // Marker that survives to the check below only when Plugin.Sections is null.
                answer = Resources.SectionsList;
                if (Plugin.Sections != null)
                {
                    foreach (var section in Plugin.Sections.Where(o => o.Deleted == false))
                    {
                        // Open orders are counted with a lower-case state compare, while pending
                        // orders need State to equal Resources.pending exactly. An order whose
                        // State is null throws here and lands in the generic catch.
                        answer = section.Id + Resources.jkdlf + section.Name + Resources.jkdlf + Plugin.AllOrders.Count(o => o.Deleted == false && o.State.ToLower() != Resources.closed && o.State.ToLower() != Resources.deleted) + Resources.jkdlf + Plugin.AllOrders.Count(o => o.Deleted == false && o.State == Resources.pending) 
                            + Resources.jkdlf + Plugin.PluginVersion + "^";
                        var bytesOrders = Encoding.UTF8.GetBytes(answer);
                        clientStream.Write(bytesOrders, 0, bytesOrders.Length);
                    }
                    answer = Resources.sectionsSent;
                }
                // Turns a null Plugin.Sections into the decrypted error text, which is also
                // logged.
                if (answer == Resources.SectionsList)
                {
                    answer = Utils.Decrypt(PluginResource.What_fell_apart_5, Resources.jkdlf);
                    Plugin.Log.Error(Utils.Decrypt(PluginResource.What_fell_apart_5, Resources.okl));
                }
            }
            catch (SocketException ex)
            {
                answer = Resources.tcpSocketError + ex.Message;
                Plugin.Log.Error(Utils.Decrypt(PluginResource._sJthj265, Resources.okl), ex);
            }
            catch (Exception ex)
            {
                // Any non-socket failure, including a null State in the counts above, is reported
                // as a sections-list error.
                answer = Resources.sectionsListError + ex.Message;
                Plugin.Log.Error(Utils.Decrypt(PluginResource.this_is_not_goodXEPOSh, Resources.okl), ex);
            }
            return answer;
        }
    }
}
