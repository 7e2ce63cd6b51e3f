// Stand-in for the application server that KNmLorrevexBD calls: it serves IAppServerService over
// net.tcp and hands its data work on to an in-memory SQLite database filled from seed.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using System.Threading;
using KNmLorrevexBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static SqliteConnection db;
        private string user;
        private string company;

        public static void Main(string[] args)
        {
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            Sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql"))).ExecuteNonQuery();
            string address = "net.tcp://localhost:" + args[0] + "/KNmLorrevexWCF";
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), address);
            // Mono serves at most 10 sessions at once by default, and each channel holds one.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000, MaxConcurrentCalls = 1000, MaxConcurrentInstances = 1000 });
            host.Open();
            Console.WriteLine("Listening at " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        private static SqliteCommand Sql(string sql, params object[] values)
        {
            SqliteCommand command = new SqliteCommand(sql, db);
            foreach (object value in values)
                command.Parameters.Add(new SqliteParameter { Value = value });
            return command;
        }

        private static string Identifier(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static string FirstColumn(string provider)
        {
            using (IDataReader reader = Sql("SELECT * FROM " + Identifier(provider)).ExecuteReader())
                return Identifier(reader.GetName(0));
        }

        private static byte[] Packet(IDataReader reader, int count, out int rows)
        {
            StringBuilder packet = new StringBuilder(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName)));
            for (rows = 0; rows != count && reader.Read(); rows++)
                packet.Append("\n" + string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i])));
            reader.Close();
            return Encoding.UTF8.GetBytes(packet.ToString());
        }

        private T LoggedIn<T>(Func<T> work)
        {
            if (user == null)
                throw new FaultException("A login is needed before any other call");
            lock (db)
            {
                try
                {
                    return work();
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            lock (db)
            {
                if (Convert.ToInt64(Sql("SELECT COUNT(*) FROM USUARIOS WHERE USUARIO = ? AND CLAVE = ?", pDataIN[0], pDataIN[1]).ExecuteScalar()) == 0)
                {
                    pDataOUT = new object[0];
                    pStError = "Usuario o clave incorrectos";
                    return 1;
                }
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            return LoggedIn(() =>
            {
                List<string> names = new List<string>();
                using (IDataReader reader = Sql("SELECT name FROM sqlite_master WHERE type = 'table'").ExecuteReader())
                    while (reader.Read())
                        names.Add(reader.GetString(0));
                return string.Join("\n", names);
            });
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            int rows;
            return LoggedIn(() => Packet(Sql("SELECT * FROM " + Identifier(ProviderName)).ExecuteReader(), 0, out rows));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] values = Params.Length == 1 && "".Equals(Params[0]) ? new object[0] : Params;
            int rows = 0;
            byte[] packet = LoggedIn(() => Packet(Sql(CommandText != "" ? CommandText : "SELECT * FROM " + Identifier(ProviderName), values).ExecuteReader(), Count, out rows));
            RecsOut = rows;
            return packet;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string[] lines = Encoding.UTF8.GetString((byte[])Delta).Split('\n');
            StringBuilder failed = new StringBuilder(lines[0] + "\tERROR");
            int errors = 0;
            LoggedIn(() =>
            {
                foreach (string line in lines.Skip(1))
                {
                    string[] fields = line.Split('\t');
                    try
                    {
                        Sql("INSERT INTO " + Identifier(ProviderName) + " VALUES (" + string.Join(", ", fields.Select(f => "?")) + ")", fields).ExecuteNonQuery();
                    }
                    catch (SqliteException ex)
                    {
                        failed.Append("\n" + line + "\t" + ex.Message.Replace("\r\n", " "));
                        if (++errors > MaxErrors && MaxErrors != -1)
                            break;
                    }
                }
                return errors;
            });
            ErrorCount = errors;
            return errors == 0 ? null : Encoding.UTF8.GetBytes(failed.ToString());
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            int rows;
            return LoggedIn(() => Packet(Sql("SELECT * FROM " + Identifier(ProviderName) + " WHERE " + FirstColumn(ProviderName) + " = ?", Row).ExecuteReader(), -1, out rows));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return LoggedIn(() =>
            {
                string sql = "SELECT 1 FROM " + Identifier(ProviderName) + " WHERE " + FirstColumn(ProviderName) + " = ?";
                return Data.Count(item => Sql(sql, item).ExecuteScalar() != null);
            });
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] values = Params == null || "".Equals(Params) ? new object[0] : new object[] { Params };
            LoggedIn(() => Sql(CommandText, values).ExecuteNonQuery());
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            List<object> rows = new List<object>();
            string error = "";
            int result = LoggedIn(() =>
            {
                try
                {
                    using (IDataReader reader = Sql((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ExecuteReader())
                        while (reader.Read())
                            rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader[i]).ToArray());
                    return 0;
                }
                catch (SqliteException ex)
                {
                    rows.Clear();
                    error = ex.Message;
                    return 1;
                }
            });
            pDataOUT = rows.ToArray();
            pStError = error;
            return result;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return LoggedIn(() => pDataIN.Length);
        }

        public DateTime BuscarFechaServidor()
        {
            return LoggedIn(() => DateTime.Now);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = LoggedIn(() => Convert.ToString(pDataIN[0]));
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn(() => Sql("INSERT INTO SALIDAS VALUES (?, ?, ?, ?)", pStCodProg, user, company, DateTime.Now).ExecuteNonQuery());
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = LoggedIn(() => pArrPrograma.Select(program =>
            {
                object path = Sql("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", program).ExecuteScalar();
                if (path == null)
                    throw new FaultException("Programa no encontrado: " + program);
                return (object)(path + " " + pStParams);
            }).ToArray());
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return LoggedIn(() =>
            {
                Sql("INSERT INTO RMT (DATOS) VALUES (?)", string.Join("\t", pDataIN)).ExecuteNonQuery();
                return Convert.ToInt32(Sql("SELECT last_insert_rowid()").ExecuteScalar());
            });
        }
    }
}
