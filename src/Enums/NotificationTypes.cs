namespace LorbeTo.Enums
{
    /// <summary>
    /// Implicit values 0 and 1. NotificationTypeToBoolConverter matches members by name.
    /// </summary>
    public enum NotificationTypes
    {
        NewCourseAdded,
        NewVideoAdded
    }
}
