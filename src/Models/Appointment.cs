/*
 * Plain data holder for one calendar event: its name, description, type, participant list,
 * billable flag, start and end times and display color.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace QuataTix.Models
{
    class Appointment
    {
        public string EventName { get; set; }
        public string EventDescription { get; set; }
        public string Zoom { get; set; }
        public string EventType { get; set; }
        public List<string> Participants { get; set; }
        public Boolean Billable { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public Color Color { get; set; }
    }
}
