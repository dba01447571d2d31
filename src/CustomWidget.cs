/*
 * Rewrites the script of each custom widget folder under a configured root, replacing a fixed list
 * of old identifiers with new ones, then prints one summary line. Main creates an instance and
 * calls replaceNamespace. That method reads the root from appsettings.json, walks each subfolder
 * of its CustomWidgets folder, and uses each folder's widgetconfig.json to find the script to
 * rewrite. Folders without a config file, or whose named script is absent, are collected by name
 * and reported instead of stopping the run.
 */
using System;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace CustomWidgetUpgrader
{
    public class CustomWidget
    {
        public static void Main(string[] args)
        {
            CustomWidget customWidget = new CustomWidget();
            customWidget.replaceNamespace();
            // With no command-line arguments the program waits for a key press so the console
            // stays open; passing any argument skips the wait.
            if (args.Length == 0)
            {
                Console.ReadKey();
            }
        }

        public void replaceNamespace()
        {
            // Retrieve JSON file and read Root path from AppSettings.
            IConfiguration configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                .Build();
            // The setting is read from the "AppSettings" section, key "CustomWidgetPath". Because
            // the JSON file is optional, a missing file or key leaves rootPath null, and the
            // folder is then reported as not available.
            string rootPath = configuration.GetSection("AppSettings")["CustomWidgetPath"];
            // A relative setting resolves against the current working directory, so "widgets"
            // becomes "<cwd>/widgets/CustomWidgets".
            string destinationPath = rootPath == null ? null : Path.Combine(Path.GetFullPath(rootPath), DashboardConstants.CustomWidgets);
            List<string> sourceFileList = new List<string>();
            List<string> configFileList = new List<string>();
            // Set once any folder has a config file; when both lists stay empty it separates the
            // success message from "not available".
            bool custWidgetOk = false;
            // The two arrays are paired by index, so oldNamespaces[i] becomes newNamespaces[i];
            // both must keep the same length and order. Replacements run one after another, so
            // later patterns see text already changed by earlier ones.
            string[] oldNamespaces = new string[] {"ej.dashboard.", "ej.isNullOrUndefined", "ejDashboardDesigner", "ej.DashboardUtil", 
                "ej.Dashboard.", "ej.dashboardDesigner.", ".e-reportitem", "e-reportdesigner-dataset-number", "e-reportdesigner-dataset-string", 
                "e-reportdesigner-dataset-datetime" };
            string[] newNamespaces = new string[] {"bbicustom.dashboard.", "ZalteTraDashboard.isNullOrUndefined", "ZalteTraDashboardDesigner", "ZalteTraDashboard.DashboardUtil", 
                "ZalteTraDashboard.Dashboard.", "ZalteTraDashboard.Designer.", ".e-customwidget-item", "bbi-designer-dataset-number", "bbi-designer-dataset-string", 
                "bbi-designer-dataset-datetime" };

            // Directory.Exists returns false for a null path, so a missing setting falls through
            // to the "folder is not available" message.
            if (Directory.Exists(destinationPath))
            {
                // Only immediate subfolders are visited; loose files in the folder and deeper
                // nesting are ignored.
                var widgetPathList = Directory.EnumerateDirectories(destinationPath);
                foreach (var widgetPath in widgetPathList)
                {
                    if (File.Exists(Path.Combine(widgetPath, DashboardConstants.WidgetConfigurationJson)))
                    {
                        custWidgetOk = true;
                        string custom = File.ReadAllText(Path.Combine(widgetPath, DashboardConstants.WidgetConfigurationJson));
                        var customWidgetConfig = JsonConvert.DeserializeObject<CustomWidgetConfig>(custom);
                        // srcFile uses "/" as its separator, so it is converted to the platform
                        // separator before being combined with the widget folder. An empty file or
                        // a missing srcFile leaves the source missing.
                        string srcPath = customWidgetConfig?.srcFile?.Replace(@"/", Path.DirectorySeparatorChar.ToString()) ?? "";
                        // An empty srcPath combines to the widget folder itself, which is not a
                        // file, so the widget lands in the source-missing list.
                        if (File.Exists(Path.Combine(widgetPath, srcPath)))
                        {
                            string fileContent = File.ReadAllText(Path.Combine(widgetPath, srcPath));
                            for (int i = 0; i < oldNamespaces.Length; i++)
                            {
                                // String.Replace is ordinal and case-sensitive, so "ej.Dashboard."
                                // and "ej.dashboard." need separate entries.
                                fileContent = fileContent.Replace(oldNamespaces[i], newNamespaces[i]);
                            }
                            // The script is overwritten in place with no backup copy.
                            File.WriteAllText(Path.Combine(widgetPath, srcPath), fileContent);
                        }
                        else
                        {
                            // The widgetName from the configuration is reported here, not the
                            // folder name. It can be null if the JSON is empty or has no widgetName field.
                            sourceFileList.Add(customWidgetConfig?.widgetName);
                        }
                    }
                    else
                    {
                        // The folder's last path segment serves as the name in the report.
                        string[] path = widgetPath.Split(Path.DirectorySeparatorChar);
                        string widgetName = path[path.Length - 1];
                        configFileList.Add(widgetName);
                    }
                }
                // Picks one message from the two lists. For example, one folder without a config
                // file and no missing scripts gives the configuration-missing message. The final
                // else is reached only when both lists are empty and no config file was seen.
                if (sourceFileList.Count == 0 && custWidgetOk && configFileList.Count == 0)
                    Console.WriteLine("Custom widgets are upgraded successfully");
                else if (sourceFileList.Count > 0 && configFileList.Count == 0)
                {
                    // Names are joined after a leading space and the trailing comma is trimmed, so
                    // ["a","b"] prints as "( a,b )". A null widgetName adds nothing between its
                    // commas.
                    var srcfile = " ";
                    foreach (var src in sourceFileList)
                    {
                        srcfile = srcfile + src + ",";
                    }
                    Console.WriteLine("The sourceFile is missing in the custom widgets(" + srcfile.TrimEnd(',') + " )");
                }
                else if (sourceFileList.Count == 0 && configFileList.Count > 0)
                {
                    var configfile = " ";
                    foreach (var config in configFileList)
                    {
                        configfile = configfile + config + ",";
                    }
                    Console.WriteLine("The widget configuration file is missing in the custom widgets(" + configfile.TrimEnd(',') + " )");

                }
                else if (sourceFileList.Count > 0 && configFileList.Count > 0)
                {
                    var srcfile = " ";
                    foreach (var src in sourceFileList)
                    {
                        srcfile = srcfile + src + ",";
                    }
                    var configfile = " ";
                    foreach (var config in configFileList)
                    {
                        configfile = configfile + config + ",";
                    }
                    Console.WriteLine("The sourceFile is missing in the custom widgets(" + srcfile.TrimEnd(',') + " )" + 
                        ".Also widget configuration file is missing in the custom widgets(" + configfile.TrimEnd(',') + " )");

                }
                else
                {
                    Console.WriteLine("Custom widgets are not available");
                }
            }
            else
            {
                Console.WriteLine("Custom Widget Folder is not available");
            }

        }

        private class AppSettings
        {
            public string CustomWidgetPath { get; set; }
        }

        /// <summary>
        /// Json.NET fills these fields from widgetconfig.json by name; any other properties in the
        /// file are ignored.
        /// </summary>
        public class CustomWidgetConfig
        {
            public string srcFile;
            public string widgetName;

        }
        public static class DashboardConstants
        {
            /// <summary>
            /// Exact file and folder names; on case-sensitive file systems their casing must match
            /// what is on disk.
            /// </summary>
            public const string WidgetConfigurationJson = "widgetconfig.json";
            public const string CustomWidgets = "CustomWidgets";
        }
    }
}
