/*
 * Check data: worker, check type as text, source IP and app, optional location id, and latitude
 * and longitude as doubles.
 */
using System;

namespace QuataTix.Models
{
    public class TimeSheetCheckSubmitModel
    {
        public int Id { get; set; }
        public int WorkerId { get; set; }
        public string Type { get; set; }
        public string SourceIp { get; set; }
        public string SourceApp { get; set; }
        public int? LocationId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
