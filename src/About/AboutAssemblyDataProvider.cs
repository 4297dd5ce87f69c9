using EnOceanTools.About;
using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;

namespace OneWireTool.About
{
    public class AboutAssemblyDataProvider : IAboutDataProvider
    {
        #region IAboutDataProvider members
        public string ExeDirectory
        {
            get
            {
                // Derived from ExePath, so both describe the same running executable.
                return Path.GetDirectoryName(ExePath);
            }
        }
        public string ExePath
        {
            get
            {
                return Assembly.GetEntryAssembly().Location;
            }
        }
        public string Title
        {
            get
            {
                return CalculatePropertyValue<AssemblyTitleAttribute>("Title");
            }
        }
        public string Version
        {
            get
            {
                string result = "";

                Version v = Assembly.GetEntryAssembly().GetName().Version;
                if (v != null)
                {
                    result = v.Major + "." + v.Minor + "." + v.Build;
                }


                result += "-alpha."; 
                result += v.Revision;

                result += "+[PORTABLE]";

                return result;
            }
        }
        public string Description
        {
            get
            {
                return CalculatePropertyValue<AssemblyDescriptionAttribute>("Description");
            }
        }
        public string ReleaseDate
        {
            get
            {
                // The resource text is parsed with the current culture and reformatted as a
                // 24-hour timestamp; text that does not parse makes DateTime.Parse throw a
                // FormatException.
                return DateTime.Parse(Properties.Resources.BuildDate).ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        public string Product
        {
            get
            {
                return CalculatePropertyValue<AssemblyProductAttribute>("Product");
            }
        }
        public string Copyright
        {
            get
            {
                return CalculatePropertyValue<AssemblyCopyrightAttribute>("Copyright");
            }
        }
        public string Company
        {
            get
            {
                return CalculatePropertyValue<AssemblyCompanyAttribute>("Company");
            }
        }
        public Link CompanyLink
        {
            get
            {
                return new Link("http://vendor.example", "http://vendor.example/?userLang=en");
            }
        }
        public Link CompanyMailLink
        {
            get
            {
                return new Link("contact@vendor.example", "mailto:contact@vendor.example");
            }
        }
        #endregion
        #region Customer members
        public bool CustomerVisible
        {
            get
            {
                // Fixed to false, so the customer values below are supplied but flagged as not
                // shown.
                return false;
            }
        }
        public string Customer
        {
            get
            {
                return "Example Vendor s.r.o.";
            }
        }
        public Link CustomerLink
        {
            get
            {
                return new Link("http://vendor.example", "http://vendor.example/?userLang=en");
            }
        }
        public Link CustomerMailLink
        {
            get
            {
                return new Link("contact@vendor.example", "mailto:contact@vendor.example");
            }
        }



        /// <summary>
        /// Finds attributes of type T on the entry assembly, ignoring inherited ones, and reads the
        /// named public instance property from the first of them. For example, T =
        /// AssemblyTitleAttribute with "Title" returns the assembly title. A missing attribute or
        /// property gives an empty string, and a property value that is not a string gives null
        /// because of the "as" cast.
        /// </summary>
        private string CalculatePropertyValue<T>(string propertyName)
        {
            string result = "";

            object[] atts = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(T), false);

            if (atts.Length != 0)
            {
                PropertyInfo pInfo = atts[0].GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);

                if (pInfo != null)
                {
                    result = pInfo.GetValue(atts[0], null) as String;
                }
            }

            return result;
        }
        #endregion
    }
}
