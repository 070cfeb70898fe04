/*
 * Notification filters. WorkerId and IsAcknowledged are plain ints and so always carry a value.
 * Module, event, sender and both date bounds are nullable.
 */
using System;

namespace QuataTix.Models
{
    public class NotificationPostRequestFiltersModel
    {
        public int WorkerId { get; set; }
        public int? ModuleId { get; set; }
        public int? EventId { get; set; }
        public int? SentById { get; set; }
        public int IsAcknowledged { get; set; }
        public DateTime? DateRangeFrom { get; set; }
        public DateTime? DateRangeTo { get; set; }
    }
}
