/*
 * Full worker record as read: identity and contact fields, company and department fields, pay
 * period settings, rates and commission, optional level and connection ids, timestamps and status
 * values. Status-like values use mixed types: Enabled is a byte, IsAutoCheckIn a nullable byte,
 * and IsDeleted, AllProjectsFlag and AllMaintenanceFlag are strings.
 */
using System;

namespace QuataTix.Models.Workers
{
    public class WorkerReadModel
    {
        public int Id { get; set; }
        public int WorkertypeId { get; set; }
        public string Name { get; set; }
        public string Sin { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Phone { get; set; }
        public string Company { get; set; }

        public int? CompanyId { get; set; }
        public string Skype { get; set; }
        public string Country { get; set; }
        public string Address { get; set; }
        public string MonthlyByweekly { get; set; }
        public int Payperiodid { get; set; }
        public string AllProjectsFlag { get; set; }
        public string AllMaintenanceFlag { get; set; }
        public string SelectedAssociatesIds { get; set; }
        public string State { get; set; }
        public int ParentId { get; set; }
        public string Title { get; set; }
        public string Department { get; set; }
        public decimal HourlyRate { get; set; }
        public double? HouseRate { get; set; }
        public decimal CommissionPercentage { get; set; }
        public int? WorkerLevelId { get; set; }
        public int? MaximizerConnectionId { get; set; }
        public string MaximizerUid { get; set; }
        public DateTime? Created { get; set; }
        /// <summary>
        /// Created is a nullable DateTime while Modified is a non-nullable DateTimeOffset, so only
        /// Modified carries an offset.
        /// </summary>
        public DateTimeOffset Modified { get; set; }
        public byte Enabled { get; set; }
        public string IsDeleted { get; set; }
        public byte? IsAutoCheckIn { get; set; }
    }
}
