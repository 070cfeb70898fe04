/*
 * Simple activity entry holding a numeric id and a name.
 */
namespace QuataTix.Models
{
    public class OtherActivityModel
    {
        public int Id { get; set; }
        public string Name { get; set; }

    }
}
