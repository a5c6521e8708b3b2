/// <summary>
/// Base of the data items that a ScrollableAreaWithPool lists.
/// </summary>
public class ScrollableAreaItem
{
}
