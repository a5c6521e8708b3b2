// Stand-in for 2D Toolkit's tk2dButton: a button whose press and release raise its events and send its
// message to its target object; the host taps it with Tap().
using UnityEngine;

public class tk2dButton : MonoBehaviour
{
    public delegate void ButtonHandlerDelegate(tk2dButton source);

    public GameObject targetObject;
    public string messageName = "";

    public event ButtonHandlerDelegate ButtonDownEvent;
    public event ButtonHandlerDelegate ButtonUpEvent;
    public event ButtonHandlerDelegate ButtonPressedEvent;

    /// <summary>
    /// A tap: a press then a release on the button. Down, up, then pressed fire, and messageName is sent
    /// to targetObject. A disabled button or one on an inactive object takes no tap and returns false.
    /// </summary>
    public bool Tap()
    {
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return false;
        }
        if (ButtonDownEvent != null)
        {
            ButtonDownEvent(this);
        }
        if (ButtonUpEvent != null)
        {
            ButtonUpEvent(this);
        }
        if (ButtonPressedEvent != null)
        {
            ButtonPressedEvent(this);
        }
        if (targetObject != null && !string.IsNullOrEmpty(messageName))
        {
            targetObject.SendMessage(messageName);
        }
        return true;
    }
}
