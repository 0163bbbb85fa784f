/*
 * Declares the current main page and a call that creates a page for a view type and navigation
 * parameter.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Services.Pages
{
    public interface IPageService
    {
        Page MainPage { get; set; }

        Task<Page> CreatePage(Type viewType, object navigationParameter);
    }
}
