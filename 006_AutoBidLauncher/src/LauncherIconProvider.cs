/*
 * Loads one icon for the launcher's windows the first time the class is used. It tries an .ico
 * file beside the executable, then the icon of the running assembly, and finally the stock
 * application icon.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace AutoBidLauncher
{
    internal static class LauncherIconProvider
    {
        /// <summary>
        /// Built once by the static initializer, so every form that uses ApplicationIcon shares
        /// this one instance.
        /// </summary>
        private static readonly Icon IconValue = LoadApplicationIcon();

        public static Icon ApplicationIcon
        {
            get { return IconValue; }
        }

        private static Icon LoadApplicationIcon()
        {
            try
            {
                string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoBidIconTransparent.ico");
                if (File.Exists(iconPath))
                {
                    using (FileStream stream = File.OpenRead(iconPath))
                    using (Icon loadedIcon = new Icon(stream))
                    {
                        // The clone is a separate copy, so it stays valid after the using blocks
                        // dispose the stream and the loaded icon.
                        return (Icon)loadedIcon.Clone();
                    }
                }
            }
            catch
            {
            }

            // Errors in both attempts are swallowed so that a missing or unreadable icon falls
            // through to the stock icon.
            try
            {
                Icon executableIcon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
                if (executableIcon != null)
                {
                    return executableIcon;
                }
            }
            catch
            {
            }

            return SystemIcons.Application;
        }
    }
}
