/*
 * Shows one fish level in the shop: its icon, name, level, price and lock state, with a coin buy
 * button and a watch-video button. RefreshView recomputes the price and state from UserInfoModel
 * and GameManager. The price it stores is what BuyClick and VideoBuy pass to MainUI, and MainUI is
 * handed RefreshView to call after a purchase.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopUIItem : MonoBehaviour
{
    Color _gray = new Color(0.76f, 0.76f, 0.76f);

    //鱼图片
    [SerializeField] Image _itemIcon;
    [SerializeField] Image _imgBuy;
    [SerializeField] GameObject _imgCoin;
    [SerializeField] GameObject _imgDia;
    [SerializeField] GameObject _imgLock;
    //购买按钮
    [SerializeField] GameObject _btnBuy;
    [SerializeField] GameObject _btnVideo;

    [SerializeField] Text _txtLevel;
    [SerializeField] Text _txtName;
    [SerializeField] Text _txtPrice;
    [SerializeField] Text _txtUnlock;

    MainUI _mainUI;
    FishModel _fish;

    double price;

    public void Init(int lv, MainUI mainUI)
    {
        _mainUI = mainUI;
        _fish = GameManager.Instance.GetFishModelById(lv);

        //绑定购买鱼的事件
        BindListener();

        //刷新该面板
        RefreshView();
    }

    public void RefreshView()
    {
        int unLockLv = _fish.unlockLevel;
        // Locked while the fish's unlock level is above the player's highest fish: an unlock level
        // of 6 with a highest fish of 5 is locked, while 5 is not.
        bool isLock = unLockLv > UserInfoModel.Instance.MaxFishLevel;

        price = GameManager.Instance.GetCurPrice(_fish);

        //等级、名字和价格
        _txtLevel.text = StringUtils.Format("Lv {0}.", _fish.level);
        _txtName.text = _fish.name;
        _txtPrice.text = MiscUtils.GetDataUnit(price);
        _txtUnlock.text = StringUtils.Format("Lv{0}.解锁", unLockLv);

        //上锁图片和非上锁状态呈现
        _txtPrice.gameObject.SetActive(!isLock);
        _itemIcon.sprite = GameManager.Instance.GetFishNormalSprite(_fish.level);
        _imgCoin.gameObject.SetActive(!isLock);
        _imgDia.gameObject.SetActive(false);
        _imgLock.gameObject.SetActive(isLock);
        _txtUnlock.gameObject.SetActive(isLock);

        // The video button shows only on the item whose unlock level equals the player's highest
        // fish, and the IsInCheck branch below hides it in every case.
        _btnVideo.gameObject.SetActive(unLockLv == UserInfoModel.Instance.MaxFishLevel);

        // Locked fish are drawn black as a silhouette.
        _itemIcon.color = isLock ? Color.black : Color.white;

        if (!isLock)
        {
            // An unaffordable unlocked item is only tinted gray and stays clickable, so BuyClick
            // can send the player to the free-coin reward form instead.
            _imgBuy.color = price > UserInfoModel.Instance.CurCoins ? _gray : Color.white;
            UGUIEventListener.SetInteract(_btnBuy, true);
        }
        else
        {
            _imgBuy.color = _gray;
            UGUIEventListener.SetInteract(_btnBuy, false);
        }

        if (UserInfoModel.IsInCheck)
        {
            _btnVideo.SetActive(false);
        }
    }

    public void BindListener()
    {
        UGUIEventListener.Get(_btnBuy, true).onClick = BuyClick;
        UGUIEventListener.Get(_btnVideo, true).onClick = VideoClick;
    }

    private void BuyClick(GameObject go)
    {
        // With too few coins, IsInCheck picks a plain text tip over the RewardGetUI offer.
        if (price > UserInfoModel.Instance.CurCoins)
        {
            if (!UserInfoModel.IsInCheck)
            {
                UIGF.UIManager.Instance.OpenUiForm<RewardGetUI>().SetUIProperties(
                  RewardUIType.Free_Coin, price, UserInfoModel.Instance.CurDiamonds, false);
            }
            else
            {
                TipManager.Instance.OpenTips("金币不足");
            }
        }
        else
        {
            _mainUI.BuyOneFish(_fish.level, price, RefreshView);
        }
    }

    private void VideoClick(GameObject go)
    {
        ADManager.Instance.ShowVideoAd(VideoBuy);
    }

    private void VideoBuy(bool isCom)
    {
        // Only a completed ad grants the free fish.
        if (isCom)
        {
            _mainUI.BuyFishFree(_fish.level, price, RefreshView);
        }
    }
}
