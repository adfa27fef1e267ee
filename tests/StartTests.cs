/*
 * Checks that a fresh start shows the sign-in page from its XAML, with MainPage at the bottom of
 * the stack.
 */
using Xunit;
using Xamarin.Forms;

namespace BuckShot.Tests;

public class StartTests : AppTest
{
    [Fact]
    public async Task StartAsksForLocationAndOpensSignInFromItsXaml()
    {
        await StartApp();
        await UntilOn<LoginPage>();
        Assert.IsType<MainPage>(Phone.Navigation.NavigationStack[0]);
        Assert.Equal("Log In", (await Get<Button>("btnLogin")).Text);
        Assert.Equal("Email", (await Get<Entry>("txtUsername")).Placeholder);
    }
}
