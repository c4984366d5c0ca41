/*
 * String constants naming the login and main navigation containers.
 */
namespace ALTALIX.Views
{
    public class MyNavigationContainerNames
    {
        public const string LoginContainer = "LoginContainer";

        public const string MainContainer = "MainContainer";
    }
}
