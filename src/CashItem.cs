/*
 * Shows one withdrawal option built from a CashModel. Init and SetLimit store state and redraw.
 * MainClick and Deselect toggle the highlight, and the cash screen drives that highlight across
 * all items.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class CashItem : MonoBehaviour
{
    #region Inspector
    public GameObject BtnMain = null;
    [SerializeField] private GameObject _objSelect = null;
    [SerializeField] private GameObject _objLimit = null;
    [SerializeField] private Text _txtPrice = null;
    [SerializeField] private Text _txtDesc = null;
    [SerializeField] private Color _colorSpec = Color.black;
    #endregion

    #region Private
    private CashModel _model = null;
    private bool _isSelect = false;

    private const string _formatGift = "到账{0},赠送{1}元";
    private const string _formatNewcomer = "新人专享";
    private const string _formatDays = "需要连续登录{0}天";
    private const string _formatCash = "￥{0}";
    #endregion

    #region Get
    public int CondDays
    {
        get { return _model.Days; }
    }

    public int Id
    {
        get { return _model.Id; }
    }

    public int Cash
    {
        get { return _model.Cash; }
    }

    public int Gift
    {
        get { return _model.Gift; }
    }

    public int ServerCash
    {
        // The amount actually requested from the server is the configured cash minus the gift; for
        // example, Cash 10 and Gift 2 give 8.
        get { return _model.Cash - _model.Gift; }
    }

    public int Diamond
    {
        get { return _model.Diamond; }
    }

    public bool Limit
    {
        get { return _model.isCashLimit; }
    }
    #endregion

    #region Init
    public void Init(CashModel model)
    {
        _model = model;

        RefreshView();
    }

    public void SetLimit(bool islimit)
    {
        // Writes into the shared model, so this flag also changes what Limit reports.
        _model.isCashLimit = islimit;

        RefreshView();
    }
    #endregion

    #region UI
    private void RefreshView()
    {
        _objSelect.SetActive(_isSelect);
        _objLimit.SetActive(_model.isCashLimit);

        _txtPrice.color = _isSelect ? Color.white : Color.black;

        // The description priority is gift, then newcomer, then required login days. If none of
        // them applies, the text is left as it was.
        if (_model.Gift > 0)
        {
            _txtDesc.text = StringUtils.Format(_formatGift, _model.Cash, _model.Gift);
            _txtDesc.color = Color.black;
        }
        else if (_model.NewComer > 0)
        {
            _txtDesc.text = _formatNewcomer;
            _txtDesc.color = _colorSpec;
        }
        else if (_model.Days > 0)
        {
            _txtDesc.text = StringUtils.Format(_formatDays, _model.Days);
            _txtDesc.color = Color.black;
        }

        // Selection overrides any description colour with white, to match the white price text.
        if (_isSelect)
        {
            _txtDesc.color = Color.white;
        }

        // The price shows the same net amount as ServerCash; for example, Cash 10 and Gift 2 show
        // ￥8.
        _txtPrice.text = StringUtils.Format(_formatCash, (_model.Cash - _model.Gift));
    }
    #endregion

    #region Listener
    public void MainClick()
    {
        _isSelect = true;
        RefreshView();
    }

    public void Deselect()
    {
        _isSelect = false;
        RefreshView();
    }
    #endregion
}
