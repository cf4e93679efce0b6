/*
 * Builds a text listing of the loaded assemblies' full names, one per line, leaving out those
 * whose names mention Microsoft or System.
 */
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Resources;
using Microsoft.Phone.Info;
using System.IO.IsolatedStorage;
using Drive.Pages.Debug.Interfaces;
using Drive.Utils;
using System;
using Drive.Presenters.Pages.Interfaces;

namespace Drive.Presenters.Pages
{
    public class AssemblyInfoPagePresenter : IAssemblyInfoPagePresenter
    {
        private IAssemblyInfoPage assemblyInfoPage;

        public AssemblyInfoPagePresenter(IAssemblyInfoPage page)
        {
            this.assemblyInfoPage = page;
        }

        public String GetVersionText()
        {
            StringBuilder sb = new StringBuilder();
            
            Assembly[] allAssemblys = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in allAssemblys) 
            {
                var name = assembly.FullName;
                // The substrings are matched anywhere in the full name, so an app assembly such as
                // Drive.SystemTools would also be left out.
                if (!name.Contains("Microsoft") && !name.Contains("System"))
                {
                    sb.AppendLine(assembly.FullName);
                }
            }

            // Each name ends with a line break, and the result is an empty string if every
            // assembly is filtered out.
            return sb.ToString();
        }
    }
}
