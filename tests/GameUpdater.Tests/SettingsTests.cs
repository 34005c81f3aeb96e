/*
 * Checks the INI reader and writer on a temporary file, then the language switch inside a sandbox.
 * The sandbox deletes the updater's INI file first, so the saved choice starts absent.
 */
using System.IO;
using Xunit;

namespace GameUpdater.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void IniSetChangesOnlyItsKeyAndGetFallsBackToTheDefault()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "; video", "[Video]", "Width=800", "", "[Eglobal]", "ScreenFlashes=True" });

            // Names match ignoring case, so this rewrites the Width line in place, and the line
            // takes the new spelling WIDTH.
            IniFiles.SetValue("video", "WIDTH", "1024", file);
            // A new key goes right after the section's last non-blank entry, ahead of the blank
            // line rather than at the end of the file.
            IniFiles.SetValue("Video", "Height", "768", file);
            // No Sound section exists yet, so its header and the key, written as False, are
            // appended at the end.
            IniFiles.SetValue("Sound", "Music", false, file);

            Assert.Equal(new[] { "; video", "[Video]", "WIDTH=1024", "Height=768", "", "[Eglobal]", "ScreenFlashes=True", "[Sound]", "Music=False" },
                File.ReadAllLines(file));
            Assert.Equal("1024", IniFiles.GetValue("VIDEO", "width", "0", file));
            Assert.False(IniFiles.GetValue("Sound", "Music", true, file));
            Assert.True(IniFiles.GetValue("eglobal", "screenflashes", false, file));
            Assert.Equal("none", IniFiles.GetValue("Video", "Depth", "none", file));
            Assert.Equal("none", IniFiles.GetValue("Missing", "Width", "none", file));
            // Width exists only under Video, so the lookup under Sound falls back to the default.
            Assert.True(IniFiles.GetValue("Sound", "Width", true, file));

            string created = file + ".new";
            // A missing file gives the default, and the write below creates the file.
            Assert.Equal("none", IniFiles.GetValue("A", "B", "none", created));
            IniFiles.SetValue("A", "B", true, created);
            Assert.True(IniFiles.GetValue("A", "B", false, created));
            File.Delete(file);
            File.Delete(created);
        }

        [Fact]
        public void LanguageChoiceIsSavedWhenNewAndMessagesFollowIt()
        {
            Sandbox.Run(() =>
            {
                string config = IniFiles.GetUpdaterConfigName();
                UILanguage.SetRUS(true);
                Assert.Equal("Russian", IniFiles.GetValue("L2Updater", "Language", "", config));
                Download.Instance.statusLabel(8, "/system/a.dat");
                Assert.Equal("Загрузка: /system/a.dat", Download.Instance.Label);

                UILanguage.SetENG(false);
                Assert.False(UILanguage.isRUS());
                Assert.Equal("Russian", IniFiles.GetValue("L2Updater", "Language", "", config));
                // Re-renders the last message id and its filled-in text in the newly chosen
                // language, without the text being passed again.
                Download.Instance.reloadStatus();
                Assert.Equal("Downloading: /system/a.dat", Download.Instance.Label);

                UILanguage.SetENG(true);
                Assert.Equal("English", IniFiles.GetValue("L2Updater", "Language", "", config));
                Assert.Equal("", UILanguage.GetVariable(-1));
                Assert.Equal("", UILanguage.GetVariable(13));
            });
        }
    }
}
