/*
 * Pairs a connection identifier string with a flag for whether it is connected.
 */
namespace QuataTix.Models
{
    public class DeviceConnectionModel
    {
        public string ConnectionId { get; set; }
        public bool IsConnected { get; set; }
    }
}
