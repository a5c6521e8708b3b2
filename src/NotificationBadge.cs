using UnityEngine;

/// <summary>
/// A count on a button, hidden while there is nothing to count.
/// </summary>
public class NotificationBadge : MonoBehaviour
{
    public GameObject _badge;
    public TextBoxProxy _count;

    public void SetBadgeNumber(int number)
    {
        _badge.SetActive(number > 0);
        _count.text = number.ToString();
    }
}
