/*
 * Builds the fish shop list once in Init, with one ShopUIItem per level from 1 to ten above
 * GameManager's highest coin-buyable level, and keeps the coin and diamond labels in step with
 * UserInfoModel events. Open refreshes every item and requests a video ad, and Update fades in the
 * boat graphic as the list scrolls near its end.
 */
using System.Collections;
using System.Collections.Generic;
using UIGF;
using UnityEngine;
using UnityEngine.UI;

public class ShopUI : BaseUIForm
{
    [SerializeField] GameObject BtnClose;

    //可购买鱼滚动面板
    [SerializeField] ShopUIItem _prefItem;
    [SerializeField] RectTransform _traItemPanel;//可购买鱼滚动面板的父节点

    //玩家身上拥有货币
    [SerializeField] Text _txtCoins;
    [SerializeField] Text _txtDiamonds;

    [SerializeField] CanvasGroup _cgBoat;
    [SerializeField] RectTransform _traViewPort;
    [SerializeField] RectTransform _traSea;

    List<ShopUIItem> _lstShopItems = new List<ShopUIItem>();
    MainUI _mainUI;

    float _scrollRange = 0;

    public void BindListener()
    {
        UGUIEventListener.Get(BtnClose, true).onClick = a => Close();

        //用户属性更改
        UserInfoModel.Instance.RefreshUserCoins += RefreshUserInfo_Coin;
        UserInfoModel.Instance.RefreshUserDiamonds += RefreshUserInfo_Diamonds;
    }

    void InitShopPnl()
    {
        _mainUI = UIManager.Instance.GetExistsUiForm<MainUI>();

        int maxLv = GameManager.Instance.GetCoinMaxBuyLevel();

        // With a max buy level of 5 this creates 15 items, levels 1 to 15.
        for (int i = 1; i <= maxLv + 10; i++)
        {
            ShopUIItem item = Instantiate(_prefItem, _traItemPanel);
            item.Init(i, _mainUI);
            _lstShopItems.Add(item);
        }

        // Moving the sea node after the newly created items puts it last in the layout.
        _traSea.SetAsLastSibling();

        // Rebuilding the layout right away gives the panel its full height before Init reads it.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_traItemPanel);

        RefreshUserInfo_Coin(UserInfoModel.Instance.GetUserStringCoin());

        RefreshUserInfo_Diamonds(UserInfoModel.Instance.CurDiamonds);
    }

    void RefreshUserInfo_Coin(string curCoinStr)
    {
        _txtCoins.text = curCoinStr;
    }

    void RefreshUserInfo_Diamonds(int diamonds)
    {
        _txtDiamonds.text = diamonds.ToString();
    }

    public override void Init()
    {
        base.Init();
        BindListener();
        InitShopPnl();
        StartCoroutine(GetHeight());

        _scrollRange = _traItemPanel.rect.height;
    }

    public override void Open()
    {
        base.Open();
        for (int i = 0; i < _lstShopItems.Count; i++)
        {
            _lstShopItems[i].RefreshView();
        }

        ADManager.Instance.RequestVideoAD(VideoScene.Double);
    }

    public override void Close()
    {
        base.Close();
    }

    IEnumerator GetHeight()
    {
        yield return WaitforUtils.WaitFrame;
        // After one frame the viewport has its size, so the range becomes the distance the content
        // can scroll, replacing the plain content height set at the end of Init.
        _scrollRange = _traItemPanel.rect.height - _traViewPort.rect.height;
    }

    int t = 0;

    public void Update()
    {
        // Acts first on the third frame and then every second frame. With r = y / _scrollRange,
        // alpha is (r - 0.9) × 10 once r reaches 0.9, so r = 0.95 gives 0.5 and r = 1 gives 1;
        // below 0.9 the alpha is set to zero.
        if (t >= 2)
        {
            if (_traItemPanel.localPosition.y / _scrollRange >= 0.9)
            {
                _cgBoat.alpha = (0.1f - (1 - _traItemPanel.localPosition.y / _scrollRange)) * 10;
            }
            else if (_cgBoat.alpha != 0)
            {
                _cgBoat.alpha = 0;
            }
            t = 0;
        }
        t++;
    }

    private void OnDestroy()
    {
        // Removes the handlers added in BindListener so the model stops calling into a destroyed
        // form.
        UserInfoModel.Instance.RefreshUserCoins -= RefreshUserInfo_Coin;
        UserInfoModel.Instance.RefreshUserDiamonds -= RefreshUserInfo_Diamonds;
    }
}
