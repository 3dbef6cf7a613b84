/*
 * Lazily created singleton that reaches two host assemblies by reflection and creates controller
 * objects from them by type name, cast to the kit's interfaces. The assemblies are either loaded
 * from a directory by loaddox42Assemblies or found among those already loaded in the AppDomain,
 * then cached. A per-thread context ID is passed to every data source controller, so setContextID
 * must run on the same thread before getDataSourceRC.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace obrolix.CustomDataSourceKit.RemoteController
{
    public class dox42RemoteController
    {
        /// <summary>
        /// Each thread has its own value; the initializer runs on only one thread, so on other
        /// threads this starts as null until setContextID sets it.
        /// </summary>
        [ThreadStatic]
        static string contextID = "";
        internal const string dox42DataDesignerName = "dox42DataDesigner";
        internal const string dox42CoreName = "dox42Core";
        internal const string DataSourceRC = "obrolix.Core.RemoteController.DataSourceRC";
        internal const string ParserRC = "obrolix.Core.RemoteController.ParserRC";
        internal const string AddInRC = "obrolix.DataDesigner.RemoteController.AddInRC";
        internal const string CoreRC = "obrolix.Core.RemoteController.CoreRC";

        private Assembly dox42Core = null;
        private Assembly dox42DataDesigner = null;

        /// <summary>
        /// The explicit static constructor makes the singleton get created on first access to
        /// Instance rather than earlier.
        /// </summary>
        class Nested
        {
            static Nested() { }

            internal static readonly dox42RemoteController instance = new dox42RemoteController();
        }

        private dox42RemoteController() { }

        public static dox42RemoteController Instance
        {
            get { return Nested.instance; }
        }

        public static string getContextID()
        {
            return contextID;
        }

        public static void setContextID(string id)
        {
            contextID = id;
        }

        internal Assembly getdox42Core()
        {
            if (dox42Core == null) dox42Core = getLoadedAssembly(dox42CoreName);
            return dox42Core;
        }

        internal Assembly getdox42DataDesigner()
        {
            if (dox42DataDesigner == null) dox42DataDesigner = getLoadedAssembly(dox42DataDesignerName);
            return dox42DataDesigner;
        }

        /// <summary>
        /// Matches by case-insensitive prefix of the full name and takes the first hit; First
        /// throws InvalidOperationException when nothing matches.
        /// </summary>
        private static Assembly getLoadedAssembly(string assemblyName)
        {
            var allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            var result = allAssemblies.Where(assembly => assembly.FullName.ToLower().StartsWith(assemblyName.ToLower()));
            return result.First();
        }

        /// <summary>
        /// Replaces both cached assemblies, then sets the client context through the designer
        /// assembly.
        /// </summary>
        public void loaddox42Assemblies(string directoryPath)
        {
            dox42Core = Assembly.LoadFrom(directoryPath + @"\dox42Core.dll");
            dox42DataDesigner = Assembly.LoadFrom(directoryPath + @"\dox42DataDesigner.dll");
            getAddInRC().setClientContext();
        }

        /// <summary>
        /// Swallows any exception, including failure to find the core assembly, so reporting an
        /// error never throws to the caller.
        /// </summary>
        public void handleError(Exception exc)
        {
            try
            {
                getCoreRC().handleError(exc);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Uses the core constructor that takes the calling thread's context ID, then applies the
        /// given name.
        /// </summary>
        public IDataSourceRC getDataSourceRC(String name = "")
        {
            IDataSourceRC dataSource = (IDataSourceRC) dox42RemoteController.Instance.getdox42Core()
        .CreateInstance(DataSourceRC, false,
            BindingFlags.Default,
                 null, new object[] { contextID }, Thread.CurrentThread.CurrentCulture, null);
            dataSource.setName(name);
            return dataSource;
        }
        public IParserRC getParserRC(String commandstring = "")
        {
            IParserRC parserRC = (IParserRC)Instance.getdox42Core().CreateInstance(ParserRC);
            // With the empty default, CommandString keeps whatever the new controller starts with.
            if (commandstring != "") parserRC.CommandString = commandstring;
            return parserRC;
        }

        /// <summary>
        /// This and getCoreRC create a new instance through the parameterless constructor on each
        /// call; nothing is cached.
        /// </summary>
        public IAddInRC getAddInRC()
        {
            return (IAddInRC)Instance.getdox42DataDesigner().CreateInstance(AddInRC);
        }

        public ICoreRC getCoreRC()
        {
            return (ICoreRC)Instance.getdox42Core().CreateInstance(CoreRC);
        }
    }
}
