/*
 * A plain data holder that pairs a display name with a type string.
 */
namespace QuataTix.ViewModels.Tablet {
    public class TypeOptionModel {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
