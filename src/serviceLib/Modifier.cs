using System;
using System.Runtime.Serialization;

namespace serviceLib
{
    /// <summary>
    /// Modifier repeats the Product fields under the same names but leaves out guest, cooking,
    /// print and serve times, status and a nested list. A modifier therefore takes its guest and
    /// timing only from the Product that holds it in modifierList. Like Product, it is both
    /// Serializable and a DataContract, so a new member needs DataMember to reach WCF clients. With
    /// no explicit Name or Namespace, renaming the class, its CLR namespace or any property changes
    /// the contract existing clients bind to.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class Modifier
    {
        /// <summary>
        /// Количество продукта
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public decimal Amount { get; set; }

        /// <summary>
        /// Себестоимость продукта
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public decimal Cost { get; set; }

        /// <summary>
        /// Удален ли продукт
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool Deleted { get; set; }

        /// <summary>
        /// Комментарий об удалении
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string DeletionMethodComment { get; set; }

        /// <summary>
        /// Id человека, удаливший продукт
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string DeletionMethodId { get; set; }

        /// <summary>
        /// Комментарий о типе удаления
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string DeletionMethodRemovalType { get; set; }

        /// <summary>
        /// Id продукта
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.Guid Id { get; set; }

        /// <summary>
        /// Цена продукта / количество продукта (Если 0, то Amount = разница цен)
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public decimal Price { get; set; }

        /// <summary>
        /// Полное имя продукта (bag(2).product_complete_name)
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string ProductFullName { get; set; }

        /// <summary>
        /// Название продукта
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string ProductName { get; set; }

        /// <summary>
        /// Цена продукта без модификаторов и скидок
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public decimal ProductPrice { get; set; }

        /// <summary>
        /// Тип продукта (Отдельный продукт / -Блюдо с сезонным меню- / Блюдо собственного производства)
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string ProductType { get; set; }

        /// <summary>
        /// Id категории продукта
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid ProductCategoryId { get; set; }

        /// <summary>
        /// Категория продукта
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string ProductCategoryName { get; set; }

        /// <summary>
        /// Id типа продукта
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid ProductId { get; set; }

        /// <summary>
        /// Является ли продукт активным
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool ProductIsActive { get; set; }
    }
}
