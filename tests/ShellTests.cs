using Xunit;

namespace Tests
{
    // Part 1 (shell): sign-in and the screens around the labs.
    public class ShellTests
    {
        [Fact]
        public void SignInWithoutPasswordShowsTheScreensMessageAndFreesTheButton()
        {
            var run = Run.Start();
            run.Input("type username 01700000000", "click signInBtn", "frames 30");

            Assert.Contains("text=\"Please enter your password\"", run.Show("errorMessage"));
            Assert.Contains("signInBtn [button]", run.Show("signInBtn"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SignUpButtonOpensTheSignUpPage()
        {
            var run = Run.Start("--add", "Script.LoginFolder.ApplicationOpen",
                "--field", "Script.LoginFolder.ApplicationOpen.signUpButtons=signUpBtn");

            var printed = run.Input("click signUpBtn");

            Assert.Matches(@"\[Application\.OpenURL\] https://\S+/signup", printed);
        }
    }
}
