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
            var main = (MainViewModel)((MasterDetailPage)((NavigationPage)Application.Current.MainPage).CurrentPage).BindingContext;
            Assert.Equal("Piet Jansen", main.UserNameAndSurname);
            Assert.Contains(main.MainMenuItems, i => i.ViewType == typeof(TimelineView));
        }
    }
}
