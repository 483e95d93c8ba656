/*
 * Holds one serializable message record with two ints (findex, fread), a DateTime (fdate) and two
 * strings (fmessage, point_guid). Each one is a plain pass-through to its private field.
 */
namespace serviceLib
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract()]
    public class MessageItem
    {
        private int findexValue;
        private System.DateTime fdateValue;
        private string fmessageValue;
        private int freadValue;
        /// <summary>
        /// The field name differs from the property point_guid, and under [DataContract] the
        /// serializer uses the property name.
        /// </summary>
        private string ppointGuidValue;

        /// <summary>
        /// Each property carries [DataMember], so the data contract serializer writes all five;
        /// adding or removing that attribute changes what it writes.
        /// </summary>
        [DataMember()]
        public int findex
        {
            get
            {
                return this.findexValue;
            }
            set
            {
                this.findexValue = value;
            }
        }
        /// <summary>
        /// When unset, fdate is DateTime.MinValue, not null.
        /// </summary>
        [DataMember()]
        public System.DateTime fdate
        {
            get
            {
                return this.fdateValue;
            }
            set
            {
                this.fdateValue = value;
            }
        }
        [DataMember()]
        public string fmessage
        {
            get
            {
                return this.fmessageValue;
            }
            set
            {
                this.fmessageValue = value;
            }
        }
        /// <summary>
        /// fread is a plain int, and the setter accepts any value without a range check.
        /// </summary>
        [DataMember()]
        public int fread
        {
            get
            {
                return this.freadValue;
            }
            set
            {
                this.freadValue = value;
            }
        }
        /// <summary>
        /// The underscore stays in the serialized member name, since [DataMember] gives no Name
        /// here.
        /// </summary>
        [DataMember()]
        public string point_guid
        {
            get
            {
                return this.ppointGuidValue;
            }
            set
            {
                this.ppointGuidValue = value;
            }
        }
    }
}
