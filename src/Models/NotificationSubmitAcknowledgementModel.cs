/*
 * Acknowledgement submission: target id, acknowledged flag and an optional device type id.
 */
namespace QuataTix.Models
{
    public class NotificationSubmitAcknowledgementModel
    {
        public int AcknowledgementId { get; set; }
        public bool IsAcknowledged { get; set; }
        public int? DeviceTypeId { get; set; }
    }
}
