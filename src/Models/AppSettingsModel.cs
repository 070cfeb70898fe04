/*
 * Holds one row of app settings in a SQLite table, keyed by an auto-incremented integer Id.
 */
using SQLite;

namespace QuataTix.Models
{
    public class AppSettingsModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int LayoutId { get; set; }
        public int? DefaultLayoutId { get; set; }
        public double? soundVolume { get; set; }
        public bool? soundMute { get; set; }
    }
}
