/*
 * Logs in with the host, port, user and password given as arguments, then makes one call for each
 * line of standard input on the same KNmLorrevex object, which serves as both IKNmLorrevex and
 * IAppServer. Call picks the method by the first '|'-separated field and maps the rest onto its
 * arguments, and Show and Lines turn the results into text.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using KNmLorrevexBD;
using Midas;

namespace Example
{
    /// <summary>
    /// Plays the desktop client: connects, logs in, then makes one call a line of standard input
    /// ("Method|argument|...") and prints what came back.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmLorrevex connection = new KNmLorrevex();
            connection.Set_Appserver(args[0], args[1]);
            // The login is built as the first line so that the do loop makes it before reading any
            // input.
            string line = "ProgramLogin|" + args[2] + "|" + args[3];
            do
            {
                try
                {
                    // Only COMException is caught, so any other exception ends the program, such
                    // as a FormatException from int.Parse.
                    Console.WriteLine(Call(connection, connection, line.Split('|')));
                }
                catch (COMException ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            } while ((line = Console.ReadLine()) != null);
            connection.Dispose();
        }

        /// <summary>
        /// Top-level array items are joined with separator and nested ones with tabs, so rows {{1,
        /// "Marta"}, {2, "Pedro"}} print as two tab-separated lines. Null gives an empty string.
        /// </summary>
        private static string Show(object value, string separator = "\n")
        {
            if (value is DBNull) return "Null";
            if (value is byte[]) return Encoding.UTF8.GetString((byte[])value);
            if (value is object[]) return string.Join(separator, ((object[])value).Select(item => Show(item, "\t")));
            return Convert.ToString(value);
        }

        private static string Lines(params object[] values)
        {
            return string.Join("\n", values.Select(value => Show(value)));
        }

        /// <summary>
        /// For example, "AS_DataRequest|EMPLEADOS|1|3" with first 2 gives {"1", "3"}, and a line
        /// with no fields from index first on gives DBNull.Value.
        /// </summary>
        private static object Items(string[] fields, int first)
        {
            return fields.Length > first ? fields.Skip(first).ToArray<object>() : (object)DBNull.Value;
        }

        private static string Call(IKNmLorrevex lorrevex, IAppServer appServer, string[] f)
        {
            // owner starts null for every line, so nothing it receives carries over between calls.
            object owner = null, result, param;
            int count;
            string error;
            switch (f[0])
            {
                case "ProgramLogin":
                    count = lorrevex.ProgramLogin(new object[] { f[1], f[2] }, out result, out error);
                    return Lines(count, result, error);
                case "AS_GetProviderNames":
                    return Show(appServer.AS_GetProviderNames());
                case "AS_GetParams":
                    return Show(appServer.AS_GetParams(f[1], ref owner));
                case "AS_GetRecords":
                    param = Items(f, 4);
                    result = appServer.AS_GetRecords(f[1], int.Parse(f[2]), out count, 0, f[3] == "" ? null : f[3], ref param, ref owner);
                    return Lines(result, count);
                case "AS_ApplyUpdates":
                    // Fields from f[3] on become rows, so
                    // "AS_ApplyUpdates|EMPLEADOS|-1|CODIGO,NOMBRE|10,Lucia" sends
                    // "CODIGO\tNOMBRE\n10\tLucia" with -1 as MaxErrors.
                    result = appServer.AS_ApplyUpdates(f[1], Encoding.UTF8.GetBytes(string.Join("\n", f.Skip(3)).Replace(',', '\t')), int.Parse(f[2]), out count, ref owner);
                    return Lines(result, count);
                case "AS_RowRequest":
                    return Show(appServer.AS_RowRequest(f[1], f[2], 0, ref owner));
                case "AS_DataRequest":
                    return Show(appServer.AS_DataRequest(f[1], Items(f, 2)));
                case "AS_Execute":
                    param = f.Length > 3 ? f[3] : "";
                    appServer.AS_Execute(f[1], f[2], ref param, ref owner);
                    return "done";
                case "Generic":
                    count = lorrevex.Generic(Items(f, 1), out result);
                    return Lines(count, result);
                case "EjecutarSQL":
                    count = lorrevex.EjecutarSQL(f.Skip(1).ToArray<object>(), out result, out error);
                    return Lines(count, result, error);
                case "BuscarFechaServidor":
                    return Show(lorrevex.BuscarFechaServidor());
                case "ActualizarSalidas":
                    lorrevex.ActualizarSalidas(f[1]);
                    return "done";
                case "BuscarPathProgramaArreglo":
                    // f[1] to f[3] fill the three string arguments, and the fields from f[4] on
                    // form the program array.
                    lorrevex.BuscarPathProgramaArreglo(f.Skip(4).ToArray<object>(), f[1], f[2], f[3], out result);
                    return Show(result);
                case "GenerarRMT":
                    return Show(lorrevex.GenerarRMT(f.Skip(1).ToArray<object>()));
                case "AsignaEmpresa":
                    lorrevex.AsignaEmpresa(new object[] { f[1] });
                    return "done";
                default:
                    // An unknown name is printed rather than thrown, so the loop goes on.
                    return "unknown call: " + f[0];
            }
        }
    }
}
