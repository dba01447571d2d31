/*
 * Tests the CustomWidget program end to end: each test builds a widget tree under a fresh
 * temporary root, runs Main with "--no-wait" from that root while capturing console output, and
 * checks the printed message and any rewritten source files. Run swaps the working directory and
 * Console.Out and restores both, so calls to it must not overlap.
 */
using System;
using System.IO;
using CustomWidgetUpgrader;
using Xunit;

namespace CustomWidgetUpgrader.Tests
{
    // One class only: every test changes the process's working directory.
    public class CustomWidgetTests
    {
        private static string Widgets(string root) => Path.Combine(root, "CustomWidgets");

        /// <summary>
        /// Writes widgetconfig.json pointing srcFile at src/widget.js; a null source leaves the
        /// config with no source file, which the missing-source test relies on.
        /// </summary>
        private static void AddWidget(string root, string folder, string widgetName, string source)
        {
            string dir = Path.Combine(Widgets(root), folder);
            Directory.CreateDirectory(Path.Combine(dir, "src"));
            File.WriteAllText(Path.Combine(dir, "widgetconfig.json"),
                "{\"srcFile\":\"src/widget.js\",\"widgetName\":\"" + widgetName + "\"}");
            if (source != null)
                File.WriteAllText(Path.Combine(dir, "src", "widget.js"), source);
        }

        // Runs the program as a script would, from root, and returns what it printed.
        private static string Run(string root)
        {
            string oldDir = Directory.GetCurrentDirectory();
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Directory.SetCurrentDirectory(root);
                Console.SetOut(output);
                CustomWidget.Main(new[] { "--no-wait" });
            }
            finally
            {
                // Restoring in finally means a throwing Main does not leave later tests inside
                // root or writing into the captured buffer.
                Console.SetOut(oldOut);
                Directory.SetCurrentDirectory(oldDir);
            }
            // Trim removes the trailing newline, so asserts compare only the message text.
            return output.ToString().Trim();
        }

        private static string NewRoot()
        {
            // A random folder name gives every test an empty tree of its own; nothing here deletes
            // it afterwards.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            return root;
        }

        [Fact]
        public void UpgradesEveryWidgetSource()
        {
            string root = NewRoot();
            string oldSource = "ej.dashboard.a ej.isNullOrUndefined ejDashboardDesigner ej.DashboardUtil ej.Dashboard.b " +
                "ej.dashboardDesigner.c .e-reportitem e-reportdesigner-dataset-number e-reportdesigner-dataset-string " +
                "e-reportdesigner-dataset-datetime";
            AddWidget(root, "first", "First", oldSource);
            // Two widgets with the same source show that every folder is rewritten, not just the
            // first.
            AddWidget(root, "second", "Second", oldSource);

            Assert.Equal("Custom widgets are upgraded successfully", Run(root));
            // Each old token maps to the replacement in the same position, e.g.
            // "ej.dashboardDesigner.c" becomes "ZalteTraDashboard.Designer.c" and ".e-reportitem"
            // becomes ".e-customwidget-item".
            string expected = "bbicustom.dashboard.a ZalteTraDashboard.isNullOrUndefined ZalteTraDashboardDesigner " +
                "ZalteTraDashboard.DashboardUtil ZalteTraDashboard.Dashboard.b ZalteTraDashboard.Designer.c .e-customwidget-item " +
                "bbi-designer-dataset-number bbi-designer-dataset-string bbi-designer-dataset-datetime";
            Assert.Equal(expected, File.ReadAllText(Path.Combine(Widgets(root), "first", "src", "widget.js")));
            Assert.Equal(expected, File.ReadAllText(Path.Combine(Widgets(root), "second", "src", "widget.js")));
        }

        [Fact]
        public void ReportsWidgetsThatCannotBeUpgraded()
        {
            string root = NewRoot();
            AddWidget(root, "nosource", "NoSource", null);
            // A missing source is reported by the widgetName from the config, here "NoSource".
            Assert.Equal("The sourceFile is missing in the custom widgets( NoSource )", Run(root));

            Directory.CreateDirectory(Path.Combine(Widgets(root), "noconfig"));
            // A folder without a config is reported by its folder name, and both lists are joined
            // with ".Also" in one message.
            Assert.Equal("The sourceFile is missing in the custom widgets( NoSource ).Also widget configuration file " +
                "is missing in the custom widgets( noconfig )", Run(root));

            // Removing the widget without a source leaves only the config message.
            Directory.Delete(Path.Combine(Widgets(root), "nosource"), true);
            Assert.Equal("The widget configuration file is missing in the custom widgets( noconfig )", Run(root));
        }

        [Fact]
        public void ReportsMissingWidgets()
        {
            string root = NewRoot();
            Assert.Equal("Custom Widget Folder is not available", Run(root));

            // An existing but empty CustomWidgets folder gives a different message from a missing
            // one.
            Directory.CreateDirectory(Widgets(root));
            Assert.Equal("Custom widgets are not available", Run(root));

            // Without the settings file there is no CustomWidgetPath.
            string settings = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            File.Move(settings, settings + ".off");
            try
            {
                Assert.Equal("Custom Widget Folder is not available", Run(root));
            }
            finally
            {
                // Moving the file back in finally keeps it in place for the other tests even if
                // the assert fails.
                File.Move(settings + ".off", settings);
            }
        }
    }
}
