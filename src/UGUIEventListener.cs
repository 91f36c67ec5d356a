using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Pointer callbacks for any UI object. Got with isButton true, the object acts as a button and
/// plays the button sound on each click. SetInteract switches all callbacks off and on.
/// </summary>
public class UGUIEventListener : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;
    public VoidDelegate onPointerDown;
    public VoidDelegate onPointerUp;

    private bool _isButton;
    private bool _interactable = true;

    /// <summary>
    /// The listener on the object, added on first use. isButton only turns the button sound on,
    /// so a later Get without it keeps the sound.
    /// </summary>
    public static UGUIEventListener Get(GameObject go, bool isButton = false)
    {
        var listener = go.GetComponent<UGUIEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<UGUIEventListener>();
        }
        listener._isButton |= isButton;
        return listener;
    }

    /// <summary>
    /// A non-interactable object ignores clicks and presses.
    /// </summary>
    public static void SetInteract(GameObject go, bool interactable)
    {
        Get(go)._interactable = interactable;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!_interactable)
        {
            return;
        }
        if (_isButton)
        {
            AudioManager.Instance.PlayOneShot(ConstantUtils.BtnSoundName, Vector2.zero, 1);
        }
        onClick?.Invoke(gameObject);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_interactable)
        {
            onPointerDown?.Invoke(gameObject);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (_interactable)
        {
            onPointerUp?.Invoke(gameObject);
        }
    }
}
