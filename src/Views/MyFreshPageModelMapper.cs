/*
 * Turns a page model type into its page type name by text substitution.
 */
using System;
using FreshMvvm;

namespace ALTALIX.Views
{
    public class MyFreshPageModelMapper : IFreshPageModelMapper
    {
        public string GetPageTypeName(Type pageModelType)
        {
            // Order matters here: ALTALIX.ViewModels.LoginPageModel becomes
            // ALTALIX.Views.LoginPage, and HomeViewModel becomes HomePage.
            return pageModelType.AssemblyQualifiedName.Replace("ViewModels", "Views").Replace("PageModel", "Page").Replace("ViewModel", "Page");
        }
    }
}
