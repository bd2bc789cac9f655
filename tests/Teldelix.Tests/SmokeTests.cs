using Xunit;

namespace Teldelix.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void PilotLogsInToTheMainMenu()
        {
            using (TestWorld world = new TestWorld())
            {
                world.LogIn();
                Assert.True(Data.User.UserProfile.currentUser.isLoggedIn);
            }
        }
    }
}
