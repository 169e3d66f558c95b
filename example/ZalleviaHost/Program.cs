// The start: a short console example that does the host's part, firing the parts' code as the
// host would, on the stand-ins in stubs/.
using System;
using System.Collections.Generic;
using Zallevia.Framework.Application;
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
                default:
                    Console.WriteLine("usage: ZalleviaHost integration <IntegrationSystemID>");
                    return 2;
            }
        }
    }
}
