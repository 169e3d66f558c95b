// Stand-in for the host platform's exception manager: publishing writes to standard error.
using System;

namespace Zallevia.Framework.ExceptionManagement
{
    public static class ExceptionManager
    {
        public static void Publish(Exception ex)
        {
            Console.Error.WriteLine("[Zallevia] " + ex);
        }
    }
}
