namespace serviceLib
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Message record for a point, identified by point_guid. [Serializable] lets the runtime
    /// formatters copy the private backing fields directly.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class MessageItem
    {
        /// <summary>
        /// Backing field names take part in [Serializable] field-based serialization, so renaming
        /// them changes that format.
        /// </summary>
        private int findexValue;
        private System.DateTime fdateValue;
        private string fmessageValue;
        private int freadValue;
        private string ppointGuidValue;

        /// <summary>
        /// None of these properties carry [DataMember]; adding or removing that attribute changes
        /// what the data contract serializer writes.
        /// </summary>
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
        /// The property name uses an underscore while its field does not; both names are observed
        /// by different serializers.
        /// </summary>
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
