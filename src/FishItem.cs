/*
 * Drives one fish slot's UI from a FishModel that it keeps by reference, so changes it makes to
 * the model are seen by whoever else holds that model. SetData must be called first, because every
 * property and most methods read _itemModel and throw a NullReferenceException while it is null.
 * SetData chooses which of the three images is shown and sets visibility from the level. After
 * that, SetRunStatus, SetTmpView, UpgradeLevel and Clear change alpha, sprite or model fields in
 * place.
 */
using Managers;
using UnityEngine;
using UnityEngine.UI;

public class FishItem:MonoBehaviour
{
    [SerializeField] private Image _imgFishNormal;
    [SerializeField] private Image _imgFishRun;
    [SerializeField] private Image _imgFishLock;
    [SerializeField] private CanvasGroup _cvsGroup;
    [SerializeField] private Text _txt;

    public bool IsSetEvent;
    private FishModel _itemModel;
    public bool IsRuning;
    public bool IsOnSpeedup;

    public int Level
    {
        get => _itemModel.level;
    }
    public double IntervalReward
    {
        get => _itemModel.intervalReward;
    }
    public double Production
    {
        get => _itemModel.production;
    }

    public Sprite NormalSprite
    {
        get=> _itemModel.normalSpr;
    }

    public float IntervalSec
    {
        get => _itemModel.intervalSec;
    }

    public int FishId
    {
        get => _itemModel.fishId;
    }

    public void SetFishId(int id)
    {
        _itemModel.fishId = id;
        _txt.text = _itemModel.fishId.ToString();
    }

    /// <summary>
    /// Only the model changes here; alpha, sprite and text are left as they are.
    /// </summary>
    public void SetLevel(int level)
    {
        _itemModel.level = level;
    }


    public void SetData(FishModel itemModel,FishItemType itemType)
    {
        _itemModel = itemModel;
        // A level of 0 or less marks an empty slot, so the whole group is hidden.
        _cvsGroup.alpha = itemModel.level > 0 ? 1 : 0;
        // Only the image that matches itemType is shown, yet all three sprites are assigned below.
        _imgFishRun.gameObject.SetActive(itemType==FishItemType.Run);
        _imgFishNormal.gameObject.SetActive(itemType == FishItemType.Game);
        _imgFishLock.gameObject.SetActive(itemType == FishItemType.Shop);
        _imgFishNormal.sprite = itemModel.normalSpr;
        _imgFishRun.sprite = itemModel.runSpr;
        _imgFishLock.sprite = itemModel.lockSpr;
        _txt.text = _itemModel.fishId.ToString();
    }

    /// <summary>
    /// Changes only the view: the sprite comes from the given level, for example level 4 loads
    /// "yu4_a", and the model is left as it is.
    /// </summary>
    public void SetTmpView(float alpha,int level)
    {
        _cvsGroup.alpha = alpha;
        _imgFishNormal.sprite = AssetManager.Instance.GetFishByName(StringUtils.Format("yu{0}_a", level));
    }

    public void SetRunStatus(bool isStart)
    {
        IsRuning = isStart;
        // While running, the slot is drawn at half opacity.
        _cvsGroup.alpha = isStart ? 0.5f : 1;
    }
    /// <summary>
    /// 如果本地坐标 true
    /// 如果全局坐标 false
    /// </summary>
    /// <returns></returns>
    public Vector3 GetNormalPosition(bool isLocal=false)
    {
        if (!isLocal)
        {
            return _imgFishNormal.transform.position;
        }
        else
        {
            return _imgFishNormal.transform.localPosition;
        }
    }

    public void UpgradeLevel(int newFishId)
    {
        _itemModel.fishId = newFishId;
        _itemModel.level++;
        // The model is looked up by the new level, not by newFishId.
        var fish = GameManager.Instance.GetFishModelById(_itemModel.level);
        // Reset leaves fishId alone, so the newFishId set above survives. For example, level 2
        // becomes 3, the stats for level 3 are copied in, and the sprite "yu3_a" is loaded.
        _itemModel.Reset(fish);
        _imgFishNormal.sprite = AssetManager.Instance.GetFishByName(StringUtils.Format("yu{0}_a", _itemModel.level));
        _txt.text = _itemModel.fishId.ToString();
    }

    public void Clear()
    {
        // Only hides the slot and zeroes the level; the sprites and fishId stay as they were.
        this._cvsGroup.alpha = 0;
        this._itemModel.level = 0;
    }
}
