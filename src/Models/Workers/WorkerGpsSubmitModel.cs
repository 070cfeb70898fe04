/*
 * GPS position with source IP and app, plus an IsManual flag.
 */
namespace QuataTix.Models.Workers
{
    public class WorkerGpsSubmitModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string SourceIp { get; set; }
        public string SourceApp { get; set; }
        public bool IsManual { get; set; }
    }
}
