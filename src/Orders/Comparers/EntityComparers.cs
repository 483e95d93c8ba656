/*
 * Static comparison methods for plugin and front API entities, each taking two items and returning
 * a sign, so each can serve as a Comparison<T> for sorting. The methods share no state and need no
 * call order.
 */
using Resto.Front.Api.V4.Data.Assortment;
using Resto.Front.Api.V4.Data.Brd;
using Resto.Front.Api.V4.Data.Organization;
using Resto.Front.Api.V4.Data.Organization.Sections;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.Data.Payments;
using SmartPlugin;

namespace Orders.Comparers
{
	/// <summary>
	/// CompareTables orders tables by Number. Every other comparer returns 0, so those items count
	/// as equal and a sort gives no defined order.
	/// </summary>
	internal class EntityComparers
	{
		public static int CompareSections(SmartPlugin.Section x, SmartPlugin.Section y)
		{
			return 0;
		}

		public static int CompareOrders(IOrder x, IOrder y)
		{
			return 0;
		}

		public static int CompareOrderItemGuests(IOrderItemGuest x, IOrderItemGuest y)
		{
			return 0;
		}

		public static int CompareTables(ITable x, ITable y)
		{
			// The sign comes from Number's own CompareTo, so its type decides the ordering; a null
			// x throws because it is dereferenced without a check.
			return x.Number.CompareTo(y.Number);
		}

		public static int CompareOrderItemProducts(IOrderItemProduct x, IOrderItemProduct y)
		{
			return 0;
		}

		public static int CompareProductGroups(IProductGroup x, IProductGroup y)
		{
			return 0;
		}

		public static int CompareProducts(IProduct x, IProduct y)
		{
			return 0;
		}

		public static int CompareChildModifiers(IChildModifier x, IChildModifier y)
		{
			return 0;
		}

		public static int ComparePaymentTypes(IPaymentType x, IPaymentType y)
		{
			return 0;
		}

		public static int ComparePaymentItems(IPaymentItem x, IPaymentItem y)
		{
			return 0;
		}

		public static int CompareReserves(IReserve x, IReserve y)
		{
			return 0;
		}

		public static int CompareClients(IClient x, IClient y)
		{
			return 0;
		}

		public static int CompareOrderTypes(IOrderType x, IOrderType y)
		{
			// A constant 0 stays consistent for any pair, but an unstable sort may still shuffle
			// the input order.
			return 0;
		}
	}
}
