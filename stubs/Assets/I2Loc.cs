// Stands in for I2 Localization (I2.Loc): the LocalizationManager calls the scripts make, answered from the terms file
// I2Languages.csv that ships beside the program (a header "Key,<language>,...", then one term a line), and the
// persistent storage base class that the project's I2CustomPersistentStorage derives from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public const string TermsFileName = "I2Languages.csv";

        private static List<string> _languages;
        private static Dictionary<string, string[]> _terms;
        private static string _currentLanguage;

        /// <summary>
        /// The first language of the terms file until one of its languages is set; other names are ignored.
        /// </summary>
        public static string CurrentLanguage
        {
            get { Load(); return _currentLanguage; }
            set { Load(); if (_languages.Contains(value)) _currentLanguage = value; }
        }

        public static List<string> GetAllLanguages(bool skipDisabled = true)
        {
            Load();
            return new List<string>(_languages);
        }

        public static List<string> GetTermsList()
        {
            Load();
            return new List<string>(_terms.Keys);
        }

        /// <summary>
        /// The term in the current language; null when the term or its translation is missing.
        /// </summary>
        public static string GetTranslation(string Term)
        {
            Load();
            string[] row;
            if (Term == null || !_terms.TryGetValue(Term, out row))
                return null;
            string text = row[_languages.IndexOf(_currentLanguage)];
            return text == string.Empty ? null : text;
        }

        public static string GetTermTranslation(string Term)
        {
            return GetTranslation(Term);
        }

        private static void Load()
        {
            if (_terms != null)
                return;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TermsFileName);
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            string[] header = SplitCsvLine(lines[0]);
            var languages = new List<string>(header);
            languages.RemoveAt(0);
            var terms = new Dictionary<string, string[]>();
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim() == string.Empty)
                    continue;
                string[] fields = SplitCsvLine(lines[i]);
                string[] row = new string[languages.Count];
                for (int l = 0; l < row.Length; l++)
                    row[l] = l + 1 < fields.Length ? fields[l + 1] : string.Empty;
                terms[fields[0]] = row;
            }
            _languages = languages;
            _currentLanguage = languages[0];
            _terms = terms;
        }

        /// <summary>
        /// Comma separated fields; a field in double quotes may hold commas and doubled quotes.
        /// </summary>
        private static string[] SplitCsvLine(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else if (c == '"')
                    quoted = !quoted;
                else if (c == ',' && !quoted)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(c);
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }

    /// <summary>
    /// Base of the storage that keeps I2's settings; the scripts only derive from it.
    /// </summary>
    public class I2BasePersistentStorage
    {
    }
}
