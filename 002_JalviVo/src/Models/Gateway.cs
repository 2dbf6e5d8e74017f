using System;
namespace JalviVo.Models
{
    public class Gateway
    {
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Nullable, so a gateway may carry no sort position.
        /// </summary>
        public int? SortOrder { get; set; }
        public string GatewayCode { get; set; }
        /// <summary>
        /// Nullable, so a gateway may have no linked setting.
        /// </summary>
        public Guid? GatewaySettingId { get; set; }
        public string Image { get; set; }
        /// <summary>
        /// Each new instance gets a fresh random Guid unless a caller assigns one.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
    }
}
