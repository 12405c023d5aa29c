using ObtaVio.Logging;
using ObtaVio.Sources.Models;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ObtaVio.Sources.Models
{
    public static class StringResources
    {
        public static string CompanyName { get; private set; }
        public static string ProductName { get; private set; }
        public static string StoreUrl { get; private set; }
        public static Guid CompanyId { get; private set; }
        public static List<LogElement> Loggers { get; private set; }
        public static string ServerUrl { get; set; }
        public static string TermsUrl { get; private set; }

        /// <summary>
        /// Must run before ObtaVioServiceHttpClient is first used, because that class reads
        /// ServerUrl in its static constructor. FindResource throws on a missing key, and CompanyId
        /// must be a GUID string.
        /// </summary>
        public static void Init(Application app)
        {
            CompanyName = (string)app.FindResource("CompanyName");
            ProductName = (string)app.FindResource("DefaultProductName");
            StoreUrl = (string)app.FindResource("StoreUrl");
            CompanyId = Guid.Parse((string)app.FindResource("CompanyId"));

            Loggers = new List<LogElement>();
            // Every element of the Loggers array must be a LogElement, or the cast in the foreach
            // throws.
            var nodes = (Array)app.FindResource("Loggers");
            foreach (LogElement node in nodes)
            {
                Loggers.Add(node);
            }
            ServerUrl = (string)app.FindResource("ServerUrl");
            TermsUrl = (string)app.FindResource("TermsUrl");
        }
    }
}
