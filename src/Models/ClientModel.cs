/*
 * Plain pair of a client's numeric Id and its Name.
 */
namespace QuataTix.Models
{
    public class ClientModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
