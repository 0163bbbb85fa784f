using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Timeline;
using Xamarin.Forms;
using Xunit;

namespace Ralvavik.Belnetix.Tests
{
    [Collection("App")]
    public class SignInTests
    {
        private readonly AppFixture _fixture;

        public SignInTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task A_parent_signs_in_and_sees_the_timeline_and_the_menu()
        {
            await _fixture.SignInAsync("regenboog", "piet", "Carer123!");

            await _fixture.Until(() => _fixture.Top is TimelineView);
            Assert.Equal("Piet Jansen", _fixture.Menu.UserNameAndSurname);
            Assert.Contains(_fixture.Menu.MainMenuItems, i => i.ViewType == typeof(TimelineView));
        }
    }
}
