/*
 * Sets up the shared environment for the form tests and gives them helpers. ProtectorFixture
 * copies the shipped data into a temp folder and starts a TdsServer on it. It writes TEST and
 * BACKUP connection keys pointing at that server into a registry kept in another temp folder, and
 * sets the globals Login would leave. Tests add answer files with Answer and read logged calls
 * with LogFromNow. Dialogs runs an action while a timer closes the modal forms it opens and
 * collects what they said, and reaches private fields and methods by reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using NewProtector;
using SqlServerStandIn;
using Xunit;

namespace MATCH.Tests.NewProtector
{
    /// <summary>
    /// The tests that open forms: they run one at a time, since Dialogs closes every modal form.
    /// </summary>
    [CollectionDefinition("WinForms")]
    public class WinFormsCollection : ICollectionFixture<ProtectorFixture>, ICollectionFixture<ReportBuilder.ReportBuilderFixture>
    {
    }

    /// <summary>
    /// The registry (a temp folder), the SQL Server stand-in with the data that ships for the
    /// starts, and the connection key TEST pointing at it, as Login would leave GlobalVariables.
    /// </summary>
    public sealed class ProtectorFixture : IDisposable
    {
        public readonly string Data = TestFiles.NewFolder();
        /// <summary>
        /// Ends in a slash and is written as APPLICATIONPATH for both connection keys.
        /// </summary>
        public readonly string AppPath = TestFiles.NewFolder() + "/";
        private readonly TdsServer server;

        public ProtectorFixture()
        {
            // Mono keeps its registry in the folder this variable names, so every key below lands
            // in a fresh folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TestFiles.NewFolder());
            string shipped = Path.Combine(Repo, "014_NewProtector", "standin-data");
            foreach (string file in Directory.GetFiles(shipped))
                File.Copy(file, Path.Combine(Data, Path.GetFileName(file)));
            // Port 0 picks a free port; the server reads answer files from Data and appends each
            // call to calls.log.
            server = new TdsServer(0, Data, Path.Combine(Data, "calls.log"));
            server.Start();
            RegistryKey keys = Registry.LocalMachine.CreateSubKey(@"Software\RENBEMEX\Protector\COMPONENTDATABASE");
            keys.SetValue("DATABASECONNECTIONS", "TEST,BACKUP");
            foreach (string name in new[] { "TEST", "BACKUP" })
            {
                RegistryKey key = keys.CreateSubKey(name);
                key.SetValue("APPLICATIONPATH", AppPath);
                // SERVERNAME is host, comma, port, the form SQL Server clients accept.
                key.SetValue("SERVERNAME", "127.0.0.1," + server.Port);
                key.SetValue("USERID", "sa");
                key.SetValue("PASSWORD", "pw");
                key.SetValue("DATABASENAME", "PROTECTOR");
            }
            GlobalVariables.RegKey = Registry.LocalMachine.CreateSubKey(@"Software\RENBEMEX\Protector\");
            // Built from the TEST key written above, so the keys must exist first.
            GlobalVariables.Connection = new ProtectorConnection("TEST");
            GenericMethods.FillSysParamDictionery();
        }

        public static string Repo
        {
            // Three folders up from the folder of the test assembly.
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(ProtectorFixture).Assembly.CodeBase).LocalPath), "..", "..", "..")); }
        }

        /// <summary>The stand-in's log from this point on, read by the returned function.</summary>
        public Func<string> LogFromNow()
        {
            return LogFromNowIn(Data);
        }

        /// <summary>Reads what a stand-in with this data folder logs from now on.</summary>
        public static Func<string> LogFromNowIn(string folder)
        {
            string path = Path.Combine(folder, "calls.log");
            // The log's current length marks the start; if the file does not exist yet, the start
            // is 0.
            long start = File.Exists(path) ? new FileInfo(path).Length : 0;
            // Each call rereads the whole file and drops the first start characters; a log of 1200
            // characters at creation yields only what came after them.
            return () => File.ReadAllText(path).Substring((int)start);
        }

        /// <summary>
        /// Writes an answer file: each table as "Name|col:type,col:type|v,v|v,v" (types int,
        /// decimal, datetime, bool, string; an empty value is NULL).
        /// </summary>
        public void Answer(string file, params string[] tables)
        {
            AnswerIn(Data, file, tables);
        }

        /// <summary>The same, in another stand-in's data folder.</summary>
        public static void AnswerIn(string folder, string file, params string[] tables)
        {
            DataSet data = new DataSet();
            foreach (string spec in tables)
            {
                // For example, "Exchanges|n_ExNo:int|1|2" gives table Exchanges with an int column
                // n_ExNo and rows 1 and 2, while "Client|s_Code" gives a table with no rows.
                string[] parts = spec.Split('|');
                DataTable table = data.Tables.Add(parts[0]);
                foreach (string column in parts[1].Split(','))
                {
                    string[] c = column.Split(':');
                    // A column without a type is a string; an unknown type name throws from the
                    // dictionary lookup.
                    table.Columns.Add(c[0], c.Length == 1 ? typeof(string) : Type.GetType("System." +
                        new Dictionary<string, string> { { "int", "Int32" }, { "decimal", "Decimal" }, { "datetime", "DateTime" }, { "bool", "Boolean" }, { "string", "String" } }[c[1]]));
                }
                foreach (string row in parts.Skip(2))
                    table.Rows.Add(row.Split(',').Select(v => v.Length == 0 ? (object)DBNull.Value : v).ToArray());
            }
            // The schema is written with the data so the column types survive reading.
            data.WriteXml(Path.Combine(folder, file + ".xml"), XmlWriteMode.WriteSchema);
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    /// <summary>Closes the dialogs an action opens, and tells what they said.</summary>
    internal static class Dialogs
    {
        public static List<string> Run(Action action, Func<Form, bool> keepOpen = null)
        {
            List<string> seen = new List<string>();
            // A WinForms Timer ticks on the UI thread only while a message loop runs, such as the
            // modal loop of a dialog the action shows.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Copied into a list because closing a form changes OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        // Message boxes expose msgbox_text; other forms are recorded by their
                        // title.
                        string said = text != null ? (string)text.GetValue(form) : form.Text;
                        // A title that is already last in the list is skipped, since a form can
                        // still be open on the next tick, but message box text is always recorded.
                        if (seen.LastOrDefault() != said || text != null)
                            seen.Add(said);
                        bool open;
                        // keepOpen lets a caller keep a form open; if it throws, its message is
                        // recorded and the form is closed.
                        try { open = keepOpen != null && keepOpen(form); }
                        catch (Exception ex) { seen.Add(ex.Message); open = false; }
                        if (!open)
                            form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return seen;
        }

        public static T Field<T>(object owner, string name)
        {
            // The field is looked up on the owner's runtime type; a missing name ends in a
            // NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Call(object owner, string method, params object[] args)
        {
            // Invoke wraps an exception thrown by the method in a TargetInvocationException.
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
        }
    }
}
