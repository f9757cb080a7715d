/*
 * Runs the registration view model's ValidationMedhod directly: first on a bad form, checking each
 * field's message, then on a corrected form that must pass. The constructor gets nulls, since
 * validation uses none of them.
 */
using LorbeTo.ViewModels.StartViewModels;
using Xunit;

namespace LorbeTo.Tests;

/// <summary>
/// The registration form's own checks, which stop a bad form before anything is sent.
/// </summary>
public class RegistrationRulesTests
{
    [Fact]
    public void BadFormShowsEachFieldMessageAndGoodFormPasses()
    {
        var vm = new RegistrationPageVM(null, null, null)
        {
            UserFirsName = "",
            UserLasName = "Rao",
            UserEmail = "asha@example",
            UserPhone = "12345",
            Password = "abcdef1"
        };
        vm.ValidationMedhod();

        Assert.True(vm.HasError);
        Assert.Equal("Field cannot be empty", vm.FirstnameError);
        Assert.Null(vm.LastnameError);
        Assert.Equal("Invalid email address", vm.EmailError);
        Assert.Equal("Invalid mobile number", vm.MobileError);
        // "abcdef1" has seven characters yet fails, while the six-character "abc1@x" passes, so
        // length alone does not decide.
        Assert.StartsWith("Password must be at least 6 characters", vm.PasswordError);

        vm.UserFirsName = "Asha";
        vm.UserEmail = "asha@example.com";
        vm.UserPhone = "9876543210";
        vm.Password = "abc1@x";
        vm.ValidationMedhod();

        Assert.False(vm.HasError);
    }
}
