/*
 * Minimal worker reference: id, name and email.
 */
namespace QuataTix.Models
{
    public class WorkerModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }
    }
}
