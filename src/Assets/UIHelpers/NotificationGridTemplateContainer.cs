/*
 * A StackLayout that keeps the NotificationModel it shows and a free-form Size string. setSize
 * only sets Size, and the constructor adds no children.
 */
using MR.Gestures;
using QuataTix.Models;
namespace QuataTix.Assets.UIHelpers
{
    public class NotificationGridTemplateContainer : StackLayout
    {
        public NotificationModel Notification { get; set; }
        public string Size { get; set; }

        public NotificationGridTemplateContainer(NotificationModel notification)
        {
            Notification = notification;
        }

        public void setSize(string size)
        {
            Size = size;
        }
    }
}
