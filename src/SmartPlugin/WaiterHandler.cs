/*
 * Holds the state and small helper types that the waiter handler uses to filter, sort and match
 * restaurant data: orders, sessions, notifications, payment types, modifiers and waiter
 * credentials. The instance constructor clears the current waiter and the sending flag. The static
 * constructor captures the decimal separator and creates a reset event. The nested sealed classes
 * each hold the values one predicate or comparison needs, such as a waiter id, a table, a PIN or a
 * loop index. Their methods read those fields when they are called, not when the class is filled
 * in. The shared class af holds the predicates that need no outside values, behind a single static
 * instance and a set of static delegate fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Globalization;
using System.Reactive.Linq;

using System.Runtime.CompilerServices;

using Resto.Front.Api.V3;





namespace SmartPlugin
{
    internal partial class WaiterHandler
    {
        /// <summary>
        /// Starts each handler with no waiter, so the waiter-matching methods below cannot be used
        /// until a waiter is assigned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WaiterHandler()
        {
            FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            waiter = null;
            sendingStarted = false;  //признак того, что запустили длительный процесс рассылки
        }
        /// <summary>
        /// Runs once per application domain, before the first use of WaiterHandler, so the fields
        /// it sets are shared by every instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static WaiterHandler()
        {
            FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            // The separator is read from CurrentCulture only once, here. A culture change made
            // later is not picked up, so number text built or parsed with it follows the culture
            // that was active when the type was first used.
            decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // Created non-signalled, so a WaitOne on this event blocks until some code calls Set.
            L4VX2gcoiu = new ManualResetEvent(false);
        }

        /// <summary>
        /// Matches an order to the current waiter by comparing the order's WaiterId string with
        /// waiter.Id turned into text. Both sides must use the same id formatting, because the ==
        /// on strings compares them exactly, character by character.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsWaiterOrder(SmartPlugin.OrdersList b)
        {
            // waiter is set to null in the constructor, so this throws until a waiter has been
            // assigned; IsWaiterSousChef has the same precondition.
            return b.WaiterId == waiter.Id.ToString();
        }

        /// <summary>
        /// Does the same waiter-id text comparison as IsWaiterOrder, but for sous-chef list
        /// entries.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsWaiterSousChef(SmartPlugin.SousChefList b)
        {
            return b.WaiterId == waiter.Id.ToString();
        }

        /// <summary>
        /// Holds one waiter id string for gj, which filters credentials so that the given waiter is
        /// left out.
        /// </summary>
        private sealed class ad
        {
            public string waiter;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ad()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool gj(SmartPlugin.WaiterCredentials wc)
            {
                // Returns true for every credential whose waiter id text differs from the stored
                // one. Used as a filter, it keeps all other waiters and drops that one. If the
                // stored waiter is null, no id string equals it, so every credential passes.
                return wc.Waiter.Id.ToString() != waiter;
            }
        }

        /// <summary>
        /// Holds an order so that gk can leave out the credentials of that order's own waiter.
        /// </summary>
        private sealed class ae
        {
            public Resto.Front.Api.V3.Data.Orders.IOrder Order;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ae()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool gk(SmartPlugin.WaiterCredentials wc)
            {
                // Order.Waiter.Id is read again on each call, so the order's current waiter is
                // used, not a copy taken when the field was set.
                return wc.Waiter.Id.ToString() != Order.Waiter.Id.ToString();
            }
        }

        /// <summary>
        /// Holds the predicates, comparisons and selectors that need no captured values. A single
        /// shared instance in gl serves all of them.
        /// </summary>
        [Serializable]
        private sealed class af
        {
            /// <summary>
            /// Set once in the static constructor and never replaced, so every use goes through
            /// this one instance.
            /// </summary>
            public static readonly WaiterHandler.af gl;
            /// <summary>
            /// Each static delegate field has the signature of one instance method below, for
            /// example gn fits hn and gq fits hq. Like any static reference field, they start as
            /// null.
            /// </summary>
            public static Func<Resto.Front.Api.V3.Data.Payments.IPaymentItem, bool> gn;
            public static Func<Resto.Front.Api.V3.Data.Payments.IPaymentType, bool> go;
            public static Comparison<Resto.Front.Api.V3.Data.Orders.IOrderItemProduct> gp;
            public static Func<Resto.Front.Api.V3.Data.Orders.IOrderItemProduct, System.Xml.Linq.XElement> gq;
            public static Comparison<Resto.Front.Api.V3.Data.Orders.IOrderItemProduct> gr;
            public static Func<SmartPlugin.OrdersList, bool> gs;
            public static Func<SmartPlugin.OrdersList, bool> gt;
            public static Func<SmartPlugin.OrdersList, decimal> gu;
            public static Predicate<SmartPlugin.OrdersList> gv;
            public static Func<Resto.Front.Api.V3.Data.Organization.Sections.IRestaurantSection, bool> gw;
            public static Func<string, Resto.Front.Api.V3.Data.Orders.IDiscountItem, string> gx;
            public static Comparison<Resto.Front.Api.V3.Data.Orders.IOrderItemProduct> gy;
            public static Func<Resto.Front.Api.V3.Data.Orders.IOrderItemProduct, bool> gz;
            public static Func<Resto.Front.Api.V3.Data.Orders.IOrderItemModifier, bool> ha;
            public static Func<Sessions.SessionMonitor.SessionEntry, bool> hb;
            public static Predicate<Sessions.SessionMonitor.SessionEntry> hc;
            public static Predicate<Sessions.SessionMonitor.SessionEntry> hd;
            public static Predicate<Sessions.SessionMonitor.SessionEntry> he;
            public static Predicate<Sessions.SessionMonitor.SessionEntry> hf;
            public static Func<Sessions.SessionMonitor.SessionEntry, bool> hg;
            public static Func<Resto.Front.Api.V3.Data.Orders.IOrderItemProduct, bool> hh;
            public static Func<Resto.Front.Api.V3.Data.Orders.IOrderItemProduct, bool> hi;
            public static Predicate<Resto.Front.Api.V3.Data.Organization.IOrderType> hj;
            /// <summary>
            /// Has the ThreadStart signature, which matches the parameterless method im.
            /// </summary>
            public static ThreadStart hk;
            public static Predicate<Resto.Front.Api.V3.Data.Organization.IOrderType> hl;
            public static Predicate<Resto.Front.Api.V3.Data.Organization.IOrderType> hm;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static af()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
                WaiterHandler.af.gl = new WaiterHandler.af();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public af()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool hn(Resto.Front.Api.V3.Data.Payments.IPaymentItem p)
            {
                // Case-insensitive substring match, done by upper-casing both sides with the
                // current culture. For example, with ABPaymentName "card", a payment type named
                // "Bank Card" matches.
                return p.Type.Name.ToUpper().Contains(SmartPlugin.Plugin.ABPaymentName.ToUpper());
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ho(Resto.Front.Api.V3.Data.Payments.IPaymentType x)
            {
                // Applies the same upper-cased Contains test as hn, but to a payment type itself
                // instead of a payment item's type.
                return x.Name.ToUpper().Contains(SmartPlugin.Plugin.ABPaymentName.ToUpper());
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal int hp(Resto.Front.Api.V3.Data.Orders.IOrderItemProduct x, Resto.Front.Api.V3.Data.Orders.IOrderItemProduct y)
            {
                if (x.Guest.Name.ToString() == y.Guest.Name.ToString())
                {
                    return string.Compare(x.Product.Name.ToString(), y.Product.Name.ToString());
                }
                // When the guest names differ, only the sign of the culture-sensitive comparison
                // is kept, and the result is folded to exactly -1 or 1.
                if (string.Compare(x.Guest.Name.ToString(), y.Guest.Name.ToString()) < 0)
                {
                    return -1;
                }
                return 1;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal System.Xml.Linq.XElement hq(Resto.Front.Api.V3.Data.Orders.IOrderItemProduct product)
            {
                return new System.Xml.Linq.XElement("Product",
                    new System.Xml.Linq.XAttribute("iid", product.Id.ToString()),
                    new System.Xml.Linq.XAttribute("amount", (product == null) ? "" : product.Amount.ToString()),
                    new System.Xml.Linq.XAttribute("price", (product == null) ? "" : product.Price.ToString()));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal int hr(Resto.Front.Api.V3.Data.Orders.IOrderItemProduct x, Resto.Front.Api.V3.Data.Orders.IOrderItemProduct y)
            {
                if (x.Guest.Name.ToString() == y.Guest.Name.ToString())
                {
                    return string.Compare(x.Product.Name.ToString(), y.Product.Name.ToString());
                }
                if (string.Compare(x.Guest.Name.ToString(), y.Guest.Name.ToString()) < 0)
                {
                    return -1;
                }
                return 1;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool hs(SmartPlugin.OrdersList t1)
            {
                // Keeps only entries that are not null.
                return t1 != null;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ht(SmartPlugin.OrdersList t1)
            {
                // Case-insensitive test for the "closed" state. "Closed" and "CLOSED" both match.
                return t1.State.ToLower() == "closed";
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal decimal hu(SmartPlugin.OrdersList t1)
            {
                // Selects the order sum, for use in a decimal total over orders.
                return t1.Sum;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool hv(SmartPlugin.OrdersList order)
            {
                // The opposite of hs: true only for null entries.
                return order == null;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool hw(Resto.Front.Api.V3.Data.Organization.Sections.IRestaurantSection section)
            {
                // Keeps only sections that have at least one table. A section with an empty Tables
                // collection is skipped.
                return section.Tables.Count > 0;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal string hx(string current, Resto.Front.Api.V3.Data.Orders.IDiscountItem t1)
            {
                return current + t1.DiscountType.Name + ";";
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal int hy(Resto.Front.Api.V3.Data.Orders.IOrderItemProduct x, Resto.Front.Api.V3.Data.Orders.IOrderItemProduct y)
            {
                if (x.Guest.Name.ToString() == y.Guest.Name.ToString())
                {
                    return string.Compare(x.Product.Name.ToString(), y.Product.Name.ToString());
                }
                if (string.Compare(x.Guest.Name.ToString(), y.Guest.Name.ToString()) < 0)
                {
                    return -1;
                }
                return 1;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool hz(Resto.Front.Api.V3.Data.Orders.IOrderItemProduct product)
            {
                // Keeps only product items that are not marked Deleted.
                return !product.Deleted;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ia(Resto.Front.Api.V3.Data.Orders.IOrderItemModifier assingModifier)
            {
                return assingModifier.Product.Name.ToUpper() == "НЕ ПОДТВЕРЖДЕНО";
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ib(Sessions.SessionMonitor.SessionEntry nt)
            {
                // Matches an entry whose GetSession() result is set and whose TimeOut falls before
                // one second from now, so entries due within the next second count as expired
                // already.
                return nt != null && nt.GetSession() != null && nt.TimeOut < DateTime.Now.AddSeconds(1.0);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ic(Sessions.SessionMonitor.SessionEntry p)
            {
                return p.TimeOut < DateTime.Now.AddSeconds(1.0);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ie(Sessions.SessionMonitor.SessionEntry p)
            {
                // The Type strings "TABLE", "ROOM" and "PLACE" are compared case-sensitively; only
                // entries whose GetSession() result is null match.
                return p.Type == "TABLE" && p.GetSession() == null;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ig(Sessions.SessionMonitor.SessionEntry p)
            {
                return p.Type == "ROOM" && p.GetSession() == null;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ih(Sessions.SessionMonitor.SessionEntry p)
            {
                return p.Type == "PLACE" && p.GetSession() == null;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ii(Sessions.SessionMonitor.SessionEntry p)
            {
                return p.GetSession() == null;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ij(Resto.Front.Api.V3.Data.Orders.IOrderItemProduct t)
            {
                return t.Status == Resto.Front.Api.V3.Data.Orders.OrderItemStatus.Added;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ik(Resto.Front.Api.V3.Data.Orders.IOrderItemProduct t)
            {
                return t.Status == Resto.Front.Api.V3.Data.Orders.OrderItemStatus.Added;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool il(Resto.Front.Api.V3.Data.Organization.IOrderType ot)
            {
                return ot.OrderServiceType == Resto.Front.Api.V3.Data.Organization.OrderServiceType.Common;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void im()
            {
                if (SmartPlugin.Plugin.subscription != null)
                {
                    SmartPlugin.Plugin.subscription.Dispose();
                }
                SmartPlugin.Threads.OrdersListRebuild(false);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool io(Resto.Front.Api.V3.Data.Organization.IOrderType ot)
            {
                return ot.OrderServiceType == Resto.Front.Api.V3.Data.Organization.OrderServiceType.Common;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ip(Resto.Front.Api.V3.Data.Organization.IOrderType ot)
            {
                return ot.OrderServiceType == Resto.Front.Api.V3.Data.Organization.OrderServiceType.Common;
            }
        }

        /// <summary>
        /// Holds one table and a link to the shared time holder ah. This lets ir test orders
        /// against that table and against a "now" value fixed elsewhere.
        /// </summary>
        private sealed class ag
        {
            public Resto.Front.Api.V3.Data.Organization.Sections.ITable sectTable;

            /// <summary>
            /// Refers to the ah instance, so every ir call compares with the same dtNow.
            /// </summary>
            public WaiterHandler.ah iq;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ag()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ir(SmartPlugin.OrdersList order)
            {
                bool result;
                if (sectTable.Id.ToString() == order.TableId && order.State.ToLower() != "new" && order.State.ToLower() != "closed")
                {
                    // Non-banquet orders need no time check and pass as soon as the table and
                    // state tests pass.
                    if (!order.IsBanquetOrder)
                    {
                        result = true;
                    }
                    else if (order.IsBanquetOrder && order.BanquetTime.AddDays(1.0) > iq.dtNow)
                    {
                        result = (order.BanquetTime.AddDays(-1.0) < iq.dtNow);
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
                return result;
            }
        }

        /// <summary>
        /// Holds one DateTime so that several predicates built from it share the same "now". Using
        /// one value keeps all banquet checks within a single pass consistent.
        /// </summary>
        private sealed class ah
        {
            public DateTime dtNow;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ah()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
        }

        /// <summary>
        /// Holds the section that the two order filters below test against.
        /// </summary>
        private sealed class ai
        {
            public Resto.Front.Api.V3.Data.Organization.Sections.IRestaurantSection section;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ai()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool it(SmartPlugin.OrdersList p)
            {
                // Keeps the active orders of the section: a matching SectionId, a non-null
                // WaiterId, and a state that is not deleted, new or closed, compared without
                // regard to case.
                return p.SectionId == section.Id.ToString() && p.WaiterId != null && p.State.ToLower() != "deleted" && p.State.ToLower() != "new" && p.State.ToLower() != "closed";
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool iu(SmartPlugin.OrdersList p)
            {
                // Keeps the orders of the section whose state is "deleted", in any case. The
                // waiter id is not checked.
                return p.SectionId == section.Id.ToString() && p.State.ToLower() == "deleted";
            }
        }

        /// <summary>
        /// Holds a note hash and a PIN so that orders, credentials and sessions can be looked up by
        /// these keys.
        /// </summary>
        private sealed class aj
        {
            public string NoteHash;
            public string pin;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public aj()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool iv(SmartPlugin.OrdersList p)
            {
                // Exact, case-sensitive match of the order Id against NoteHash.
                return p.Id == NoteHash;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool iw(SmartPlugin.WaiterCredentials wc)
            {
                // Exact PIN match. iw and ix test the same thing.
                return wc.Pin == pin;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool ix(SmartPlugin.WaiterCredentials wc)
            {
                return wc.Pin == pin;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool iy(Sessions.SessionMonitor.SessionEntry p)
            {
                // Matches the session entry whose key equals NoteHash. iy and iz are the same
                // test.
                return p.GetKey() == NoteHash;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool iz(Sessions.SessionMonitor.SessionEntry p)
            {
                return p.GetKey() == NoteHash;
            }
        }

        /// <summary>
        /// Holds a waiter id and caches, in ja and jb, the delegates built from this object's own
        /// methods.
        /// </summary>
        private sealed class ak
        {
            public string waiterid;

            public Func<string, bool> ja;

            public Func<SmartPlugin.Notification, bool> jb;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ak()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool jc(SmartPlugin.Notification n)
            {
                // A notification matches when it is addressed to this waiter. It also matches when
                // it has no waiter id at all and this waiter is not yet in its Received list. A
                // broadcast with an empty Received list passes, because All on an empty sequence
                // returns true. ja is created on first use and reused after that.
                return n.Waiterid == waiterid || (n.Waiterid.Length == 0 && n.Received.All(ja ?? (ja = new Func<string, bool>(jd))));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool jd(string r)
            {
                // True for each Received entry that is not this waiter. Under All, this means the
                // waiter has not received the notification.
                return r != waiterid;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool je(SmartPlugin.Notification n)
            {
                // Matches only notifications addressed to this waiter.
                return n.Waiterid == waiterid;
            }
        }

        /// <summary>
        /// Holds the item ids that are to be printed.
        /// </summary>
        private sealed class al
        {
            public List<string> PrintList;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public al()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool jf(Resto.Front.Api.V3.Data.Orders.IOrderItemProduct t)
            {
                // Linear lookup: the item id text must equal one entry of PrintList exactly. The
                // cost grows with the list length on each call.
                return PrintList.IndexOf(t.Id.ToString()) >= 0;
            }
        }

        /// <summary>
        /// Holds one order type id as text, used to find the matching order type.
        /// </summary>
        private sealed class an
        {
            public string ordtypeid;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public an()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool jg(Resto.Front.Api.V3.Data.Organization.IOrderType ot)
            {
                return ot.Id.ToString() == ordtypeid;
            }
        }

        /// <summary>
        /// Holds the list of group modifiers that the index-based predicate in aq walks through.
        /// </summary>
        private sealed class ao
        {
            public List<Resto.Front.Api.V3.Data.Assortment.IGroupModifier> groupModifiers;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ao()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
        }

        /// <summary>
        /// Adds the group index k to the modifier list in jh. aq then adds the item index.
        /// </summary>
        private sealed class ap
        {
            public int k;

            public WaiterHandler.ao jh;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ap()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
        }

        /// <summary>
        /// Adds the item index j to the group index in ji.
        /// </summary>
        private sealed class aq
        {
            public int j;

            public WaiterHandler.ap ji;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public aq()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool jj(string x)
            {
                // Looks up groupModifiers[k].Items[j] through the chain aq, ap, ao each time it is
                // called. If k or j change after the predicate is made, the new indexes are used.
                // Out-of-range indexes throw here.
                return x == ji.jh.groupModifiers[ji.k].Items[j].Product.Id.ToString();
            }
        }

        /// <summary>
        /// Holds one order modifier so that its product id can be found in a list of id strings.
        /// ar, at and aw do the same.
        /// </summary>
        private sealed class ar
        {
            public Resto.Front.Api.V3.Data.Orders.IOrderItemModifier OrderModif;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ar()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool jk(string x)
            {
                // Exact match of the id text against the modifier's product id.
                return x == OrderModif.Product.Id.ToString();
            }
        }

        private sealed class at
        {
            public Resto.Front.Api.V3.Data.Orders.IOrderItemModifier OrderModif;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public at()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool jl(string x)
            {
                // Makes the same product-id match as ar.jk.
                return x == OrderModif.Product.Id.ToString();
            }
        }

        /// <summary>
        /// Holds one modifier group that av indexes into.
        /// </summary>
        private sealed class au
        {
            public Resto.Front.Api.V3.Data.Assortment.IGroupModifier ModifGroup;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public au()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
        }

        private sealed class av
        {
            public int j;

            /// <summary>
            /// Refers to the group holder au. The group is read from it at call time, together with
            /// the item index j.
            /// </summary>
            public WaiterHandler.au jm;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public av()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool jn(string x)
            {
                // Matches the id text against ModifGroup.Items[j]. j is read when called, so it
                // follows the current index.
                return x == jm.ModifGroup.Items[j].Product.Id.ToString();
            }
        }

        private sealed class aw
        {
            public Resto.Front.Api.V3.Data.Orders.IOrderItemModifier OrderModif;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public aw()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool jo(string x)
            {
                // Makes the same product-id match as ar.jk and at.jl.
                return x == OrderModif.Product.Id.ToString();
            }
        }

        /// <summary>
        /// Holds the list of payment types that ay indexes into.
        /// </summary>
        private sealed class ax
        {
            public List<Resto.Front.Api.V3.Data.Payments.IPaymentType> Payments;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ax()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
        }

        private sealed class ay
        {
            /// <summary>
            /// Index into jp.Payments. It is read on each call, not stored at creation.
            /// </summary>
            public int t;

            public WaiterHandler.ax jp;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ay()
            {
                FhFWcUshn57bcnCNyj.zMtKoWe0eoUOaTOZuq.utRhAdKzODisq();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool jq(Resto.Front.Api.V3.Data.Payments.IPaymentItem p)
            {
                // Matches a payment item whose type Id equals that of Payments[t]. An index out of
                // range throws.
                return p.Type.Id == jp.Payments[t].Id;
            }
        }

        private sealed partial class az
        {
            /// <summary>
            /// Payment id stored as text.
            /// </summary>
            public string PaymentId;
        }
    }
}
