/*
 * Check record as read back: worker, type text, source IP and app, and an optional location id
 * alongside its nested location object.
 */
using System;

namespace QuataTix.Models.TimeSheets
{
    public class TimeSheetCheckReadModel
    {
        public int Id { get; set; }
        public int WorkerId { get; set; }
        public string Type { get; set; }
        public string SourceIp { get; set; }
        public string SourceApp { get; set; }
        public int? LocationId { get; set; }

        public TimeSheetLocationReadModel Location { get; set; }
    }
}
