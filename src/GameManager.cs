/*
 * Holds a scene-wide GameManager singleton. It loads the fish table into a dictionary keyed by
 * level, answers fish, price and certificate-level lookups against the player's UserInfoModel
 * data, and pays one-off play-time rewards. It also plays short particle effects. Awake must run
 * before Instance is read, and Init must run before any fish lookup. Coin and merge effects run as
 * coroutines whose handles are stored in fields, so a running effect can be detected, restarted or
 * stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UIGF;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until then, and a later Awake replaces it.
    /// </summary>
    private static GameManager _instance;
    public static GameManager Instance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private ParticleSystem _coinEffect;
    [SerializeField]
    private ParticleSystem _composeEffect;
    [SerializeField]
    private ParticleSystem _coinRainEffect;//金币雨特效
    /// <summary>
    /// A non-null handle means that effect is still playing. The coroutine clears it itself when it
    /// ends, or StopParticleEffect clears it.
    /// </summary>
    private Coroutine _coinEffectCoro;
    private Coroutine _composeEffectCoro;

    /// <summary>
    /// Keyed by the table's LV value. Dictionary.Add throws on a repeated LV or on a second Init
    /// call.
    /// </summary>
    Dictionary<int, FishModel> DictFishData = new Dictionary<int, FishModel>();

    /// <summary>
    /// Play-time thresholds in seconds (1, 3 and 7 hours). The flags below record which reward Test
    /// has already paid.
    /// </summary>
    float h1 = 3600;
    float h3 = 10800;
    float h7 = 25200;
    bool isOneHour;
    bool isThreeHour;
    bool isSevenHour;
    public void Awake()
    {
        _instance = this;
    }
    public void Init()
    {
        JsonData dicts = Managers.AssetManager.Instance.GetCommonJsonByPath("fish");
        // Counts rows from 1, so sprite names follow row order rather than LV. For example, the
        // third row gets yu3_a, yu3_c and yu3_b.
        int picIndex = 1;
        foreach (JsonData item in dicts)
        {
            FishModel model = new FishModel();
            model.level = item.TryGetInt("LV");
            model.production = item.TryGetDouble("Production");
            model.interval = item.TryGetInt("Interval");
            // The table stores the interval in milliseconds, so 1500 becomes 1.5 seconds.
            model.intervalSec = model.interval / 1000f;
            model.intervalReward = item.TryGetDouble("GoldCoin");
            model.price = item.TryGetDouble("Gold");
            model.priceIncrease = item.TryGetFloat("GoldRise");
            model.priceDiamond = item.TryGetInt("Diamond");
            model.priceDiamondIncrease = item.TryGetInt("DiamondRise");
            model.unlockReward = item.TryGetInt("Gift");
            model.unlockLevel = item.TryGetInt("OpenLv");
            model.sellPrice = item.TryGetDouble("Value");
            model.name = item.TryGetString("Name");
            model.normalSpr = Managers.AssetManager.Instance.GetFishByName(StringUtils.Format("yu{0}_a", picIndex));
            model.runSpr = Managers.AssetManager.Instance.GetFishByName(StringUtils.Format("yu{0}_c", picIndex));
            model.lockSpr = Managers.AssetManager.Instance.GetFishByName(StringUtils.Format("yu{0}_b", picIndex));

            DictFishData.Add(model.level, model);
            picIndex++;
        }
    }
    public FishModel GetFishModelById(int id)
    {
        if (id <= 0)
        {
            return null;
        }
        else
        {
            // Returns a copy that callers may change freely. An id missing from the table throws
            // KeyNotFoundException.
            return new FishModel(DictFishData[id]);
        }
    }
    public FishModel GetFishModelByIdWithoutCopy(int id)
    {
        if (id <= 0)
        {
            return null;
        }
        else
        {
            // Returns the shared instance, so any change shows in every later lookup.
            return DictFishData[id];
        }
    }
    public Sprite GetFishNormalSprite(int level)
    {
        // Uses the level as the image number, which matches Init only when row n has LV n.
        return Managers.AssetManager.Instance.GetFishByName(StringUtils.Format("yu{0}_a", level));
    }
    /// <summary>
    /// 获取用金币购买的当前最大的鱼
    /// </summary>
    /// <returns></returns>
    public int GetCoinMaxBuyLevel()
    {
        // Stops at the first fish whose unlockLevel exceeds the player's MaxFishLevel and keeps
        // the level of the last fish passed. With unlock levels 0, 0, 3, 5 and MaxFishLevel 4, it
        // returns the third fish's level. It returns 0 if the first fish is already locked.
        int userMaxFishLevel = UserInfoModel.Instance.MaxFishLevel;
        int levelTemp = 0;
        foreach (var fishModel in DictFishData.Values)
        {
            if (userMaxFishLevel < fishModel.unlockLevel)
            {
                break;
            }
            levelTemp = fishModel.level;
        }
        return levelTemp;
    }
    public double GetFishCurMaxPrice()
    {
        return GetPriceByLevel(GetCoinMaxBuyLevel());
    }
    public double GetFishCurMaxOrigiPrice()
    {
        // Base table price, without the buy-count growth that GetFishCurMaxPrice applies.
        return DictFishData[GetCoinMaxBuyLevel()].price;
    }
    public double GetPriceByLevel(int level)
    {
        FishModel model = GetFishModelByIdWithoutCopy(level);
        return GetCurPrice(model);
    }
    public double GetCurPrice(FishModel model)
    {
        // The price is base × priceIncrease^buyCount, floored. With base 100, increase 1.5 and 2
        // buys: 100 × 2.25 = 225.
        int buyCount = UserInfoModel.Instance.GetFishBuyCountSafe(model.level);
        double result = model.price;
        if (buyCount > 0)
        {
            result = result * Math.Pow(model.priceIncrease, buyCount);
        }
        result = Math.Floor(result);
        return result;
    }
    public UserLevelModel GetCurUserLevelModel()
    {
        int userMaxFishLevel = UserInfoModel.Instance.MaxFishLevel;
        // Returns the first certificate row whose FishLv is at least the player's max fish level.
        // With rows at 5, 10 and 15 and a player at 7, it returns the row for 10. A player at 20
        // falls through to the last row.
        JsonData dicts = Managers.AssetManager.Instance.GetCommonJsonByPath("Certificate");
        foreach (JsonData item in dicts)
        {
            int fishLv = item.TryGetInt("FishLv");
            if (userMaxFishLevel <= fishLv)
            {
                return new UserLevelModel
                {
                    Level = item.TryGetInt("Lv"),
                    FishLv = item.TryGetInt("FishLv"),
                    Diamond = item.TryGetInt("Diamond"),
                    Coin = item.TryGetDouble("Gold"),
                    PoolName = item.TryGetString("Name"),
                };
            }
        }
        JsonData lastItem = dicts[dicts.Count - 1];
        return new UserLevelModel
        {
            Level = lastItem.TryGetInt("Lv"),
            FishLv = lastItem.TryGetInt("FishLv"),
            Diamond = lastItem.TryGetInt("Diamond"),
            Coin = lastItem.TryGetDouble("Gold"),
            PoolName = lastItem.TryGetString("Name"),
        };
    }

    public int Test()
    {
        // Time.time counts seconds since start. If the estimated start fell on another day of the
        // month, elapsed time is replaced by seconds since today's midnight.
        float current = Time.time;
        float sec = current;
        DateTime openTime = DateTime.Now.AddSeconds(-current);

        if (openTime.Day != DateTime.Now.Day)
        {
            sec = DateTime.Now.Hour * 3600 +
                  DateTime.Now.Minute * 60 +
                  DateTime.Now.Second;
        }

        // Thresholds are checked from highest down, and a reached band returns 0 once paid. A
        // first call at 4 hours (14400 s) returns 180, and the 60 reward is then never paid.
        if (sec > h7)
        {
            if (!isSevenHour)
            {
                isSevenHour = true;
                return 420;
            }
            return 0;
        }
        if (sec > h3)
        {
            if (!isThreeHour)
            {
                isThreeHour = true;
                return 180;
            }
            return 0;
        }

        if (sec > h1)
        {
            if (!isOneHour)
            {
                isOneHour = true;
                return 60;
            }
            return 0;
        }
        return 0;
    }

    #region 鱼相关（Production、Interval、IntervalReward、Gold、GoldRise、Diamond、DiamondRise）
    /// <summary>
    /// 停止收集金币和合成的特效
    /// </summary>
    public void StopParticleEffect()
    {
        // After StopCoroutine the coroutine never reaches its own hide-and-clear steps, so they
        // are done here.
        if (_coinEffectCoro != null)
        {
            StopCoroutine(_coinEffectCoro);
            _coinEffect.gameObject.SetActive(false);
            _coinEffectCoro = null;
        }
        if (_composeEffectCoro != null)
        {
            StopCoroutine(_composeEffectCoro);
            _composeEffect.gameObject.SetActive(false);
            _composeEffectCoro = null;
        }
    }
    /// <summary>
    /// 收集金币的特效
    /// </summary>
    public void PlayCoinEffect(Vector3 pos)
    {
        // Plays only when MainUI is the top UI. A call while the coin effect runs is ignored.
        UIBase ui = UIManager.Instance.GetLastUI();
        if (ui is MainUI)
        {
            if (_coinEffectCoro == null)
            {
                _coinEffectCoro = StartCoroutine(Effect(pos));
            }
        }
    }
    /// <summary>
    /// 合成的特效
    /// </summary>
    public void PlayComposeEffect(Vector3 pos)
    {
        UIBase ui = UIManager.Instance.GetLastUI();
        if (ui is MainUI)
        {
            // Puts the effect on the z = 0 plane.
            pos.z = 0;
            _composeEffect.transform.position = pos;
            // A merge while the effect plays restarts it.
            if (_composeEffectCoro != null)
            {
                StopCoroutine(_composeEffectCoro);
            }
            _composeEffectCoro = StartCoroutine(Effect_Compose());
        }
    }

    /// <summary>
    /// 播放金币雨特效
    /// </summary>
    public void PlayCoinRain()
    {
        // Not tracked by a handle, so StopParticleEffect leaves coin rain playing.
        _coinRainEffect.Play();
    }

    IEnumerator Effect(Vector3 pos)
    {
        _coinEffect.transform.position = pos;
        _coinEffect.gameObject.SetActive(true);
        _coinEffect.Play();
        // After half a second it hides the effect and clears the handle so the next PlayCoinEffect
        // can start.
        yield return WaitforUtils.WaitForSeconds(0.5f);
        _coinEffect.gameObject.SetActive(false);
        _coinEffectCoro = null;
    }

    IEnumerator Effect_Compose()
    {
        _composeEffect.gameObject.SetActive(true);
        _composeEffect.Play();
        // Same half-second run. Clearing the handle marks the merge effect idle.
        yield return WaitforUtils.WaitForSeconds(0.5f);
        _composeEffect.gameObject.SetActive(false);
        _composeEffectCoro = null;
    }

    #endregion
}
