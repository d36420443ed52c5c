// The start: a short host that does Grasshopper's part for the plug-in. It loads the plug-in from
// its file, reads its assembly info, creates every component, and solves the License component.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // With no argument, the plug-in file is taken from the folder of the running host.
            string path = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SoldaTo.dll");
            Assembly plugin = Assembly.LoadFrom(path);
            Type[] types = plugin.GetTypes();

            // First throws when the plug-in declares no GH_AssemblyInfo type; only the first such
            // type is read.
            var info = (GH_AssemblyInfo)Activator.CreateInstance(types.First(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Console.WriteLine("Plug-in: {0} ({1})", info.Name, info.Id);

            // Abstract types are left out because they cannot be created; each component needs a
            // public parameterless constructor, whose base call registers its inputs and outputs.
            var components = types.Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (GH_Component)Activator.CreateInstance(t))
                .OrderBy(c => c.SubCategory).ThenBy(c => c.Name).ToList();
            Console.WriteLine("{0} components:", components.Count);
            foreach (GH_Component component in components)
            {
                var icon = component.Icon_24x24;
                Console.WriteLine("  {0} / {1} / {2}, icon {3}", component.Category, component.SubCategory, component.Name,
                    icon == null ? "missing" : icon.Width + "x" + icon.Height);
            }

            // First throws when no component is named License.
            GH_Component license = components.First(c => c.Name == "License");
            // A required input with no data stops the solve with a warning, and an exception
            // becomes an Error message, so the run goes on and the messages are printed below.
            license.ComputeData();
            Console.WriteLine("License:");
            foreach (object line in license.Params.Output[0].VolatileData.Branches.SelectMany(b => b))
                Console.WriteLine("  " + line);
            foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
                foreach (string message in license.RuntimeMessages(level))
                    Console.WriteLine("  {0}: {1}", level, message);
        }
    }
}
