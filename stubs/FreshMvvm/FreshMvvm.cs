// Stand-in for the FreshMvvm library (not served by any registry here): page-model first
// navigation for Xamarin.Forms, with only the members that the app calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    /// <summary>Maps a page model type to the assembly-qualified name of its page type.</summary>
    public interface IFreshPageModelMapper
    {
        string GetPageTypeName(Type pageModelType);
    }

    /// <summary>Base of every page model: change notification, navigation and life-cycle hooks.</summary>
    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IPageModelCoreMethods CoreMethods { get; set; }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Called once the page is bound, with the data the navigation passed.</summary>
        public virtual void Init(object initData) { }

        /// <summary>Called when a page pushed from this one is popped with data.</summary>
        public virtual void ReverseInit(object returnedData) { }

        protected virtual void ViewIsAppearing(object sender, EventArgs e) { }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e) { }

        internal void WirePage(Page page)
        {
            page.Appearing += (s, e) => ViewIsAppearing(s, e);
            page.Disappearing += (s, e) => ViewIsDisappearing(s, e);
        }
    }

    /// <summary>Creates page models with their pages.</summary>
    public static class FreshPageModelResolver
    {
        /// <summary>
        /// Starts as null here, so resolving a page before a mapper is assigned throws
        /// NullReferenceException. FreshMvvm starts it with its own mapper, which builds the page
        /// name from the page model's name.
        /// </summary>
        public static IFreshPageModelMapper PageModelMapper { get; set; }

        public static Page ResolvePageModel<T>(object initData = null) where T : FreshBasePageModel
        {
            return ResolvePageModel(typeof(T), initData);
        }

        public static Page ResolvePageModel(Type pageModelType, object initData)
        {
            // The page model is built with its public parameterless constructor and no container.
            // FreshMvvm resolves it from its FreshIOC container, which injects constructor
            // dependencies.
            var pageModel = (FreshBasePageModel)Activator.CreateInstance(pageModelType);
            string strPageTypeName = PageModelMapper.GetPageTypeName(pageModelType);
            Type pageType = Type.GetType(strPageTypeName)
                ?? throw new InvalidOperationException("No page type " + strPageTypeName);
            var page = (Page)Activator.CreateInstance(pageType);

            page.BindingContext = pageModel;
            pageModel.CoreMethods = new PageModelCoreMethods(page);
            pageModel.WirePage(page);
            pageModel.Init(initData);
            return page;
        }
    }

    /// <summary>Navigation and alerts as a page model sees them.</summary>
    public interface IPageModelCoreMethods
    {
        Task DisplayAlert(string title, string message, string cancel);

        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        Task PushPageModel<T>() where T : FreshBasePageModel;

        Task PushPageModel<T>(bool animate) where T : FreshBasePageModel;

        Task PushPageModel<T>(object initData, bool modal = false, bool animate = true) where T : FreshBasePageModel;

        Task PopPageModel(object data, bool modal = false, bool animate = true);

        Task PopPageModel(bool modal = false, bool animate = true);

        Task PopToRoot(bool animate);

        void SwitchOutRootNavigation(string navigationServiceName);
    }

    /// <summary>The core methods bound to one page.</summary>
    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        private readonly Page m_pPage;

        public PageModelCoreMethods(Page page)
        {
            m_pPage = page;
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return m_pPage.DisplayAlert(title, message, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return m_pPage.DisplayAlert(title, message, accept, cancel);
        }

        public Task PushPageModel<T>() where T : FreshBasePageModel
        {
            return PushPageModel<T>(null);
        }

        public Task PushPageModel<T>(bool animate) where T : FreshBasePageModel
        {
            return PushPageModel<T>(null, false, animate);
        }

        public Task PushPageModel<T>(object initData, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            Page page = FreshPageModelResolver.ResolvePageModel<T>(initData);
            if (modal)
            {
                return m_pPage.Navigation.PushModalAsync(new NavigationPage(page), animate);
            }
            return m_pPage.Navigation.PushAsync(page, animate);
        }

        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            await PopPageModel(modal, animate);
            Page top = TopPage();
            if (top?.BindingContext is FreshBasePageModel pageModel)
            {
                pageModel.ReverseInit(data);
            }
        }

        public Task PopPageModel(bool modal = false, bool animate = true)
        {
            return modal ? m_pPage.Navigation.PopModalAsync(animate) : m_pPage.Navigation.PopAsync(animate);
        }

        public Task PopToRoot(bool animate)
        {
            return m_pPage.Navigation.PopToRootAsync(animate);
        }

        public void SwitchOutRootNavigation(string navigationServiceName)
        {
            Application.Current.MainPage = FreshNavigationContainer.Get(navigationServiceName);
        }

        /// <summary>The page now shown on top of the application.</summary>
        private static Page TopPage()
        {
            Page root = Application.Current.MainPage;
            Page top = root?.Navigation.ModalStack.LastOrDefault() ?? root;
            return top is NavigationPage navigationPage ? navigationPage.CurrentPage : top;
        }
    }

    /// <summary>A navigation page registered under a name, so the root can be switched to it.</summary>
    public class FreshNavigationContainer : NavigationPage
    {
        private static readonly Dictionary<string, FreshNavigationContainer> ms_dicContainers = new Dictionary<string, FreshNavigationContainer>();

        public FreshNavigationContainer(Page page, string navigationServiceName) : base(page)
        {
            ms_dicContainers[navigationServiceName] = this;
        }

        internal static FreshNavigationContainer Get(string navigationServiceName)
        {
            return ms_dicContainers[navigationServiceName];
        }
    }
}
