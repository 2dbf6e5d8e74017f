/*
 * Data carrier for a ticket with title, description, creator and user ids, version, creation time
 * and a deleted flag.
 */
using System;

namespace JalviVo.Models.DTO
{
    public class TicketDto
    {
        public TicketDto()
        {
            // Each new instance gets a fresh GUID string id; Json.NET sets Id after construction,
            // so a deserialized value replaces it.
            Id = Guid.NewGuid().ToString();
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public string Id { get; set; }
        public int Version { get; set; }
        public string CreatedById { get; set; }
        public string UserId { get; set; }
        public DateTime CreatedTime { get; set; }
        public bool IsDeleted { get; set; }
    }
}
