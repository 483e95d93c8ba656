/*
 * Holds serializable per-section figures: an id string and a name string, seven int counts of
 * tables, orders and banquets, and four decimal sums. Every property is a plain pass-through to
 * its private field. The values stay exactly as the producer set them, and nothing keeps them
 * consistent with each other.
 */
namespace serviceLib
{
    using System;
    using System.Runtime.Serialization;
#pragma warning disable 1591

    /// <summary>
    /// None of the [DataMember] attributes sets Order, so the data contract serializer writes these
    /// members in alphabetical order, not declaration order. For example, ClosedBanquetsCount comes
    /// before SectionId.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class SectionItem
    {
        private string SectionIdField;
        private string SectionNameField;
        /// <summary>
        /// The count fields default to 0, which cannot be told apart from a real zero once
        /// serialized.
        /// </summary>
        private int TableCountField;
        private int TableBusyCountField;
        private int OrdersCountField;
        private int ClosedOrdersCountField;
        private int NewBanquetsCountField;
        private int StartedBanquetsCountField;
        private int ClosedBanquetsCountField;
        private decimal OrdersSumField;
        private decimal ClosedOrdersSumField;
        private decimal StartedBanquetsSumField;
        private decimal ClosedBanquetsSumField;

        [DataMember()]
        public string SectionId {
            get {
                return this.SectionIdField;
            }
            set {
                this.SectionIdField = value;
            }
        }

        [DataMember()]
        public string SectionName {
            get {
                return this.SectionNameField;
            }
            set {
                this.SectionNameField = value;
            }
        }

        [DataMember()]
        public int TableCount {
            get {
                return this.TableCountField;
            }
            set {
                this.TableCountField = value;
            }
        }

        /// <summary>
        /// The setter takes any int, and nothing requires TableBusyCount to be non-negative or to
        /// stay at or below TableCount.
        /// </summary>
        [DataMember()]
        public int TableBusyCount {
            get {
                return this.TableBusyCountField;
            }
            set {
                this.TableBusyCountField = value;
            }
        }

        [DataMember()]
        public int OrdersCount {
            get {
                return this.OrdersCountField;
            }
            set {
                this.OrdersCountField = value;
            }
        }

        [DataMember()]
        public int ClosedOrdersCount {
            get {
                return this.ClosedOrdersCountField;
            }
            set {
                this.ClosedOrdersCountField = value;
            }
        }
        
        /// <summary>
        /// The new, started and closed banquet counts are three separate values, and changing one
        /// does not update the others.
        /// </summary>
        [DataMember()]
        public int NewBanquetsCount {
            get {
                return this.NewBanquetsCountField;
            }
            set {
                this.NewBanquetsCountField = value;
            }
        }
        
        [DataMember()]
        public int StartedBanquetsCount {
            get {
                return this.StartedBanquetsCountField;
            }
            set {
                this.StartedBanquetsCountField = value;
            }
        }
        
        [DataMember()]
        public int ClosedBanquetsCount {
            get {
                return this.ClosedBanquetsCountField;
            }
            set {
                this.ClosedBanquetsCountField = value;
            }
        }

        /// <summary>
        /// decimal keeps base-10 amounts exact, so 0.10 plus 0.20 gives exactly 0.30, unlike
        /// double.
        /// </summary>
        [DataMember()]
        public decimal OrdersSum {
            get {
                return this.OrdersSumField;
            }
            set {
                this.OrdersSumField = value;
            }
        }

        [DataMember()]
        public decimal ClosedOrdersSum {
            get {
                return this.ClosedOrdersSumField;
            }
            set {
                this.ClosedOrdersSumField = value;
            }
        }
        
        /// <summary>
        /// Only started and closed banquets have sums, and NewBanquetsCount has no matching sum
        /// field.
        /// </summary>
        [DataMember()]
        public decimal StartedBanquetsSum {
            get {
                return this.StartedBanquetsSumField;
            }
            set {
                this.StartedBanquetsSumField = value;
            }
        }
        
        /// <summary>
        /// Like the other sums, any decimal value, negative included, is stored as given.
        /// </summary>
        [DataMember()]
        public decimal ClosedBanquetsSum {
            get {
                return this.ClosedBanquetsSumField;
            }
            set {
                this.ClosedBanquetsSumField = value;
            }
        }
    }
}
