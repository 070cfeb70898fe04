/*
 * Project record with ids for the project, client and assigned worker, plus name, description,
 * optional completion, start, deadline, check and review timestamps. It also has priority, an
 * enabled value, optional foreign-system record fields, and IsFixedCost held as a byte.
 */
using System;

namespace QuataTix.Models
{
    public class ProjectSubmitModel
    {
        public int Id { get; set; }
        public string ProjectId { get; set; }
        public int ClientId { get; set; }
        public int AssignedToWorkerId { get; set; }
        public int? AssignedToWorkerEnvironmentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int? Completion { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? Deadline { get; set; }
        public int Enabled { get; set; }
        public int Priority { get; set; }
        public DateTime? CheckedAt { get; set; }
        public DateTime? ReviewedAt { get; set; }
        public string ForeignSystemRecordId { get; set; }
        public int? ForeignSystemRecordNumber { get; set; }
        public int? ForeignSystemConnectionId { get; set; }
        public byte IsFixedCost { get; set; }
    }
}
