/*
 * Starts a fresh phone process and checks that the login activity shows its register and
 * forgot-password buttons with the validation layout gone. It then taps the login tab and checks
 * that the validation layout shows, no error appears, and the username and password fields and the
 * Login button are there.
 */
using Xunit;

namespace DorlaFen.Tests
{
    [Collection("app")]
    public class LoginScreenTests
    {
        [Fact]
        public void LoginTabShowsTheFieldsAndTheLoginButton()
        {
            using var phone = new PhoneProcess();
            var screen = phone.Screen;
            Assert.Contains("[LoginActivity]", screen);
            Assert.Contains("btnTabRegister", screen);
            Assert.Contains("btnForgotPassword", screen);
            Assert.Matches(@"layoutValidation LinearLayout \[gone\]", screen);

            screen = phone.Do("tap btnTabLogin");
            Assert.DoesNotContain("error:", screen);
            Assert.Matches(@"layoutValidation LinearLayout\r?\n", screen);
            Assert.Contains("editUsername EditText", screen);
            Assert.Contains("editPassword EditText", screen);
            Assert.Matches(@"btnLogin Button ""Login""\r?\n", screen);
        }
    }
}
