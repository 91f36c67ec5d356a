namespace Utils
{
    /// <summary>
    /// 服务器地址及接口路径
    /// </summary>
    public static class GlobalConstants
    {
        //游戏服务器地址，以 / 结尾
        public const string mysqlServerIP = "https://game-server.example/";
        //新鱼奖励翻倍
        public const string newFishDouble = "api/fish/newDouble";
    }
}
