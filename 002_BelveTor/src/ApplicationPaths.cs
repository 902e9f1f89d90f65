/*
 * Returns the user's roaming application data folder joined with the entry assembly's company and
 * product attribute values, both of which must be present.
 */
using System;
using System.Reflection;
using System.IO;

namespace BelveTor
{
    public static class ApplicationPaths
    {
        public static string ApplicationData
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                string companyName = assembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company;
                string productName = assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;

                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), companyName, productName);
            }
        }
    }
}
