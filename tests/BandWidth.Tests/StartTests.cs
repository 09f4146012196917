/*
 * Drives the app through a scripted phone harness and checks the results. Each test starts the
 * app, sends commands such as "quit", "menu 1" and "back" through Run, and then checks the
 * recorded Questions, the text written to Output and the page state. Settings in isolated storage
 * carry over between Start calls within a test.
 */
using System;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Xunit;

namespace BandWidth.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void FirstLaunchAsksBothQuestionsAndKeepsTheAnswers()
        {
            var phone = Start(true, false);

            Assert.Equal(new[] { "Bandwidth runs under lock. Is this ok?", "Bandwidth Uses GPS. Is this ok?" }, Questions);
            Assert.Equal(IdleDetectionMode.Disabled, PhoneApplicationService.Current.ApplicationIdleDetectionMode);
            Assert.Equal(20, MainPageOf(phone).listPickerNOGPS.Items.Count);
            Assert.Contains("[Start Test]", Output.ToString());
            Assert.Contains("appbar: 0[favorite]", Output.ToString());
            phone.Run("quit");

            // Questions is cleared so that the second Start can show no question is asked again
            // once answers are stored.
            Questions.Clear();
            phone = Start();

            Assert.Empty(Questions);
            Assert.Equal(IdleDetectionMode.Disabled, PhoneApplicationService.Current.ApplicationIdleDetectionMode);
            Assert.False(MainPageOf(phone).GpsToggle.IsChecked);
        }

        [Fact]
        public void AboutShowsTheLogoAndInTheLightThemeTheDarkOne()
        {
            var phone = Start(false, false);
            phone.Run("menu 1");
            Assert.EndsWith("image: /ApplicationIcon.png" + Environment.NewLine, Output.ToString());

            // The variable is set before the next Start, so the theme takes effect only from that
            // start onward.
            Environment.SetEnvironmentVariable("PHONE_THEME", "light");
            phone = Start();
            phone.Run("menu 1");
            // EndsWith checks only the newest output, so the logo line from the first start cannot
            // satisfy this assertion.
            Assert.EndsWith("image: /DarkApplicationIcon.png" + Environment.NewLine, Output.ToString());
            phone.Run("back");
            Assert.IsType<MainPage>(phone.Page);
        }

        [Fact]
        public void UnreadableSettingsAreClearedWithTheNoticeAndSetupRunsAgain()
        {
            Start(true, true).Run("quit");
            // A string is stored where the test later expects a bool. The next start treats this
            // as unreadable data: it prints the notice, asks both questions again and resets both
            // settings to false.
            IsolatedStorageSettings.ApplicationSettings["permission"] = "yes";
            IsolatedStorageSettings.ApplicationSettings.Save();
            Questions.Clear();

            Start(false, false);

            Assert.Contains("Notice: The Application Data Appears To Have Been Corrupted", Output.ToString());
            Assert.Equal(2, Questions.Count);
            Assert.Equal(false, IsolatedStorageSettings.ApplicationSettings["permission"]);
            Assert.Equal(false, IsolatedStorageSettings.ApplicationSettings["gps"]);
        }
    }
}
