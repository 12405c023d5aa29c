/*
 * Builds the per-user folder under local application data that holds the activation tool's files,
 * and creates it on request.
 */
using System;
using System.IO;
using System.Windows;
using ObtaVio.Sources.Models;

namespace ObtaVio.Sources
{
    public static class Utils
    {
        /// <summary>
        /// Computed once from StringResources.ProductName, so StringResources.Init must have run by
        /// then, or the product segment is empty. GetAppPath(filename) also creates any subfolders
        /// named in filename.
        /// </summary>
        public readonly static string AppPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\{Models.StringResources.ProductName}\\ActivationTool\\";
        public static string GetAppPath()
        {
            Directory.CreateDirectory(AppPath);
            return AppPath;
        }
        public static string GetAppPath(string filename)
        {
            string appPath = Path.Combine(AppPath, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(appPath));
            return appPath;
        }
    }
}
