using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Vertical list scrolled by dragging. Dragging on past the bottom asks for the next page, past
/// the top for the previous one; no other page is asked for until PageLoadComplete.
/// </summary>
public class ScrollRectPaged : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    [SerializeField]
    private RectTransform _content;

    private Action _onNextPage;
    private Action _onPrevPage;
    private bool _isLoading;
    private float _scrollY;
    private Vector3 _contentOrigin;
    private Vector2 _lastPointer;

    private void Awake()
    {
        _contentOrigin = _content.localPosition;
    }

    /// <summary>
    /// onNextPage runs at the end of the list, onPrevPage at its start; either may be null.
    /// </summary>
    public void SetActions(Action onNextPage, Action onPrevPage)
    {
        _onNextPage = onNextPage;
        _onPrevPage = onPrevPage;
    }

    /// <summary>
    /// The asked page has arrived; the next drag to an end may ask again.
    /// </summary>
    public void PageLoadComplete()
    {
        _isLoading = false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _lastPointer = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Pointer moving up scrolls the content up, towards the end of the list.
        float delta = eventData.position.y - _lastPointer.y;
        _lastPointer = eventData.position;
        float viewHeight = ((RectTransform)transform).rect.height;
        float maxScroll = Mathf.Max(0, _content.rect.height - viewHeight);
        float target = _scrollY + delta;
        if (target > maxScroll)
        {
            target = maxScroll;
            if (delta > 0)
            {
                RequestPage(_onNextPage);
            }
        }
        else if (target < 0)
        {
            target = 0;
            if (delta < 0)
            {
                RequestPage(_onPrevPage);
            }
        }
        _scrollY = target;
        _content.localPosition = _contentOrigin + new Vector3(0, _scrollY, 0);
    }

    private void RequestPage(Action request)
    {
        if (_isLoading || request == null)
        {
            return;
        }
        _isLoading = true;
        request();
    }
}
