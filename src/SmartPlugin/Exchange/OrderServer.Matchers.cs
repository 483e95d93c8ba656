/*
 * Holds state for three one-argument predicates, each matching an item when the string form of its
 * Id equals a stored identifier.
 */
using System;
using Resto.Front.Api.V3.Data.Brd;
using Resto.Front.Api.V3.Data.Organization;
using Resto.Front.Api.V3.Data.Organization.Sections;
using Resto.Front.Api.V3.Data.Payments;
namespace SmartPlugin.Exchange
{
	internal partial class OrderServer
	{
		private sealed class PaymentIdMatcher
		{
			public string PaymentId;

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool Matches(IPaymentItem p)
			{
				// Uses ordinal, case-sensitive string equality on the Id's string form.
				return p.Id.ToString() == PaymentId;
			}
		}

		private sealed class ReserveTableMatcher
		{
			public IReserve rsrv;

			public Func<ITable, bool> tableFilter;

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool Matches(ITable p)
			{
				// Every candidate table is compared with rsrv's estimated table, so rsrv and its
				// EstimatedTable must be set before calling.
				return p.Id.ToString() == rsrv.EstimatedTable.Id.ToString();
			}
		}

		private sealed class BanquetOrderTypeMatcher
		{
			public string[] BanquetElems;

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool Matches(IOrderType ot)
			{
				// BanquetElems needs at least 22 elements, or this index throws
				// IndexOutOfRangeException.
				return ot.Id.ToString() == BanquetElems[21];
			}
		}
	}
}
