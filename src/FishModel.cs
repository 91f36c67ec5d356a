/*
 * Holds one fish's stats, prices and sprites as public fields. The copy constructor and Reset copy
 * the same set of fields, which is every field except fishId and isRuning. This lets Reset replace
 * an existing instance's stats while its fishId and isRuning stay unchanged. The sprites are
 * copied as references, so both instances point to the same Sprite objects.
 */
using UnityEngine;


public class FishModel
{
    /// <summary>
    /// Neither the copy constructor nor Reset copies this field.
    /// </summary>
    public int fishId;
    public int level;
    public string name;
    public double production;
    public int interval;
    public float intervalSec;
    public double intervalReward;
    public double price;
    public float priceIncrease;
    public int priceDiamond;
    public int priceDiamondIncrease;
    public int unlockReward;
    public int unlockLevel;
    public double sellPrice;
    public string des;
    /// <summary>
    /// Neither the copy constructor nor Reset copies this field.
    /// </summary>
    public bool isRuning;
    
    public Sprite normalSpr;
    public Sprite runSpr;
    public Sprite lockSpr;

    public FishModel() { }
    /// <summary>
    /// fishId and isRuning are not copied, so a new copy starts with fishId 0 and isRuning false.
    /// </summary>
    public FishModel(FishModel cpy)
    {
        this.level = cpy.level;
        this.name = cpy.name;
        this.production = cpy.production;
        this.interval = cpy.interval;
        this.intervalSec = cpy.intervalSec;
        this.intervalReward=cpy.intervalReward;
        this.price = cpy.price;
        this.priceIncrease=cpy.priceIncrease;
        this.priceDiamond = cpy.priceDiamond;
        this.priceDiamondIncrease = cpy.priceDiamondIncrease;
        this.unlockReward = cpy.unlockReward;
        this.unlockLevel = cpy.unlockLevel;
        this.sellPrice = cpy.sellPrice;
        this.des = cpy.des;
        this.normalSpr = cpy.normalSpr;
        this.runSpr = cpy.runSpr;
        this.lockSpr = cpy.lockSpr;
    }

    /// <summary>
    /// Overwrites this instance in place, so every holder of the reference, such as a FishItem,
    /// sees the new stats.
    /// </summary>
    public void Reset(FishModel cpy)
    {
        this.level = cpy.level;
        this.name = cpy.name;
        this.production = cpy.production;
        this.interval = cpy.interval;
        this.intervalSec = cpy.intervalSec;
        this.intervalReward=cpy.intervalReward;
        this.price = cpy.price;
        this.priceIncrease=cpy.priceIncrease;
        this.priceDiamond = cpy.priceDiamond;
        this.priceDiamondIncrease = cpy.priceDiamondIncrease;
        this.unlockReward = cpy.unlockReward;
        this.unlockLevel = cpy.unlockLevel;
        this.sellPrice = cpy.sellPrice;
        this.des = cpy.des;
        this.normalSpr = cpy.normalSpr;
        this.runSpr = cpy.runSpr;
        this.lockSpr = cpy.lockSpr;
    }
}
