/*
 * A pop-up tip that resizes to its text, pops in with a short scale bounce, waits, moves upward
 * and then hides itself. The sequence is built on the first call with auto-kill off, and later
 * calls replay it with Restart after resetting scale and position.
 */
using UnityEngine;
using UnityEngine.UI;
using UGUI;
using DG.Tweening;

public class Tips : MonoBehaviour
{
    [SerializeField]
    private Text _txtTip;
    [SerializeField]
    private RectTransform _traSelf;
    private Vector2 _selfSize = Vector2.zero;
    private Sequence _showAnim;
    private void Awake()
    {
        _selfSize = _traSelf.sizeDelta;
    }

    public void SetTips(string tipText)
    {
        _traSelf.SetAsLastSibling();

        _txtTip.text = tipText;
        // Height follows the wrapped text plus 30 units, so a preferred height of 40 gives 70; the
        // width stays as read in Awake.
        _selfSize.y = _txtTip.preferredHeight + 30;
        _traSelf.sizeDelta = _selfSize;

        _traSelf.localScale = Vector3.zero;
        _traSelf.localPosition = Vector3.zero;

        gameObject.SetActive(true);

        if (_showAnim != null)
        {
            _showAnim.Restart();

            return;
        }

        _showAnim = DOTween.Sequence();
        // Keeping the sequence alive after it finishes is what lets Restart replay it.
        _showAnim.SetAutoKill(false);
        _showAnim.Append(_traSelf.DOScale(1.1f, 0.1f));
        _showAnim.Append(_traSelf.DOScale(1.0f, 0.05f));
        // The move waits 1.5 s, so the tip holds for about 1.65 s in all before rising to y 300
        // over 0.5 s.
        _showAnim.Append(_traSelf.DOLocalMoveY(300f, 0.5f).SetDelay(1.5f));
        _showAnim.onComplete = () => { gameObject.SetActive(false); };
    }

    public void Update()
    {
        
    }
}
