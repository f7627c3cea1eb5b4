using System;
using System.Linq;
using ApiServer;
using Script.LoginFolder;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    // Part 1 (shell): sign-in and the screens around the labs.
    public class ShellTests : IDisposable
    {
        private const string User = "01712345678", Password = "secret-1";
        private Api _api;

        // The API stand-in in-process on a free port; the scripts' requests go to it through UNITY_WEB_BASE.
        private Api StartApi()
        {
            _api = Api.Start();
            Environment.SetEnvironmentVariable("UNITY_WEB_BASE", _api.Url);
            return _api;
        }

        public void Dispose()
        {
            SubscriptionState.LockExpired = false;
            ChapterMenuSelection.Set(null);
            if (_api == null) return;
            Environment.SetEnvironmentVariable("UNITY_WEB_BASE", null);
            _api.Dispose();
        }

        private static Run SignInScreen(params string[] more) =>
            Run.Start(new[] { "--scene", "LoginScene", "--add", "Script.LoginFolder.Server",
                "--field", "Script.LoginFolder.Server.loginUrl=https://apiservice.example/oauth/token",
                "--field", "Script.LoginFolder.Server.sceneName=MenuScene" }.Concat(more).ToArray());

        private static void SignIn(Run run, string user, string password)
        {
            run.Input($"type username {user}", $"type password {password}", "click signInBtn");
            for (int i = 0; i < 120 && Server.Instance.IsSigningIn; i++) run.Input("frames 5");
        }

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
        public void SignInWithAWrongPasswordShowsTheRefusalAndStays()
        {
            StartApi().AddAccount(User, Password, "Rafi");
            var run = SignInScreen();

            SignIn(run, User, "wrong");

            Assert.Contains("text=\"Invalid username or password.\"", run.Show("errorMessage"));
            Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
            Assert.Equal("", PlayerPrefs.GetString("SavedAuthToken", ""));
        }

        [Fact]
        public void SignInSavesTheTokenFetchesProfileAndCoursesQueuesTheGreetingAndLoadsTheScene()
        {
            StartApi().AddAccount(User, Password, "Rafi");
            var run = SignInScreen();

            SignIn(run, "+880 1712-345678", Password);

            Assert.Equal("MenuScene", SceneManager.GetActiveScene().name);
            Assert.Matches("^[0-9a-f]{32}$", PlayerPrefs.GetString("SavedAuthToken"));
            Assert.Equal(User, PlayerPrefs.GetString("LoggedInUsername"));
            Assert.Equal("", PlayerPrefs.GetString("PurchasedSubjects", "unset"));
            Assert.Contains("/user/view gave userType 1, name found", run.Output);
            Assert.Contains("GreetingToast(Clone)", run.Show()); // queued for MenuScene, played on its load
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The greeting after sign-in: the toast (the blank prefab from Resources, with its timings as the test sets them)
        // plays in the chapter scene that the sign-in opens, with the account's name, and frees IsBusy as it goes.
        [Fact]
        public void TheGreetingPlaysInTheOpenedChapterAndFreesIsBusyWhenItGoes()
        {
            StartApi().AddAccount(User, Password, "Rafi");
            var run = SignInScreen("--field", "Script.LoginFolder.Server.sceneName=SSC_PHY_CHA_1", "--field", "Greetings.GreetingToast.startDelay=0",
                "--field", "Greetings.GreetingToast.holdDuration=0.1", "--field", "Greetings.GreetingToast.exitDuration=0.1");

            SignIn(run, User, Password);

            Assert.Equal("SSC_PHY_CHA_1", SceneManager.GetActiveScene().name);
            Assert.Contains("Rafi", run.Show("GreetingToast(Clone)/titleLabel"));
            Assert.True(Greetings.LoginGreeting.IsBusy);
            run.Input("frames 90");
            Assert.DoesNotContain("GreetingToast", run.Show());
            Assert.False(Greetings.LoginGreeting.IsBusy);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RememberPasswordFillsTheNextSignInScreenAndForgetsWhenOff()
        {
            StartApi().AddAccount(User, Password);
            var run = SignInScreen();
            // The next sign-in screen, as the login scene holds it, kept until the first one has signed in.
            var first = run.Player.Added["Script.LoginFolder.Server"].gameObject;
            first.SetActive(false);
            var next = UnityEngine.Object.Instantiate(first);
            UnityEngine.Object.DontDestroyOnLoad(next);
            first.SetActive(true);
            run.Input("set rememberPasswordToggle true");

            SignIn(run, User, Password);
            Assert.Equal("MenuScene", SceneManager.GetActiveScene().name);
            next.SetActive(true);
            run.Input("frames 2");

            Assert.Contains($"[input \"{User}\"]", run.Show("username"));
            Assert.Contains($"[input \"{Password}\"]", run.Show("password"));

            run.Input("set rememberPasswordToggle false");
            SignIn(run, User, Password);
            Assert.False(PlayerPrefs.HasKey("SavedPassword"));
        }

        [Fact]
        public void ForgotOpensItsPage()
        {
            var run = SignInScreen("--field", "Script.LoginFolder.Server.forgotWebsitePage=https://learning-portal.example/forgot");

            Assert.Contains("[Application.OpenURL] https://learning-portal.example/forgot", run.Input("click forgotBtn"));
        }

        [Fact]
        public void TheDeviceCheckRefusesAnAccountBoundToAnotherDevice()
        {
            StartApi().AddAccount(User, Password).DeviceId = "another-device";
            var run = SignInScreen("--add", "Script.LoginFolder.DeviceRestriction",
                "--field", "Script.LoginFolder.DeviceRestriction.registerUrl=https://apiservice.example/device/register");

            SignIn(run, User, Password);

            Assert.Contains("text=\"This account is in use on another device\"", run.Show("errorMessage")); // the API's reason
            Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheDeviceCheckBindsTheFirstDeviceAndSignsIn()
        {
            var api = StartApi();
            api.AddAccount(User, Password);
            var run = SignInScreen("--add", "Script.LoginFolder.DeviceRestriction",
                "--field", "Script.LoginFolder.DeviceRestriction.registerUrl=https://apiservice.example/device/register");

            SignIn(run, User, Password);

            Assert.Equal("MenuScene", SceneManager.GetActiveScene().name);
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, api.Find(User).DeviceId);
        }

        [Fact]
        public void SignUpMakesAnAccountThatThenSignsIn()
        {
            var api = StartApi();
            var run = Run.Start("--add", "SignUpManager", "--field", "SignUpManager.userTypeDropdown.options=Select,Student,Teacher",
                "--add", "Button@Register", "--field", "Button@Register.onClick=SignUpManager.Register");
            run.Input("type fullNameInput Rafi Ahmed", "type phoneInput 01812345678", "type emailInput rafi@example.com",
                "set userTypeDropdown Student", "type passwordInput pw-1", "type confirmPasswordInput pw-2");

            run.Input("click Register");
            Assert.Contains("text=\"Passwords do not match\"", run.Show("messageText"));

            run.Input("type confirmPasswordInput pw-1");
            run.Input("click Register");
            for (int i = 0; i < 40 && !run.Show("messageText").Contains("successful"); i++) run.Input("frames 3");
            Assert.Contains("text=\"Registration successful!\"", run.Show("messageText"));
            Assert.Equal("Rafi Ahmed", api.Find("01812345678").NickName);

            run.Input("click Register"); // the same number again
            for (int i = 0; i < 40 && !run.Show("messageText").Contains("exist"); i++) run.Input("frames 3");
            Assert.Contains("text=\"User already exists\"", run.Show("messageText"));

            var signIn = SignInScreen();
            SignIn(signIn, "01812345678", "pw-1");
            Assert.Equal("MenuScene", SceneManager.GetActiveScene().name);
        }

        // Purchases and expiry: the API stand-in sells nothing; only the test's own call adds a purchase.
        [Fact]
        public void WithoutAPurchaseTheSubjectStaysLocked()
        {
            StartApi().AddAccount(User, Password);
            var run = SignInScreen();
            SignIn(run, User, Password);

            Assert.Equal("", PlayerPrefs.GetString("PurchasedSubjects"));
            Assert.False(PurchaseState.IsPurchased(SubjectId.Physics_HSC_1stPaper));
            var ids = Await(run, PurchaseSync.FetchPurchasedIdsAsync());
            Assert.Empty(ids);
        }

        [Fact]
        public void ATestsPurchaseUnlocksItsSubjectAloneWithItsDaysLeft()
        {
            StartApi().AddAccount(User, Password);
            _api.AddPurchase(User, (int)SubjectId.Physics_HSC_1stPaper, DateTime.UtcNow.AddDays(30).AddMinutes(-5));
            var run = SignInScreen();
            SignIn(run, User, Password);

            Assert.True(PurchaseState.IsPurchased(SubjectId.Physics_HSC_1stPaper));
            Assert.False(PurchaseState.IsPurchased(SubjectId.Chemistry_HSC_1stPaper));
            Assert.True(SubscriptionState.TryGetStatus(SubjectId.Physics_HSC_1stPaper, out var status));
            Assert.False(status.Expired);
            Assert.Equal(30, status.DaysLeft);
            Assert.Equal(new[] { (int)SubjectId.Physics_HSC_1stPaper }, Await(run, PurchaseSync.FetchPurchasedIdsAsync()));
        }

        [Fact]
        public void AnExpiredPurchaseStaysLocked()
        {
            StartApi().AddAccount(User, Password);
            _api.AddPurchase(User, (int)SubjectId.Physics_HSC_1stPaper, DateTime.UtcNow.AddDays(-1));
            var run = SignInScreen();
            SignIn(run, User, Password);
            SubscriptionState.LockExpired = true; // the subject menu's default

            Assert.True(SubscriptionState.IsLockedByExpiry(SubjectId.Physics_HSC_1stPaper));
            Assert.False(PurchaseState.IsPurchased(SubjectId.Physics_HSC_1stPaper));
        }

        // The version check: the manifest and the installer come from the API stand-in's files.
        private Api StartApiWithUpdate(string latest, string sha256)
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "shell-files-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "swift/v1/AUTH_PLACEHOLDER/versioncontrol"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "dl"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "swift/v1/AUTH_PLACEHOLDER/versioncontrol/version.json"),
                "{\"latestVersion\":\"" + latest + "\",\"installerUrl\":\"https://storage.example/dl/Setup.exe\",\"sha256\":\"" + sha256 + "\",\"releaseNotes\":\"Faster labs\"}");
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "dl/Setup.exe"), "installer");
            _api = Api.Start(0, dir);
            Environment.SetEnvironmentVariable("UNITY_WEB_BASE", _api.Url);
            return _api;
        }

        [Fact]
        public void TheVersionCheckOffersANewerVersionAndLaterClosesIt()
        {
            StartApiWithUpdate("9.9.9", "");
            var run = Run.Start("--add", "AutoUpdater");
            for (int i = 0; i < 40 && !run.Output.Contains("Latest: 9.9.9"); i++) run.Input("frames 3");
            run.Input("frames 2");

            Assert.Contains("text=\"New Update Available - Version 9.9.9\\n\\nFaster labs\"", run.Show("releaseNotesText"));
            Assert.Contains("laterButton [button]", run.Show("AutoUpdater"));
            run.Input("click laterButton");
            Assert.DoesNotContain("updatePanel", run.Show("AutoUpdater"));
        }

        [Fact]
        public void TheVersionCheckRefusesAnInstallerWhoseChecksumDiffers()
        {
            StartApiWithUpdate("9.9.9", "00");
            var run = Run.Start("--add", "AutoUpdater");
            for (int i = 0; i < 40 && !run.Output.Contains("Latest: 9.9.9"); i++) run.Input("frames 3");
            run.Input("frames 2", "click downloadButton");
            for (int i = 0; i < 60 && !run.Output.Contains("verification failed"); i++) run.Input("frames 3");

            Assert.Contains("text=\"File verification failed. The download may be corrupt. Please retry.\"", run.Show("progressText"));
            Assert.Contains("retryButton [button]", run.Show("AutoUpdater"));
        }

        [Fact]
        public void TheVersionCheckStaysQuietWhenUpToDate()
        {
            StartApiWithUpdate("1.0", "");
            var run = Run.Start("--add", "AutoUpdater");
            for (int i = 0; i < 40 && !run.Output.Contains("up to date"); i++) run.Input("frames 3");

            Assert.Contains("[AutoUpdater] App is up to date.", run.Output);
            Assert.DoesNotContain("updatePanel", run.Show("AutoUpdater"));
        }

        [Fact]
        public void DeleteAccountOpensItsPageSignedIn()
        {
            var run = Run.Start("--add", "DeleteAccount", "--field", "DeleteAccount.url=https://learning-portal.example/delete-account");
            PlayerPrefs.SetString("SavedAuthToken", "abc123");

            Assert.Contains("[Application.OpenURL] https://learning-portal.example/delete-account?token=abc123", run.Input("click yesBtn"));
        }

        // Profiles: the panel reads the signed-in account, checks the form and saves it to the API stand-in.
        private Run ProfileOpen(string photo = "")
        {
            var account = StartApi().AddAccount(User, Password, "Rafi");
            account.ThanaId = 112;
            account.Photo = photo;
            var run = Run.Start("--add", "Profiles.ProfilePanel");
            PlayerPrefs.SetString("SavedAuthToken", _api.TokenFor(User));
            var panel = run.Player.Added["Profiles.ProfilePanel"].gameObject;
            panel.SetActive(false);
            panel.SetActive(true); // opened again, now signed in
            for (int i = 0; i < 60 && !run.Show("thanaSelect").Contains("Mirpur"); i++) run.Input("frames 3");
            return run;
        }

        [Fact]
        public void TheProfileShowsTheAccountAndSavesAnEdit()
        {
            var run = ProfileOpen();
            Assert.Contains("[input \"Rafi\"]", run.Show("nameField"));
            Assert.Contains("Mirpur", run.Show("thanaSelect"));
            Assert.Contains("saveButton [button disabled]", run.Show("saveButton"));

            run.Input("type nameField/input Rafi Hasan", "type instituteField/input Dhaka College", "click saveButton");
            for (int i = 0; i < 60 && _api.Find(User).NickName != "Rafi Hasan"; i++) run.Input("frames 3");

            Assert.Equal("Rafi Hasan", _api.Find(User).NickName);
            Assert.Equal("Dhaka College", _api.Find(User).InstituteName);
            Assert.Equal(112, _api.Find(User).ThanaId);
        }

        [Fact]
        public void TheProfileRefusesABadMobileAndAWrongCurrentPassword()
        {
            var run = ProfileOpen();
            run.Input("type mobileField/input 0123", "click saveButton");
            Assert.Contains("Fix the highlighted fields", run.Show("statusLabel"));
            Assert.Equal(User, _api.Find(User).MobileNo);

            run.Input("type mobileField/input " + User, "type currentPasswordField/input not-it", "type newPasswordField/input brand-new-1", "click saveButton");
            for (int i = 0; i < 60 && !run.Show("statusLabel").Contains("incorrect"); i++) run.Input("frames 3");
            Assert.Contains("Current password is incorrect", run.Show("statusLabel"));
            Assert.Equal(Password, _api.Find(User).Password);
        }

        // A question bank file: two questions of chapter 5 (the second option right), one of chapter 6.
        private Api StartApiWithBank()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "shell-mcq-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "mcq"));
            string Row(int id, int chapter, string q) =>
                "{\"question_bank_id\":" + id + ",\"question_name\":\"" + q + "\",\"option_one\":\"1 N\",\"option_two\":\"2 N\",\"option_three\":\"3 N\",\"option_four\":\"4 N\",\"right_ans\":\"2 N\",\"class_id\":9,\"subject_id\":31,\"chapter_id\":" + chapter + "}";
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "mcq/bank-2026-12.json"),
                "[" + Row(1, 5, "F = ma, m = 1, a = 2") + "," + Row(2, 5, "W = mg, m = 0.2, g = 10") + "," + Row(3, 6, "Other chapter") + "]");
            _api = Api.Start(0, dir);
            Environment.SetEnvironmentVariable("UNITY_WEB_BASE", _api.Url);
            string cache = System.IO.Path.Combine(Application.persistentDataPath, "MCQQuiz"); // a first start: nothing saved
            if (System.IO.Directory.Exists(cache)) System.IO.Directory.Delete(cache, true);
            return _api;

        }

        private static void Answer(Run run, params int[] options)
        {
            for (int i = 0; i < 60 && !Shows(run, "Question 2"); i++) run.Input("frames 3");
            for (int q = 0; q < options.Length; q++) run.Input($"click \"Question {q + 1}/optionButtons{options[q]}\"");
            run.Input("click submitButton");
        }

        // Leaderboards: two board exams make a weekly score, which is submitted and then shown in the ranking.
        [Fact]
        public void BoardExamsSubmitTheWeeklyScoreAndTheRankingShowsIt()
        {
            StartApiWithBank().AddAccount(User, Password, "Rafi");
            var run = SignInScreen("--add", "MCQQuiz.QuizManager", "--field", "MCQQuiz.QuizManager.startOnEnable=false",
                "--field", "MCQQuiz.QuizManager.shuffleOptions=false");
            var quiz = (MCQQuiz.QuizManager)run.Player.Added["MCQQuiz.QuizManager"];
            UnityEngine.Object.DontDestroyOnLoad(quiz.gameObject); // the exam screen outlives the sign-in scene
            quiz.Bank.QuestionBankUrl = "https://bucket.example/mcq/bank-2026-12.json";
            SignIn(run, User, Password);

            quiz.ConfigureBoard(9, 31, new[] { 5 }, 2);
            quiz.StartQuiz();
            Answer(run, 1, 1);                 // 100%: one exam stands no score yet
            Assert.Empty(_api.Scores);
            run.Input("click retryButton");
            Answer(run, 1, 0);                 // 50%: the best two average 75
            for (int i = 0; i < 60 && _api.Scores.Count == 0; i++) run.Input("frames 3");

            Assert.Equal(new[] { (User, 75) }, _api.Scores);
            for (int i = 0; i < 60 && Leaderboards.Leaderboard.GetState(Leaderboards.LeaderboardRole.Student).status != Leaderboards.LeaderboardStatus.Ready; i++)
                run.Input("frames 3");
            var entry = Leaderboards.Leaderboard.GetState(Leaderboards.LeaderboardRole.Student).board.entries.Single();
            Assert.Equal(("Rafi", 75, 1, true), (entry.name, entry.points, entry.rank, entry.isMe));
        }

        // MCQ: the question bank comes from the API stand-in's files; pick, answer, score.
        [Fact]
        public void TheQuizLoadsItsBankAndScoresTheAnswers()
        {
            StartApiWithBank();
            var run = Run.Start("--add", "MCQQuiz.QuizManager", "--field", "MCQQuiz.QuizManager.classId=9",
                "--field", "MCQQuiz.QuizManager.subjectId=31", "--field", "MCQQuiz.QuizManager.chapterId=5",
                "--field", "MCQQuiz.QuizManager.numberOfQuestions=5", "--field", "MCQQuiz.QuizManager.shuffleOptions=false");
            run.Input("frames 5");
            Assert.Contains("[MCQ] No question bank link is set.", run.Output);
            Assert.Contains("Could not load questions.", run.Show("messageText"));

            var quiz = (MCQQuiz.QuizManager)run.Player.Added["MCQQuiz.QuizManager"];
            quiz.Bank.QuestionBankUrl = "https://bucket.example/mcq/bank-2026-12.json"; // as the Inspector sets it
            run.Input("click messageRetryButton");
            for (int i = 0; i < 60 && !run.Output.Contains("Question 2") && !Shows(run, "Question 2"); i++) run.Input("frames 3");

            Assert.False(Shows(run, "Question 3")); // the other chapter's question is left out
            run.Input("click \"Question 1/optionButtons1\"", "click \"Question 2/optionButtons0\"");
            run.Input("click submitButton");

            Assert.Contains("text=\"Score: 1 / 2  (50%)\"", run.Show("statusText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        private static bool Shows(Run run, string name)
        {
            try { run.Show(name); return true; } catch (Exception) { return false; }
        }

        // The books menu reads the purchases sign-in stored: bought books open, an ended plan shows expired, others stay locked.
        [Fact]
        public void TheBooksMenuShowsBoughtExpiredAndLockedBooks()
        {
            StartApi().AddAccount(User, Password);
            _api.AddPurchase(User, (int)SubjectId.Physics_HSC_1stPaper, DateTime.UtcNow.AddDays(10));
            _api.AddPurchase(User, (int)SubjectId.Chemistry_HSC_1stPaper, DateTime.UtcNow.AddDays(-2));
            var run = SignInScreen("--add", "AllSubjectMenuLoader");
            var loader = (AllSubjectMenuLoader)run.Player.Added["AllSubjectMenuLoader"];
            UnityEngine.Object.DontDestroyOnLoad(loader.gameObject); // stands in for the menu scene's own copy
            SignIn(run, User, Password);

            // The class asset the editor holds: three books.
            var classData = ScriptableObject.CreateInstance<ClassSO>();
            foreach (var id in new[] { SubjectId.Physics_HSC_1stPaper, SubjectId.Chemistry_HSC_1stPaper, SubjectId.Biology_HSC_2ndPaper })
            {
                var book = ScriptableObject.CreateInstance<BookSO>();
                book.subjectId = id;
                book.displayNameEnglish = id.ToString();
                classData.books.Add(book);
            }
            loader.Populate(classData);
            run.Input("frames 2");

            string physics = run.Show("Physics_HSC_1stPaper"), chemistry = run.Show("Chemistry_HSC_1stPaper"), biology = run.Show("Biology_HSC_2ndPaper");
            Assert.DoesNotContain("lockedOverlay", physics);
            Assert.DoesNotContain("expiredOverlay", physics);
            Assert.Contains("expiredOverlay", chemistry);
            Assert.Contains("lockedOverlay", biology);
            Assert.False(PurchaseState.IsPurchased(SubjectId.Chemistry_HSC_1stPaper)); // the screen locks ended plans
        }

        // The on-screen keyboard: its keys (as the scene holds them) type at the caret of the focused field; shift is one-shot.
        [Fact]
        public void TheOnScreenKeyboardTypesShiftsOnceAndErases()
        {
            var run = Run.Start("--add", "UnityEngine.EventSystems.EventSystem", "--add", "TMPro.TMP_InputField");
            var board = new GameObject("Keyboard");
            board.SetActive(false);
            var keyboard = board.AddComponent<OSKey.OSKeyController>();
            void Key(string name, KeyCode code, char plain, char shifted)
            {
                var key = new GameObject(name, typeof(RectTransform)).AddComponent<OSKey.DeckKey>();
                key.transform.SetParent(board.transform, false);
                key.gameObject.AddComponent<UnityEngine.UI.Image>();
                (key.keyCode, key.plainGlyph, key.shiftedGlyph) = (code, plain, shifted);
            }
            Key("Key_H", KeyCode.H, 'h', 'H');
            Key("Key_I", KeyCode.I, 'i', 'I');
            Key("Key_Shift", KeyCode.LeftShift, '\0', '\0');
            Key("Key_Backspace", KeyCode.Backspace, '\0', '\0');
            board.SetActive(true);

            run.Input("click TMP_InputField", "click Key_Shift", "click Key_H", "click Key_I", "click Key_I", "click Key_Backspace", "click Key_I");

            Assert.Contains("[input \"Hii\"]", run.Show("TMP_InputField"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CourseSelectionShowsOneListAtATimeAndKeepsItAcrossALoad()
        {
            string[] args = { "--add", "Script.MenuSceneLoad.CourseSelectionController",
                "--field", "Script.MenuSceneLoad.CourseSelectionController.sscBtns=ssc",
                "--field", "Script.MenuSceneLoad.CourseSelectionController.hscBtns=hsc",
                "--field", "Script.MenuSceneLoad.CourseSelectionController.exitBtn=exit" };
            var run = Run.Start(args);
            run.Input("click ssc");
            string shown = run.Show("CourseSelectionController");
            Assert.Contains("sscSubjectListTransform", shown);
            Assert.DoesNotContain("panel", shown);
            run.Input("click exit", "click hsc");

            run = Run.Start(args); // the menu scene loaded again
            shown = run.Show("CourseSelectionController");
            Assert.Contains("hscSubjectListTransform", shown);
            Assert.DoesNotContain("sscSubjectListTransform", shown);
            run.Input("click exit");
            Assert.Contains("panel", run.Show("CourseSelectionController"));
        }

        [Fact]
        public void TheLoadingScreenShowsEveryQuoteOnceBeforeRepeating()
        {
            var run = Run.Start("--add", "LoadingQuoteSelector", "--field", "LoadingQuoteSelector.quotes=Atoms,Bonds,Cells",
                "--field", "LoadingQuoteSelector.changeInterval=0.1");
            var seen = new System.Collections.Generic.HashSet<string>();
            for (int i = 0; i < 3; i++)
            {
                seen.Add(System.Text.RegularExpressions.Regex.Match(run.Show("quoteText"), "text=\"([^\"]*)\"").Groups[1].Value);
                run.Input("frames 7");
            }
            Assert.Equal(new[] { "Atoms", "Bonds", "Cells" }, seen.OrderBy(x => x));
        }

        // The session check in the menus: a token the server knows keeps the learner in; one it refuses signs out.
        [Fact]
        public void TheSessionCheckKeepsAValidSessionAndSignsOutARefusedOne()
        {
            StartApi().AddAccount(User, Password);
            var run = SignInScreen();
            SignIn(run, User, Password);
            var session = new GameObject("Session").AddComponent<SesionManager>();
            run.Input("frames 30");
            Assert.Equal("MenuScene", SceneManager.GetActiveScene().name);
            Assert.Equal(User, PlayerPrefs.GetString("LoggedInUsername"));
            UnityEngine.Object.Destroy(session.gameObject);
            run.Input("frames 1");

            PlayerPrefs.SetString("SavedAuthToken", "a-token-the-server-no-longer-knows");
            new GameObject("Session").AddComponent<SesionManager>();
            for (int i = 0; i < 40 && SceneManager.GetActiveScene().name != "LoginScene"; i++) run.Input("frames 3");

            Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
            Assert.False(PlayerPrefs.HasKey("SavedAuthToken"));
            Assert.Equal(1, PlayerPrefs.GetInt("SessionExpired"));
        }

        // The PDF viewer's path: a book is downloaded from the API stand-in's files into the cache and opened by PDFium.
        [Fact]
        public void ABookIsDownloadedCachedAndOpenedWithItsPages()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "shell-pdf-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "books"));
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(dir, "books/ch1.pdf"), TwoPagePdf());
            _api = Api.Start(0, dir);
            Environment.SetEnvironmentVariable("UNITY_WEB_BASE", _api.Url);
            var run = Run.Start();
            string url = "https://files.example/books/ch1.pdf#page=2", path = null, error = null;
            if (PdfFileCache.IsCached(url)) System.IO.File.Delete(PdfFileCache.LocalPathFor(url));

            ((MonoBehaviour)run.Player.Added[Player.UnityPlayer.FirstScreen]).StartCoroutine(PdfFileCache.Fetch(url, null, (p, e) => { path = p; error = e; }));
            for (int i = 0; i < 60 && path == null && error == null; i++) run.Input("frames 3");
            Assert.Null(error);
            Assert.True(PdfFileCache.IsCached(url));

            using var book = PdfDocuments.Open(path);
            for (int i = 0; i < 60 && !book.IsOpenFinished; i++) { run.Input("frames 1"); book.PollOpen(); }
            Assert.Null(book.OpenError);
            Assert.Equal(2, book.PageCount);
            Assert.Equal(new Vector2(200, 300), book.GetPageSize(1));
        }

        // The reader over a chapter panel: a book from the API stand-in's files opens on its pages, the zoom keys
        // step the zoom, Back closes the reader; a book the server doesn't have shows the failure with Retry.
        [Fact]
        public void TheReaderOpensABookZoomsAndClosesAndReportsAMissingOne()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "shell-reader-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "books"));
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(dir, "books/reader.pdf"), TwoPagePdf());
            _api = Api.Start(0, dir);
            Environment.SetEnvironmentVariable("UNITY_WEB_BASE", _api.Url);
            var run = Run.Start("--add", "PdfViewerHub", "--field", "PdfViewerHub.initialUrl=https://files.example/books/reader.pdf",
                "--field", "PdfViewerHub.manager=null", "--field", "PdfViewerHub.DisableObject=null");
            for (int i = 0; i < 60 && !run.Show().Contains("1 / 2"); i++) run.Input("frames 3");

            Assert.Contains("Page 2", run.Show("Pages"));
            Assert.Contains("1 / 2", run.Show("PageNumber"));
            Assert.Contains("70%", run.Show("ZoomReset"));
            run.Input("click ZoomIn", "frames 20");
            Assert.Contains("88%", run.Show("ZoomReset"));
            run.Input("click Back", "frames 2");
            Assert.DoesNotContain("PdfViewerHub", run.Show());

            var missing = Run.Start("--add", "PdfViewerHub", "--field", "PdfViewerHub.initialUrl=https://files.example/books/none.pdf",
                "--field", "PdfViewerHub.manager=null");
            for (int i = 0; i < 60 && !missing.Show().Contains("Retry"); i++) missing.Input("frames 3");
            Assert.Contains("Retry [button]", missing.Show("Message"));
            Assert.DoesNotContain("Pages", missing.Show("PdfViewer"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // An address the reader can't open closes the panel on the next frame, so it never hides the chapter.
        [Fact]
        public void TheReaderClosesAtOnceOnAnAddressItCannotOpen()
        {
            var run = Run.Start("--add", "PdfViewerHub", "--field", "PdfViewerHub.initialUrl=chapter-one",
                "--field", "PdfViewerHub.manager=null", "--field", "PdfViewerHub.DisableObject=null");

            run.Input("frames 2");

            Assert.DoesNotContain("PdfViewerHub", run.Show());
            Assert.Contains("is not an address that can be opened", run.Output);
        }

        private static Run HeaderTools(string handnoteUrl, bool video) =>
            Run.Start("--add", "UnityEngine.Canvas", "--add", "Canvas/ChapterDownloader",
                "--field", "Canvas/ChapterDownloader.chapterUrl=" + handnoteUrl,
                "--add", "ChapterDownloader/HudToolButton", "--field", "ChapterDownloader/HudToolButton.tool=Handnote",
                "--add", "Canvas/VideoManager", "--field", "Canvas/VideoManager.IsAvailable=" + video,
                "--add", "VideoManager/HudToolButton", "--field", "VideoManager/HudToolButton.tool=Video",
                "--add", "HudToolsController@Canvas", "--field", "HudToolsController.chapterDownloader=ChapterDownloader",
                "--field", "HudToolsController.videoManager=VideoManager", "--field", "HudToolsController.textbookViewer=null");

        // The header shows a tool only while its thing is there: Handnote for an address the reader opens, Video for a
        // chapter with a video.
        [Fact]
        public void TheHeaderShowsEachToolOnlyWhileItsThingIsThere()
        {
            var withNotes = HeaderTools("https://files.example/notes/ch1.pdf", false);
            withNotes.Input("frames 2");
            Assert.Contains("HudToolButton", withNotes.Show("ChapterDownloader"));
            Assert.DoesNotContain("HudToolButton", withNotes.Show("VideoManager"));

            var withVideo = HeaderTools("no-notes", true);
            withVideo.Input("frames 2");
            Assert.DoesNotContain("HudToolButton", withVideo.Show("ChapterDownloader"));
            Assert.Contains("HudToolButton", withVideo.Show("VideoManager"));
        }

        // The sound panel reads the audio manager: the slider's percent, and the sfx key mutes and greys the sfx row.
        [Fact]
        public void TheSoundPanelShowsTheSfxPercentAndMutesItsRow()
        {
            var run = Run.Start("--add", "Script.Audio.AudioManager", "--add", "HudSkinSoundPanel",
                "--field", "HudSkinSoundPanel.allOffText=All off", "--field", "HudSkinSoundPanel.allOnText=All on");
            var panel = (HudSkinSoundPanel)run.Player.Added["HudSkinSoundPanel"];
            run.Input("frames 2");
            bool wasAudible = Script.Audio.AudioManager.Instance.IsSfxAudible;

            run.Input("set sfxSlider 0.4", "click sfxButton", "frames 1");

            Assert.Contains("text=\"40%\"", run.Show("sfxValue"));
            Assert.NotEqual(wasAudible, Script.Audio.AudioManager.Instance.IsSfxAudible);
            Assert.Equal(wasAudible ? panel.valueOff : panel.valueOn, panel.sfxValue.color);
            Assert.Contains("text=\"All off\"", run.Show("allText"));
        }

        // The chapter menu's purchase gate: with the subject unbought a locked chapter wears its banner and sends the
        // student to the subject's purchase page; the demo chapter opens its scene through Addressables.
        [Fact]
        public void TheChapterMenuKeepsAnUnboughtSubjectsChaptersBehindThePurchasePageAndOpensTheDemo()
        {
            var subject = ScriptableObject.CreateInstance<SubjectMenuDataContainerSO>();
            subject.subjectId = SubjectId.Physics_HSC_1stPaper;
            subject.subjectName = "Physics";
            foreach (var title in new[] { "Chapter1", "Chapter2" })
                subject.chapters.Add(new MenuSceneChapterInfo { chapterTitle = title, chapterName = title, chapterId = new ChapterId(title == "Chapter1" ? 41 : 42),
                    sceneReference = new UnityEngine.AddressableAssets.AssetReference(title) });
            ChapterMenuSelection.Set(subject);
            var run = Run.Start("--add", "ChapterCardController", "--add", "UnityEngine.UI.Button@ChapterCardController",
                "--add", "MenuSceneChapterLoader", "--field", "MenuSceneChapterLoader.chapterCardPrefab=ChapterCardController",
                "--field", "MenuSceneChapterLoader.useSubjectPurchaseGate=true", "--field", "MenuSceneChapterLoader.refreshPurchaseOnLoad=false");
            run.Input("frames 2");

            Assert.DoesNotContain("purchaseLockedBanner", run.Show("Chapter1"));
            Assert.Contains("purchaseLockedBanner", run.Show("Chapter2"));
            var printed = run.Input("click Chapter2", "frames 2");
            Assert.Contains("[Application.OpenURL] https://courses.example/all-courses/24/subject-overview/" + (int)SubjectId.Physics_HSC_1stPaper, printed);

            run.Input("click Chapter1");
            for (int i = 0; i < 20 && SceneManager.GetActiveScene().name != "Chapter1"; i++) run.Input("frames 5");
            Assert.Equal("Chapter1", SceneManager.GetActiveScene().name);
            Assert.Equal(41, UserPreferences.GetChapterId());
            Assert.Equal(0, run.ScriptExceptions);
        }

        // A chapter's localisation table, as its asset holds it (English lines only), in use while the test runs.
        private static Utilities.Localization.LocalizationTable EnglishTable(params (string key, string english)[] lines) => EnglishTable(true, lines);
        private static Utilities.Localization.LocalizationTable EnglishTable(bool inUse, params (string key, string english)[] lines)
        {
            var table = ScriptableObject.CreateInstance<Utilities.Localization.LocalizationTable>();
            var entries = (System.Collections.Generic.List<Utilities.Localization.LocalizationTable.Entry>)typeof(Utilities.Localization.LocalizationTable)
                .GetField("entries", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(table);
            foreach (var (key, english) in lines)
                entries.Add(new Utilities.Localization.LocalizationTable.Entry { key = key, texts = { new Utilities.Localization.LocalizationTable.LanguageText { language = "en", text = english } } });
            if (inUse) Utilities.Localization.LocalizationTableRegistry.Acquire(table);
            return table;
        }

        // The greeting after sign-in, in English: the student's line with the name in its slot (angle brackets taken
        // out), then the banner plays out and is gone.
        [Fact]
        public void TheGreetingPutsTheNameInTheStudentsLineAndPlaysOut()
        {
            var table = EnglishTable((Greetings.GreetingToast.StudentTitleKey, "Welcome, {0}!"), (Greetings.GreetingToast.StudentSubtitleKey, "Ready to learn?"),
                (Greetings.GreetingToast.TeacherTitleKey, "Welcome, teacher {0}"));
            try
            {
                Utilities.Localization.LanguageSwitcherController.Choose("en");
                var run = Run.Start("--add", "Greetings.GreetingToast", "--field", "GreetingToast.startDelay=0", "--field", "GreetingToast.enterDuration=0.1",
                    "--field", "GreetingToast.expandDelay=0", "--field", "GreetingToast.expandDuration=0.1", "--field", "GreetingToast.holdDuration=0.1",
                    "--field", "GreetingToast.exitDuration=0.1");
                bool done = false;

                ((Greetings.GreetingToast)run.Player.Added["Greetings.GreetingToast"]).Play("<Rahim>", false, () => done = true);
                run.Input("frames 2");

                string title = run.Show("titleLabel");
                Assert.Contains(">Welcome, <", title);
                Assert.Contains(">Rahim<", title);
                Assert.Contains("Ready to learn?", run.Show("subtitleLabel"));
                run.Input("frames 40");
                Assert.DoesNotContain("GreetingToast", run.Show());
                Assert.Equal(0, run.ScriptExceptions);
            }
            finally
            {
                Utilities.Localization.LocalizationTableRegistry.Release(table);
                Utilities.Localization.LanguageSwitcherController.Choose("bn");
            }
        }

        // The censor UI (the blank prefab from Resources, made when the first band registers) with its tab, in the language
        // picked on the HUD's language panel: its words come from a localisation table; a tap while the bands cover does
        // nothing, holding the tab uncovers, and a tap covers again.
        [Fact]
        public void TheCensorTabHoldsToUncoverTapsToCoverAndSpeaksThePickedLanguage()
        {
            var table = EnglishTable((Censor.CensorToggleTab.OnKey, "Covered"), (Censor.CensorToggleTab.OffKey, "Uncovered"),
                (Censor.CensorToggleTab.HintOnKey, "Hold to uncover"), (Censor.CensorToggleTab.HintHoldKey, "Keep holding"), (Censor.CensorToggleTab.HintOffKey, "Tap to cover"));
            try
            {
                var run = Run.Start("--add", "Utilities.Localization.LanguageSwitcherController", "--field", "LanguageSwitcherController.languageKey=null",
                    "--add", "LanguageSwitcherController/HudLanguagePanel", "--add", "Censor.CensorBand", "--add", "Censor.CensorToggleTab@CensorUI");
                var band = run.Player.Added["Censor.CensorBand"].GetComponent<MeshRenderer>();

                Assert.Equal("DontDestroyOnLoad", GameObject.Find("CensorUI").scene.name); // loaded when the band registered, kept
                Assert.Contains("LanguageOption_bn", run.Show("HudLanguagePanel"));
                Assert.Contains("text=\"\"", run.Show("title")); // no Bangla line in the table
                run.Input("click LanguageOption_en");
                Assert.Equal("en", Loc.CurrentLanguage);
                Assert.Contains(">Covered<", run.Show("title"));

                run.Input("click CensorUI", "frames 2");
                Assert.True(Censor.CensorSystem.IsOn);
                run.Input("hold CensorUI 0.5"); // let go too early
                Assert.True(Censor.CensorSystem.IsOn);
                Assert.Contains(">Hold to uncover<", run.Show("hint"));
                run.Input("hold CensorUI 1.2");
                Assert.False(Censor.CensorSystem.IsOn);
                Assert.False(band.enabled);
                Assert.Contains(">Uncovered<", run.Show("title"));

                run.Input("click CensorUI");
                Assert.True(Censor.CensorSystem.IsOn);
                Assert.True(band.enabled);
                Assert.Equal(0, run.ScriptExceptions);
            }
            finally
            {
                Utilities.Localization.LocalizationTableRegistry.Release(table);
                Censor.CensorSystem.SetOn(true);
                Utilities.Localization.LanguageSwitcherController.Choose("bn");
            }
        }

        private static byte[] TwoPagePdf()
        {
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 300] >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 300] >>",
            };
            var pdf = new System.Text.StringBuilder("%PDF-1.4\n");
            var offsets = new System.Collections.Generic.List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return System.Text.Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static T Await<T>(Run run, System.Threading.Tasks.Task<T> task)
        {
            for (int i = 0; i < 200 && !task.IsCompleted; i++) run.Input("frames 2");
            return task.Result;
        }

        [Fact]
        public void SignUpButtonOpensTheSignUpPage()
        {
            var run = Run.Start("--add", "Script.LoginFolder.ApplicationOpen",
                "--field", "Script.LoginFolder.ApplicationOpen.signUpButtons=signUpBtn");

            var printed = run.Input("click signUpBtn");

            Assert.Matches(@"\[Application\.OpenURL\] https://\S+/signup", printed);
        }
            // The sample boat heads along its aim angle (0 is +z, 90 is +x) at its speed.
        [Fact]
        public void TheSampleBoatSailsAlongItsAimAngle()
        {
            var run = Run.Start("--add", "Script.Sampple.BoatControllers", "--field", "BoatControllers.aimAngle=90", "--field", "BoatControllers.boatSpeed=6");
            run.Input("frames 29");

            var boat = run.Player.Added["Script.Sampple.BoatControllers"].transform.position;
            Assert.Equal(6f * 30 / 60, boat.x, 3);
            Assert.Equal(0f, boat.z, 3);
        }

        [Fact]
        public void LookAtObjectTurnsToItsTarget()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.position=(5,0,0)",
                "--add", "Utilities.LookAtObject", "--field", "Utilities.LookAtObject.lookTransform=Camera");
            run.Input("frames 2");

            var forward = run.Player.Added["Utilities.LookAtObject"].transform.forward;
            Assert.Equal(1f, forward.x, 3);
        }

        // The physics menu's subject buttons (CourseManager) load the scene their row names.
        [Fact]
        public void TheSubjectButtonLoadsItsScene()
        {
            var run = Run.Start("--add", "CourseManager", "--field", "CourseManager.subjectButtons[0].button=physicsBtn",
                "--field", "CourseManager.subjectButtons[0].scenesName=PhysicsMenu",
                "--add", "SubjectManager", "--field", "SubjectManager.subjectController=CourseManager");

            run.Input("click physicsBtn", "frames 1");

            Assert.Equal("PhysicsMenu", SceneManager.GetActiveScene().name);
        }

        // Selecting the field opens the touch keyboard; once it is closed the field loses focus.
        [Fact]
        public void TheTouchKeyboardActivatorUnfocusesTheFieldWhenTheKeyboardCloses()
        {
            var run = Run.Start("--add", "TMPro.TMP_InputField", "--add", "Android.KeybordActivator@TMP_InputField");
            var field = (TMPro.TMP_InputField)run.Player.Added["TMPro.TMP_InputField"];

            field.ActivateInputField();
            Assert.True(field.isFocused);
            run.Input("frames 2");

            Assert.False(field.isFocused);
        }

        [Fact]
        public void TheProfileButtonTogglesItsPanelAndPopsItsCardIn()
        {
            var run = Run.Start("--add", "ProfileManage");
            var panel = GameObject.Find("profilePanel");
            new GameObject("shade").transform.SetParent(panel.transform, false);
            var card = new GameObject("card").transform;
            card.SetParent(panel.transform, false);

            run.Input("click profileBtn", "frames 3");
            Assert.False(panel.activeSelf); // the panel was open
            run.Input("click profileBtn", "frames 40");

            Assert.True(panel.activeSelf);
            Assert.Equal(Vector3.one, card.localScale);
        }

        [Fact]
        public void ThePdfScreenSizeButtonsShowOneScreen()
        {
            var run = Run.Start("--add", "PdfDynamics.ScreenSizeController", "--field", "PdfDynamics.ScreenSizeController.button=small,full",
                "--field", "PdfDynamics.ScreenSizeController.pdfViewerScreen=smallScreen,fullScreen");

            run.Input("click full");
            Assert.DoesNotContain("smallScreen", run.Show());
            Assert.Contains("fullScreen", run.Show());
            run.Input("click small");
            Assert.DoesNotContain("fullScreen", run.Show());
        }

        // The screen never sleeps while the app runs; a second copy from a reloaded scene removes itself.
        [Fact]
        public void AlwaysAwakeScreenKeepsTheScreenOnWithOneCopy()
        {
            var run = Run.Start("--add", "AlwaysAwakeScreen");
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);

            new GameObject("second").AddComponent<AlwaysAwakeScreen>();
            run.Input("frames 1");

            Assert.Single(UnityEngine.Object.FindObjectsOfType<AlwaysAwakeScreen>());
        }

        // Escape (Android's back) loads the scene that its menuScene field names.
        [Fact]
        public void EscapeReturnsToTheMenuScene()
        {
            var run = Run.Start("--add", "MenuManager", "--field", "MenuManager.menuScene=MenuScene");

            run.Input("key Escape", "frames 1");

            Assert.Equal("MenuScene", SceneManager.GetActiveScene().name);
        }

        // The chapter menu opened with no book picked goes back to the book picker; with one it stays.
        [Fact]
        public void TheChapterMenuWithoutAPickedBookReturnsToThePicker()
        {
            Run.Start("--scene", "ChapterMenuScene", "--add", "ChapterMenuBootstrap");
            Assert.Equal("AllSubjectMenuScene", SceneManager.GetActiveScene().name);

            ChapterMenuSelection.Set(ScriptableObject.CreateInstance<SubjectMenuDataContainerSO>());
            Run.Start("--scene", "ChapterMenuScene", "--add", "ChapterMenuBootstrap");
            Assert.Equal("ChapterMenuScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheCameraBackgroundTakesItsColourAndGivesItBack()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera",
                "--add", "Utilities.CameraBackgroundColorController", "--field", "Utilities.CameraBackgroundColorController.backgroundColor=#336699");
            var camera = Camera.main;
            var original = new GameObject().AddComponent<Camera>().backgroundColor;
            Assert.Equal(0.4f, camera.backgroundColor.g, 3);
            Assert.Equal(CameraClearFlags.SolidColor, camera.clearFlags);

            run.Player.Added["Utilities.CameraBackgroundColorController"].gameObject.SetActive(false);

            Assert.Equal(original, camera.backgroundColor);
        }

        // A tapped book with chapters opens the shared chapter menu with that book; one without stays.
        [Fact]
        public void APickedBookOpensTheChapterMenuWithIt()
        {
            var run = Run.Start("--add", "AllSubjectMenuLoader", "--add", "AllSubjectMenuNavigator",
                "--field", "AllSubjectMenuNavigator.loader=AllSubjectMenuLoader");
            var classData = ScriptableObject.CreateInstance<ClassSO>();
            foreach (var id in new[] { SubjectId.Physics_HSC_1stPaper, SubjectId.Biology_HSC_2ndPaper })
            {
                var book = ScriptableObject.CreateInstance<BookSO>();
                book.subjectId = id;
                if (id == SubjectId.Physics_HSC_1stPaper) book.subjectMenuDataContainerSO = ScriptableObject.CreateInstance<SubjectMenuDataContainerSO>();
                classData.books.Add(book);
            }
            ((AllSubjectMenuLoader)run.Player.Added["AllSubjectMenuLoader"]).Populate(classData);

            Assert.Contains("has no chapter container", run.Input("click Biology_HSC_2ndPaper/button", "frames 40"));
            Assert.Null(ChapterMenuSelection.Current);
            run.Input("click Physics_HSC_1stPaper/button", "frames 40");

            Assert.Equal("ChapterMenuScene", SceneManager.GetActiveScene().name);
            Assert.Same(classData.books[0].subjectMenuDataContainerSO, ChapterMenuSelection.Current);
        }

        [Fact]
        public void TheDemoBooksPanelPopsInAndCloses()
        {
            var run = Run.Start("--add", "Script.MenuSceneLoad.BookDemoControll");
            var panel = GameObject.Find("panel");
            var card = new GameObject("card").transform;
            card.SetParent(panel.transform, false);
            panel.SetActive(false);

            run.Input("click bookDemoBtn", "frames 40");
            Assert.True(panel.activeSelf);
            Assert.Equal(Vector3.one, card.localScale);
            run.Input("click exitBtn");

            Assert.False(panel.activeSelf);
        }

        // The leaderboard key shows only while this scene can show leaderboards, and follows a change.
        [Fact]
        public void TheLeaderboardKeyFollowsTheBoardsAvailability()
        {
            var run = Run.Start("--add", "LeaderboardKeyGate");
            Assert.DoesNotContain("key", run.Show("LeaderboardKeyGate"));

            Leaderboards.Leaderboard.SetAvailable(true);
            Assert.Contains("key", run.Show("LeaderboardKeyGate"));
            Leaderboards.Leaderboard.SetAvailable(false);
            Assert.DoesNotContain("key", run.Show("LeaderboardKeyGate"));
        }

        [Fact]
        public void TheProfilePanelShowsTheSavedNameOpensDeleteAndCloses()
        {
            StartApi().AddAccount(User, Password);
            var run = SignInScreen("--add", "Script.MenuSceneLoad.ProfilePanelController");
            // The menu scene's profile panel, kept until sign-in (with Remember on) has saved the name.
            var first = run.Player.Added["Script.MenuSceneLoad.ProfilePanelController"].gameObject;
            first.SetActive(false);
            var menu = UnityEngine.Object.Instantiate(first);
            UnityEngine.Object.DontDestroyOnLoad(menu);
            run.Input("set rememberPasswordToggle true");
            SignIn(run, User, Password);
            menu.SetActive(true);
            var delete = menu.transform.Find("deletePanel").gameObject;
            new GameObject("shade").transform.SetParent(delete.transform, false);
            var card = new GameObject("card").transform;
            card.SetParent(delete.transform, false);
            delete.SetActive(false);
            run.Input("frames 1");
            Assert.Contains($"text=\"{User}\"", run.Show("usernameTxt"));

            run.Input("click deleteBtn", "frames 40");
            Assert.True(delete.activeSelf);
            Assert.Equal(Vector3.one, card.localScale);
            run.Input("click panelDeActiveBtn");

            Assert.False(menu.transform.Find("profilePanel").gameObject.activeSelf);
        }

        // The sample camera switch: the chosen virtual camera goes live (priority 100), the others drop to 10.
        [Fact]
        public void TheSampleCameraSwitchPutsTheChosenCameraLive()
        {
            var run = Run.Start("--add", "Script.Sampple.CameraControllers", "--field", "Script.Sampple.CameraControllers.mCinemachineVirtualCameras=near,far",
                "--add", "Button@FarButton", "--field", "Button@FarButton.onClick=Script.Sampple.CameraControllers.SetCamera(far)");
            var cameras = (Script.Sampple.CameraControllers)run.Player.Added["Script.Sampple.CameraControllers"];
            var far = GameObject.Find("far").GetComponent<Unity.Cinemachine.CinemachineVirtualCamera>();

            run.Input("click FarButton");

            Assert.Equal(100, (int)far.Priority);
            Assert.Equal(10, (int)GameObject.Find("near").GetComponent<Unity.Cinemachine.CinemachineVirtualCamera>().Priority);
            Assert.Same(far, cameras.CurrentCam);
        }

        // The back-navigation holder survives scene loads and mirrors where "back" leads.
        [Fact]
        public void BackFromSceneKeepsWhereBackLeadsAcrossLoads()
        {
            var run = Run.Start("--add", "BackFromScene");
            MyBack.demoSceneMyBack = "DemoPhysics";
            MyBack.sceneTypeMyBack = "Demo";
            SceneManager.LoadScene("Lab");
            run.Input("frames 2");

            var back = UnityEngine.Object.FindObjectOfType<BackFromScene>();
            Assert.Equal("DemoPhysics", back.demoSceneMyBack);
            Assert.Equal("Demo", back.sceneTypeMyBack);
            MyBack.demoSceneMyBack = MyBack.sceneTypeMyBack = null;
        }

        // Components with no behaviour of their own yet (an empty Start, a data holder) start and run frames.
        [Fact]
        public void TheComponentsWithoutBehaviourRunQuietly()
        {
            var run = Run.Start("--add", "Script.MenuSceneLoad.SceneOrientationMode", "--add", "AndroidVersionUpdated");
            run.Input("frames 3");
            Assert.Equal(0, run.ScriptExceptions);
        }
            // The scene's copy of an added component, opened again after the menu has saved what it reads
        // (PlayerPrefs start empty with each run): the first copy is put away and a fresh one starts.
        private static GameObject Reopen(Run run, string type)
        {
            var first = run.Player.Added[type].gameObject;
            first.SetActive(false);
            var again = UnityEngine.Object.Instantiate(first);
            again.SetActive(true);
            run.Input("frames 1");
            return again;
        }

        // DesktopFrameCap attaches itself before the first scene and syncs to the display (60 Hz: every frame).
        [Fact]
        public void TheFrameCapAttachesItselfAndSyncsToTheDisplay()
        {
            QualitySettings.vSyncCount = 0;
            var run = Run.Start("--add", "MenuManager");
            run.Input("frames 70");

            Assert.NotNull(GameObject.Find("DesktopFrameCap").GetComponent<DesktopFrameCap>());
            Assert.Equal(1, QualitySettings.vSyncCount);
        }

        // A help button closes its HUD panel and asks its scene's guide host, which takes the catalog's rule for its
        // context and kind and opens the rule's card deck in the presenter (the blank prefab from Resources, without
        // its optional animator): the deck's one card, its keys as their text, and Done on the last card closes it.
        [Fact]
        public void AGuideButtonShowsTheDecksCardInThePresenter()
        {
            var run = Run.Start("--add", "Guides.GuideHost", "--field", "Guides.GuideHost.autoShowDelay=100",
                "--add", "GuideHost/UnityEngine.UI.Button", "--add", "Guides.GuideButton@Button", "--field", "Guides.GuidePresenter.animator=null");

            run.Input("click Button");
            string card = run.Show("GuidePresenter(Clone)");
            Assert.Contains("titleLabel text=\"guide.classpicker.title\"", card);
            Assert.Contains("bodyLabel text=\"guide.classpicker.body\"", card);
            Assert.Contains("nextLabel text=\"guide.done\"", card);
            run.Input("click nextButton");
            Assert.DoesNotContain("GuidePresenter", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        // A chapter's help button plays its rule's tour deck in the tour overlay: the first step explains, Next moves the
        // spotlight onto the control that the second step names (a GuideTarget's id), and using that control ends the
        // tour; a kind with no rule shows nothing.
        [Fact]
        public void AChapterGuideIsATourAndAKindWithNoRuleShowsNothing()
        {
            Run Chapter(string kind) => Run.Start("--add", "EventSystem", "--add", "Guides.GuideHost", "--field", "Guides.GuideHost.context=Chapter",
                "--field", "Guides.GuideHost.autoShowDelay=100", "--add", "GuideHost/UnityEngine.UI.Button",
                "--add", "Guides.GuideButton@Button", "--field", "Guides.GuideButton@Button.kind=" + kind,
                "--add", "UnityEngine.UI.Slider", "--add", "Guides.GuideTarget@Slider", "--field", "Guides.GuideTarget@Slider.targetId=Input Slider");

            var run = Chapter("Use");
            run.Input("click Button");
            Assert.Contains("bodyLabel text=\"guide.chapter.start\"", run.Show("GuideTour(Clone)"));
            run.Input("click nextButton");
            string step = run.Show("GuideTour(Clone)");
            Assert.Contains("bodyLabel text=\"guide.chapter.slider\"", step);
            Assert.Contains("  ring pos=", step); // the spotlight's ring, off on the first step
            run.Input("set Slider 0.5", "frames 60"); // the person uses the target control: the last step is done
            Assert.DoesNotContain("GuideTour(Clone)", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
            Assert.Contains("[GuideHost] Nothing to show for Chapter/Buy in 'Scene'", Chapter("Buy").Input("click Button"));
        }

        // The first-visit guide waits for a signed-in account, shows its deck once and marks it seen: a host that comes
        // later for the same account shows nothing.
        [Fact]
        public void TheFirstVisitGuideComesOnceForAnAccountAndIsMarkedSeen()
        {
            var run = Run.Start("--add", "Guides.GuideHost", "--field", "Guides.GuideHost.autoShowDelay=0.1");
            Assert.DoesNotContain("GuidePresenter", run.Input("frames 20")); // no account: no guide by itself

            run = Run.Start("--add", "Guides.GuideHost", "--field", "Guides.GuideHost.autoShowDelay=0.1", "--field", "Guides.GuidePresenter.animator=null");
            PlayerPrefs.SetString("LoggedInUsername", User);
            run.Input("frames 20");
            Assert.Contains("guide.classpicker.title", run.Show("GuidePresenter(Clone)"));
            Assert.True(Guides.GuideSeenStore.IsSeen(Guides.GuideCatalogSO.Load().Rules[0]));
            run.Input("click closeButton");
            UnityEngine.Object.Instantiate(run.Player.Added["Guides.GuideHost"].gameObject);
            run.Input("frames 20");
            Assert.DoesNotContain("GuidePresenter", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The most specific rule for a scene is tried first: an exact name, then the longer prefix, then the catch-all.
        [Fact]
        public void AGuideRuleForTheSceneOutranksAWiderOne()
        {
            int Rank(string pattern) => new Guides.GuideCatalogSO.Rule { scene = pattern }.Specificity("SSC_PHY_CHA_1");

            Assert.True(Rank("SSC_PHY_CHA_1") > Rank("SSC_PHY_*"));
            Assert.True(Rank("SSC_PHY_*") > Rank("SSC_*"));
            Assert.True(Rank("SSC_*") > Rank(""));
            Assert.Equal(-1, Rank("SSC_PHY_CHA_2"));
            Assert.Equal(-1, Rank("HSC_*"));
        }

        // The HUD palette repaints its skin with the theme whose scene match is in the scene's name, mapping each of the
        // base theme's colours onto the theme's; in a scene no theme matches, the HUD keeps its base look.
        [Fact]
        public void TheHudTakesTheThemeOfItsSubjectsScene()
        {
            Color Ink(string scene) => ((HudSkinKey)Run.Start("--scene", scene, "--add", "HudSkinPalette",
                "--field", "HudSkinPalette.baseTheme=HudSkin/HudSkinBase", "--add", "HudSkinKey@HudSkinPalette/SkinKey",
                "--field", "HudSkinKey@HudSkinPalette/SkinKey.inkColor=#E3F3F5").Player.Added["HudSkinKey@HudSkinPalette/SkinKey"]).inkColor;

            var chemistry = Resources.Load<HudSkinTheme>("HudSkin/HudSkinChemistry");
            Assert.Equal(chemistry.keyInk, Ink("SSC_CHE_CH1"));
            Assert.Equal(HudSkinTheme.Hex("#E3F3F5"), Ink("SSC_PHY_CH1"));
        }

        // A chapter's formula panel: the chapter joins the UI controller's text fields to the formula selector, and a
        // section's formula list fills the selector's dropdown; picking a formula shows its steps, one field a step.
        [Fact]
        public void TheFormulaPanelShowsThePickedFormulasSteps()
        {
            const string Lab = "Sec8OhmsLawController@s0.formulaGroups.options";
            var run = Run.Start("--add", "UIInteractions.UIInteractionController", "--add", "Utilities.UI.FormulaSelectorInfoController",
                "--add", "PhysSSCHSCChapterManager", "--field", "PhysSSCHSCChapterManager.m_SectionList=Current",
                "--field", "PhysSSCHSCChapterManager.contentSections=s0", "--add", "Sec8OhmsLawController@s0",
                "--field", Lab + "[0].selectionText=Ohm", "--field", Lab + "[0].FormulaSets=V = IR,R = V/I",
                "--field", Lab + "[1].selectionText=Power", "--field", Lab + "[1].FormulaSets=P = VI", "--add", "BottomTabController");
            run.Input("frames 2"); // the chapter opens its first section

            string Step(int n) => run.Show("FormulaField_" + n);
            Assert.Contains("V = IR", Step(0));
            Assert.Contains("R = V/I", Step(1));
            Assert.DoesNotContain("texDrawText", Step(2)); // no third step: hidden
            run.Input("set formulaSelectionDropdown Power");
            Assert.Contains("P = VI", Step(0));
            Assert.DoesNotContain("texDrawText", Step(1));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // A diffraction lab colours its light by the wavelength: 470 nm lies between blue and cyan; below the visible
        // range the colour is the range's violet end.
        [Fact]
        public void TheDiffractionLightTakesTheWavelengthsColour()
        {
            Color Light(string nm) => Run.Start("--add", "LightDiffractionController", "--field", "LightDiffractionController.wavelength=" + nm)
                .Player.Added["LightDiffractionController"].GetComponent<LightDiffractionController>().lineMaterial.GetColor("_WavelengthColor");

            Assert.Equal(new Color(0f, 0.6f, 1f), Light("470"));
            Assert.Equal(new Color(1f, 0f, 1f), Light("300"));
        }

        // A spinning part turns while the car runs, about the axis its direction id names, and stops with the car.
        [Fact]
        public void ARotatorSpinsWhileTheCarRuns()
        {
            var run = Run.Start("--add", "Utilities.ObjectRotatorAuto", "--field", "ObjectRotatorAuto.directionID=1", "--field", "ObjectRotatorAuto.rotatingSpeed=60");
            var part = run.Player.Added["Utilities.ObjectRotatorAuto"].transform;
            run.Input("frames 10");
            Assert.Equal(0f, part.eulerAngles.y, 3); // still until the car starts

            PhysicsCar.OnCarStarted();
            run.Input("frames 30"); // half a second at 60 degrees a second
            Assert.Equal(30f, part.eulerAngles.y, 1);
            PhysicsCar.OnCarStopped();
            run.Input("frames 30");
            Assert.Equal(30f, part.eulerAngles.y, 1);
        }

        // A chapter's textbook page follows its section: the first section's page at the start, the picked one's after.
        [Fact]
        public void TheTextbookPageFollowsTheChaptersSection()
        {
            var run = Run.Start("--add", "ChapterInfoManager", "--field", "ChapterInfoManager.m_SectionList=Intro,Sound",
                "--add", "PdfDynamicSetup@Book", "--field", "PdfDynamicSetup@Book.sectionPages=5,12", "--add", "ChapterAPIManager@Book",
                "--field", "ChapterAPIManager@Book.pdfDynamicSetup=Book", "--add", "BottomTabController", "--field", "BottomTabController.chapterAPIManager=Book");
            var book = (PdfDynamicSetup)run.Player.Added["PdfDynamicSetup@Book"];
            run.Input("frames 1");
            Assert.Equal(5, book.CurrentPage);

            run.Input("click m_Button#3", "frames 2"); // the second section's key (the first m_Button is the prefab's)
            Assert.Equal(12, book.CurrentPage);
        }

        // The language grid's options: the one picked is lit, the others are not, and picking closes the drop-down.
        [Fact]
        public void ALanguageOptionLightsThePickedLanguageAndClosesTheDropDown()
        {
            try
            {
                var run = Run.Start("--add", "Utilities.Localization.LanguageSwitcherController", "--field", "LanguageSwitcherController.languageKey=null",
                    "--add", "HudLanguageOption@LanguageOption", "--add", "HudKeyHighlight@LanguageOption",
                    "--add", "LanguageSwitcherController/HudPanelKey", "--field", "HudPanelKey.panel=HudLanguagePanel",
                    "--add", "HudPanelKey/HudLanguagePanel", "--field", "HudLanguagePanel.optionPrefab=LanguageOption");
                HudKeyHighlight Lit(string code) => GameObject.Find("LanguageOption_" + code).GetComponent<HudKeyHighlight>();
                HudKeyHighlight en = Lit("en"), bn = Lit("bn");

                run.Input("click LanguageOption_en");

                Assert.True(en.IsActive);
                Assert.False(bn.IsActive);
                Assert.False(en.transform.parent.gameObject.activeSelf); // the grid's drop-down
            }
            finally
            {
                Utilities.Localization.LanguageSwitcherController.Choose("bn");
            }
        }

        // The shared button feel lifts and lights a button under the pointer; a control marked NoButtonFeel keeps still.
        [Fact]
        public void AButtonLiftsUnderThePointerUnlessItOptsOut()
        {
            float Lift(params string[] more)
            {
                var run = Run.Start(new[] { "--add", "UnityEngine.EventSystems.EventSystem", "--add", "Canvas",
                    "--add", "UnityEngine.UI.Image@Canvas/Play", "--add", "UnityEngine.UI.Button@Canvas/Play" }.Concat(more).ToArray());
                run.Input("hover Play", "frames 15");
                return ((RectTransform)GameObject.Find("Play").transform).anchoredPosition.y;
            }

            Assert.Equal(2f, Lift(), 3);
            Assert.True(GameObject.Find("~HoverLight").GetComponent<UnityEngine.UI.Image>().enabled);
            Assert.Equal(0f, Lift("--add", "NoButtonFeel@Canvas"));
        }

        // A carousel's scroll is remembered when its scene unloads and glides back when the scene is entered again.
        [Fact]
        public void ACarouselReturnsToWhereItWasLeft()
        {
            UnityEngine.UI.ScrollRect Carousel()
            {
                var go = new GameObject("Row", typeof(RectTransform));
                go.SetActive(false);
                var scroll = go.AddComponent<UnityEngine.UI.ScrollRect>();
                scroll.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
                scroll.content.SetParent(go.transform, false);
                new GameObject("Card", typeof(RectTransform)).transform.SetParent(scroll.content, false);
                go.AddComponent<Utilities.UI.ScrollerValuePreferences>();
                go.SetActive(true);
                return scroll;
            }
            var run = Run.Start("--scene", "CourseMenu");
            Carousel().normalizedPosition = new Vector2(0f, 0.25f);
            SceneManager.LoadScene("Lab");
            run.Input("frames 1");
            SceneManager.LoadScene("CourseMenu");
            run.Input("frames 1");

            var again = Carousel();
            Assert.NotEqual(new Vector2(0f, 0.25f), again.normalizedPosition);
            run.Input("frames 30");
            Assert.Equal(new Vector2(0f, 0.25f), again.normalizedPosition);
        }

        // The HUD's back key (click or Escape) goes back to the menu the lab was opened from.
        [Fact]
        public void TheHudBackKeyReturnsToTheMenuTheLabCameFrom()
        {
            var run = Run.Start("--scene", "Lab", "--add", "UnityEngine.UI.Button", "--add", "HudBackKey@Button");
            Assert.Contains("No menu scene recorded", run.Input("click Button"));

            MyBack.menuScene = "PhysicsMenu";
            run.Input("key Escape", "frames 1");
            MyBack.menuScene = null;

            Assert.Equal("PhysicsMenu", SceneManager.GetActiveScene().name);
        }

        // A lab's menu button and Escape (when nothing open takes it) both load its menu scene.
        [Fact]
        public void TheLabsMenuButtonAndEscapeLoadItsMenu()
        {
            var run = Run.Start("--scene", "Lab", "--add", "Script.MenuSceneLoad.SceneManage", "--field", "Script.MenuSceneLoad.SceneManage.menuSceneName=ChapterMenuScene");
            run.Input("click menuButton", "frames 1");
            Assert.Equal("ChapterMenuScene", SceneManager.GetActiveScene().name);

            run = Run.Start("--scene", "Lab", "--add", "Script.MenuSceneLoad.SceneManage", "--field", "Script.MenuSceneLoad.SceneManage.menuSceneName=ChapterMenuScene");
            run.Input("key Escape", "frames 1");
            Assert.Equal("ChapterMenuScene", SceneManager.GetActiveScene().name);
        }

        // The toggle button shows its objects, then hides them, turn about.
        [Fact]
        public void TheToggleButtonShowsThenHidesItsObjects()
        {
            var run = Run.Start("--add", "Utilities.ObjectActiveDeactiveUIButton", "--field", "Utilities.ObjectActiveDeactiveUIButton.objectToToggle=info,chart");
            GameObject info = GameObject.Find("info"), chart = GameObject.Find("chart");
            info.SetActive(false);
            chart.SetActive(false);

            run.Input("click button");
            Assert.True(info.activeSelf && chart.activeSelf);
            run.Input("click button");
            Assert.False(info.activeSelf || chart.activeSelf);
        }

        // The question-bank button opens the chapter's quick MCQ page signed in; without a token it only warns.
        [Fact]
        public void TheQuestionBookOpensTheChaptersQuickMcqSignedIn()
        {
            var run = Run.Start("--add", "UI.QuestionBook");
            Assert.Contains("URL is empty or null.", run.Input("click questionButton"));

            UserPreferences.SaveAuthToken("tok");
            UserPreferences.SaveBookId(12);
            UserPreferences.SaveChapterId(3);
            Reopen(run, "UI.QuestionBook");

            Assert.Contains("[Application.OpenURL] https://learning.example/my-courses/12/exams/quick-mcq?chapterId=3&token=tok", run.Input("click questionButton"));
        }

        // Tab moves to the next field (round to the first), Enter presses sign-in.
        [Fact]
        public void TabMovesThroughTheFieldsAndEnterSignsIn()
        {
            var run = Run.Start("--add", "Utilities.TabSystemForPC", "--field", "Utilities.TabSystemForPC.inputFieldList=user,pass");
            TMPro.TMP_InputField user = GameObject.Find("user").GetComponent<TMPro.TMP_InputField>(), pass = GameObject.Find("pass").GetComponent<TMPro.TMP_InputField>();
            int signIns = 0;
            GameObject.Find("loginButton").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => signIns++);

            run.Input("key Tab", "frames 1");
            Assert.True(pass.isFocused);
            user.ActivateInputField(); // the person clicks the first field again
            run.Input("key Tab", "frames 1", "key Return", "frames 1");

            Assert.True(pass.isFocused);
            Assert.Equal(1, signIns);
        }

        // The cropper's surface pans the photo under the mask by the drag, in surface space.
        [Fact]
        public void DraggingTheCropSurfacePansThePhoto()
        {
            var run = Run.Start("--add", "Profiles.CropSurface");
            var surface = run.Player.Added["Profiles.CropSurface"];
            var cropper = surface.GetComponentInChildren<Profiles.PhotoCropper>(true);
            ((RectTransform)cropper.transform.Find("viewport")).sizeDelta = new Vector2(200, 200);
            cropper.Open(new Texture2D(400, 200), _ => { });
            var photo = cropper.transform.Find("photo").GetComponent<RectTransform>();

            run.Input("drag surface 30 0");
            Assert.Equal(new Vector2(30, 0), photo.anchoredPosition);
            run.Input("drag surface 500 0"); // no further than the photo's edge

            Assert.Equal(new Vector2(100, 0), photo.anchoredPosition);
        }

        // The dropdown's labels go through the multi-language pass once, before they are shown.
        [Fact]
        public void TheDropdownsOptionsAreConvertedOnce()
        {
            var run = Run.Start();
            var go = new GameObject("Language", typeof(RectTransform));
            go.SetActive(false);
            var dropdown = go.AddComponent<TMPro.TMP_Dropdown>();
            dropdown.options.Add(new TMPro.TMP_Dropdown.OptionData("<math>x²</math> 12"));
            go.AddComponent<Utilities.TextRenderSystem.MultiLangDropdownOptionsAdapter>();
            go.SetActive(true);

            Assert.Equal(Utilities.TextRenderSystem.MultiLangText.Process("<math>x²</math> 12"), dropdown.options[0].text);
            Assert.NotEqual("<math>x²</math> 12", dropdown.options[0].text);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // A locked section's button shows the locked colour, stays tappable, and a tap asks for a purchase.
        [Fact]
        public void ALockedSectionButtonAsksForAPurchase()
        {
            var run = Run.Start("--add", "BottomPanelButton", "--add", "LockedButtonHandler@BottomPanelButton");
            var button = (BottomPanelButton)run.Player.Added["BottomPanelButton"];
            ((LockedButtonHandler)run.Player.Added["LockedButtonHandler@BottomPanelButton"]).Init(button, Color.gray); // as the tab strip would

            Assert.Equal(Color.gray, GameObject.Find("m_Image").GetComponent<UnityEngine.UI.Image>().color);
            Assert.Contains("Purchase this course", run.Input("click m_Button"));
        }

        // The window buttons call the Windows window API: on another system the click fails there.
        [Fact]
        public void TheWindowButtonsNeedWindows()
        {
            var run = Run.Start("--add", "Utilities.WindowMinimizeMaximizeController");
            run.Input("click minimizeButton");
            Assert.Equal(OperatingSystem.IsWindows() ? 0 : 1, run.ScriptExceptions);
        }
            // Dragging with the mouse orbits the camera round its target at its distance.
        [Fact]
        public void DraggingTheMouseOrbitsTheCamera()
        {
            var run = Run.Start("--add", "Utilities.CameraOrbitUtilities", "--field", "Utilities.CameraOrbitUtilities.target=null");
            var camera = run.Player.Added["Utilities.CameraOrbitUtilities"].transform;
            Assert.Equal(new Vector3(0, 0, 15), camera.position);

            UnityStandIn.InputState.PointerPosition = new Vector3(100, 100);
            UnityStandIn.Engine.PressKey(KeyCode.Mouse0);
            UnityStandIn.InputState.Hold(KeyCode.Mouse0);
            run.Input("frames 1");
            UnityStandIn.InputState.PointerPosition = new Vector3(200, 100); // 100 px right: 20 degrees round
            run.Input("frames 60");
            UnityStandIn.InputState.Release(KeyCode.Mouse0);

            Assert.Equal(15f, camera.position.magnitude, 3);
            Assert.Equal(15f * Mathf.Sin(20f * Mathf.Deg2Rad), camera.position.x, 1);
        }

        // The half circle is drawn point by point at its radius, and the object grows or shrinks to its mark.
        [Fact]
        public void TheHalfCircleIsDrawnAndScalesToItsMark()
        {
            var run = Run.Start("--add", "LineRenderer", "--add", "Utilities.HalfCircleRenderer@LineRenderer",
                "--field", "HalfCircleRenderer.segments=4", "--field", "HalfCircleRenderer.radius=2");
            var line = GameObject.Find("LineRenderer").GetComponent<LineRenderer>();
            run.Input("frames 60");

            Assert.Equal(5, line.positionCount);
            Assert.Equal(new Vector3(2, 0, 0), line.GetPosition(0));
            Assert.Equal(2f, line.GetPosition(2).y, 4);
            Assert.Equal(new Vector3(0.75f, 0.75f, 0.75f), line.transform.localScale);
        }

        [Fact]
        public void ADraggableUiObjectFollowsThePointer()
        {
            var run = Run.Start("--add", "Canvas", "--add", "Canvas/UIInteractions.DragUIObjects");
            var item = run.Player.Added["Canvas/UIInteractions.DragUIObjects"].transform;

            run.Input("drag DragUIObjects 40 25");

            Assert.Equal(new Vector3(40, 25, 0), item.localPosition);
        }

        // A project is downloaded to the device (replacing the last one) and opened from its bundle;
        // the stand-in reads no bundles, so it reports that, and a missing project reports the failure.
        [Fact]
        public void AProjectIsDownloadedThenOpenedFromItsBundle()
        {
            var dir = System.IO.Directory.CreateTempSubdirectory().FullName;
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(dir, "cell.bundle"), new byte[] { 1, 2, 3 });
            _api = Api.Start(files: dir);
            Environment.SetEnvironmentVariable("UNITY_WEB_BASE", _api.Url);
            var run = Run.Start("--add", "Script.Bilology.ProjectDownloader", "--field", "Script.Bilology.ProjectDownloader.projectUrl1=https://files.example/cell.bundle",
                "--field", "Script.Bilology.ProjectDownloader.projectUrl2=https://files.example/none.bundle",
                "--add", "Button@Project1Button", "--field", "Button@Project1Button.onClick=Script.Bilology.ProjectDownloader.DownloadProject1",
                "--add", "Button@Project2Button", "--field", "Button@Project2Button.onClick=Script.Bilology.ProjectDownloader.DownloadProject2");

            run.Input("click Project1Button");
            for (int i = 0; i < 100 && !run.Output.Contains("AssetBundle"); i++) run.Input("frames 2");
            Assert.Equal(new byte[] { 1, 2, 3 }, System.IO.File.ReadAllBytes(System.IO.Path.Combine(Application.persistentDataPath, "DownloadedProject.bundle")));
            Assert.Contains("Failed to load AssetBundle from file.", run.Output);

            run.Input("click Project2Button");
            for (int i = 0; i < 100 && !run.Output.Contains("Download failed"); i++) run.Input("frames 2");
            Assert.Contains("Previous project deleted.", run.Output);
            Assert.Contains("Download failed: ", run.Output);
        }

        // The pill takes its caption's width plus its paddings and icon, and places the icon and caption in it.
        [Fact]
        public void ThePillFitsItsCaption()
        {
            var run = Run.Start("--add", "HudPillFit", "--field", "HudPillFit.padLeft=10", "--field", "HudPillFit.iconWidth=20",
                "--field", "HudPillFit.gap=5", "--field", "HudPillFit.padRight=10", "--field", "HudPillFit.marginX=4");
            var caption = GameObject.Find("caption").GetComponent<TMPro.TMP_Text>();
            caption.text = "Back to chapters";
            run.Input("frames 1");

            float w = Mathf.Ceil(caption.preferredWidth) + 2f, pill = 10 + 20 + 5 + w + 10;
            Assert.Equal(pill, ((RectTransform)run.Player.Added["HudPillFit"].transform).rect.width, 3);
            Assert.Equal(pill + 8, GameObject.Find("background").GetComponent<RectTransform>().rect.width, 3);
            Assert.Equal(-pill / 2 + 20, GameObject.Find("icon").GetComponent<RectTransform>().anchoredPosition.x, 3);
            Assert.Equal(-pill / 2 + 35 + w / 2, caption.rectTransform.anchoredPosition.x, 3);
        }

        // A failed sign-in opens the error board with the server's message; OK closes it, Get Help calls support.
        [Fact]
        public void TheErrorBoardShowsTheSignInFailureAndCallsSupport()
        {
            StartApi().AddAccount(User, Password);
            var run = SignInScreen("--add", "Script.ErrorBoardHandle", "--field", "Script.ErrorBoardHandle.server=Server");
            var board = GameObject.Find("ErrorBoardHandle").transform.Find("errorBoard").gameObject;
            Assert.False(board.activeSelf);

            SignIn(run, User, "wrong");
            run.Input("frames 40");
            Assert.True(board.activeSelf);
            Assert.Contains("text=\"Invalid username or password.\"", run.Show("messageLabel"));

            Assert.Contains("[Application.OpenURL] tel:+15550100000", run.Input("click getHelpBtn", "frames 40"));
            Assert.False(board.activeSelf);
        }

        // A streamed video's address is switched to the progressive 720p format.
        [Fact]
        public void AStreamedVideoIsSwitchedToTheProgressiveFormat()
        {
            var run = Run.Start("--add", "UnityEngine.Video.VideoPlayer", "--add", "Unity.VideoHelper.ForceProgressiveItag@VideoPlayer");
            var video = GameObject.Find("VideoPlayer").GetComponent<UnityEngine.Video.VideoPlayer>();
            video.source = UnityEngine.Video.VideoSource.Url;
            video.url = "https://r1.googlevideo.com/videoplayback?id=7&itag=18&mime=video";
            run.Input("frames 2");

            Assert.Equal("https://r1.googlevideo.com/videoplayback?id=7&itag=22&mime=video", video.url);
        }

        // The settings card is taller while its optional row shows.
        [Fact]
        public void TheSettingsCardGrowsWithItsOptionalRow()
        {
            var run = Run.Start("--add", "HudSettingsFit", "--field", "HudSettingsFit.baseHeight=300", "--field", "HudSettingsFit.extraHeight=80", "--field", "HudSettingsFit.unit=2");
            var fit = (HudSettingsFit)run.Player.Added["HudSettingsFit"];
            Assert.Equal(380, fit.card.sizeDelta.y);
            Assert.Equal(760, ((RectTransform)fit.transform).sizeDelta.y);

            fit.optionalRow.SetActive(false);
            fit.gameObject.SetActive(false);
            fit.gameObject.SetActive(true);
            Assert.Equal(300, fit.card.sizeDelta.y);
        }

        // The loading screen fills its bar to 100 % and then loads its scene.
        [Fact]
        public void TheLoadingScreenFillsItsBarThenLoadsTheScene()
        {
            var run = Run.Start("--add", "LoadingManager", "--field", "LoadingManager.sceneName=MenuScene");
            run.Input("frames 90");
            Assert.Contains("text=\"100%\"", run.Show("loadingText"));
            Assert.Contains("[slider 1 of 0..1]", run.Show("loadingBar"));

            run.Input("frames 70");
            Assert.Equal("MenuScene", SceneManager.GetActiveScene().name);
        }

        // The background video plays its clip in a loop while shown and stops when hidden.
        [Fact]
        public void TheBackgroundVideoLoopsWhileShown()
        {
            var run = Run.Start("--add", "Utilities.LoopingVideoPlayer");
            var video = run.Player.Added["Utilities.LoopingVideoPlayer"].transform.Find("player").GetComponent<UnityEngine.Video.VideoPlayer>();
            run.Input("frames 3");
            Assert.True(video.isPlaying && video.isLooping);
            Assert.NotNull(video.clip);

            run.Player.Added["Utilities.LoopingVideoPlayer"].gameObject.SetActive(false);
            Assert.False(video.isPlaying);
        }
        // The lab's menu bar, its UI document showing the MenuBar view: the sound starts muted and its keys unmute it;
        // the contact and MCQ pages open signed in; the video key shows the chapter's video; the menu key goes back.
        [Fact]
        public void TheMenuBarSetsTheSoundOpensItsPagesAndGoesBack()
        {
            var run = Run.Start("--scene", "Lab", "--add", "Script.Audio.AudioManager", "--add", "VideoManager", "--field", "VideoManager.IsAvailable=true",
                "--add", "UIDocument", "--field", "UIDocument.sourceAsset=MenuBar",
                "--add", "MenuBarController@UIDocument", "--field", "MenuBarController._uiDocument=UIDocument", "--field", "MenuBarController.videoManager=VideoManager",
                "--field", "MenuBarController.physicMenuScene=PhysicsMenu", "--field", "MenuBarController.mvbSprite=muted,soundOn");
            var audio = Script.Audio.AudioManager.Instance;
            var video = UnityEngine.Object.FindObjectOfType<VideoManager>();
            PlayerPrefs.SetString("SavedAuthToken", "tok");
            UserPreferences.SaveAuthToken("tok");
            UserPreferences.SaveBookId(12);
            UserPreferences.SaveChapterId(3);
            var bar = Reopen(run, "MenuBarController@UIDocument"); // the lab opened after the chapter was picked
            run.Input("frames 2");
            Assert.True(audio.IsSfxMuted && audio.IsBgmMuted);

            run.Input("click masterSoundBtn");
            Assert.False(audio.IsSfxMuted);
            Assert.True(audio.IsBgmMuted);
            run.Input("click bgsoundBtn");
            Assert.True(audio.IsBgmAudible);
            Assert.Contains("[Application.OpenURL] https://learning-portal.example/contact?token=tok", run.Input("click cneBtn"));
            Assert.Contains("[Application.OpenURL] https://learning-portal.example/my-courses/12/exams/quick-mcq?chapterId=3&token=tok", run.Input("click mcqBtn"));
            run.Input("click bookVideoBtn");
            Assert.False(video.gameObject.activeSelf);
            run.Input("click MenuBtn", "frames 1");

            Assert.Equal("PhysicsMenu", SceneManager.GetActiveScene().name);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The book key on the same menu bar slides the small PDF screens in and tints itself, then slides them out again,
        // closing the big screen.
        [Fact]
        public void TheBookKeySlidesTheSmallPdfScreensInAndOut()
        {
            var run = Run.Start("--scene", "Lab", "--add", "RectTransform@smallScreen", "--add", "UIDocument", "--field", "UIDocument.sourceAsset=MenuBar",
                "--add", "BookButtonController@UIDocument", "--field", "BookButtonController._uiDocument=UIDocument",
                "--field", "BookButtonController._smallPdfViewerScreen=smallScreen", "--field", "BookButtonController.activeColor=#00FF00",
                "--field", "BookButtonController.deActiveColor=#808080");
            var small = run.Player.Added["RectTransform@smallScreen"].gameObject;
            var big = GameObject.Find("bigPdfViewerScreen");
            var key = UnityEngine.UIElements.UQueryExtensions.Q<UnityEngine.UIElements.Button>(
                UnityEngine.Object.FindObjectOfType<UnityEngine.UIElements.UIDocument>().rootVisualElement, "bookBtn");
            run.Input("frames 40");
            Assert.False(small.activeSelf);

            run.Input("click bookBtn", "frames 40");
            Assert.True(small.activeSelf);
            Assert.Equal(0f, ((RectTransform)small.transform).anchoredPosition.x);
            Assert.Equal(Color.green, key.style.unityBackgroundImageTintColor.value);

            run.Input("click bookBtn", "frames 40");
            Assert.False(small.activeSelf);
            Assert.False(big.activeSelf);
            Assert.Equal(0.5f, key.style.unityBackgroundImageTintColor.value.g, 2);
        }

        // A section's tab shows that section's sub-section buttons, which pop in; the section title hides them again.
        [Fact]
        public void ASectionTabShowsItsSubSectionsWhichPopInAndHide()
        {
            var run = Run.Start("--add", "BottomTabController", "--field", "BottomTabController.useAuthoredButtons=true", "--field", "BottomTabController.m_ButtonList=sec0,sec1",
                "--add", "UnityEngine.UI.Button@sec0", "--add", "UnityEngine.UI.Button@sec1",
                "--add", "Utilities.UIManagerSubSectionHandler", "--field", "UIManagerSubSectionHandler.UseUIManagerSubSections=true",
                "--field", "UIManagerSubSectionHandler.sectionButtonListSource=BottomTabController",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[0].sectionName=Motion", "--field", "UIManagerSubSectionHandler.subSectionInfos[0].subSectionNames=Speed,Velocity",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[1].sectionName=Force", "--field", "UIManagerSubSectionHandler.subSectionInfos[1].subSectionNames=Newton",
                "--add", "subSectionButton/TMPro.TextMeshProUGUI", "--add", "Utilities.SubSectionAnimator@UIManagerSubSectionHandler");
            var handler = (Utilities.UIManagerSubSectionHandler)run.Player.Added["Utilities.UIManagerSubSectionHandler"];
            run.Input("frames 2");
            Assert.Contains("text=\"Velocity\"", run.Show("UIManagerSubSectionHandler"));

            run.Input("click sec1", "frames 30");
            Assert.Equal(new[] { "Newton" }, handler.ButtonPool.Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<TMPro.TMP_Text>().text));
            var shown = handler.ButtonPool.Single(b => b.gameObject.activeSelf);
            Assert.Equal(Vector3.one, shown.localScale);
            Assert.Equal(1f, shown.GetComponent<CanvasGroup>().alpha);

            handler.ToggleSubSectionVisibility(); // the section title's button
            run.Input("frames 30");
            Assert.False(shown.gameObject.activeSelf);
        }
            // The demo menu's subject buttons load their demo scene behind the loading bar, and mark "back" as the demo menu.
        [Fact]
        public void ADemoSubjectLoadsItsSceneBehindTheLoadingBar()
        {
            var run = Run.Start("--scene", "DemoMenu", "--add", "Script.AllSubject.DemoSubjectController",
                "--field", "Script.AllSubject.DemoSubjectController.physic1StScene=PhysicsDemo");
            Assert.Equal(("Demo", "DemoMenu"), (MyBack.sceneTypeMyBack, MyBack.demoSceneMyBack));
            Assert.DoesNotContain("loadingUI", run.Show("DemoSubjectController"));

            run.Input("click physic1StSubjectBtnClick", "frames 1");
            Assert.Contains("loadingUI", run.Show("DemoSubjectController"));
            Assert.Contains("text=\"100%\"", run.Show("loadingText"));
            run.Input("frames 30");

            Assert.Equal("PhysicsDemo", SceneManager.GetActiveScene().name);
            MyBack.sceneTypeMyBack = MyBack.demoSceneMyBack = null;
        }

        // The colour-shift animation tints each letter between its two colours, each letter a step behind the last.
        [Fact]
        public void TheTextAnimatorShiftsEachLettersColour()
        {
            var run = Run.Start("--add", "TMPro.TextMeshProUGUI", "--field", "TextMeshProUGUI.m_text=Atom",
                "--add", "Utilities.TMPTextAnimator@TextMeshProUGUI", "--field", "TMPTextAnimator.animationType=ColorShift",
                "--field", "TMPTextAnimator.perCharacterDelay=0.25", "--field", "TMPTextAnimator.tmpText=null");
            var text = GameObject.Find("TextMeshProUGUI").GetComponent<TMPro.TMP_Text>();
            run.Input("frames 20");

            var info = text.textInfo;
            Color32 first = info.meshInfo[0].colors32[info.characterInfo[0].vertexIndex], second = info.meshInfo[0].colors32[info.characterInfo[1].vertexIndex];
            Assert.Equal(255, first.r); // white to red keeps red full
            Assert.InRange(first.g, (byte)1, (byte)254);
            Assert.NotEqual(first.g, second.g);
        }

        // The 3D drag-and-drop picks what the pointer's ray hits; the stand-in's raycasts hit nothing, so a
        // press and drag move nothing (and nothing fails).
        [Fact]
        public void The3DDragAndDropMovesNothingTheRayMisses()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,0,-10)",
                "--add", "LanleVo.DragDrop3D", "--add", "LanleVo.DraggableObject");
            var item = run.Player.Added["LanleVo.DraggableObject"].transform;
            var before = item.position;

            UnityStandIn.Engine.PressKey(KeyCode.Mouse0);
            UnityStandIn.InputState.Hold(KeyCode.Mouse0);
            run.Input("frames 1");
            UnityStandIn.InputState.PointerPosition += new Vector3(50, 0);
            run.Input("frames 2");
            UnityStandIn.InputState.Release(KeyCode.Mouse0);
            run.Input("frames 1");

            Assert.Equal(before, item.position);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The exit button opens the notice pop-up with its Yes and No keys only (the pop-up shows its own stored
        // wording on opening); No closes it and the app stays.
        [Fact]
        public void TheExitButtonAsksBeforeQuitting()
        {
            var run = Run.Start("--add", "Utilities.BackButtonPopupHandler");
            var popup = GameObject.Find("noticePopUP");
            popup.SetActive(false);

            run.Input("click exitButton", "frames 40");
            Assert.True(popup.activeSelf);
            string shown = run.Show("noticePopUP");
            Assert.Contains("leftButton [button]", shown);
            Assert.Contains("rightButton [button]", shown);
            Assert.DoesNotContain("middleButton", shown);
            run.Input("click rightButton");

            Assert.False(popup.activeSelf);
        }

        // In landscape only the icon exit button shows; held upright, only the text one does.
        [Fact]
        public void TheExitButtonsFollowTheLayout()
        {
            try
            {
                var run = Run.Start("--add", "Utilities.ResponsiveLayoutSwitcher", "--add", "Utilities.BackButtonPopupHandler");
                var handler = run.Player.Added["Utilities.BackButtonPopupHandler"].transform;
                run.Input("frames 3");
                Assert.True(handler.Find("exitButton").gameObject.activeSelf);
                Assert.False(handler.Find("exitButtonText").gameObject.activeSelf);

                Screen.SetResolution(1080, 1920, true);
                run.Input("frames 3");
                Assert.False(handler.Find("exitButton").gameObject.activeSelf);
                Assert.True(handler.Find("exitButtonText").gameObject.activeSelf);
            }
            finally { Screen.SetResolution(1920, 1080, true); }
        }

        // In portrait a selected field lifts its panel clear of the keyboard; leaving the last field sets it back.
        [Fact]
        public void ASelectedFieldLiftsItsPanelInPortrait()
        {
            try
            {
                var run = Run.Start("--add", "Utilities.ResponsiveLayoutSwitcher", "--add", "Utilities.InputFieldResponsivePopup",
                    "--field", "Utilities.InputFieldResponsivePopup.inputFields=user", "--field", "Utilities.InputFieldResponsivePopup.defaultMoveUpValue=120");
                Screen.SetResolution(1080, 1920, true); // a phone held upright
                var panel = run.Player.Added["Utilities.InputFieldResponsivePopup"].transform;
                var user = GameObject.Find("user").GetComponent<TMPro.TMP_InputField>();
                run.Input("frames 3");

                user.ActivateInputField();
                run.Input("frames 30");
                Assert.Equal(120f, panel.localPosition.y, 3);
                user.DeactivateInputField();
                run.Input("frames 30");
                Assert.Equal(0f, panel.localPosition.y, 3);
            }
            finally { Screen.SetResolution(1920, 1080, true); }
        }

        // The physics app's own sign-in: a wrong password shows the server's error; a right one saves the token
        // (and, with Remember on, the form) and opens its scene.
        [Fact]
        public void ThePhysicsSignInSavesTheTokenAndOpensItsScene()
        {
            StartApi().AddAccount(User, Password);
            var run = Run.Start("--scene", "PhysicsLogin", "--add", "Script.LoginFolder.PhysicServer",
                "--field", "Script.LoginFolder.PhysicServer.loginUrl=https://apiservice.example/oauth/token", "--field", "Script.LoginFolder.PhysicServer.sceneName=PhysicsMenu",
                "--add", "Button@LoginButton", "--field", "Button@LoginButton.onClick=Script.LoginFolder.PhysicServer.OnLoginButtonClicked");
            run.Input("type username 0171", "frames 1");
            run.Input("click LoginButton");
            Assert.Contains("text=\"Please enter a valid phone number or Gmail address\"", run.Show("errorMessage"));

            run.Input($"type username {User}", "type password wrong", "click LoginButton");
            for (int i = 0; i < 100 && !run.Show("errorMessage").Contains("Error"); i++) run.Input("frames 2");
            Assert.Contains("text=\"Error: HTTP/1.1 400 Bad Request\"", run.Show("errorMessage"));

            run.Input($"type password {Password}", "set rememberPasswordToggle true", "click LoginButton");
            for (int i = 0; i < 100 && SceneManager.GetActiveScene().name != "PhysicsMenu"; i++) run.Input("frames 2");
            Assert.Equal("PhysicsMenu", SceneManager.GetActiveScene().name);
            Assert.Equal(User, _api.Find(PlayerPrefs.GetString("SavedUsername")).Username);
            Assert.Matches("^[0-9a-f]{32}$", PlayerPrefs.GetString("SavedAuthToken"));
        }
            // Mouse input as a person gives it: button down, the pointer moved over some frames, button up.
        private static void MouseDrag(Run run, KeyCode button, Vector3 by, int frames = 5)
        {
            UnityStandIn.Engine.PressKey(button);
            UnityStandIn.InputState.Hold(button);
            run.Input("frames 1");
            for (int i = 0; i < frames; i++)
            {
                UnityStandIn.InputState.PointerPosition += by / frames;
                run.Input("frames 1");
            }
            UnityStandIn.InputState.Release(button);
            run.Input("frames 1");
        }

        // The left button turns the object (clamped to its limits); the right button moves it over the floor.
        [Fact]
        public void TheMouseTurnsAndMovesTheModel()
        {
            var run = Run.Start("--add", "Utilities.TransformController", "--field", "Utilities.TransformController.interactionCollider=null",
                "--field", "Utilities.TransformController.pivot=null");
            var model = run.Player.Added["Utilities.TransformController"].transform;

            MouseDrag(run, KeyCode.Mouse0, new Vector3(50, 0));
            Assert.Equal(15f, model.localEulerAngles.y, 2); // 50 px = 5 units of "Mouse X", 3 degrees each
            MouseDrag(run, KeyCode.Mouse0, new Vector3(500, 0));
            Assert.Equal(45f, model.localEulerAngles.y, 2);
            MouseDrag(run, KeyCode.Mouse1, new Vector3(0, 100));

            Assert.Equal(0f, Vector3.Distance(model.forward * 0.1f, model.position), 3); // along its own (turned) forward
        }

        // Holding the left button and moving the mouse spins the object round its upright axis.
        [Fact]
        public void HoldingTheMouseSpinsTheObject()
        {
            var run = Run.Start("--add", "Utilities.ObjectsRotatorOnTouchClick", "--field", "Utilities.ObjectsRotatorOnTouchClick.rotationFollowSpeed=60");
            var item = run.Player.Added["Utilities.ObjectsRotatorOnTouchClick"].transform;

            MouseDrag(run, KeyCode.Mouse0, new Vector3(100, 0));

            Assert.Equal(20f, item.eulerAngles.y, 1); // 100 px x 0.1 x sensitivity 2
        }

        // A label takes its text's width up to its maximum, and follows a change of text.
        [Fact]
        public void ALabelTakesItsTextsWidthUpToItsMaximum()
        {
            var run = Run.Start("--add", "TMPro.TextMeshProUGUI", "--field", "TextMeshProUGUI.m_text=Cell",
                "--add", "Utilities.TextMaxWidthClamp@TextMeshProUGUI", "--field", "TextMaxWidthClamp.maxWidth=150");
            var text = GameObject.Find("TextMeshProUGUI").GetComponent<TMPro.TextMeshProUGUI>();
            Assert.Equal(text.GetPreferredValues("Cell").x, text.rectTransform.sizeDelta.x);

            text.text = "Mitochondria are the powerhouse of the cell";
            run.Input("frames 1");

            Assert.Equal(150f, text.rectTransform.sizeDelta.x);
        }

        // The camera follows its target at its offset and turns to it; it goes back where it was when following ends.
        [Fact]
        public void TheCameraFollowsItsTargetAndReturns()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.position=(0,1,-3)",
                "--add", "Utilities.CameraFollowTarget", "--field", "Utilities.CameraFollowTarget.referenceCamera=Camera",
                "--field", "Utilities.CameraFollowTarget.useDamping=false", "--field", "Utilities.CameraFollowTarget.position=(10,0,0)");
            var camera = GameObject.Find("Camera").transform;
            run.Input("frames 120");

            Assert.Equal(0f, Vector3.Distance(new Vector3(10, 5, -10), camera.position), 2);
            Assert.Equal(0f, camera.eulerAngles.y, 1);
            run.Player.Added["Utilities.CameraFollowTarget"].gameObject.SetActive(false);

            Assert.Equal(new Vector3(0, 1, -3), camera.position);
        }

        // With the default damping the camera, set above and behind its target, tilts down to look at it.
        [Fact]
        public void TheDampedCameraLooksDownAtItsTarget()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.position=(0,1,-3)",
                "--add", "Utilities.CameraFollowTarget", "--field", "Utilities.CameraFollowTarget.referenceCamera=Camera");
            var camera = GameObject.Find("Camera").transform;
            run.Input("frames 120");
            // From (0, 5, -10) the target at the origin lies atan(5 / 10) = 26.57 degrees below the horizon.
            Assert.Equal(26.57f, camera.eulerAngles.x, 1);
        }

        // A continuous pulse scales the object with time; a one-off effect (boom) plays and sets it back.
        [Fact]
        public void TheObjectAnimatorPulsesAndPlaysItsEffects()
        {
            var run = Run.Start("--add", "Utilities.ObjectAnimatorAuto", "--field", "Utilities.ObjectAnimatorAuto.animationType=Pulse",
                "--field", "Utilities.ObjectAnimatorAuto.speed=2", "--field", "Utilities.ObjectAnimatorAuto.intensity=0.5");
            var animator = (Utilities.ObjectAnimatorAuto)run.Player.Added["Utilities.ObjectAnimatorAuto"];
            run.Input("frames 29");
            float pulse = (Mathf.Sin(Time.time * 2f) + 1f) * 0.5f;
            Assert.Equal(1f + pulse * 0.5f, animator.transform.localScale.x, 3);

            animator.animationType = Utilities.ObjectAnimatorAuto.AnimationMode.None;
            animator.transform.localScale = Vector3.one;
            animator.PlayEffect(Utilities.ObjectAnimatorAuto.AnimationMode.Boom);
            run.Input("frames 7");
            Assert.True(animator.transform.localScale.x > 1.2f);
            run.Input("frames 20");
            Assert.Equal(Vector3.one, animator.transform.localScale);
        }
            // A chapter button saves the chapter, book and token for the chapter scene, then loads its scene through Addressables.
        [Fact]
        public void AChapterButtonSavesTheChapterAndLoadsItsSceneThroughAddressables()
        {
            var run = Run.Start("--add", "Script.MenuSceneLoad.AddressableSceneManage", "--field", "AddressableSceneManage.buttonList=motion,force",
                "--field", "AddressableSceneManage.chapterIds=101,102", "--field", "AddressableSceneManage.bookId=7",
                "--field", "AddressableSceneManage.sceneList[0].m_AssetGUID=Assets/Scenes/Ch1Motion.unity",
                "--field", "AddressableSceneManage.sceneList[1].m_AssetGUID=Assets/Scenes/Ch2Force.unity");

            run.Input("click force", "frames 2");

            Assert.Equal("Ch2Force", SceneManager.GetActiveScene().name);
            Assert.Equal((102, 7), (UserPreferences.GetChapterId(), UserPreferences.GetBookId()));
            Assert.Equal("", UserPreferences.GetAuthToken()); // not signed in: the empty token is saved
        }

        // The classes screen: a class card opens that class's books (with its titles); Escape goes back to the classes.
        [Fact]
        public void AClassCardOpensItsBooksAndEscapeGoesBack()
        {
            // The menu asset's class and its books, as the scene's asset holds them.
            var run = Run.Start("--add", "ClassMenuLoader", "--field", "ClassMenuLoader.classPanelTitle=Classes", "--field", "ClassMenuLoader.bookPanelTitle=Books",
                "--field", "ClassMenuLoader.menuData.classes[0].classId=class9", "--field", "ClassMenuLoader.menuData.classes[0].books[0].subjectId=Physics_HSC_1stPaper",
                "--field", "ClassMenuLoader.menuData.classes[0].books[1].subjectId=Biology_HSC_2ndPaper");
            var screen = run.Player.Added["ClassMenuLoader"].gameObject;
            Assert.Contains("Classes", run.Show(screen.name + "/panelTitle"));

            run.Input("click class9/button", "frames 30");
            Assert.True(screen.transform.Find("booksScreen").gameObject.activeSelf);
            Assert.Contains("Books", run.Show(screen.name + "/panelTitle"));
            Assert.Contains("Biology_HSC_2ndPaper", run.Show(screen.name + "/bookGridLoader"));
            run.Input("key Escape", "frames 30");

            Assert.False(screen.transform.Find("booksScreen").gameObject.activeSelf);
            Assert.Contains("Classes", run.Show(screen.name + "/panelTitle"));
        }

        // The gesture hint swings side to side until it is tapped away.
        [Fact]
        public void TheGestureHintSwingsUntilTapped()
        {
            var run = Run.Start("--add", "SpriteRenderer", "--add", "Utilities.GestureOnboadingController@SpriteRenderer",
                "--field", "GestureOnboadingController.onboardingGestureSprites=swipe", "--field", "GestureOnboadingController.xDistance=2");
            var hint = GameObject.Find("SpriteRenderer");
            run.Input("frames 30");
            Assert.Equal(2f * Mathf.Sin(31f / 60f), hint.transform.localPosition.x, 2);
            Assert.Equal("swipe", hint.GetComponent<SpriteRenderer>().sprite.name);

            run.Input("click SpriteRenderer");
            Assert.False(hint.activeSelf);
        }

        // With auto-disable on, the hint goes only after its set number of swings back through the centre.
        [Fact]
        public void TheGestureHintDisablesAfterItsSwings()
        {
            var run = Run.Start("--add", "SpriteRenderer", "--add", "Utilities.GestureOnboadingController@SpriteRenderer",
                "--field", "GestureOnboadingController.onboardingGestureSprites=swipe", "--field", "GestureOnboadingController.enableAutoDisable=true");
            var hint = GameObject.Find("SpriteRenderer");
            // sin t is back at the centre at t = π, 2π and 3π: the third return is at about 9.4 s.
            run.Input("frames 480");
            Assert.True(hint.activeSelf);
            run.Input("frames 120");
            Assert.False(hint.activeSelf);
        }

        // The focus onboarding opens once a scene: a tap on the shade closes it and marks it seen, so it stays closed next time.
        [Fact]
        public void TheFocusOnboardingShowsOnceAndATapClosesIt()
        {
            var run = Run.Start("--scene", "MenuScene", "--add", "Utilities.FocusOnboardingOnce", "--field", "Utilities.FocusOnboardingOnce.ignoreClicksInsideHole=false");
            var panel = GameObject.Find("FocusOnboardingOnce").transform.Find("panelRoot").gameObject;
            Assert.False(panel.activeSelf);
            run.Input("frames 30");
            Assert.True(panel.activeSelf);

            run.Input("click FocusOnboardingOnce");
            Assert.False(panel.activeSelf);
            var again = Reopen(run, "Utilities.FocusOnboardingOnce");
            run.Input("frames 30");

            Assert.False(again.transform.Find("panelRoot").gameObject.activeSelf);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The button feel installs itself once for the whole app (its hover and press are picked by the event
        // system's raycast, which hits nothing in the stand-in).
        [Fact]
        public void TheButtonFeelInstallsOnceForTheApp()
        {
            var run = Run.Start("--scene", "MenuScene", "--add", "MenuManager");
            SceneManager.LoadScene("Lab");
            run.Input("frames 2");

            Assert.Single(UnityEngine.Object.FindObjectsOfType<ButtonFeel>());
        }

        // An MCQ key lifts under the pointer with its hover face, and its drop is its face colour darkened.
        [Fact]
        public void AnMcqKeyLiftsUnderThePointer()
        {
            var run = Run.Start("--add", "HudMcqKey", "--field", "HudMcqKey.dropShade=0.5", "--field", "HudMcqKey.hoverLift=4");
            var key = (HudMcqKey)run.Player.Added["HudMcqKey"];
            key.face.color = new Color(0.2f, 0.6f, 1f);
            run.Input("frames 1");
            Assert.Equal(new Color(0.1f, 0.3f, 0.5f), key.drop.color);
            Assert.Equal(0f, ((RectTransform)key.transform).anchoredPosition.y);

            run.Input("click HudMcqKey", "frames 1"); // the pointer stays over it

            Assert.Equal(4f, ((RectTransform)key.transform).anchoredPosition.y);
            Assert.Same(key.hoverSprite, key.face.sprite);
        }

        // A menu bar button opens its content in place of the bar; back closes the content and shows the bar again.
        [Fact]
        public void AMenuBarButtonOpensItsContentAndBackReturns()
        {
            var run = Run.Start("--add", "MenuBarHandler", "--field", "MenuBarHandler.buttons=notesBtn,videoBtn", "--field", "MenuBarHandler.objects=notes,video",
                "--add", "UnityEngine.UI.Button", "--add", "HudBackKey@Button");
            GameObject notes = GameObject.Find("notes"), video = GameObject.Find("video"), bar = GameObject.Find("menuBar");

            run.Input("click videoBtn");
            Assert.True(video.activeSelf);
            Assert.False(notes.activeSelf || bar.activeSelf);
            run.Input("key Escape", "frames 1");

            Assert.False(video.activeSelf);
            Assert.True(bar.activeSelf);
        }
            // A prefab as the code reads it: nodes PATH:KIND (Image, Button or Text; an empty PATH is the root), inactive.
        private static GameObject Template(string name, params string[] nodes)
        {
            var root = new GameObject(name, typeof(RectTransform));
            root.SetActive(false);
            foreach (var node in nodes)
            {
                var at = root.transform;
                var parts = node.Split(':');
                if (parts[0].Length > 0)
                    foreach (var step in parts[0].Split('/'))
                    {
                        var next = at.Find(step) ?? new GameObject(step, typeof(RectTransform)).transform;
                        next.SetParent(at, false);
                        at = next;
                    }
                foreach (var kind in parts.Skip(1))
                    at.gameObject.AddComponent(kind == "Image" ? typeof(UnityEngine.UI.Image) : kind == "Button" ? typeof(UnityEngine.UI.Button) : typeof(TMPro.TextMeshProUGUI));
            }
            return root;
        }

        // A component as a scene holds it whose prefab parts must be in place before its Awake: the test sets them,
        // the Player fills the other references with blanks as a run does, then it starts.
        private static T WithPrefab<T>(Action<T> parts) where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.SetActive(false);
            var component = go.AddComponent<T>();
            parts(component);
            Player.UnityPlayer.FillPlaceholders(component, go);
            go.SetActive(true);
            return component;
        }

        // The section strip's keys are skinned as pills; the current section's key is on, with its ink.
        [Fact]
        public void TheSectionStripSkinsItsKeysAndLightsTheCurrentOne()
        {
            var run = Run.Start("--add", "ChapterInfoManager", "--field", "ChapterInfoManager.ChapterName=Waves", "--field", "ChapterInfoManager.m_SectionList=Intro,Sound",
                "--add", "BottomTabController", "--add", "HudSkinSectionBar@BottomTabController", "--field", "HudSkinSectionBar.controller=null",
                "--field", "HudSkinSectionBar.onInkColor=#00FF00");
            var bar = (HudSkinSectionBar)run.Player.Added["HudSkinSectionBar@BottomTabController"];
            bar.controller = bar.GetComponent<BottomTabController>(); // on the same object in the scene

            run.Input("click m_Button#3", "frames 2"); // the second section's key (the first m_Button is the prefab's)

            var keys = bar.GetComponentsInChildren<BottomPanelButton>().Where(b => b.name.EndsWith("(Clone)")).Select(b => b.GetComponent<HudSkinKey>()).ToArray();
            Assert.Equal(new[] { false, true }, keys.Select(k => k.forceOn));
            Assert.Equal(Color.green, keys[1].transform.Find("m_Text").GetComponent<TMPro.TMP_Text>().color);
        }

        // The contents key lists the chapter's sections (Bangla numbers); picking one selects that section and closes the list.
        [Fact]
        public void TheContentsListPicksASection()
        {
            var run = Run.Start("--add", "BottomTabController");
            var tabs = UnityEngine.Object.FindObjectOfType<BottomTabController>();
            var list = WithPrefab<HudContentsList>(l =>
            {
                l.tabs = tabs;
                l.rowTemplate = Template("Row", ":Image:Button", "Pill:Image", "Pill/Number:Text", "Title:Text");
                l.pillNormal = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
                l.pillOn = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            });
            var chapter = new GameObject("Chapter");
            chapter.SetActive(false);
            var info = chapter.AddComponent<ChapterInfoManager>();
            typeof(ChapterInfoManager).GetField("m_SectionList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(info, new System.Collections.Generic.List<string> { "Intro", "Sound", "Echo" });
            Player.UnityPlayer.FillPlaceholders(info, chapter);
            chapter.SetActive(true); // the chapter starts and publishes its sections
            run.Input("frames 2");
            var rows = list.content.Cast<Transform>().Where(r => r.gameObject.activeSelf).ToArray();
            Assert.Equal(new[] { "Intro", "Sound", "Echo" }, rows.Select(r => r.Find("Title").GetComponent<TMPro.TMP_Text>().text));
            Assert.Equal(Utilities.TextRenderSystem.MultiLangText.Process("\u09E9"), rows[2].Find("Pill/Number").GetComponent<TMPro.TMP_Text>().text);

            rows[2].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            run.Input("frames 2");

            Assert.Same(list.pillOn, rows[2].Find("Pill").GetComponent<UnityEngine.UI.Image>().sprite);
            Assert.Same(list.pillNormal, rows[0].Find("Pill").GetComponent<UnityEngine.UI.Image>().sprite);
        }

        // The HUD leaderboard asks for the student board: loading, then the ranked rows with the viewer's own row pinned;
        // the help key swaps in the explainer.
        [Fact]
        public void TheHudLeaderboardShowsTheRankingAndItsHelp()
        {
            var run = Run.Start("--scene", "Lab");
            Leaderboards.LeaderboardRole? asked = null;
            Action<Leaderboards.LeaderboardRole> source = role => asked = role;
            Leaderboards.Leaderboard.Requested += source;
            try
            {
                var board = WithPrefab<HudLeaderboardPanel>(p => p.rowTemplate = Template("Row", ":Image", "Pill:Image", "Pill/Number:Text", "Name:Text",
                    "Streak", "Streak/Icon:Image", "Streak/Value:Text", "Points", "Points/Icon:Image", "Points/Value:Text"));
                run.Input("frames 1");
                Assert.Equal(Leaderboards.LeaderboardRole.Student, asked);
                Assert.True(board.loadingPage.activeSelf);

                var ranking = new Leaderboards.LeaderboardBoard { role = Leaderboards.LeaderboardRole.Student };
                ranking.entries.Add(new Leaderboards.LeaderboardEntry { rank = 1, name = "Mim", points = 90 });
                ranking.entries.Add(new Leaderboards.LeaderboardEntry { rank = 2, name = "Rafi", points = 75 });
                ranking.me = new Leaderboards.LeaderboardEntry { rank = 14, name = "You", points = 20 };
                Leaderboards.Leaderboard.Publish(ranking); // the data source answers
                run.Input("frames 2");
                Assert.False(board.loadingPage.activeSelf);
                var shown = board.content.Cast<Transform>().Where(r => r.gameObject.activeSelf).ToArray();
                Assert.Equal(new[] { "Mim", "Rafi" }.Select(n => Utilities.TextRenderSystem.MultiLangText.Process(n)), shown.Select(r => r.Find("Name").GetComponent<TMPro.TMP_Text>().text));
                Assert.Contains(Utilities.TextRenderSystem.MultiLangText.Process("You"), board.meSlot.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text)); // pinned below the table

                run.Input("click helpButton", "frames 1");
                Assert.True(board.explainerPage.activeSelf);
                Assert.False(board.scroll.gameObject.activeSelf);
            }
            finally { Leaderboards.Leaderboard.Requested -= source; }
        }
            // A body on a tether: kept within its distance of the anchor (pulled back when it strays further).
        [Fact]
        public void TheTetherKeepsTheBodyWithinItsDistance()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.position=(0,0,0)", "--add", "Utilities.AnchorOrbitController",
                "--field", "Utilities.AnchorOrbitController.anchor=Camera", "--field", "Utilities.AnchorOrbitController.distance=2",
                "--field", "Utilities.AnchorOrbitController.position=(1,0,0)");
            var body = run.Player.Added["Utilities.AnchorOrbitController"].transform;
            run.Input("frames 1");
            Assert.Equal(new Vector3(1, 0, 0), body.position); // closer than the distance: free

            body.position = new Vector3(0, 6, 0);
            run.Input("frames 1");
            Assert.Equal(new Vector3(0, 2, 0), body.position);
        }

        // The tab capsule closes in over an arrow that goes away (its side shrinks to the tab window) and fades it.
        [Fact]
        public void TheTabCapsuleClosesOverAHiddenArrow()
        {
            var run = Run.Start("--scene", "Lab");
            var slots = WithPrefab<HudBarSlots>(b =>
            {
                Player.UnityPlayer.FillPlaceholders(b, b.gameObject);
                b.background.sizeDelta = new Vector2(600, 50);
                b.leftArrow.anchoredPosition = new Vector2(-280, 0);
                b.rightArrow.anchoredPosition = new Vector2(280, 0);
                b.rightArrow.gameObject.AddComponent<UnityEngine.UI.Image>();
                (b.viewportWidth, b.arrowSize) = (400f, 40f);
            });
            run.Input("frames 2");
            Assert.Equal(600f, slots.background.rect.width, 2);

            slots.rightArrow.gameObject.SetActive(false); // the tabs no longer scroll right
            run.Input("frames 90");

            Assert.Equal(500f, slots.background.rect.width, 1); // right edge at the window's edge (200)
            Assert.Equal(-50f, slots.background.anchoredPosition.x, 1);
            Assert.Equal(0f, slots.rightArrow.GetComponent<UnityEngine.UI.Image>().color.a, 2);
        }

        // A Bangla text is shown in the font's encoding: য় and ড় (typed with a nukta) are one letter each.
        [Fact]
        public void ABanglaTextIsShownInItsFontsEncoding()
        {
            Run.Start("--add", "TMPro.TextMeshProUGUI", "--add", "Utilities.TextRenderSystem.MultiLangTextAdapterAttachment@TextMeshProUGUI",
                "--field", "MultiLangTextAdapterAttachment._unicodeSource=তপু রায় পড়ুন");
            string shown = GameObject.Find("TextMeshProUGUI").GetComponent<TMPro.TMP_Text>().text;
            Assert.Equal("Zcy ivq co–b", System.Text.RegularExpressions.Regex.Replace(shown, "</?font[^>]*>", ""));
        }

        // Conjuncts keep all their letters: চ্চ is half ca and ca, স্তু is not স্থ.
        [Fact]
        public void BanglaConjunctsKeepTheirLetters()
        {
            Run.Start("--add", "TMPro.TextMeshProUGUI", "--add", "Utilities.TextRenderSystem.MultiLangTextAdapterAttachment@TextMeshProUGUI",
                "--field", "MultiLangTextAdapterAttachment._unicodeSource=উচ্চ স্তুপ");
            string shown = GameObject.Find("TextMeshProUGUI").GetComponent<TMPro.TMP_Text>().text;
            Assert.Equal("D\u201DP \u00AF\u2018c", System.Text.RegularExpressions.Regex.Replace(shown, "</?font[^>]*>", ""));
        }

        // A HUD caption shows its key's line from the registered table in English, and its Bangla source otherwise;
        // the table is in use while its registrar is.
        [Fact]
        public void AHudCaptionFollowsTheLanguageFromItsRegisteredTable()
        {
            var run = Run.Start("--add", "TMPro.TextMeshProUGUI", "--add", "Utilities.TextRenderSystem.MultiLangTextAdapterAttachment@TextMeshProUGUI",
                "--field", "MultiLangTextAdapterAttachment._unicodeSource=সেটিংস", "--add", "HudCaption@TextMeshProUGUI", "--field", "HudCaption.key=hud.settings",
                "--field", "HudCaption.latinFont=null");
            var table = EnglishTable(false, ("hud.settings", "Settings"));
            var registrar = WithPrefab<Utilities.Localization.LocalizationTableRegistrar>(r => typeof(Utilities.Localization.LocalizationTableRegistrar)
                .GetField("tables", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(r, new[] { table }));
            var caption = GameObject.Find("TextMeshProUGUI").GetComponent<TMPro.TMP_Text>();
            try
            {
                Utilities.Localization.LanguageSwitcherController.Choose("en");
                Assert.Contains("Settings", caption.text);

                registrar.gameObject.SetActive(false); // the table is released
                Utilities.Localization.LanguageSwitcherController.Choose("bn");
                Utilities.Localization.LanguageSwitcherController.Choose("en");
                Assert.DoesNotContain("Settings", caption.text);
                Utilities.Localization.LanguageSwitcherController.Choose("bn");
                Assert.Equal(Utilities.TextRenderSystem.MultiLangText.Process("সেটিংস"), caption.text);
            }
            finally { Utilities.Localization.LanguageSwitcherController.Choose("bn"); }
        }

        // The drawing bar's keys follow the canvas: pen or eraser on, and the swatch and its mark show the pen's colour.
        [Fact]
        public void TheDrawingBarFollowsThePenEraserAndColour()
        {
            var run = Run.Start("--add", "Drawing.DrawingCanvas", "--add", "HudSkinDrawBar", "--field", "HudSkinDrawBar.canvas=DrawingCanvas",
                "--field", "HudSkinDrawBar.swatchColors=#FF0000,#0000FF", "--field", "HudSkinDrawBar.swatchMarks=redMark,blueMark");
            var bar = (HudSkinDrawBar)run.Player.Added["HudSkinDrawBar"];
            var canvas = (Drawing.DrawingCanvas)run.Player.Added["Drawing.DrawingCanvas"];

            run.Input("click penButton", "frames 1");
            Assert.True(bar.penKey.forceOn);
            canvas.SetDrawColor(Color.blue); // a swatch of the colour panel
            run.Input("frames 1");
            Assert.Equal(Color.blue, bar.colorSwatch.color);
            Assert.True(bar.swatchMarks[1].activeSelf);
            Assert.False(bar.swatchMarks[0].activeSelf);
            run.Input("click eraseButton", "frames 1");

            Assert.True(bar.eraserKey.forceOn);
            Assert.False(bar.penKey.forceOn);
        }

        // The MCQ card draws its question's badges: the picked answer selected, then after submitting a check on the
        // right answer, a cross on the wrong pick, and the result line.
        [Fact]
        public void TheMcqCardMarksThePickAndTheResult()
        {
            var run = Run.Start("--scene", "Lab");
            var card = WithPrefab<HudMcqCard>(c =>
            {
                var item = c.GetComponent<MCQQuiz.QuestionItemUI>();
                Player.UnityPlayer.FillPlaceholders(item, c.gameObject);
                c.questionSource = c.transform.Find("questionText").GetComponent<TMPro.TMP_Text>(); // the same label in the prefab
                c.feedback = c.transform.Find("feedbackText").GetComponent<TMPro.TMP_Text>();
                for (int i = 0; i < 4; i++)
                {
                    T Part<T>(string name) where T : Component { var go = new GameObject(name + i, typeof(RectTransform)); go.transform.SetParent(c.transform, false); return go.AddComponent<T>(); }
                    c.badges[i] = new HudMcqCard.Badge { face = Part<UnityEngine.UI.Image>("face"), letter = Part<TMPro.TextMeshProUGUI>("letter"), mark = Part<UnityEngine.UI.Image>("mark") };
                }
                c.badgeSelected = Color.blue;
                c.badgeCorrect = Color.green;
                c.badgeWrong = Color.red;
            });
            var question = new MCQQuiz.QuizQuestion { question = "Unit of force?", options = new[] { "Newton", "Joule", "Watt", "Pascal" }, correctIndex = 0 };
            card.GetComponent<MCQQuiz.QuestionItemUI>().Bind(3, question, new MCQQuiz.QuizTheme(), null);

            run.Input("click optionButtons1", "frames 1");
            Assert.Equal(Color.blue, card.badges[1].face.color);
            Assert.Contains("Unit of force?", card.question.text);
            card.GetComponent<MCQQuiz.QuestionItemUI>().ShowResult(); // the quiz is submitted
            run.Input("frames 1");

            Assert.Equal(Color.green, card.badges[0].face.color);
            Assert.Equal(Color.red, card.badges[1].face.color);
            Assert.True(card.badges[1].mark.gameObject.activeSelf);
            Assert.Same(card.crossIcon, card.badges[1].mark.sprite);
            Assert.True(card.feedbackPill.activeSelf);
            Assert.Contains(Utilities.TextRenderSystem.MultiLangText.Process("ভুল"), card.feedback.text);
        }

        // The MCQ panel's cards stand in two columns while the panel is wide enough, each card in the shorter one; narrow, in one.
        [Fact]
        public void TheMcqCardsStandInTwoColumnsWhenThereIsRoom()
        {
            var run = Run.Start("--add", "HudMcqColumns");
            var columns = (RectTransform)run.Player.Added["HudMcqColumns"].transform;
            var cards = new[] { 100f, 50f, 80f }.Select((h, i) =>
            {
                var card = new GameObject("card" + i, typeof(RectTransform)).GetComponent<RectTransform>();
                card.SetParent(columns, false);
                card.sizeDelta = new Vector2(0, h);
                return card;
            }).ToArray();
            columns.sizeDelta = new Vector2(1000, 0);
            run.Input("frames 1");

            Assert.Equal(new[] { new Vector2(0, 0), new Vector2(514, 0), new Vector2(514, -78) }, cards.Select(c => c.anchoredPosition));
            Assert.Equal(158f, columns.GetComponent<UnityEngine.UI.LayoutElement>().preferredHeight);
            columns.sizeDelta = new Vector2(600, 0);
            run.Input("frames 1");
            Assert.Equal(new[] { 0f, -128f, -206f }, cards.Select(c => c.anchoredPosition.y));
        }

        // The footer's MCQ key opens its picker; without a picker (the host set none) the key hides itself.
        [Fact]
        public void TheMcqKeyOpensItsPickerOrHides()
        {
            var run = Run.Start("--add", "UnityEngine.UI.Button", "--add", "HudMcqPickerOpener@Button");
            var picker = ((HudMcqPickerOpener)run.Player.Added["HudMcqPickerOpener@Button"]).picker;
            picker.gameObject.SetActive(false);

            run.Input("click Button");
            Assert.True(picker.gameObject.activeSelf);

            run = Run.Start("--add", "UnityEngine.UI.Button", "--add", "HudMcqPickerOpener@Button", "--field", "HudMcqPickerOpener.picker=null");
            Assert.False(run.Player.Added["HudMcqPickerOpener@Button"].gameObject.activeSelf);
        }

        // The HUD's sound key shows the mute icon in muted ink while muted (as the app starts), its on face, icon and ink
        // once sound is on; under the pointer it lifts.
        [Fact]
        public void TheSoundKeyShowsTheSoundStateAndLifts()
        {
            var run = Run.Start("--add", "Script.Audio.AudioManager", "--add", "UnityEngine.UI.Button", "--add", "HudKeyFace@Button",
                "--field", "HudKeyFace.soundKey=true", "--field", "HudKeyFace.ink=caption", "--field", "HudKeyFace.onInkColor=#00FF00",
                "--field", "HudKeyFace.mutedInkColor=#808080", "--field", "HudKeyFace.hoverLift=3");
            var key = (HudKeyFace)run.Player.Added["HudKeyFace@Button"];
            run.Input("frames 1"); // the app starts muted
            Assert.Same(key.muteIcon, key.icon.sprite);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f), key.ink[0].color, new ColorComparer());

            Script.Audio.AudioManager.Instance.ToggleSound(); // the header's speaker toggle
            run.Input("frames 1");
            Assert.Same(key.onSprite, key.face.sprite);
            Assert.Same(key.soundIcon, key.icon.sprite);
            Assert.Equal(Color.green, key.ink[0].color);
            run.Input("click Button", "frames 1");

            Assert.Equal(3f, key.face.rectTransform.anchoredPosition.y);
        }

        private sealed class ColorComparer : System.Collections.Generic.IEqualityComparer<Color>
        {
            public bool Equals(Color a, Color b) => Mathf.Abs(a.r - b.r) < 0.01f && Mathf.Abs(a.g - b.g) < 0.01f && Mathf.Abs(a.b - b.b) < 0.01f;
            public int GetHashCode(Color c) => 0;
        }
            // The lab's two HUD keys: the first shows the lab's own panel (and can't be pressed again), the second the drawing
        // tools, pressed again back to the lab; each key's highlight follows.
        [Fact]
        public void TheLabKeysSwitchBetweenTheLabAndTheDrawingTools()
        {
            var run = Run.Start("--add", "UI.UIManager", "--field", "UI.UIManager.uiButtons=labKey,drawKey", "--field", "UI.UIManager.uiGameObjects=labPanel,drawPanel",
                "--add", "HudKeyHighlight@drawKey");
            var manager = run.Player.Added["UI.UIManager"].transform;
            GameObject lab = manager.Find("labPanel").gameObject, draw = manager.Find("drawPanel").gameObject;
            var highlight = (HudKeyHighlight)run.Player.Added["HudKeyHighlight@drawKey"];
            Assert.True(lab.activeSelf);
            Assert.False(draw.activeSelf);
            Assert.Contains("labKey [button disabled]", run.Show("labKey"));

            run.Input("click drawKey");
            Assert.True(draw.activeSelf && highlight.IsActive);
            Assert.False(lab.activeSelf);
            run.Input("click drawKey");
            Assert.True(lab.activeSelf);
            Assert.False(highlight.IsActive);
        }

        // Every scene after sign-in turns the screen to landscape (auto-rotating between its two sides); the login scenes don't.
        [Fact]
        public void ScenesAfterSignInTurnToLandscape()
        {
            var run = Run.Start("--scene", "LoginScene", "--add", "GlobalOrientationController");
            Screen.autorotateToPortrait = true;
            SceneManager.LoadScene("LoginScene");
            run.Input("frames 1");
            Assert.True(Screen.autorotateToPortrait);

            SceneManager.LoadScene("MenuScene");
            run.Input("frames 1");
            Assert.False(Screen.autorotateToPortrait);
            Assert.True(Screen.autorotateToLandscapeLeft && Screen.autorotateToLandscapeRight);
            Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);
        }

        // The chapter menu's top bar shows the subject's picture, and its name unless the prefab's own is kept; a title set later shows.
        [Fact]
        public void TheTopBarShowsTheSubject()
        {
            var run = Run.Start("--add", "MenuSceneTopBarInfoController", "--field", "MenuSceneTopBarInfoController.showFromPrefab=false",
                "--field", "MenuSceneTopBarInfoController.subjectNameText=Physics");
            var bar = (MenuSceneTopBarInfoController)run.Player.Added["MenuSceneTopBarInfoController"];
            Assert.Contains("text=\"Physics\"", run.Show("subjectName"));
            Assert.Equal("subjectBgImage", GameObject.Find("subjectBg").GetComponent<UnityEngine.UI.Image>().sprite.name);

            bar.SetTitle("Chemistry");
            Assert.Contains("text=\"Chemistry\"", run.Show("subjectName"));
        }

        // A scrolling texture: a copy of the overlay is added on the renderer, and its offset moves at its speed (wrapping at 1).
        [Fact]
        public void TheTextureScrollsOnItsOverlay()
        {
            var run = Run.Start("--add", "MeshRenderer", "--add", "Utilities.TextureScroller@MeshRenderer", "--field", "TextureScroller.scrollSpeedX=0.5",
                "--field", "TextureScroller.scrollSpeedY=1.5");
            var renderer = GameObject.Find("MeshRenderer").GetComponent<MeshRenderer>();
            run.Input("frames 59");

            var offset = renderer.sharedMaterials.Last().mainTextureOffset; // the overlay's own copy, added last
            Assert.Equal(0.5f, offset.x, 2);
            Assert.Equal(0.5f, offset.y, 2); // 1.5 wraps to 0.5
        }

        // A dragged object follows the mouse (easing towards it) in its own depth plane.
        [Fact]
        public void ADraggedObjectFollowsTheMouse()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,0,-10)",
                "--add", "Utilities.ObjectDragController", "--add", "BoxCollider@ObjectDragController", "--field", "Utilities.ObjectDragController.mainCamera=Camera");
            var item = run.Player.Added["Utilities.ObjectDragController"].transform;

            run.Input("drag ObjectDragController 200 0");

            Assert.True(item.position.x > 0.1f);
            Assert.Equal(0f, item.position.y, 3);
            Assert.Equal(0f, item.position.z, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // A line through its points, segment by segment; drawn in part it stops partway.
        [Fact]
        public void TheLineRunsThroughItsPointsAndDrawsInPart()
        {
            var run = Run.Start("--add", "LineRenderer", "--add", "Utilities.MultiplePointsLineRenderar@LineRenderer",
                "--field", "MultiplePointsLineRenderar.listOfObjectsToRenderFrom=p0,p1,p2", "--field", "MultiplePointsLineRenderar.curveResolution=2");
            GameObject.Find("p1").transform.position = new Vector3(1, 0, 0);
            GameObject.Find("p2").transform.position = new Vector3(1, 1, 0);
            var line = GameObject.Find("LineRenderer").GetComponent<LineRenderer>();
            run.Input("frames 1");
            Assert.Equal(6, line.positionCount);
            Assert.Equal(new Vector3(0.5f, 0, 0), line.GetPosition(1));
            Assert.Equal(new Vector3(1, 1, 0), line.GetPosition(5));

            line.GetComponent<Utilities.MultiplePointsLineRenderar>().SetProgress(0.5f);
            run.Input("frames 1");
            Assert.Equal(3, line.positionCount);
        }
            // A HUD key opens and closes its drop-down panel with each tap.
        [Fact]
        public void AHudKeyTogglesItsPanel()
        {
            var run = Run.Start("--add", "HudPanelKey");
            var panel = GameObject.Find("panel");

            run.Input("click HudPanelKey");
            Assert.False(panel.activeSelf);
            run.Input("click HudPanelKey");
            Assert.True(panel.activeSelf);
        }

        // The hover group gives each of its buttons the skin's hover: under the pointer a button's face rises.
        [Fact]
        public void TheHoverGroupLiftsAButtonUnderThePointer()
        {
            var run = Run.Start("--add", "Canvas", "--add", "Canvas/HudSkinHoverGroup", "--field", "HudSkinHoverGroup.hoverLift=2",
                "--add", "HudSkinHoverGroup/UnityEngine.UI.Button", "--add", "Button/TMPro.TextMeshProUGUI");
            var label = (RectTransform)GameObject.Find("TextMeshProUGUI").transform;
            run.Input("frames 1");
            Assert.NotNull(GameObject.Find("Button").GetComponent<HudSkinHoverTarget>());

            run.Input("click Button");

            Assert.Equal(2f * Mathf.Min(Screen.width / 1440f, Screen.height / 860f), label.anchoredPosition.y, 3);
        }

        // A skinned panel keeps its laid-out parts where the skin put them, and its slider's caption names the value's step.
        [Fact]
        public void TheSkinLayoutHoldsItsPartsAndNamesTheSliderStep()
        {
            var run = Run.Start("--add", "HudSkinLayout", "--field", "HudSkinLayout.layoutRects=knob", "--field", "HudSkinLayout.valueLabels=Low,Mid,High");
            var layout = (HudSkinLayout)run.Player.Added["HudSkinLayout"];
            // The layout the skin baker wrote for the knob.
            (layout.layoutAnchorMin, layout.layoutAnchorMax, layout.layoutPivot) = (new[] { new Vector2(0.5f, 0.5f) }, new[] { new Vector2(0.5f, 0.5f) }, new[] { new Vector2(0.5f, 0.5f) });
            (layout.layoutPos, layout.layoutSize, layout.layoutScale) = (new[] { new Vector2(30, 0) }, new[] { new Vector2(40, 40) }, new[] { Vector3.one });
            var knob = (RectTransform)GameObject.Find("knob").transform;
            knob.anchoredPosition = new Vector2(99, 99); // moved by something else
            run.Input("set valueSlider 0.6", "frames 1");

            Assert.Equal(new Vector2(30, 0), knob.anchoredPosition);
            Assert.Contains("text=\"Mid\"", run.Show("valueText"));
        }
            // The sign-in screen's video: its waiting loop, the sign-in clip while signing in, back to the loop on a refusal;
        // on success the clip plays out once before the menu loads.
        [Fact]
        public void TheSignInVideoFollowsTheSignIn()
        {
            StartApi().AddAccount(User, Password);
            var run = SignInScreen("--add", "Utilities.LoginMenuVideoController", "--field", "Utilities.LoginMenuVideoController.videoPlayers=screenVideo");
            var videos = (Utilities.LoginMenuVideoController)run.Player.Added["Utilities.LoginMenuVideoController"];
            UnityEngine.Object.DontDestroyOnLoad(videos.gameObject); // kept to watch the clip across the load
            var screen = GameObject.Find("screenVideo").GetComponent<UnityEngine.Video.VideoPlayer>();
            Assert.Same(videos.beforeVideo, screen.clip);
            Assert.True(screen.isLooping);

            SignIn(run, User, "wrong");
            Assert.Same(videos.beforeVideo, screen.clip);
            videos.loginProcess.length = 0.5;
            run.Input($"type username {User}", $"type password {Password}", "click signInBtn", "frames 5");
            Assert.Same(videos.loginProcess, screen.clip);
            for (int i = 0; i < 60 && SceneManager.GetActiveScene().name != "MenuScene"; i++) run.Input("frames 5");

            Assert.Equal("MenuScene", SceneManager.GetActiveScene().name);
            Assert.False(screen.isLooping);
            Assert.False(screen.isPlaying); // played out
        }

        // Choosing the user name or password field on the sign-in form brings up the on-screen keyboard's key.
        [Fact]
        public void ChoosingASignInFieldShowsTheKeyboardKey()
        {
            var run = Run.Start("--add", "Utilities.TMPro_EditTextSystem", "--field", "Utilities.TMPro_EditTextSystem.keyboardBtn=keyRow/keyboardBtn");
            var row = GameObject.Find("keyRow");
            row.SetActive(false);

            GameObject.Find("passwordField").GetComponent<TMPro.TMP_InputField>().ActivateInputField();

            Assert.True(row.activeSelf);
        }
            // An autonomous mover swings along its random direction (here x only) out to its amplitude and back, moved by
        // the shared job system; disabled, it stays where it is.
        [Fact]
        public void TheAutonomousMoverSwingsToItsAmplitude()
        {
            var run = Run.Start("--add", "Utilities.AutonomousMover", "--field", "Utilities.AutonomousMover.minSpeed=1", "--field", "Utilities.AutonomousMover.maxSpeed=1",
                "--field", "Utilities.AutonomousMover.useEaseInOut=false", "--field", "Utilities.AutonomousMover.amplitude=4");
            var mover = run.Player.Added["Utilities.AutonomousMover"].transform;
            run.Input("frames 30");
            Assert.InRange(Mathf.Abs(mover.position.x), 1.8f, 2.2f); // half way out at t = 0.5
            run.Input("frames 30");
            Assert.InRange(Mathf.Abs(mover.position.x), 3.7f, 4f);
            Assert.Equal(0f, mover.position.y);

            mover.gameObject.SetActive(false);
            var stopped = mover.position;
            run.Input("frames 10");
            Assert.Equal(stopped, mover.position);
        }

        // Dragging with the left mouse button orbits the camera round its target at its distance.
        [Fact]
        public void DraggingOrbitsTheCameraRoundTheModel()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--add", "Unity.Cinemachine.CinemachineCamera", "--field", "CinemachineCamera.position=(0,0,-10)",
                "--add", "Script.NewInputSystem.NewCameraPanner", "--field", "NewCameraPanner.cam=CinemachineCamera", "--field", "NewCameraPanner.target=null");
            var cam = GameObject.Find("CinemachineCamera").transform;
            run.Input("frames 2");
            Assert.Equal(0f, Vector3.Distance(new Vector3(0, 0, -10), cam.position), 3);

            MouseDrag(run, KeyCode.Mouse0, new Vector3(300, 0), 10);
            run.Input("frames 30");

            Assert.Equal(10f, cam.position.magnitude, 2);
            Assert.True(Mathf.Abs(cam.position.x) > 0.5f);
        }
            // The lab camera: a left-button drag turns the view round the model at the same distance.
        [Fact]
        public void TheLabCameraTurnsRoundTheModelOnADrag()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--add", "Unity.Cinemachine.CinemachineCamera", "--field", "CinemachineCamera.position=(0,0,-10)",
                "--add", "Script.NewInputSystem.CameraPanner", "--field", "CameraPanner.cam=CinemachineCamera");
            var cam = GameObject.Find("CinemachineCamera").transform;
            var target = GameObject.Find("target").transform;
            run.Input("frames 2");
            var before = cam.position;
            float distance = Vector3.Distance(before, target.position);

            MouseDrag(run, KeyCode.Mouse0, new Vector3(300, 0), 10);
            run.Input("frames 60");

            Assert.True(Vector3.Distance(before, cam.position) > 0.5f);
            Assert.Equal(distance, Vector3.Distance(cam.position, target.position), 1);
            Assert.Equal(0, run.ScriptExceptions);
        }
            // The HUD's MCQ picker: with nothing to choose from it says so; with the class data's books it lists the book's
        // chapters, and Start opens the exam page on the picked chapter and remembers it.
        [Fact]
        public void TheMcqPickerOffersTheBooksChaptersAndStartsTheExam()
        {
            var run = Run.Start("--add", "HudMcqPicker");
            var picker = (HudMcqPicker)run.Player.Added["HudMcqPicker"];
            Assert.True(picker.emptyNote.activeSelf);

            var subject = ScriptableObject.CreateInstance<SubjectMenuDataContainerSO>();
            foreach (var (title, id) in new[] { ("Motion", 41), ("Force", 42) })
                subject.chapters.Add(new MenuSceneChapterInfo { chapterTitle = title, chapterName = title, chapterId = new ChapterId(id),
                    sceneReference = new UnityEngine.AddressableAssets.AssetReference(title) });
            var book = ScriptableObject.CreateInstance<BookSO>();
            (book.subjectId, book.displayNameEnglish, book.subjectMenuDataContainerSO) = (SubjectId.Physics_HSC_1stPaper, "Physics", subject);
            var nine = ScriptableObject.CreateInstance<ClassSO>();
            nine.classId = "9";
            nine.books.Add(book);
            picker.classData.classes.Add(nine); // the menu's class data
            foreach (var dropdown in new[] { picker.bookDropdown, picker.chapterDropdown }) // the dropdowns' caption and item labels, as the prefab holds them
                (dropdown.captionText, dropdown.itemText) = (new GameObject("Caption").AddComponent<TMPro.TextMeshProUGUI>(), new GameObject("Item").AddComponent<TMPro.TextMeshProUGUI>());
            picker.Refresh();
            run.Input("frames 1");
            Assert.False(picker.emptyNote.activeSelf);
            Assert.Equal(2, picker.chapterDropdown.options.Count);

            run.Input("set chapterDropdown 1", "click startKey", "frames 1");

            Assert.True(picker.panel.gameObject.activeSelf);
            Assert.Equal(42, PlayerPrefs.GetInt("HudMcqPicker.Chapter"));
            Assert.Equal((int)SubjectId.Physics_HSC_1stPaper, PlayerPrefs.GetInt("HudMcqPicker.Subject"));
        }
            // A text types itself out letter by letter (word by word in that mode) when shown.
        [Fact]
        public void ATextTypesItselfOut()
        {
            var run = Run.Start("--add", "TMPro.TextMeshProUGUI", "--field", "TextMeshProUGUI.m_text=Atoms bond", "--add", "Utilities.TMPDynamicTextViewing@TextMeshProUGUI",
                "--field", "TMPDynamicTextViewing.typingSpeed=0.1");
            var text = GameObject.Find("TextMeshProUGUI").GetComponent<TMPro.TMP_Text>();
            run.Input("frames 20");
            Assert.InRange(text.maxVisibleCharacters, 2, 4); // about three letters in a third of a second
            run.Input("frames 60");
            Assert.True(text.maxVisibleCharacters >= "Atoms bond".Length);

            var typing = text.GetComponent<Utilities.TMPDynamicTextViewing>();
            typing.typingMode = Utilities.TMPDynamicTextViewing.TypingMode.WordByWord;
            text.gameObject.SetActive(false);
            text.gameObject.SetActive(true);
            run.Input("frames 3");
            Assert.Equal("Atoms".Length, text.maxVisibleCharacters);
        }
            // The purchase choice pop-up (the chapter menu opens it on a locked chapter): the book's name and how many chapters
        // buying unlocks; a choice closes it and runs that purchase; back closes it too.
        [Fact]
        public void ThePurchaseChoiceNamesTheBookAndRunsTheChoice()
        {
            var run = Run.Start("--add", "Utilities.PurchaseChoicePopup", "--add", "UnityEngine.UI.Button@backKey", "--add", "HudBackKey@backKey");
            var popup = (Utilities.PurchaseChoicePopup)run.Player.Added["Utilities.PurchaseChoicePopup"];
            string chosen = null;

            popup.Show("Physics", 3, () => chosen = "book", () => chosen = "combo");
            Assert.Contains("text=\"Physics\"", run.Show("bookNameLabel"));
            Assert.Contains("text=\"Unlocks 3 more chapters\"", run.Show("chapterCountLabel"));
            run.Input("click buyComboButton");
            Assert.Equal("combo", chosen);
            Assert.False(popup.gameObject.activeSelf);

            popup.Show("Physics", 1, () => chosen = "book", () => chosen = "combo");
            Assert.Contains("text=\"Unlock 1 more chapter\"", run.Show("chapterCountLabel"));
            run.Input("key Escape", "frames 1");
            Assert.False(popup.gameObject.activeSelf);
        }

        // A lab's result pop-up grows in and reports it is shown; hidden, it shrinks away and turns itself off.
        [Fact]
        public void TheResultPopupShowsAndHides()
        {
            var run = Run.Start("--scene", "Lab");
            var popup = WithPrefab<Utilities.UI.ResultPopup>(p => { });
            bool shown = false;
            popup.onShowComplete.AddListener(() => shown = true);
            Assert.False(popup.gameObject.activeSelf); // hidden on start

            popup.Show();
            run.Input("frames 60"); // the grow, then its punch
            Assert.Equal(Utilities.UI.ResultPopup.State.Visible, popup.CurrentState);
            Assert.True(shown);
            Assert.Equal(1f, popup.GetComponent<CanvasGroup>().alpha);
            popup.Hide();
            run.Input("frames 20");

            Assert.Equal(Utilities.UI.ResultPopup.State.Hidden, popup.CurrentState);
            Assert.False(popup.gameObject.activeSelf);
        }
    }
}
