/*
 * Holds every updater setting as a public static field that the program reads directly. Static
 * fields belong to one application domain, so each sandboxed test starts from these defaults and
 * then overwrites only what it needs. The tests expect a main address to be tried first, and its
 * reserve twin to be used only when the main one fails and useReservUpdate is on.
 */
namespace GameUpdater
{
    /// <summary>
    /// The updater's settings. Every address points at this machine (127.0.0.1); the update server's
    /// folder URLs end with "/", and the reserve server answers on another port than the main one.
    /// </summary>
    public static class Globals
    {
        public static string updaterName = "Game Updater";
        /// <summary>
        /// Compared with the text that the version address returns. The tests expect an equal
        /// version to pass the self-check, and a higher one, such as 1.3 against 1.2, to require a
        /// new updater.
        /// </summary>
        public static string currentVersion = "1.0";

        // start
        public static bool CreateReadMe = true;
        public static bool RemoveReadOnly = true;
        public static bool linkCreate = true;
        public static bool useLanguage = true;
        public static bool useAutoLanguage = true;
        public static bool defaultRussian = true;
        // only one of these may be on: both would run two downloads on one WebClient at once
        public static bool useAutoUpdateOnStart = true;
        public static bool useDataAutoUpdateOnStart = false;

        // update server
        public static string fastUpdateURL = "http://127.0.0.1:8080/fast/";
        /// <summary>
        /// The full check is expected to apply this folder's list first and then the quick list
        /// over it, so a file listed in both ends with the quick list's content.
        /// </summary>
        public static string fullUpdateURL = "http://127.0.0.1:8080/full/";
        public static string otherUpdateURL = "http://127.0.0.1:8080/other/";
        public static string SkillpatchUpdateURL = "http://127.0.0.1:8080/skill/";
        public static string NoSleepPatchUpdateURL = "http://127.0.0.1:8080/nosleep/";
        public static bool useFullUpdate = true;
        public static bool useOtherUpdate = true;
        public static bool useSkillpatchUpdate = true;
        public static bool useNoSleepPatchUpdate = true;

        // reserve server
        public static bool useReservUpdate = true;
        /// <summary>
        /// With useReservUpdate on, a reserve folder serves a whole list, or single files the main
        /// folder lacks. With it off, a failed main list reports error code 2 instead of 1.
        /// </summary>
        public static string reserv_fastUpdateURL = "http://127.0.0.1:8081/fast/";
        public static string reserv_fullUpdateURL = "http://127.0.0.1:8081/full/";
        public static string reserv_otherUpdateURL = "http://127.0.0.1:8081/other/";
        public static string reserv_SkillpatchUpdateURL = "http://127.0.0.1:8081/skill/";
        public static string reserv_NoSleepPatchUpdateURL = "http://127.0.0.1:8081/nosleep/";

        // self-update of the updater
        public static bool selfUpdate = true;
        /// <summary>
        /// The reserve twin is tried when this address does not answer. If neither answers, the
        /// self-check fails and leaves the buttons disabled.
        /// </summary>
        public static string txtVersionURL = "http://127.0.0.1:8080/version.txt";
        public static string reserv_txtVersionURL = "http://127.0.0.1:8081/version.txt";
        /// <summary>
        /// When a newer version is announced but neither address answers, or the download returns
        /// an error, the self-check fails.
        /// </summary>
        public static string updaterURL = "http://127.0.0.1:8080/updater/GameUpdater.exe";
        public static string reserv_updaterURL = "http://127.0.0.1:8081/updater/GameUpdater.exe";
        public static bool selfArchive = false;
        public static string selfPassword = "";

        // lower-case path fragments: files deleted before each run, and files kept once they exist
        public static string[] eraseList = new string[0];
        /// <summary>
        /// A matching file that the client already has is left untouched, but it is still fetched
        /// when absent: the system_eng copy arrives while the system copy is kept.
        /// </summary>
        public static string[] softCheck = { "option.ini" };

        // server status
        public static bool useLoginStatus = true;
        public static bool useGameStatus = true;
        public static bool useOnline = true;
        public static bool useAutorefresh = true;
        /// <summary>
        /// The status test sets this to 1 so that a swap of listening servers shows within its
        /// wait, with no second call to Refresh.
        /// </summary>
        public static int autorefresInterval = 10;
        public static string loginServerAddr = "127.0.0.1:2106";
        public static string gameServerAddr = "127.0.0.1:7777";
        public static string txtOnlineURL = "http://127.0.0.1:8080/online.txt";

        // window
        public static bool showPercent = true;
        public static bool useAnimation = true;
        public static int animCount = 4;
        public static int animDelay = 200;

        // game start
        public static string gameEXE = "l2.exe";
        public static string systemPathRUS = "system";
        public static string systemPathENG = "system_eng";
        public static bool useSingleFolder = true;
        public static string rusForIni = "ru";
        public static string engForIni = "en";
        public static bool ShutdownOnStart = true;
        public static bool autoStart = true;
        public static int autoStartDelay = 5;
        public static bool KillL2OnFastCheck = true;
        public static bool KillL2OnFullCheck = true;

        // links; "" hides a link
        public static string addURL0 = "http://127.0.0.1:8080/link0.html";
        public static string addURL1 = "http://127.0.0.1:8080/link1.html";
        public static string addURL2 = "http://127.0.0.1:8080/link2.html";
        public static string addURL3 = "http://127.0.0.1:8080/link3.html";
        public static string addURL4 = "http://127.0.0.1:8080/link4.html";
        public static string addURL5 = "http://127.0.0.1:8080/link5.html";
        public static string addURL6 = "http://127.0.0.1:8080/link6.html";
        public static string addURL7 = "http://127.0.0.1:8080/link7.html";
        public static string addURL8 = "http://127.0.0.1:8080/link8.html";
        public static string addURL9 = "http://127.0.0.1:8080/link9.html";
    }
}
