/*
 * Contract with one method that returns an IP address as a string.
 */
namespace QuataTix.Services
{
    public interface IIPAddressManager
    {
        string GetIPAddress();
    }
}
