/*
 * Holds one serializable record of three strings, two DateTime values, a list of SectionItem and a
 * list of Waiter. Every property is a plain pass-through to its private field, with no validation,
 * so callers can fill it in any order.
 */
namespace serviceLib
{
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using System;
#pragma warning disable 1591

    /// <summary>
    /// [Serializable] serves field-based formatters, which write the private field names.
    /// [DataContract] makes the data contract serializer write only the [DataMember] properties,
    /// under their property names.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class CashItem
    {
        private string CashidField;
        private string RestourantField;
        private string CashNameField;
        /// <summary>
        /// Stays at DateTime.MinValue when it is never set.
        /// </summary>
        private System.DateTime RefreshDataField;
        /// <summary>
        /// Null until a list is assigned, so readers of Section must allow for that.
        /// </summary>
        private List<SectionItem> SectionField;
        private System.DateTime RefreshDataWaiterField;
        private List<Waiter> WaiterField;

        [DataMember()]
        public string Cashid
        {
            get
            {
                return this.CashidField;
            }
            set
            {
                this.CashidField = value;
            }
        }
        [DataMember()]
        public string Restourant
        {
            get
            {
                return this.RestourantField;
            }
            set
            {
                this.RestourantField = value;
            }
        }
        [DataMember()]
        public string CashName
        {
            get
            {
                return this.CashNameField;
            }
            set
            {
                this.CashNameField = value;
            }
        }
        [DataMember()]
        public System.DateTime RefreshData
        {
            get
            {
                return this.RefreshDataField;
            }
            set
            {
                this.RefreshDataField = value;
            }
        }

        [DataMember()]
        public List<SectionItem> Section
        {
            get
            {
                return this.SectionField;
            }
            // Stores the caller's list reference, so later changes to that list show through this
            // object.
            set
            {
                this.SectionField = value;
            }
        }

        /// <summary>
        /// Kept apart from RefreshData, and neither setter touches the other value.
        /// </summary>
        [DataMember()]
        public System.DateTime RefreshDataWaiter
        {
            get
            {
                return this.RefreshDataWaiterField;
            }
            set
            {
                this.RefreshDataWaiterField = value;
            }
        }

        [DataMember()]
        public List<Waiter> Waiter
        {
            get
            {
                return this.WaiterField;
            }
            set
            {
                this.WaiterField = value;
            }
        }
    }
}
