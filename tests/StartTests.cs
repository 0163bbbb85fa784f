/*
 * Checks the first screen when nothing is stored: with no saved session the app must open on
 * LoginView, and its view model must show the startup view first.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.Views;
using Xunit;

namespace Ralvavik.Belnetix.Tests
{
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture _fixture;

        public StartTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task Without_a_stored_session_the_app_opens_on_the_login_screen()
        {
            await _fixture.StartAppAsync();

            var page = Assert.IsType<LoginView>(_fixture.Top);
            var viewModel = Assert.IsType<LoginViewModel>(page.BindingContext);
            Assert.True(viewModel.IsStartupViewVisible);

            // Running the parent login command must switch views inside the same page, hiding the
            // startup view and showing the second one.
            await _fixture.Run(viewModel.GoToParentLoginViewCommand);

            Assert.True(viewModel.IsSecondViewVisible);
            Assert.False(viewModel.IsStartupViewVisible);
        }
    }
}
