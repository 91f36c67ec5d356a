using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 1-9: start-up and sign-in.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void LaunchLoadsAndGuestLoginReachesMainScreen()
        {
            var main = Game.SignInGuest();
            Assert.NotNull(main);
            Assert.False(string.IsNullOrEmpty(UserInfoModel.Instance.UserId));
            Assert.Equal(UserInfoModel.Instance.UserId, PlayerDataManager.UserId);
        }
    }
}
