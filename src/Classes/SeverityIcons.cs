using System.Windows.Media.Imaging;
using System.Windows;

namespace Rendario.Infra.LogViewer.Classes {
    /// <summary>
    /// Класс, возвращающий изображение признака степени серьезности для уровня сообщения журнала.
    /// </summary>
    public static class SeverityIcons {
        /// <summary>
        /// Загрузка иконки, соответствующей признаку степени критическости события.
        /// </summary>
        /// <param name="severityName">Имя ресурса - иконки события.</param>
        /// <returns>Иконку, соответствующую признаку степени критичности события.</returns>
        static BitmapImage LoadIcon(string severityName) {
            // A missing resource makes TryFindResource return null, so the CanFreeze access throws
            // and the catch returns emptyIcon.
            try {
                BitmapImage severityicon = Application.Current.TryFindResource(severityName) as BitmapImage;

                if (severityicon.CanFreeze) {
                    // freeze позволяет обращаться к ресурсу из других потоков.
                    severityicon.Freeze();
                }

                return severityicon;
            } catch {
                // While the static constructor loads "EmptyImg" itself, emptyIcon is still null,
                // so a failed load of that resource returns null.
                return emptyIcon;
            }
        }

        static BitmapImage fatalIcon;
        static BitmapImage errorIcon;
        static BitmapImage warningIcon;
        static BitmapImage informationalIcon;
        static BitmapImage emptyIcon;

        static SeverityIcons() {
            // emptyIcon is loaded first so the later loads can fall back to it.
            emptyIcon = LoadIcon("EmptyImg");
            fatalIcon = LoadIcon("FatalImg");
            errorIcon = LoadIcon("ErrorImg");
            warningIcon = LoadIcon("WarningImg");
            informationalIcon = LoadIcon("InformationalImg");
        }

        /// <summary>
        /// Возвращает иконку, соответствующую признаку степени критичности события.
        /// </summary>
        /// <param name="severity">Код признака степени критичности события.</param>
        /// <returns>Иконку, соответствующую признаку степени критичности события.</returns>
        public static BitmapImage GetIconImage(uint severity) {
            // Severity is treated as bit flags and the highest set bit wins. For example, 12 (8|4)
            // shows the fatal icon, and 6 (4|2) shows the error icon.
            if ((severity & 8u) == 8u) {
                return fatalIcon;
            } else if ((severity & 4u) == 4u) {
                return errorIcon;
            } else if ((severity & 2u) == 2u) {
                return warningIcon;
            } else if ((severity & 1u) == 1u) {
                return informationalIcon;
            }

            // Zero, or a value with none of the lowest four bits set, gets the empty icon.
            return emptyIcon;
        }
    }
}
