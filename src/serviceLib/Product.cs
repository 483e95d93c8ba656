using System;
using System.Collections.Generic;

namespace serviceLib
{
    /// <summary>
    /// Product is marked both Serializable and DataContract. WCF's data contract serializer writes
    /// only the members marked DataMember, while binary serialization writes every field, including
    /// the backing fields of these auto-properties. Any new property must therefore carry
    /// DataMember to reach WCF clients. With no Name or Namespace set, the contract name comes from
    /// the class and CLR namespace, so renaming either changes the contract. Members without an
    /// Order are written alphabetically, not in source order. The nullable time fields stay null
    /// until that stage has happened.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class Product
    {
        /// <summary>
        /// Количество продукта
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public decimal Amount { get; set; }

        /// <summary>
        /// Окончание готовки продукта
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime? CookingFinishTime { get; set; }

        /// <summary>
        /// Старт готовки продукта
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime? CookingStartTime { get; set; }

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
        /// Id заказчика
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid GuestId { get; set; }

        /// <summary>
        /// Имя заказчика
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string GuestName { get; set; }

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
        /// Время показа заказа на чеке
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime? PrintTime { get; set; }

        /// <summary>
        /// Время выдачи
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime? ServeTime { get; set; }

        /// <summary>
        /// Статус продукта (Условно 1 - Обработка, 2 - Готово, 0 - ошибка)
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Status { get; set; }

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

        /// <summary>
        /// This list has no initializer, so it is null on a new Product until a caller assigns one.
        /// The data contract serializer also does not run constructors or initializers when it
        /// deserializes, so a message that omits the element or sends it as nil leaves it null as
        /// well. Callers must treat null and an empty list as distinct cases. The lower-case member
        /// name is used as the element name on the wire, so renaming it breaks existing clients
        /// unless a DataMember Name keeps the old one.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<Modifier> modifierList { get; set; }
    }
}
