// Stand-in for the host platform's process pipeline: the host fires a process component by
// setting its properties, then calling Config and Run. Not the host's code: only the members
// that the parts call.
using System;
using System.Collections.Generic;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.Properties;
using Zallevia.Framework.DataServices;

namespace Zallevia.Framework.BusinessLogic.ProcessPipeline
{
    public interface IProcessComponent
    {
        ZalleviaProperties Properties { get; }

        void Config(ZalleviaApplication ApplicationObject);

        string Run();
    }

    public abstract class ProcessComponentBase : IProcessComponent
    {
        public ZalleviaApplication Application { get; private set; }

        public DataAction DataAction { get; private set; }

        public ZalleviaProperties Properties { get; } = new ZalleviaProperties();

        public virtual void Config(ZalleviaApplication ApplicationObject)
        {
            Application = ApplicationObject;
            DataAction = new DataAction(ApplicationObject.UserCredentials);
        }

        public abstract string Run();
    }

    /// <summary>Named values; a missing name gives null.</summary>
    public class ZalleviaCollection
    {
        private readonly Dictionary<string, object> m_oItems = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string Name]
        {
            get { return m_oItems.TryGetValue(Name, out object value) ? value : null; }
            set { m_oItems[Name] = value; }
        }
    }
}

namespace Zallevia.Framework.BusinessLogic.Properties
{
    /// <summary>A process component's properties, set by the host before Config.</summary>
    public class ZalleviaProperties : ProcessPipeline.ZalleviaCollection
    {
        public object GetProperty(string Name)
        {
            return this[Name];
        }

        public void AddProperty(string Name, object Value)
        {
            this[Name] = Value;
        }
    }
}
