/*
 * Notification operations; only Unacknowledge, numbered 2, is defined.
 */
namespace QuataTix.Models.Notification
{
    public enum OperationToPerform
    {
        Unacknowledge = 2
    }
}
