using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using obrolix.CustomDataSourceKit.RemoteController;
using Xunit;

namespace CSVDataEngine.Tests
{
    public class KitTests
    {
        /// <summary>
        /// The field names passed in must match the controller's private instance fields that hold
        /// the two host assemblies.
        /// </summary>
        private static void setAssembly(string field, Assembly value)
        {
            typeof(dox42RemoteController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dox42RemoteController.Instance, value);
        }

        // Also puts back what a test changed by reflection.
        public KitTests() { dox42RemoteController.Instance.loaddox42Assemblies(PluginTests.HostFolder); }

        [Fact]
        public void loaddox42Assemblies_LoadsTheHostFromAFolderAndSetsTheClientContext()
        {
            // Loading again gives a new context ID, even on a thread that already had one.
            string before = dox42RemoteController.getContextID();
            dox42RemoteController.Instance.loaddox42Assemblies(PluginTests.HostFolder);
            Assert.NotEqual(before, dox42RemoteController.getContextID());
            Assert.Equal("dox42Core", dox42RemoteController.Instance.getCoreRC().GetType().Assembly.GetName().Name);
        }

        [Fact]
        public void getRC_FindsTheHostAmongTheLoadedAssemblies()
        {
            // With both fields cleared, the lookups succeed only because the host assemblies are
            // already loaded into the AppDomain.
            setAssembly("dox42Core", null);
            setAssembly("dox42DataDesigner", null);
            Assert.Equal("dox42Core", dox42RemoteController.Instance.getCoreRC().GetType().Assembly.GetName().Name);
            Assert.Equal("dox42DataDesigner", dox42RemoteController.Instance.getAddInRC().GetType().Assembly.GetName().Name);
        }

        [Fact]
        public void ContextID_IsKeptPerThreadAndHandedToEveryDataSourceHandle()
        {
            DataTable table = new DataTable();
            table.Columns.Add("x");
            table.Rows.Add("1");
            // Registers source S with one row in this thread's context.
            dox42RemoteController.Instance.getDataSourceRC("S").loadData(table);

            string otherThreadsID = "";
            Exception otherThreadsRead = null;
            Thread other = new Thread(() =>
            {
                otherThreadsID = dox42RemoteController.getContextID();
                dox42RemoteController.setContextID(Guid.NewGuid().ToString());
                otherThreadsRead = Record.Exception(() => dox42RemoteController.Instance.getDataSourceRC().getDataFieldValue("S.x"));
            });
            other.Start();
            other.Join();

            // A new thread starts with a null context ID, so the ID belongs to each thread rather
            // than being shared.
            Assert.Null(otherThreadsID);
            // In a fresh context, S is invisible, so reading "S.x" throws.
            Assert.IsType<ArgumentException>(otherThreadsRead);
            Assert.Equal("1", dox42RemoteController.Instance.getDataSourceRC().getDataFieldValue("S.x"));
        }

        [Fact]
        public void handleError_ReportsToTheHostAndNeverFails()
        {
            TextWriter stderr = Console.Error;
            StringWriter reported = new StringWriter();
            Console.SetError(reported);
            try
            {
                dox42RemoteController.Instance.handleError(new Exception("file is missing"));
                Assert.Contains("file is missing", reported.ToString());

                // The core assembly is replaced with one that holds no host class. The test passes
                // if handleError returns instead of throwing.
                setAssembly("dox42Core", typeof(object).Assembly);
                dox42RemoteController.Instance.handleError(new Exception("no host"));
            }
            finally
            {
                // Puts back the real error stream so that later output is not lost in the
                // StringWriter.
                Console.SetError(stderr);
            }
        }
    }
}
