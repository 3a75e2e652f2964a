// Stand-in for the host's shared library (MileLio.Commons): the string, log, sum and
// configuration-table helpers that the TA-Link extension calls.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace MileLio.Commons.Utils
{
    public static class StringUtils
    {
        public static string FormatString(string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static bool IsNullOrWhiteSpace(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static string RemoveAllWhiteSpace(string value)
        {
            return new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }

    public static class LogHelper
    {
        public static void LogInterfaceMessage(string message)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, message);
        }
    }

    public static class EnumerableExtensions
    {
        public static decimal SumIfAny<T>(this IEnumerable<T> source, Func<T, decimal> selector)
        {
            return source.Sum(selector);
        }
    }

    /// <summary>
    /// Reads and writes one row of the host's configuration table (ConfigDB.sql) through the open
    /// connection it is handed.
    /// </summary>
    public static class ApplicationHelper
    {
        public static string GetConfigDB(string clave, DbConnection connection)
        {
            return (string)Comando("SELECT valor FROM configuracion WHERE clave = @clave", clave, null, connection).ExecuteScalar();
        }

        public static void InsertNewConfigDB(string clave, string valor, DbConnection connection)
        {
            Comando("INSERT INTO configuracion (clave, valor) VALUES (@clave, @valor)", clave, valor, connection).ExecuteNonQuery();
        }

        public static void UpdateConfigDB(string clave, string valor, DbConnection connection)
        {
            Comando("UPDATE configuracion SET valor = @valor WHERE clave = @clave", clave, valor, connection).ExecuteNonQuery();
        }

        private static DbCommand Comando(string sql, string clave, string valor, DbConnection connection)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            AgregarParametro(command, "clave", clave);
            if (valor != null)
                AgregarParametro(command, "valor", valor);
            return command;
        }

        private static void AgregarParametro(DbCommand command, string nombre, string valor)
        {
            DbParameter parametro = command.CreateParameter();
            parametro.ParameterName = nombre;
            parametro.Value = valor;
            command.Parameters.Add(parametro);
        }
    }
}
