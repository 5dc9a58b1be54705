using Xunit;

namespace TopApps.Tests
{
    public class StartTests
    {
        [Fact]
        public void UnreadableSimWithoutCacheShowsTheSimAccessError()
        {
            var phone = Device.New(null);

            Assert.True(App.SIMFailed);
            Assert.True(App.ViewModel.SIMAccessError);
            Assert.False(App.LoadCompleted);
            Assert.Contains("Grid gridSIMFailure", phone.Show());
        }
    }
}
