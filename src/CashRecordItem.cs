/*
 * Fills one withdrawal history row from a RecordModel: the amount, the channel and account, a
 * coloured status label and the date.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class CashRecordItem : MonoBehaviour
{
    #region Inspector
    [SerializeField] private Text _txtCash = null;
    [SerializeField] private Text _txtAccount = null;
    [SerializeField] private Text _txtStatus = null;
    [SerializeField] private Text _txtDate = null;
    #endregion

    #region Private
    /// <summary>
    /// Status codes compared against RecordModel.Status. Under review shows green, completed shows
    /// black and refused shows red.
    /// </summary>
    public const int StatusReview = 1; //审核中
    public const int StatusComplete = 2; //审核成功
    public const int StatusRefuse = 3; //审核失败
    private RecordModel _model = null;
    #endregion

    #region Init
    public void Init(RecordModel model)
    {
        _model = model;

        RefreshView();
    }
    #endregion

    #region UI
    private void RefreshView()
    {
        _txtCash.text = StringUtils.Format("￥{0}", _model.Cash);
        // Shown as the channel, a colon, then the account.
        _txtAccount.text = StringUtils.Format("{0}:{1}", _model.Channel, _model.Account);

        // A status outside the three codes leaves the label's text and colour unchanged.
        if (_model.Status == StatusReview)
        {
            _txtStatus.text = "审核中";
            _txtStatus.color = Color.green;
        }
        else if (_model.Status == StatusComplete)
        {
            _txtStatus.text = "已提现";
            _txtStatus.color = Color.black;
        }
        else if (_model.Status == StatusRefuse)
        {
            _txtStatus.text = "已拒绝";
            _txtStatus.color = Color.red;
        }

        _txtDate.text = _model.Date;
    }
    #endregion
}

/// <summary>
/// Holds one history entry; Date is displayed exactly as given, without parsing.
/// </summary>
public class RecordModel
{
    //数据存储
    public int Cash;
    public string Account;
    public string Channel;
    public int Status;
    public string Date;
}
