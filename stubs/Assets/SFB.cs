// Stands in for the standalone file browser (SFB): each dialog asks for the path on standard input; an empty answer is a
// cancel.
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>
        /// Asks for the file to save; "" on cancel.
        /// </summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return SaveFilePanel(title, directory, defaultName, new[] { new ExtensionFilter(extension, extension) });
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            string filters = extensions == null ? string.Empty : string.Join(", ", Array.ConvertAll(extensions, e => e.Name + " (*." + string.Join(", *.", e.Extensions) + ")"));
            return Ask(title + " [" + defaultName + "] " + filters);
        }

        /// <summary>
        /// Asks for one folder; an empty array on cancel.
        /// </summary>
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            string answer = Ask(title + " [" + directory + "]");
            return answer == string.Empty ? new string[0] : new[] { answer };
        }

        private static string Ask(string prompt)
        {
            Console.Out.Write(prompt + ": ");
            Console.Out.Flush();
            string answer = Console.In.ReadLine();
            return answer == null ? string.Empty : answer.Trim();
        }
    }
}
