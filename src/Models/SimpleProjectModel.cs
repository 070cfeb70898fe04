/*
 * Minimal project reference holding only an id and a project name.
 */
namespace QuataTix.Models
{
    public class SimpleProjectModel
    {
        public int Id { get; set; }
        public string ProjectName { get; set; }
    }
}
