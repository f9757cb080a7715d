namespace LorbeTo.Enums;

/// <summary>
/// Explicit values keep each member's number fixed if members are reordered.
/// </summary>
public enum MessagingTypes
{
    ResetData=0,
    UpdateData=1,
    DeleteData=2
}
