/*
 * Runs the launcher window for a game client. On start it can write a command help file and reset
 * file attributes, and when run under a "new."-prefixed name it copies itself over the plain-named
 * file, starts that copy elevated and exits. Otherwise it binds the controls to the shared
 * Download.Instance, picks the interface language and starts updates. RefreshUI sets the
 * visibility of every language-specific and optional control from Globals and UILanguage, and the
 * language and option handlers call it after they write their settings. The other handlers start
 * or cancel update passes, launch the game elevated from the current language's folder, copy patch
 * files from ./data/patch over the client folders, or write keys into ./system/option.ini.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using IWshRuntimeLibrary;

namespace GameUpdater
{
    public partial class MainWindow : System.Windows.Window
    {

        /// <summary>
        /// Set by the checkbox1 handlers: 1 while the box is checked, -1 otherwise. The fast and
        /// full check handlers end client processes only when this is exactly 1 and their own
        /// Globals switch is also on.
        /// </summary>
        private int KillL2Pr = -1;

        /// <summary>
        /// The steps run in a fixed order. The self-update branch comes before InitializeComponent,
        /// so a copy started as "new.&lt;name&gt;" replaces the plain file and exits without
        /// building its window. The language is chosen before RefreshUI and before the first-run
        /// dialogs, because both read their text through UILanguage.
        /// </summary>
        public MainWindow()
        {
            // Both paths are relative, so they resolve against the process's current directory,
            // which need not be the folder that holds the executable.
            string Prog_log = @".\DownloadLog.txt";
            string Prog_readme = @".\ReadMe.txt";

            if(Globals.CreateReadMe)
            {
                #region файл ReadMe
                // Passing false overwrites any existing ReadMe.txt on each start instead of
                // appending to it. The text is written with Encoding.Default, so how the Cyrillic
                // lines are stored depends on the encoding that property gives at run time.
                using (StreamWriter outputFile = new StreamWriter(Prog_readme, false, Encoding.Default))
                {
                    outputFile.WriteLine(@"[Game Commands]");
                    outputFile.WriteLine(@"");
                    outputFile.WriteLine(@" .menu - открывает меню , в котором можно включить защиту аккаунта , зарегестрироваться в ТВТ, посмотреть статус РБ и т.д.");
                    outputFile.WriteLine(@" .offline_shop - активация оффлайн-торговли (так же оффлайн-торговля активируется автоматически при выходе из игры)");
                    outputFile.WriteLine(@" .rune - информация о бонусах от рун");
                    outputFile.WriteLine(@" .timeleft - информация о временных предметах");
                    outputFile.WriteLine(@"-----------------------------------");
                    outputFile.WriteLine(@" .divorce - расторжение брака");
                    outputFile.WriteLine(@"-----------------------------------");
                    outputFile.WriteLine(@" .cwh_add - выдача доступа к клановому складу ");
                    outputFile.WriteLine(@" .cwh_del - удаление доступа к клановому складу ");
                    outputFile.WriteLine(@" .cwh_list - список игроков, имеющих доступ к клановому складу");
                    outputFile.WriteLine(@"-----------------------------------");
                    outputFile.WriteLine(@" .wname - подписать окно Lineage 2 любым именем");
                    outputFile.WriteLine(@" .at - включает режим привязки персонажей");
                    outputFile.WriteLine(@" .flush - очистка кэша клиента");
                    outputFile.WriteLine(@" .fix - возвращает персонажа на реальную точку в случае провала под текстуры клиента");
                    outputFile.WriteLine(@" .ping - информация о пинге");
                    outputFile.WriteLine(@" .visual - включает\отключает отображение визуал сетов");
                }
                #endregion
            }

            // The log from the previous run is removed on every start, so each run begins without
            // a DownloadLog.txt.
            if (File.Exists(Prog_log))
                File.Delete(Prog_log);

            if (Globals.RemoveReadOnly)
            {
                // Starts at the current directory and walks every subfolder below it;
                // ClearReadOnly shows what gets reset.
                DirectoryInfo di = new DirectoryInfo("./");
                ClearReadOnly(di);
            }

            //обновление лаунчера из файла с префиксом new.
            var appExeName = Path.GetFileName(Assembly.GetExecutingAssembly().CodeBase);
            // CodeBase is a file URI, and Path.GetFileName takes its last segment, so a launcher
            // run as "...\new.Updater.exe" gets "new.Updater.exe" here. A name that starts with
            // "new." is treated as a staged copy that replaces the plain-named file.
            if (appExeName.StartsWith("new.")) 
            {
                // Replace strips the prefix, so "new.Updater.exe" becomes "Updater.exe". The
                // result is a bare name, so it is resolved in the current directory.
                var plainName = appExeName.Replace("new.", "");

                // This retries until the old file is gone, because the copy that started this one
                // may still hold it open while it shuts down. A failed delete is tried again after a
                // short pause; after about five seconds the last error is thrown.
                int tries = 0;
                while (File.Exists(plainName))
                {
                    try
                    {
                        File.Delete(plainName);
                    }
                    catch
                    {
                        // tries counts failures only. The 100th failure rethrows after 99 pauses
                        // of 50 ms, about 4.95 s in all, and that exception leaves the
                        // constructor. A delete that succeeds ends the loop through the Exists
                        // check.
                        if (++tries == 100) throw;
                        System.Threading.Thread.Sleep(50);
                    }
                }


                // The loop above exits only once plainName is gone, so this copy without overwrite
                // does not meet an existing target. The running "new." file stays in place; the
                // plain copy deletes it on its next start in the else branch below.
                File.Copy(appExeName, plainName);
                string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, plainName);
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                    Verb = "runas",
                    FileName = fileName,
                    UseShellExecute = true
                };
                // Verb "runas" only works with UseShellExecute set to true. If the elevation
                // prompt is declined, this copy still closes.
                try
                {
                    // Only error 1223, the Win32 code for a cancelled operation, is swallowed. Any
                    // other failure to start the process propagates out of the constructor.
                    Process.Start(psi);
                }
                catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
                {
                }

                // Shutdown only asks the application to close. The return is what stops the rest
                // of the constructor, including InitializeComponent and the update start, from
                // running in this copy.
                Application.Current.Shutdown();
                return;
            }
            else
            {
                // The plain-named copy clears away the staged "new." file, with the same retry as
                // above, but gives up quietly. For example, "Updater.exe" deletes "new.Updater.exe".
                int tries = 0;
                while (File.Exists("new." + appExeName))
                {
                    try
                    {
                        File.Delete("new." + appExeName);
                    }
                    catch
                    {
                        // Unlike the branch above, the hundredth failure breaks out and startup
                        // goes on. The staged file is left where it is, and the same loop tries
                        // again on the next start.
                        if (++tries == 100) break;
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
        
            // Builds the controls declared in XAML. Every named element used below and in
            // RefreshUI is null until this has run.
            InitializeComponent();


            // The window is its own data context, so bindings that fall back to it can reach
            // Title1. The controls listed next override that with the shared Download.Instance,
            // and WPF's inherited DataContext carries each override down to that control's
            // children.
            this.DataContext = this;
            anim.DataContext = Download.Instance;
            Progress1.DataContext = Download.Instance;
            Progress2.DataContext = Download.Instance;
            StatusLogin.DataContext = Download.Instance;
            StatusGame.DataContext = Download.Instance;
            Online.DataContext = Download.Instance;
            buttonCancel_eng.DataContext = Download.Instance;
            buttonCheck_eng.DataContext = Download.Instance;
            buttonFullCheck_eng.DataContext = Download.Instance;
            buttonFullCheck_eng2.DataContext = Download.Instance;
            buttonOtherCheck_eng.DataContext = Download.Instance;
            buttonOtherCheck_rus.DataContext = Download.Instance;
            buttonSkillpatchCheck_eng.DataContext = Download.Instance;
            buttonSkillpatchCheck_rus.DataContext = Download.Instance;
            buttonNoSleepPatchCheck_eng.DataContext = Download.Instance;
            buttonNoSleepPatchCheck_rus.DataContext = Download.Instance;
            buttonStart_eng.DataContext = Download.Instance;
            buttonCancel_rus.DataContext = Download.Instance;
            buttonCheck_rus.DataContext = Download.Instance;
            buttonFullCheck_rus.DataContext = Download.Instance;
            buttonFullCheck_rus2.DataContext = Download.Instance;
            buttonStart_rus.DataContext = Download.Instance;
            Label.DataContext = Download.Instance;
            buttonSkillPatchOn.DataContext = Download.Instance;
            buttonSkillPatchOff.DataContext = Download.Instance;
            buttonInterfacePatchOn.DataContext = Download.Instance;
            buttonInterfacePatchOff.DataContext = Download.Instance;
            buttonNoFramePatchOn.DataContext = Download.Instance;
            buttonNoFramePatchOff.DataContext = Download.Instance;
            buttonC4ArmorOn.DataContext = Download.Instance;
            buttonC4ArmorOff.DataContext = Download.Instance;
            buttonEnchantWpOn.DataContext = Download.Instance;
            buttonEnchantWpOff.DataContext = Download.Instance;
            buttonMyPatchOn.DataContext = Download.Instance;
            buttonMyPatchOff.DataContext = Download.Instance;
            label_percent1.DataContext = Download.Instance;
            label_percent2.DataContext = Download.Instance;


            // The language is chosen in this order: the saved Language key in the updater config;
            // if that names neither language, the UI culture when useAutoLanguage is set;
            // otherwise defaultRussian. The bool passed to SetRUS or SetENG is false only in the
            // two cases taken from the saved key.
            if (Globals.useLanguage)
            {
                // A missing key yields "null", which matches neither test. Matching is by
                // substring after ToLower, so a saved "Russian" becomes "russian" and selects
                // Russian. A value that contains both words also picks Russian, because that test
                // comes first.
                string language = IniFiles.GetValue("L2Updater", "Language", "null", IniFiles.GetUpdaterConfigName()).ToLower();
                if (language.Contains("russian"))
                    UILanguage.SetRUS(false);
                else if (language.Contains("english"))
                    UILanguage.SetENG(false);
                else
                {
                    if (Globals.useAutoLanguage)
                    {
                        // Only the exact culture name "ru-RU" selects Russian. Any other name,
                        // including other Russian-language cultures, falls through to English.
                        if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "ru-RU")
                            UILanguage.SetRUS(true);
                        else
                            UILanguage.SetENG(true);
                    }
                    else
                    if (Globals.defaultRussian)
                        UILanguage.SetRUS(true);
                    else
                        UILanguage.SetENG(true);
                }
            }
            else if (Globals.defaultRussian)
                UILanguage.SetRUS(true);
            else
                UILanguage.SetENG(true);

            // Must follow the language choice, because RefreshUI sets label text and control
            // visibility from the current UILanguage state.
            RefreshUI();


            if (Globals.linkCreate)
            {
                // Both flags default to true when the key is missing, which is how a first run is
                // detected.
                if (IniFiles.GetValue("L2Updater", "FirstRun", true, IniFiles.GetUpdaterConfigName()))
                {
                    if (IniFiles.GetValue("L2Updater", "WarningMessage", true, IniFiles.GetUpdaterConfigName()))
                    {
                        // The flag is cleared before the message box appears, so the warning is
                        // shown at most once, even if the app is closed while the box is open.
                        IniFiles.SetValue("L2Updater", "WarningMessage", false, IniFiles.GetUpdaterConfigName());
                        System.Windows.MessageBox.Show("RU:\nСейчас начнется загрузка служебных файлов. "
                            + " Для установки игрового клиента нажмите 'Скачать'.\n\n"
                            + "ENG:\nDownload of service files will now begin. Click 'Download' to install the game client.\n\n"
                            + "В случае возникновения проблем рекомендуем обращаться в тех. поддержку через личный кабинет. Будьте внимательны, администрация никогда не пишет игрокам в ПМ в игре, на почту или через личные сообщения форума.",
                            "Внимание!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    // FirstRun is cleared before the shortcut question, so declining it, or
                    // closing the app while it is shown, never brings the question back.
                    IniFiles.SetValue("L2Updater", "FirstRun", false, IniFiles.GetUpdaterConfigName());
                    // The default result is Yes, so pressing Enter creates the shortcut.
                    if (System.Windows.MessageBox.Show(UILanguage.GetVariable(12),
                        Globals.updaterName, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.Yes, MessageBoxOptions.None) == MessageBoxResult.Yes)
                    {
                        CreateDesktopShortcut();
                    }
                }
            }

            // The update starts come last, after the window and language are set up. When both
            // flags are on, StartUpdateSystem and StartUpdateSkill are called one after the other.
            // Refresh runs only when the data auto-update is off.
            if (Globals.useAutoUpdateOnStart)
            {
               Download.Instance.StartUpdateSystem();
            }
            if (Globals.useDataAutoUpdateOnStart)
            {
                Download.Instance.StartUpdateSkill();
            }
            else
            {
                Download.Instance.Refresh();
            }

        }
        //------------read only--------------
        void ClearReadOnly(DirectoryInfo parentDirectory)
        {
            // Recursive calls pass only entries returned by GetDirectories, so a null can come
            // only from a direct caller.
            if (parentDirectory == null) return;
            // FileAttributes.Normal replaces the whole attribute set, so hidden, system and
            // archive flags are cleared along with read-only. The folder itself is reset first,
            // then its files, then each subfolder recursively.
            parentDirectory.Attributes = FileAttributes.Normal;
            foreach (FileInfo fi in parentDirectory.GetFiles())
            {
                fi.Attributes = FileAttributes.Normal;
            }
            foreach (DirectoryInfo di in parentDirectory.GetDirectories())
            {
                ClearReadOnly(di);
            }
        }

        /// <summary>
        /// Read-only property. Because the window is its own DataContext, a binding to Title1 shows
        /// the configured updater name.
        /// </summary>
        public string Title1
        {
            get{ return Globals.updaterName;}
        }

        /* ярлык на рабочем столе */
        void CreateDesktopShortcut()
        {
            // WshShell is the Windows Script Host COM object from IWshRuntimeLibrary. The shortcut
            // is built in memory and nothing reaches the disk until Save is called.
            var shell = new WshShell();

            // For example, with updaterName "Game Updater" the shortcut path is "<Desktop>\Game
            // Updater.lnk". The format string supplies the backslash, because GetFolderPath
            // returns the folder without a trailing separator.
            string shortcutAddress = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + string.Format(@"\{0}.lnk", Globals.updaterName);
            // CreateShortcut returns a plain object. The as-cast yields null when that object
            // isn't an IWshShortcut, and then nothing is written.
            var shortcut = shell.CreateShortcut(shortcutAddress) as IWshShortcut;

            if (shortcut != null)
            {
                shortcut.Arguments = "";
                // Location is a plain file path, unlike the CodeBase URI used in the constructor,
                // and a plain path is the form a shortcut target takes.
                shortcut.TargetPath = Assembly.GetExecutingAssembly().Location;
                shortcut.WindowStyle = 1;    //1 - обычное окно, 7 - свернутое окно
                shortcut.Description = Globals.updaterName;
                // must be the exact folder the application is in
                shortcut.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // create it
                shortcut.Save();
            }
        }

        /// <summary>
        /// Called from the constructor and after every language or option change. It first calls
        /// reloadStatus, then sets the visibility of every language-specific and optional control.
        /// For the same control, later assignments override earlier ones, so the status blocks at
        /// the end decide the final state of the captions set near the top.
        /// </summary>
        public void RefreshUI()
        {
            Download.Instance.reloadStatus();
            //----ru/eng settings----
            progress1Label.Content = UILanguage.GetVariable(10);
            progress2Label.Content = UILanguage.GetVariable(11);

            // isEngUI and isRusUI return Visibility values that are assigned directly, so each
            // control follows whichever language check it is paired with.
            buttonCancel_eng.Visibility = UILanguage.isEngUI();
            buttonCheck_eng.Visibility = UILanguage.isEngUI();
            buttonStart_eng.Visibility = UILanguage.isEngUI();
            


            // These three captions, and the three Russian ones below, are set again by the
            // useOnline, useLoginStatus and useGameStatus blocks at the end, which replace these
            // values.
            loginText_eng.Visibility = UILanguage.isEngUI();
            gameText_eng.Visibility = UILanguage.isEngUI();
            onlineText_eng.Visibility = UILanguage.isEngUI();

            buttonCancel_rus.Visibility = UILanguage.isRusUI();
            buttonCheck_rus.Visibility = UILanguage.isRusUI();
            buttonStart_rus.Visibility = UILanguage.isRusUI();

            loginText_rus.Visibility = UILanguage.isRusUI();
            gameText_rus.Visibility = UILanguage.isRusUI();
            onlineText_rus.Visibility = UILanguage.isRusUI();


            // Every refresh resets each patch pair to On visible and Off hidden, whatever patch
            // files are currently in place. Because the option handlers call RefreshUI, they reset
            // these toggles too.
            buttonSkillPatchOn.Visibility = Visibility.Visible;
            buttonSkillPatchOff.Visibility = Visibility.Hidden;
            buttonInterfacePatchOn.Visibility = Visibility.Visible;
            buttonInterfacePatchOff.Visibility = Visibility.Hidden;
            buttonNoFramePatchOn.Visibility = Visibility.Visible;
            buttonNoFramePatchOff.Visibility = Visibility.Hidden;
            buttonC4ArmorOn.Visibility = Visibility.Visible;
            buttonC4ArmorOff.Visibility = Visibility.Hidden;
            buttonEnchantWpOn.Visibility = Visibility.Visible;
            buttonEnchantWpOff.Visibility = Visibility.Hidden;
            buttonMyPatchOn.Visibility = Visibility.Visible;
            buttonMyPatchOff.Visibility = Visibility.Hidden;

            // Hidden keeps an element's layout space, unlike Collapsed, so hiding a label or
            // button here never shifts its neighbours.
            if (Globals.showPercent)
            { 
                label_percent1.Visibility = Visibility.Visible;
                label_percent2.Visibility = Visibility.Visible;
            }
            else
            {
                label_percent1.Visibility = Visibility.Hidden;
                label_percent2.Visibility = Visibility.Hidden;
            }

            // anim is bound to Download.Instance in the constructor; here only its visibility
            // follows useAnimation.
            if (Globals.useAnimation)
            {
                anim.Visibility = Visibility.Visible;

            }
            else
            {
                anim.Visibility = Visibility.Hidden;
            }

            

            // The full-check buttons come in two pairs per language. All four follow
            // useFullUpdate, and when it is off they are hidden in both languages.
            if (Globals.useFullUpdate)
            {
                buttonFullCheck_eng.Visibility = UILanguage.isEngUI();
                buttonFullCheck_eng2.Visibility = UILanguage.isEngUI();
                buttonFullCheck_rus.Visibility = UILanguage.isRusUI();
                buttonFullCheck_rus2.Visibility = UILanguage.isRusUI();
            }
            else
            {
                buttonFullCheck_eng.Visibility = Visibility.Hidden;
                buttonFullCheck_eng2.Visibility = Visibility.Hidden;
                buttonFullCheck_rus.Visibility = Visibility.Hidden;
                buttonFullCheck_rus2.Visibility = Visibility.Hidden;
            }

            if (Globals.useOtherUpdate)
            {
                buttonOtherCheck_eng.Visibility = UILanguage.isEngUI();
                buttonOtherCheck_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                buttonOtherCheck_eng.Visibility = Visibility.Hidden;
                buttonOtherCheck_rus.Visibility = Visibility.Hidden;
            }

            if (Globals.useSkillpatchUpdate)
            {
                buttonSkillpatchCheck_eng.Visibility = UILanguage.isEngUI();
                buttonSkillpatchCheck_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                buttonSkillpatchCheck_eng.Visibility = Visibility.Hidden;
                buttonSkillpatchCheck_rus.Visibility = Visibility.Hidden;
            }

            if (Globals.useNoSleepPatchUpdate)
            {
                buttonNoSleepPatchCheck_eng.Visibility = UILanguage.isEngUI();
                buttonNoSleepPatchCheck_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                buttonNoSleepPatchCheck_eng.Visibility = Visibility.Hidden;
                buttonNoSleepPatchCheck_rus.Visibility = Visibility.Hidden;
            }

            // Each language switch has two controls that show in opposite cases: langRU_a with the
            // Russian interface and langRU with the English one, and langEN and langEN_a the other
            // way round. When useLanguage is off, all four are hidden, and the textRU/textENG
            // family keeps whatever visibility it has.
            if (Globals.useLanguage)
            {
                langRU_a.Visibility = UILanguage.isRusUI();
                langRU.Visibility = UILanguage.isEngUI();
                langEN_a.Visibility = UILanguage.isEngUI();
                langEN.Visibility = UILanguage.isRusUI();

                textRU.Visibility = UILanguage.isRusUI();
                textENG.Visibility = UILanguage.isEngUI();
                textPatchRU.Visibility = UILanguage.isRusUI();
                textPatchENG.Visibility = UILanguage.isEngUI();
                textClientRU.Visibility = UILanguage.isRusUI();
                textClientENG.Visibility = UILanguage.isEngUI();
            }
            else
            {
                langEN.Visibility = Visibility.Hidden;
                langEN_a.Visibility = Visibility.Hidden;
                langRU.Visibility = Visibility.Hidden;
                langRU_a.Visibility = Visibility.Hidden;
            }

            // An empty URL hides both language variants of its button; any other value shows the
            // variant for the current language. The same rule repeats for addURL0 through addURL9,
            // which match the ten addButton click handlers.
            if (Globals.addURL0 != "")
            {
                addButton0_eng.Visibility = UILanguage.isEngUI();
                addButton0_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                addButton0_eng.Visibility = Visibility.Hidden;

                addButton0_rus.Visibility = Visibility.Hidden;

            }

            if (Globals.addURL1 != "")
            {
                addButton1_eng.Visibility = UILanguage.isEngUI();
                addButton1_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                addButton1_eng.Visibility = Visibility.Hidden;

                addButton1_rus.Visibility = Visibility.Hidden;

            }

            if (Globals.addURL2 != "")
            {
                addButton2_eng.Visibility = UILanguage.isEngUI();
                addButton2_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                addButton2_eng.Visibility = Visibility.Hidden;

                addButton2_rus.Visibility = Visibility.Hidden;
            }

            if (Globals.addURL3 != "")
            {
                addButton3_eng.Visibility = UILanguage.isEngUI();
                addButton3_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                addButton3_eng.Visibility = Visibility.Hidden;

                addButton3_rus.Visibility = Visibility.Hidden;
            }

            if (Globals.addURL4 != "")
            {
                addButton4_eng.Visibility = UILanguage.isEngUI();
                addButton4_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                addButton4_eng.Visibility = Visibility.Hidden;

                addButton4_rus.Visibility = Visibility.Hidden;

            }

            if (Globals.addURL5 != "")
            {
                addButton5_eng.Visibility = UILanguage.isEngUI();
                addButton5_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                addButton5_eng.Visibility = Visibility.Hidden;

                addButton5_rus.Visibility = Visibility.Hidden;

            }

            if (Globals.addURL6 != "")
            {
                addButton6_eng.Visibility = UILanguage.isEngUI();
                addButton6_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                addButton6_eng.Visibility = Visibility.Hidden;

                addButton6_rus.Visibility = Visibility.Hidden;

            }

            if (Globals.addURL7 != "")
            {
                addButton7_eng.Visibility = UILanguage.isEngUI();
                addButton7_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                addButton7_eng.Visibility = Visibility.Hidden;

                addButton7_rus.Visibility = Visibility.Hidden;

            }

            if (Globals.addURL8 != "")
            {
                addButton8_eng.Visibility = UILanguage.isEngUI();
                addButton8_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                addButton8_eng.Visibility = Visibility.Hidden;

                addButton8_rus.Visibility = Visibility.Hidden;

            }

            if (Globals.addURL9 != "")
            {
                addButton9_eng.Visibility = UILanguage.isEngUI();
                addButton9_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                addButton9_eng.Visibility = Visibility.Hidden;

                addButton9_rus.Visibility = Visibility.Hidden;

            }

            // These last three blocks run after the caption assignments near the top, so they
            // decide the final visibility of the online, login and game captions and of their
            // status controls.
            if (Globals.useOnline)
            {
                Online.Visibility = Visibility.Visible;
                onlineText_eng.Visibility = UILanguage.isEngUI();
                onlineText_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                Online.Visibility = Visibility.Hidden;
                onlineText_eng.Visibility = Visibility.Hidden;
                onlineText_rus.Visibility = Visibility.Hidden;
            }

            if (Globals.useLoginStatus)
            {
                StatusLogin.Visibility = Visibility.Visible;
                loginText_eng.Visibility = UILanguage.isEngUI();
                loginText_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                StatusLogin.Visibility = Visibility.Hidden;
                loginText_eng.Visibility = Visibility.Hidden;
                loginText_rus.Visibility = Visibility.Hidden;
            }

            if (Globals.useGameStatus)
            {
                StatusGame.Visibility = Visibility.Visible;
                gameText_eng.Visibility = UILanguage.isEngUI();
                gameText_rus.Visibility = UILanguage.isRusUI();
            }
            else
            {
                StatusGame.Visibility = Visibility.Hidden;
                gameText_eng.Visibility = Visibility.Hidden;
                gameText_rus.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Static, so it uses no window state; the folder comes from the current UILanguage. For
        /// example, with the Russian interface, systemPathRUS "system" and gameEXE "game.exe", it
        /// starts "&lt;BaseDirectory&gt;\system\game.exe" with "&lt;BaseDirectory&gt;\system" as
        /// the working directory. Any exception from Process.Start goes to the caller.
        /// </summary>
        public static void StartGame()
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UILanguage.isRUS() ? Globals.systemPathRUS : Globals.systemPathENG, Globals.gameEXE);
            string workingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UILanguage.isRUS() ? Globals.systemPathRUS : Globals.systemPathENG);
            // Verb "runas" requests elevation and needs UseShellExecute set to true.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                WorkingDirectory = workingDirectory,
                Verb = "runas",
                FileName = fileName,
                UseShellExecute = true
            };
            // Declining the elevation prompt throws a Win32Exception with code 1223, which both
            // start handlers catch.
            Process.Start(psi);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the user drag the window by any area that raises this event. It must
            // be called while the left button is down, which holds here because it runs from the
            // button-down event.
            DragMove();
        }

        //старт eng
        private void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            // Every user-started action in this window clears Autostart on the shared Download
            // instance before it does anything else.
            Download.Instance.Autostart = false;

            // With useSingleFolder, the game's localization.ini inside the chosen system folder
            // gets the language token (rusForIni or engForIni) before launch.
            if (Globals.useSingleFolder)
            {
                string Prog_config_File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UILanguage.isRUS() ? Globals.systemPathRUS : Globals.systemPathENG, "localization.ini");
                IniFiles.SetValue("LanguageSet", "Language", UILanguage.isRUS() ? Globals.rusForIni : Globals.engForIni, Prog_config_File);
            }

            try
            {
                // A declined elevation prompt returns early, so the launcher stays open even when
                // ShutdownOnStart is set. Other start errors are not caught here.
                StartGame();
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
            {
                return; // the elevation prompt was declined
            }
            if (Globals.ShutdownOnStart)
            {
                Application.Current.Shutdown();
            }
        }

        //старт rus
        private void ButtonStart_ClickRus(object sender, RoutedEventArgs e)
        {
            Download.Instance.Autostart = false;

            if (Globals.useSingleFolder)
            {
                string Prog_config_File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UILanguage.isRUS() ? Globals.systemPathRUS : Globals.systemPathENG, "localization.ini");
                IniFiles.SetValue("LanguageSet", "Language", UILanguage.isRUS() ? Globals.rusForIni : Globals.engForIni, Prog_config_File);
                // This line is the only difference from ButtonStart_Click: it also saves "Russian"
                // as the launcher language, and only inside the useSingleFolder branch.
                IniFiles.SetValue("L2Updater", "Language", "Russian", IniFiles.GetUpdaterConfigName());
            }

            try
            {
                StartGame();
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
            {
                return; // the elevation prompt was declined
            }
            if (Globals.ShutdownOnStart)
            {
                Application.Current.Shutdown();
            }
        }

        //свернуть
        private void ButtonHide_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        //закрыть
        public void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            // The current language is saved first, so the next start finds it through the
            // constructor's saved-key check.
            IniFiles.SetValue("L2Updater", "Language", UILanguage.isRUS() ? "Russian" : "English", IniFiles.GetUpdaterConfigName());
            // Cancel is set before stopDownload, and the thread then sleeps 100 ms on the UI
            // thread before Shutdown. ButtonCancel_Click starts with the same first two steps.
            Download.Instance.Cancel = true;
            Download.Instance.stopDownload();
            System.Threading.Thread.Sleep(100);
            Application.Current.Shutdown();
        }

        
        private void ButtonCheck_Click(object sender, RoutedEventArgs e)
        {
            // Client processes are ended only when the Globals switch for this check is on and
            // checkbox1 is checked. GetProcessesByName takes names without the .exe extension and
            // returns every match, so each running instance of either name is ended.
            if (Globals.KillL2OnFastCheck && (KillL2Pr == 1))
            {
                foreach (Process p in Process.GetProcessesByName("l2.bin"))
                {
                    p.Kill();
                }
                foreach (Process p in Process.GetProcessesByName("l2"))
                {
                    p.Kill();
                }
            }

            Download.Instance.Autostart = false;
            Download.Instance.StartUpdateSystem();
        }


        private void ButtonCheck_Skill(object sender, RoutedEventArgs e)
        {

            Download.Instance.Autostart = false;

            // This is the same entry point the constructor calls when useDataAutoUpdateOnStart is
            // set.
            Download.Instance.StartUpdateSkill();
        }

        private void ButtonCheck_NoSleep(object sender, RoutedEventArgs e)
        {
            Download.Instance.Autostart = false;
            // Each check button maps to one Download entry point: fast to StartUpdateSystem, full
            // to StartUpdateSystemFull, skill to StartUpdateSkill, NoSleep to StartUpdateNoSleep
            // and other to StartUpdateOther. Only the fast and full checks may end client
            // processes first.
            Download.Instance.StartUpdateNoSleep();
        }

        
        private void ButtonFullCheck_Click(object sender, RoutedEventArgs e)
        {

            

            // Same kill rule as ButtonCheck_Click, but switched by KillL2OnFullCheck instead of
            // KillL2OnFastCheck.
            if (Globals.KillL2OnFullCheck && (KillL2Pr == 1))
            {
                foreach (Process p in Process.GetProcessesByName("l2.bin"))
                {
                    p.Kill();
                }
                foreach (Process p in Process.GetProcessesByName("l2"))
                {
                    p.Kill();
                }
            }

            Download.Instance.Autostart = false;
             
            Download.Instance.StartUpdateSystemFull();
        }

        private void ButtonOtherCheck_Click(object sender, RoutedEventArgs e)
        {
            Download.Instance.Autostart = false;

            Download.Instance.StartUpdateOther();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Download.Instance.Autostart = false;
            Download.Instance.Cancel = true;
            Download.Instance.stopDownload();
            // The order is: clear Autostart, flag Cancel, stop the download, then update the
            // status label.
            Download.Instance.statusLabel(1);
        }

        private void addButton0_Click(object sender, RoutedEventArgs e)
        {
            // Passes the configured string straight to Process.Start. RefreshUI shows this button,
            // and the nine like it below, only when its string is non-empty.
            System.Diagnostics.Process.Start(Globals.addURL0);
        }

        private void addButton1_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Globals.addURL1);
        }

        private void addButton2_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Globals.addURL2);
        }

        private void addButton3_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Globals.addURL3);
        }

        private void addButton4_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Globals.addURL4);
        }

        private void addButton5_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Globals.addURL5);
        }

        private void addButton6_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Globals.addURL6);
        }

        private void addButton7_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Globals.addURL7);
        }

        private void addButton8_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Globals.addURL8);
        }

        private void addButton9_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Globals.addURL9);
        }









        //------RU/ENG Interface--------

        private void langRU_Click(object sender, RoutedEventArgs e)
        {
            // SetRUS(true) followed by RefreshUI redraws every language-dependent control. The
            // choice reaches the updater config only on exit through ButtonExit_Click, or through
            // the Russian start button.
            UILanguage.SetRUS(true);
            RefreshUI();
        }

        private void Menu1rusOn(object sender, RoutedEventArgs e)
        {

        }

        private void Menu1engOn(object sender, RoutedEventArgs e)
        {

        }


        //-------options--------
        private void StartupFullScreenOn(object sender, RoutedEventArgs e)
        {
            // option.ini is addressed relative to the current directory and only inside ./system,
            // unlike the patch handlers, which write to both system folders. The three mode On
            // handlers keep Updater/Borderless, Updater/OpenWindow and Video/StartupFullScreen
            // exclusive: each sets its own key True and the other two False, and each resets the
            // viewport start to 0,0.
            string file = @"./system/option.ini";

            IniFiles.SetValue("Updater", "Borderless", "False", file);
            IniFiles.SetValue("Updater", "OpenWindow", "False", file);

            IniFiles.SetValue("Video", "StartupFullScreen", "True", file);
            IniFiles.SetValue("Video", "UseBorderlessWindow", "False", file);

            IniFiles.SetValue("Video", "GamePlayViewportStartX", "0", file);
            IniFiles.SetValue("Video", "GamePlayViewportStartY", "0", file);

            RefreshUI();
        }

        private void StartupFullScreenOff(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            // The Off handlers write fewer keys than the On handlers. This one writes only
            // StartupFullScreen False and the viewport origin, and leaves the Updater keys as they
            // were.
            IniFiles.SetValue("Video", "StartupFullScreen", "False", file);
            

            IniFiles.SetValue("Video", "GamePlayViewportStartX", "0", file);
            IniFiles.SetValue("Video", "GamePlayViewportStartY", "0", file);

            RefreshUI();
        }



        private void UseBorderlessWindowOn(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            // The launcher's own Updater/Borderless key is set True while the client's
            // Video/UseBorderlessWindow is written False. Window frame and screen flashes are
            // turned off with it, and fullscreen is cleared.
            IniFiles.SetValue("Updater", "Borderless", "True", file);
            IniFiles.SetValue("Video", "UseBorderlessWindow", "False", file);
            IniFiles.SetValue("Updater", "OpenWindow", "False", file);
            IniFiles.SetValue("Eglobal", "UseWindowFrame", "False", file);
            IniFiles.SetValue("Eglobal", "ScreenFlashes", "False", file);

            IniFiles.SetValue("Video", "StartupFullScreen", "False", file);

            IniFiles.SetValue("Video", "GamePlayViewportStartX", "0", file);
            IniFiles.SetValue("Video", "GamePlayViewportStartY", "0", file);


            RefreshUI();
        }

        private void UseBorderlessWindowOff(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            // Reverses the frame and screen-flash keys set by UseBorderlessWindowOn, but leaves
            // StartupFullScreen and OpenWindow untouched.
            IniFiles.SetValue("Updater", "Borderless", "False", file);
            IniFiles.SetValue("Video", "UseBorderlessWindow", "False", file);

            IniFiles.SetValue("Eglobal", "UseWindowFrame", "True", file);
            IniFiles.SetValue("Eglobal", "ScreenFlashes", "True", file);

            IniFiles.SetValue("Video", "GamePlayViewportStartX", "0", file);
            IniFiles.SetValue("Video", "GamePlayViewportStartY", "0", file);





            RefreshUI();
        }

        private void OpenWindowModeOn(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            // Turns the window frame and screen flashes on, and turns both fullscreen and
            // borderless off.
            IniFiles.SetValue("Updater", "Borderless", "False", file);
            IniFiles.SetValue("Updater", "OpenWindow", "True", file);

            IniFiles.SetValue("Video", "StartupFullScreen", "False", file);
            IniFiles.SetValue("Video", "UseBorderlessWindow", "False", file);
            IniFiles.SetValue("Eglobal", "UseWindowFrame", "True", file);
            IniFiles.SetValue("Eglobal", "ScreenFlashes", "True", file);

            IniFiles.SetValue("Video", "GamePlayViewportStartX", "0", file);
            IniFiles.SetValue("Video", "GamePlayViewportStartY", "0", file);






            RefreshUI();
        }

        private void OpenWindowModeOff(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            // Writes StartupFullScreen False as well as clearing OpenWindow, so turning this mode
            // off never switches fullscreen on.
            IniFiles.SetValue("Video", "StartupFullScreen", "False", file);
            IniFiles.SetValue("Updater", "OpenWindow", "False", file);

            IniFiles.SetValue("Video", "GamePlayViewportStartX", "0", file);
            IniFiles.SetValue("Video", "GamePlayViewportStartY", "0", file);

            RefreshUI();
        }



        private void UseWindowFrameOn(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            // Each of these four handlers flips a single key. Because they end with RefreshUI,
            // they also reset the patch toggle buttons.
            IniFiles.SetValue("Eglobal", "UseWindowFrame", "True", file);

            RefreshUI();
        }

        private void UseWindowFrameOff(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            IniFiles.SetValue("Eglobal", "UseWindowFrame", "False", file);

            RefreshUI();
        }

        private void ScreenFlashesOn(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            IniFiles.SetValue("Eglobal", "ScreenFlashes", "True", file);

            RefreshUI();
        }

        private void ScreenFlashesOff(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            IniFiles.SetValue("Eglobal", "ScreenFlashes", "False", file);

            RefreshUI();
        }

        private void TextureDetailmin(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            // The three presets write the same keys, with preset set to 0, 1 and 2. ClippingRange
            // values rise from min to max: Terrain 4, 6, 6.5; Actor 4, 5, 6; StaticMesh 2, 3, 4;
            // StaticMeshLod 4, 5, 6. This preset does not write EffectDetail, so that key keeps
            // the value left by the previous preset or by the client.
            IniFiles.SetValue("Video", "preset", "0", file);
            IniFiles.SetValue("Video", "AntiAliasing", "0", file);
            IniFiles.SetValue("Video", "TextureDetail", "2", file);
            IniFiles.SetValue("Video", "ModelDetail", "1", file);
            IniFiles.SetValue("Video", "SkipAnim", "1", file);
            IniFiles.SetValue("Video", "PawnShadow", "False", file);
            IniFiles.SetValue("Video", "RenderDeco", "False", file);
            IniFiles.SetValue("Video", "WeatherEffect", "0", file);
            IniFiles.SetValue("Video", "TerrainClippingRange", "4", file);
            IniFiles.SetValue("Video", "EffectType", "0", file);
            IniFiles.SetValue("Video", "IsUseEffect", "False", file);
            IniFiles.SetValue("Video", "L2Shader", "False", file);
            IniFiles.SetValue("Video", "S30DOFBOX", "False", file);
            IniFiles.SetValue("Video", "S30WaterEffectBox", "False", file);
            IniFiles.SetValue("ClippingRange", "Terrain", "4.000000", file);
            IniFiles.SetValue("ClippingRange", "Actor", "4.000000", file);
            IniFiles.SetValue("ClippingRange", "StaticMesh", "2.000000", file);
            IniFiles.SetValue("ClippingRange", "StaticMeshLod", "4.000000", file);

            RefreshUI();
        }

        private void TextureDetailmid(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            IniFiles.SetValue("Video", "preset", "1", file);
            IniFiles.SetValue("Video", "AntiAliasing", "1", file);
            IniFiles.SetValue("Video", "TextureDetail", "1", file);
            IniFiles.SetValue("Video", "ModelDetail", "0", file);
            IniFiles.SetValue("Video", "SkipAnim", "0", file);
            IniFiles.SetValue("Video", "EffectDetail", "1", file);
            IniFiles.SetValue("Video", "PawnShadow", "False", file);
            IniFiles.SetValue("Video", "RenderDeco", "True", file);
            IniFiles.SetValue("Video", "WeatherEffect", "2", file);
            IniFiles.SetValue("Video", "TerrainClippingRange", "2", file);
            IniFiles.SetValue("Video", "EffectType", "2", file);
            IniFiles.SetValue("Video", "IsUseEffect", "True", file);
            IniFiles.SetValue("Video", "L2Shader", "True", file);
            IniFiles.SetValue("Video", "S30DOFBOX", "False", file);
            IniFiles.SetValue("Video", "S30WaterEffectBox", "False", file);
            IniFiles.SetValue("ClippingRange", "Terrain", "6.000000", file);
            IniFiles.SetValue("ClippingRange", "Actor", "5.000000", file);
            IniFiles.SetValue("ClippingRange", "StaticMesh", "3.000000", file);
            IniFiles.SetValue("ClippingRange", "StaticMeshLod", "5.000000", file);

            RefreshUI();
        }

        private void TextureDetailmax(object sender, RoutedEventArgs e)
        {
            string file = @"./system/option.ini";

            IniFiles.SetValue("Video", "preset", "2", file);
            IniFiles.SetValue("Video", "AntiAliasing", "2", file);
            IniFiles.SetValue("Video", "TextureDetail", "0", file);
            IniFiles.SetValue("Video", "ModelDetail", "0", file);
            IniFiles.SetValue("Video", "SkipAnim", "0", file);
            IniFiles.SetValue("Video", "EffectDetail", "0", file);
            IniFiles.SetValue("Video", "PawnShadow", "True", file);
            IniFiles.SetValue("Video", "RenderDeco", "True", file);
            IniFiles.SetValue("Video", "WeatherEffect", "1", file);
            IniFiles.SetValue("Video", "TerrainClippingRange", "0", file);
            IniFiles.SetValue("Video", "EffectType", "1", file);
            IniFiles.SetValue("Video", "IsUseEffect", "True", file);
            IniFiles.SetValue("Video", "L2Shader", "True", file);
            IniFiles.SetValue("Video", "S30DOFBOX", "True", file);
            IniFiles.SetValue("Video", "S30WaterEffectBox", "True", file);
            IniFiles.SetValue("ClippingRange", "Terrain", "6.500000", file);
            IniFiles.SetValue("ClippingRange", "Actor", "6.000000", file);
            IniFiles.SetValue("ClippingRange", "StaticMesh", "4.000000", file);
            IniFiles.SetValue("ClippingRange", "StaticMeshLod", "6.000000", file);

            RefreshUI();
        }

        private void langEN_Click(object sender, RoutedEventArgs e)
        {
            UILanguage.SetENG(true);
            RefreshUI();
        }




        //--------------патчи C4-----------------

        private void SkillPatchOn(object sender, RoutedEventArgs e)
        {
            // GetFiles with an exact file name returns zero or one entry. A missing source file
            // leaves the loop empty and nothing is copied, while a missing folder throws
            // DirectoryNotFoundException. The file overwrites the copies in both ./system and
            // ./system_eng.
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/skillpatch/system/");
            FileInfo[] FilesPatch = dirPatch.GetFiles("skillgrp.dat");

                foreach (System.IO.FileInfo file in FilesPatch)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng/" + file.Name, true);
                }

            // The toggle swaps to the Off button only after both copies succeed. An exception from
            // CopyTo leaves the buttons as they were.
            buttonSkillPatchOn.Visibility = Visibility.Hidden;
            buttonSkillPatchOff.Visibility = Visibility.Visible;
        }

        private void SkillPatchOff(object sender, RoutedEventArgs e)
        {
            // Off copies the file back from ./data/patch/c4_original. Every Off handler in this
            // group uses that folder except C4ArmorOff.
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/c4_original/system/");
            FileInfo[] FilesPatch = dirPatch.GetFiles("skillgrp.dat");

                foreach (System.IO.FileInfo file in FilesPatch)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng/" + file.Name, true);
                }

            buttonSkillPatchOn.Visibility = Visibility.Visible;
            buttonSkillPatchOff.Visibility = Visibility.Hidden;
        }



        private void InterfacePatchOn(object sender, RoutedEventArgs e)
        {
            // The interface texture lives only in ./systextures, so this pair writes a single
            // destination.
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/Interface_patch/systextures/");
            FileInfo[] FilesPatch = dirPatch.GetFiles("L2UI_CH3.utx");

                foreach (System.IO.FileInfo file in FilesPatch)
                {
                    file.CopyTo("./systextures/" + file.Name, true);
                }

            buttonInterfacePatchOn.Visibility = Visibility.Hidden;
            buttonInterfacePatchOff.Visibility = Visibility.Visible;
        }

        private void InterfacePatchOff(object sender, RoutedEventArgs e)
        {
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/c4_original/systextures/");
            FileInfo[] FilesPatch = dirPatch.GetFiles("L2UI_CH3.utx");

                foreach (System.IO.FileInfo file in FilesPatch)
                {
                    file.CopyTo("./systextures/" + file.Name, true);
                }

            buttonInterfacePatchOn.Visibility = Visibility.Visible;
            buttonInterfacePatchOff.Visibility = Visibility.Hidden;
        }



        private void NoFramePatchOn(object sender, RoutedEventArgs e)
        {
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/no_frame/system/");
            FileInfo[] FilesPatch = dirPatch.GetFiles("L2.ini");
            // Both files come from the same folder, and each one is copied into both system
            // folders.
            FileInfo[] FilesPatch2 = dirPatch.GetFiles("Option.ini");

                foreach (System.IO.FileInfo file in FilesPatch)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng//" + file.Name, true);
                }
                foreach (System.IO.FileInfo file in FilesPatch2)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng//" + file.Name, true);
                }

            buttonNoFramePatchOn.Visibility = Visibility.Hidden;
            buttonNoFramePatchOff.Visibility = Visibility.Visible;
        }

        private void NoFramePatchhOff(object sender, RoutedEventArgs e)
        {
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/c4_original/system/");
            FileInfo[] FilesPatch = dirPatch.GetFiles("L2.ini");
            FileInfo[] FilesPatch2 = dirPatch.GetFiles("Option.ini");

                foreach (System.IO.FileInfo file in FilesPatch)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng//" + file.Name, true);
                }
                foreach (System.IO.FileInfo file in FilesPatch2)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng//" + file.Name, true);
                }

            buttonNoFramePatchOn.Visibility = Visibility.Visible;
            buttonNoFramePatchOff.Visibility = Visibility.Hidden;
        }




        private void NoSleepPatchOn(object sender, RoutedEventArgs e)
        {
            // Unlike the other patch handlers, this pair does not change any button visibility.
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/nosleep_patch/system/");
            FileInfo[] FilesPatch = dirPatch.GetFiles("L2.exe");
            FileInfo[] FilesPatch2 = dirPatch.GetFiles("nosleep.dll");

                foreach (System.IO.FileInfo file in FilesPatch)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng//" + file.Name, true);
                }
                foreach (System.IO.FileInfo file in FilesPatch2)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng//" + file.Name, true);
                }
        }

        private void NoSleepPatchOff(object sender, RoutedEventArgs e)
        {
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/c4_original/system/");
            // Restores only L2.exe. The nosleep.dll that NoSleepPatchOn copied stays in both
            // system folders.
            FileInfo[] FilesPatch = dirPatch.GetFiles("L2.exe");

                foreach (System.IO.FileInfo file in FilesPatch)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng//" + file.Name, true);
                }
        }



        private void C4ArmorOn(object sender, RoutedEventArgs e)
        {
            // This pair runs the other way round from the rest: On copies armorgrp.dat from
            // c4_original, and Off copies it from ./data/patch/armor.
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/c4_original/system/");
            FileInfo[] FilesPatch = dirPatch.GetFiles("armorgrp.dat");

                foreach (System.IO.FileInfo file in FilesPatch)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng//" + file.Name, true);
                }

            buttonC4ArmorOn.Visibility = Visibility.Hidden;
            buttonC4ArmorOff.Visibility = Visibility.Visible;
        }

        private void C4ArmorOff(object sender, RoutedEventArgs e)
        {
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/armor/system/");
            FileInfo[] FilesPatch = dirPatch.GetFiles("armorgrp.dat");

            foreach (System.IO.FileInfo file in FilesPatch)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng//" + file.Name, true);
                }

            buttonC4ArmorOn.Visibility = Visibility.Visible;
            buttonC4ArmorOff.Visibility = Visibility.Hidden;
        }




        private void EnchantWpOn(object sender, RoutedEventArgs e)
        {
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/enchant_wp/system/");
            FileInfo[] FilesPatch = dirPatch.GetFiles("env.int");

            foreach (System.IO.FileInfo file in FilesPatch)
                {
                    // env.int goes into both system folders, like the other system-file patches.
                    // EnchantWpOff copies the c4_original version back.
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng//" + file.Name, true);
                }

            buttonEnchantWpOn.Visibility = Visibility.Hidden;
            buttonEnchantWpOff.Visibility = Visibility.Visible;
        }

        private void EnchantWpOff(object sender, RoutedEventArgs e)
        {
            DirectoryInfo dirPatch = new DirectoryInfo("./data/patch/c4_original/system/");
            FileInfo[] FilesPatch = dirPatch.GetFiles("env.int");

            foreach (System.IO.FileInfo file in FilesPatch)
                {
                    file.CopyTo("./system/" + file.Name, true);
                    file.CopyTo("./system_eng//" + file.Name, true);
                }

            buttonEnchantWpOn.Visibility = Visibility.Visible;
            buttonEnchantWpOff.Visibility = Visibility.Hidden;
        }




        private void MyPatchOn(object sender, RoutedEventArgs e)
        {
            // All ten source folders are listed before any copying, so a missing source folder
            // throws before anything is written. A missing destination folder throws partway
            // through instead, leaving the earlier folders already overwritten. GetFiles("*.*")
            // lists top-level files only, so subfolders inside each source are not copied.
            DirectoryInfo animationsDir = new DirectoryInfo("./data/patch/my_patch/animations/");
            DirectoryInfo l2textDir = new DirectoryInfo("./data/patch/my_patch/l2text/");
            DirectoryInfo mapsDir = new DirectoryInfo("./data/patch/my_patch/maps/");
            DirectoryInfo musicDir = new DirectoryInfo("./data/patch/my_patch/music/");
            DirectoryInfo soundsDir = new DirectoryInfo("./data/patch/my_patch/sounds/");
            DirectoryInfo staticmeshesDir = new DirectoryInfo("./data/patch/my_patch/staticmeshes/");
            DirectoryInfo systexturesDir = new DirectoryInfo("./data/patch/my_patch/systextures/");
            DirectoryInfo systemDir = new DirectoryInfo("./data/patch/my_patch/system/");
            DirectoryInfo texturesDir = new DirectoryInfo("./data/patch/my_patch/textures/");
            DirectoryInfo voiceDir = new DirectoryInfo("./data/patch/my_patch/voice/");
            FileInfo[] animationsFiles = animationsDir.GetFiles("*.*");
            FileInfo[] l2textFiles = l2textDir.GetFiles("*.*");
            FileInfo[] mapsFiles = mapsDir.GetFiles("*.*");
            FileInfo[] musicFiles = musicDir.GetFiles("*.*");
            FileInfo[] soundsFiles = soundsDir.GetFiles("*.*");
            FileInfo[] staticmeshesFiles = staticmeshesDir.GetFiles("*.*");
            FileInfo[] systexturesFiles = systexturesDir.GetFiles("*.*");
            FileInfo[] systemFiles = systemDir.GetFiles("*.*");
            FileInfo[] texturesFiles = texturesDir.GetFiles("*.*");
            FileInfo[] voiceFiles = voiceDir.GetFiles("*.*");

            foreach (System.IO.FileInfo file in animationsFiles)
                {
                    file.CopyTo("./animations/" + file.Name, true);
                }
            foreach (System.IO.FileInfo file in l2textFiles)
                {
                    file.CopyTo("./l2text/" + file.Name, true);
                }
            foreach (System.IO.FileInfo file in mapsFiles)
                {
                    file.CopyTo("./maps/" + file.Name, true);
                }
            foreach (System.IO.FileInfo file in musicFiles)
                {
                    file.CopyTo("./music/" + file.Name, true);
                }
            foreach (System.IO.FileInfo file in soundsFiles)
                {
                    file.CopyTo("./sounds/" + file.Name, true);
                }
            foreach (System.IO.FileInfo file in staticmeshesFiles)
                {
                    file.CopyTo("./staticmeshes/" + file.Name, true);
                }
            foreach (System.IO.FileInfo file in systexturesFiles)
                {
                    file.CopyTo("./systextures/" + file.Name, true);
                }
            foreach (System.IO.FileInfo file in systemFiles)
                {
                    file.CopyTo("./system/" + file.Name, true);
                }
            // The system files are copied a second time, into ./system_eng, so both system folders
            // receive the same set.
            foreach (System.IO.FileInfo file in systemFiles)
                {
                    file.CopyTo("./system_eng/" + file.Name, true);
                }
            foreach (System.IO.FileInfo file in texturesFiles)
                {
                    file.CopyTo("./textures/" + file.Name, true);
                }
            foreach (System.IO.FileInfo file in voiceFiles)
                {
                    file.CopyTo("./voice/" + file.Name, true);
                }

            // RefreshUI sets this pair back to On visible and Off hidden the next time it runs.
            buttonMyPatchOn.Visibility = Visibility.Hidden;
            buttonMyPatchOff.Visibility = Visibility.Visible;
        }







        private void checkbox1_Checked(object sender, RoutedEventArgs e)
        {
            // Checked sets 1, the only value the kill checks accept. Unchecking sets -1, the
            // field's starting value, again.
            KillL2Pr = 1;
        }

        private void checkbox1_Checkedoff(object sender, RoutedEventArgs e)
        {
            KillL2Pr = -1;
        }


    }


}
