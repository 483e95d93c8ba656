using System;
using System.Runtime.Serialization;

namespace serviceLib
{
    /// <summary>
    /// One entry of the staff list in CashItem.Waiter.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Waiter
    {
    }
}
