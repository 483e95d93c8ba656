/*
 * Carries one serializable record made of two string identifiers, a DateTime, an integer type
 * code, a JSON payload string and an error text. Each property only reads or writes its private
 * field.
 */
namespace serviceLib
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract()]
    public class DataItem
    {
        private string RestourantValue;
        private string FiscalIDValue;
        private System.DateTime DateSetValue;
        private int TypeValue;
        private string DataJSONValue;
        private string ErrorTextValue;

        [DataMember()]
        public string Restourant
        {
            get
            {
                return this.RestourantValue;
            }
            set
            {
                this.RestourantValue = value;
            }
        }
        /// <summary>
        /// CashGuid is backed by the field FiscalIDValue. The serialized name comes from the
        /// property, so this member goes out as CashGuid.
        /// </summary>
        [DataMember()]
        public string CashGuid
        {
            get
            {
                return this.FiscalIDValue;
            }
            set
            {
                this.FiscalIDValue = value;
            }
        }
        [DataMember()]
        public System.DateTime DateSet
        {
            get
            {
                return this.DateSetValue;
            }
            set
            {
                this.DateSetValue = value;
            }
        }
        /// <summary>
        /// Defaults to 0 when it is not set, and the setter accepts any int.
        /// </summary>
        [DataMember()]
        public int TypeSet
        {
            get
            {
                return this.TypeValue;
            }
            set
            {
                this.TypeValue = value;
            }
        }
        /// <summary>
        /// Holds JSON as text, and nothing here parses or checks it.
        /// </summary>
        [DataMember()]
        public string DataJson
        {
            get
            {
                return this.DataJSONValue;
            }
            set
            {
                this.DataJSONValue = value;
            }
        }
        /// <summary>
        /// Name = "err" makes this member serialize as err rather than ErrorText, so both ends of
        /// the exchange must use that name.
        /// </summary>
        [DataMember(Name = "err")]
        public string ErrorText
        {
            get
            {
                return this.ErrorTextValue;
            }
            set
            {
                this.ErrorTextValue = value;
            }
        }
    }
}
