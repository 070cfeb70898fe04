/*
 * SQLite row recording when a project, keyed by its string ProjectId, was acknowledged; Id
 * auto-increments.
 */
using System;
using SQLite;

namespace QuataTix.Models
{
    class ProjectAcknowledgementModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string ProjectId { get; set; }
        public DateTime AcknowledgedOn { get; set; }
    }
}
