/*
 * Runs the top bar of the main screen: coin, diamond and per-second income texts, the player head,
 * and shortcut buttons that open other UI forms. Init needs the MainUI to read the income rate and
 * fills the texts once. It then subscribes to UserInfoModel's change events so later updates
 * arrive by callback, and OnDestroy removes those handlers. The head button also advances the
 * tutorial's last step.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MainUIUserInfo : MonoBehaviour
{
    [SerializeField]
    private Image _imgUserHead;
    [SerializeField]
    private Text _txtUserDiamond;
    [SerializeField]
    private Text _txtUserCoins;
    [SerializeField]
    private Text _txtUserGained;

    [SerializeField]
    private GameObject _workBtn;
    [SerializeField]
    private GameObject _lottoryBtn; //抽奖
    [SerializeField]
    private GameObject _setupBtn; //设置
    [SerializeField]
    private GameObject _msgBtn; //msg按钮
    [SerializeField]
    private GameObject _headBtn; //头像按钮
    
    private Sequence _seqTxtCoins;
    private MainUI _main;

    public void Init(MainUI main)
    {
        // Kept for RefreshIntervalGainText, which reads the rate again on each income change.
        _main = main;
        BindListener();
        UserInfoModel userInfoModel = UserInfoModel.Instance;
        _txtUserCoins.text = MiscUtils.GetDataUnit(userInfoModel.CurCoins);
        _txtUserDiamond.text = userInfoModel.CurDiamonds.ToString();
        _txtUserGained.text = StringUtils.Format("{0} /秒", MiscUtils.GetDataUnit(main.GetEverySecReward()));
        UserInfoModel.Instance.RefreshUserIntervalReward += RefreshIntervalGainText;
        UserInfoModel.Instance.RefreshUserCoins += RefreshCurCoinText;
        // UserInfoModel is a shared instance, so without the removal in OnDestroy these handlers
        // would outlive this object.
        UserInfoModel.Instance.RefreshUserDiamonds += RefreshDiamonds;

        // The head is downloaded only when a URL exists and no sprite is cached yet. SetUserHead
        // stores the result on the model so that later loads skip the download.
        if (!string.IsNullOrEmpty(userInfoModel.HeadUrl) && userInfoModel.UserHeadSpr == null)
        {
            StartCoroutine(NetworkUtils.DownloadImage(userInfoModel.HeadUrl, SetUserHead));
        }
    }

    void SetUserHead(Sprite spr)
    {
        UserInfoModel.Instance.UserHeadSpr = spr;
        _imgUserHead.sprite = spr;
    }
    
    public void OtherInit()
    {
        
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_workBtn, true).onClick = MiningClick;
        UGUIEventListener.Get(_lottoryBtn, true).onClick = LottoryClick;
        UGUIEventListener.Get(_setupBtn, true).onClick = SetupClick;
        UGUIEventListener.Get(_msgBtn, true).onClick = MsgClick;
        UGUIEventListener.Get(_headBtn, true).onClick = HeadClick;
        // The lottery button is hidden while UserInfoModel.IsInCheck is set.
        if (UserInfoModel.IsInCheck)
        {
            _lottoryBtn.SetActive(false);
        }
        else
        {
            _lottoryBtn.SetActive(true);
        }
    }

    public void MiningClick(GameObject go)
    {
        UIGF.UIManager.Instance.OpenUiForm<MineUI>();
    }

    public void LottoryClick(GameObject go)
    {
        UIGF.UIManager.Instance.OpenUiForm<LotteryUI>();
    }

    public void SetupClick(GameObject go)
    {
        UIGF.UIManager.Instance.OpenUiForm<SetupUI>();
    }
    
    public void MsgClick(GameObject go)
    {
        
    }

    public void HeadClick(GameObject go)
    {
        UIGF.UIManager.Instance.OpenUiForm<PersonalCenterUI>();

        // The tutorial may already be destroyed, which Unity's overloaded bool check covers.
        // StepDOver itself ignores calls made outside step 3.
        if (_main && _main._teaching)
        {
            _main._teaching.StepDOver();
        }
    }

    public void RefreshIntervalGainText()
    {
        _txtUserGained.text = StringUtils.Format("{0} /秒", MiscUtils.GetDataUnit(_main.GetEverySecReward()));
    }

    void RefreshDiamonds(int dia)
    {
        _txtUserDiamond.text = dia.ToString();
    }

    public void RefreshCurCoinText(string curCoinStr)
    {
        // The pop tween is built once and kept alive, then restarted on each later update: scale
        // to 1.1 over 0.2 s, then back to 1 over 0.1 s.
        if (_seqTxtCoins != null)
        {
            _seqTxtCoins.Restart();
        }
        else
        {
            _seqTxtCoins = DOTween.Sequence();
            _seqTxtCoins.SetAutoKill(false);
            _seqTxtCoins.Append(_txtUserCoins.transform.DOScale(1.1f, 0.2f));
            _seqTxtCoins.Append(_txtUserCoins.transform.DOScale(1f, 0.1f));
        }
        _txtUserCoins.text = curCoinStr;
    }

    private void OnDestroy()
    {
        UserInfoModel.Instance.RefreshUserIntervalReward -= RefreshIntervalGainText;
        UserInfoModel.Instance.RefreshUserCoins -= RefreshCurCoinText;
        UserInfoModel.Instance.RefreshUserDiamonds -= RefreshDiamonds;
    }
}
