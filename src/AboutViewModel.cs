using Lleap.Common.Abstractions;
using Lleap.Common.Configs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;

namespace ObbeNor
{
    public class AboutViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Each field starts as "N/A"; the constructor overwrites all five through
        /// GetAssemblyInfo's out parameters.
        /// </summary>
        private string title = "N/A", version = "N/A", description = "N/A", copyright = "N/A", buildDate = "N/A";


        public string WindowTitle { get { return AppTools.AboutText; } }

        public static void GetAssemblyInfo(out string title, out string version, out string copyright, out string description, out string buildDate)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            var name = new AssemblyName(assembly.FullName);
            title = name.Name;
            version = name.Version.ToString();

            var attributes = (AssemblyCopyrightAttribute[])assembly.GetCustomAttributes(
                typeof(AssemblyCopyrightAttribute), false);
            copyright = attributes.Length != 0 ? attributes[0].Copyright : "N/A";

            var descriptions = (System.Reflection.AssemblyDescriptionAttribute[])assembly.GetCustomAttributes(
                typeof(System.Reflection.AssemblyDescriptionAttribute), false);
            description = descriptions.Length != 0 ? descriptions[0].Description : "N/A";

            var entryFile = new FileInfo(assembly.Location);
            buildDate = entryFile.CreationTime.ToShortDateString();
        }

        public static string GetFullDescription()
        {
            List<string> descriptionList = new List<string>();

            string title;
            string version;
            string copyright;
            string description;
            string buildDate;
            // The reflected title and version only fill the out parameters here and are replaced
            // on the next two lines.
            GetAssemblyInfo(out title, out version, out copyright, out description, out buildDate);
            version = AppTools.ProgramVersion;
            title = AppTools.ProgramName;
            descriptionList.Add("Program Title: " + title);
            descriptionList.Add("Program Version: " + version);
            descriptionList.Add("Program Copyright: " + copyright);
            descriptionList.Add("Program Description: " + description);
            descriptionList.Add("Program Build Date: " + buildDate);

            // Yields five "Label: value" lines joined by the platform newline, with no trailing
            // newline.
            return String.Join(Environment.NewLine, descriptionList);
        }

        public AboutViewModel()
        {
            GetAssemblyInfo(out this.title, out this.version, out this.copyright, out this.description, out this.buildDate);
            this.version = AppTools.ProgramVersion;
            this.title = AppTools.ProgramName;
        }

        public string Title
        {
            get { return this.title; }
        }

        public string Version
        {
            get { return this.version; }
        }

        public string Description
        {
            get { return this.description; }
        }

        public string Copyright
        {
            get { return this.copyright; }
        }

        public string BuildDate
        {
            get { return this.buildDate; }
        }
    }
}
