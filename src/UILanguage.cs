/*
 * Keeps the chosen interface language in one static flag and returns each message by its numeric
 * id from the matching table, so both tables must keep the same order. Choosing a language can
 * also record it in the updater's own INI file.
 */
using System.Windows;

namespace GameUpdater
{
    /// <summary>
    /// The interface language, Russian or English, and the updater's messages in both.
    /// </summary>
    public static class UILanguage
    {
        /// <summary>
        /// Starts false, so until SetRUS is called, messages come from the English table.
        /// </summary>
        private static bool _rus;

        // Message ids as Download and MainWindow use them; %S is filled by Download.statusLabel.
        private static readonly string[] Russian =
        {
            "",
            "Обновление отменено",
            "Запуск игры через %S сек.",
            "Запуск игры...",
            "Обновление программы обновления...",
            "Не удалось проверить версию программы обновления: %S",
            "Ошибка%S",
            "Проверка: %S",
            "Загрузка: %S",
            "Обновление завершено",
            "Текущий файл",
            "Всего",
            "Создать ярлык на рабочем столе?"
        };

        private static readonly string[] English =
        {
            "",
            "Update cancelled",
            "The game starts in %S s",
            "Starting the game...",
            "Updating the updater...",
            "Could not check the updater version: %S",
            "Error%S",
            "Checking: %S",
            "Downloading: %S",
            "Update finished",
            "Current file",
            "Total",
            "Create a shortcut on the desktop?"
        };

        /// <param name="save">true when the choice is new: it is then saved to the updater settings.</param>
        public static void SetRUS(bool save)
        {
            Set(true, save);
        }

        public static void SetENG(bool save)
        {
            Set(false, save);
        }

        private static void Set(bool rus, bool save)
        {
            _rus = rus;
            // With save false, only the flag changes and the stored choice in the INI file stays
            // as it was.
            if (save)
                IniFiles.SetValue("L2Updater", "Language", rus ? "Russian" : "English", IniFiles.GetUpdaterConfigName());
        }

        public static bool isRUS()
        {
            return _rus;
        }

        public static Visibility isRusUI()
        {
            // Hidden rather than Collapsed, so the other language's elements keep taking their
            // layout space.
            return _rus ? Visibility.Visible : Visibility.Hidden;
        }

        public static Visibility isEngUI()
        {
            return _rus ? Visibility.Hidden : Visibility.Visible;
        }

        public static string GetVariable(int id)
        {
            string[] texts = _rus ? Russian : English;
            // Id 0 and any out-of-range id give an empty string. With 13 entries (ids 0 to 12),
            // both 13 and -1 return "" rather than throwing.
            return id > 0 && id < texts.Length ? texts[id] : "";
        }
    }
}
