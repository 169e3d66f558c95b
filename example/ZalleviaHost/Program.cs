// The start: a short console example that does the host's part, firing the parts' code as the
// host would, on the stand-ins in stubs/.
using System;
using System.Collections.Generic;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.Framework.DataServices;
using Zallevia.Integrations;
using Zallevia.Integrations.Interface;
using Zallevia.Integrations.Utilities;

namespace ZalleviaHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            UserCredentials credentials = new UserCredentials();
            ZalleviaApplication app = new ZalleviaApplication(credentials);
            DataAction data = new DataAction(credentials);
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "integration":
                    IIntegrationSystem system = Helpers.GetIntegrationSystem(app, data, long.Parse(args[1]));
                    if (system == null)
                    {
                        Console.WriteLine("No integration system " + args[1]);
                        return 1;
                    }
                    Console.WriteLine("Class: " + system.GetType().FullName);
                    foreach (KeyValuePair<string, string> attribute in ((IntegrationSystemBase)system).attributes)
                        Console.WriteLine("  " + attribute.Key + " = " + attribute.Value);
                    return 0;
                case "component":
                    return RunComponent(app, args);
                default:
                    Console.WriteLine("usage: ZalleviaHost integration <IntegrationSystemID>");
                    Console.WriteLine("       ZalleviaHost component <ClassName> [Name=Value ...]   (GEObject=<Entity>:<ID> loads that record)");
                    return 2;
            }
        }

        /// <summary>
        /// Fires a process component as the host's pipeline does: creates it from its assembly
        /// (the first two parts of its name), sets its properties, then calls Config and Run.
        /// </summary>
        private static int RunComponent(ZalleviaApplication app, string[] args)
        {
            string className = args[1];
            string assemblyName = string.Join(".", className.Split('.'), 0, 2);
            IProcessComponent component = (IProcessComponent)app.CreateInstanceFromRepository(className, assemblyName, className);
            for (int i = 2; i < args.Length; i++)
            {
                string name = args[i].Substring(0, args[i].IndexOf('='));
                string value = args[i].Substring(name.Length + 1);
                if (name == "GEObject" || name == "GE")
                {
                    int colon = value.LastIndexOf(':');
                    component.Properties.AddProperty(name, app.GetEntityObject(value.Substring(0, colon), long.Parse(value.Substring(colon + 1))));
                }
                else
                    component.Properties.AddProperty(name, value);
            }
            component.Config(app);
            string result = component.Run();
            Console.WriteLine(className + ": " + result);
            return result == "SUCCESS" ? 0 : 1;
        }
    }
}
