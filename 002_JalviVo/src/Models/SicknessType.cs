using System;

namespace JalviVo.Models
{
    /// <summary>
    /// Информация о типе заболевания.
    /// </summary>
    public class SicknessType
    {
        /// <summary>
        /// Код типа заболевания.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Номер версии записи.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Запись удалена.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Элемент создан в кабинете забора.
        /// </summary>
        public bool ISV { get; set; }

        /// <summary>
        /// Название типа заболевания.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Код.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Комментарий.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Порядок сортировки.
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// Является общим.
        /// </summary>
        public bool IsCommon { get; set; }

        /// <summary>
        /// Является значением по умолчанию.
        /// </summary>
        public bool IsDefault { get; set; }
    }
}
