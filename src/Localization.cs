/*
 * Looks up UI strings in the Resources table and falls back to the key itself when there is no
 * entry, then formats the result with any arguments. Enum values are first mapped to a text
 * through a separate Enums table, and that text is then translated the same way.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Windows;

namespace ObbeNor
{
    class Localization
    {
        public static string Translate(string text)
        {
            // A missing key yields the key text, so untranslated strings still display; for
            // example, Translate("Finished") returns "Finished" when there is no such entry.
            string translation = Properties.Resources.ResourceManager.GetString(text);
            if (translation == null)
            {
                return text;
            }

            return translation;
        }

        /// <summary>
        /// The format string is translated before formatting, so its placeholders must survive in
        /// the translated text.
        /// </summary>
        public static string Translate(string format, object arg0)
        {
            return string.Format(Translate(format), arg0);
        }

        public static string Translate(string format, object arg0, object arg1)
        {
            return string.Format(Translate(format), arg0, arg1);
        }

        public static string Translate(string format, object arg0, object arg1, object arg2)
        {
            return string.Format(Translate(format), arg0, arg1, arg2);
        }

        public static string Translate(string format, object arg0, object arg1, object arg2, object arg3)
        {
            return string.Format(Translate(format), arg0, arg1, arg2, arg3);
        }

        public static string Translate(string format, params object[] args)
        {
            return string.Format(Translate(format), args);
        }

        /// <summary>
        /// The lookup key is the runtime type name plus the value name; for example, an enum Color
        /// with value Red looks up "Color_Red".
        /// </summary>
        public static string TranslateEnum<T>(T e)
        {
            return TranslateEnum(e.GetType().Name, e.ToString());
        }

        private static string TranslateEnum(string enumName, string enumValue)
        {
            if (string.IsNullOrEmpty(enumValue))
            {
                return null;
            }

            string key = enumName + "_" + enumValue;
            string translation = Properties.Enums.ResourceManager.GetString(key);
            if (translation == null)
            {
                // Unlike Translate, a missing enum entry throws instead of falling back.
                throw new ApplicationException(string.Format("Unable to find enumeration translation for key '{0}'", key));
            }

            return Translate(translation);
        }
    }
}
