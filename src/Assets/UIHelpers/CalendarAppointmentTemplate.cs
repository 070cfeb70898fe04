/*
 * DataTemplate subclass that adds one settable property, AppointmentTemplate, holding another
 * DataTemplate.
 */
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    public class CalendarAppointmentTemplate : DataTemplate
    {
        public DataTemplate AppointmentTemplate { get; set; }
    }
}
