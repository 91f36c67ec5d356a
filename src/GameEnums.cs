// Enums shared by the screens, the ad bridge, analytics and sharing.

/// <summary>
/// Where an express ad is placed.
/// </summary>
public enum ExpScene
{
    Normal,
    Foreground,
    Reward,
}

/// <summary>
/// Which reward video slot is asked for.
/// </summary>
public enum VideoScene
{
    NormalReward,
    Event,
    QY,
    // The doubling pop-ups' video is the normal reward video (ADManager loads only the three above).
    Double = NormalReward,
}

/// <summary>
/// What RewardGetUI shows.
/// </summary>
public enum RewardUIType
{
    NormalCoin,
    Diamond_Normal,
    Diamond_Invite,
    Diamond_Apprentice,
    OffLine_Coin,
    Free_Coin,
    SpeedUp,
    Lottery,
    NewFish,
}

/// <summary>
/// Task kinds. Day and Target equal the config Type of daily tasks and achievements
/// (TaskItem.TypeTask, TaskItem.TypeAchivement); UnlockLevel is the first number of a
/// "type-value" Condition in the task config.
/// </summary>
public enum TaskType
{
    Day = 1,
    Target = 2,
    UnlockLevel = 3,
}

/// <summary>
/// Analytics event names; the name itself is sent.
/// </summary>
public enum Anlytics
{
    Login,
    Login_Guest,
    Login_Phone,
    Login_QQ,
    Login_WX,
}

/// <summary>
/// The account kind a bind tip asks for.
/// </summary>
public enum LoginMethod
{
    Phone,
}

/// <summary>
/// The game's channel as the server numbers it.
/// </summary>
public enum Channel
{
}

/// <summary>
/// Build platform; its value is the platform code the server uses (ChannelUtils.GetPlatformString).
/// </summary>
public enum Platform
{
    Android = 2,
}

/// <summary>
/// WeChat SDK result code as sent by the share callback; 0 is success.
/// </summary>
public enum WechatErrorCode
{
}

/// <summary>
/// QQ share result code as sent by the share callback.
/// </summary>
public enum QQErrorCode
{
    Success = 0,
    UserCancel = 1,
    Failure = 2,
}

/// <summary>
/// Which picture a FishItem shows: in the grid, swimming, or locked in the shop.
/// </summary>
public enum FishItemType
{
    Game,
    Run,
    Shop,
}
