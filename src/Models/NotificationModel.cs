/*
 * Notification record with ids for itself and its event, the sender as text (SentBy) and as a
 * number (SentById), and a creation time. It also holds a subject, message, object id string and
 * acknowledgement flag.
 */
using System;

namespace QuataTix.Models
{
    public class NotificationModel
    {
        public int Id { get; set; }
        public int EventId { get; set; }

        public string SentBy { get; set; }

        public int SentById { get; set; }

        public DateTime CreatedAt { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }
        public string ObjectId { get; set; }

        public bool IsAcknowledged { get; set; }

        public string EventName { get; set; }
    }
}
