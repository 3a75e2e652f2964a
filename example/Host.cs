// The host's part, in its plainest form: finds the TA-Link extension by its code name and calls
// it as the point-of-sale host does after an invoice, at cash close and on a cancellation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using Npgsql;

namespace HostEjemplo
{
    /// <summary>
    /// Entry point of the example host, whose two helpers are also used by the tests:
    /// CadenaConexion picks the database and CargarExtension gives the extension object they call.
    /// </summary>
    public static class Host
    {
        /// <summary>The host's database; TALINK_DB overrides the default of stubs/iniciar-db.sh.</summary>
        public static string CadenaConexion
        {
            get { return Environment.GetEnvironmentVariable("TALINK_DB") ?? "Host=127.0.0.1;Username=postgres;Password=postgres;Database=postgres"; }
        }

        public static IShopping CargarExtension()
        {
            // TA_Link.dll is looked up next to the running program through the application base
            // directory, so the current working directory does not matter here.
            Assembly ensamblado = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TA_Link.dll"));
            // Instantiates concrete IExtension types in the order GetTypes returns them, until one
            // has the TALINK code name, so each type met before the match needs a public
            // parameterless constructor. First throws InvalidOperationException if none matches.
            // The cast with as gives null if the match does not implement IShopping.
            return ensamblado.GetTypes()
                .Where(t => typeof(IExtension).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IExtension)Activator.CreateInstance(t))
                .First(e => e.CodeName == ParametrosValues.EXEC_PROG_AFTER_FACTURA_TALINK) as IShopping;
        }

        public static int Main(string[] args)
        {
            // Each extension call gets this string. By default it points to a configuration file
            // relative to the current directory, so the host must be started from the folder that
            // holds src.
            string parametros = Environment.GetEnvironmentVariable("TALINK_PARAMETROS") ?? "RutaConfiguracion=src/ConfigTA-LINK.txt";
            // Maps the host's code 7 to the external code 30. The payment-grouping test expects a
            // card coded 7 to be reported as 30.
            List<IMapeoCodigosSistema> mapeos = new List<IMapeoCodigosSistema> { new MapeoCodigo { CodigoMileLio = "7", CodigoExterno = "30" } };
            // Loaded outside the try, so a failure to find the extension is not turned into exit
            // code 1.
            IShopping extension = CargarExtension();
            try
            {
                using (NpgsqlConnection conexion = new NpgsqlConnection(CadenaConexion))
                {
                    conexion.Open();
                    switch (args[0])
                    {
                        case "venta":
                            Factura factura;
                            // The invoice, with its MediosPago list, is read from the XML file
                            // named by the second argument. Public settable properties of Factura
                            // and MedioPago map to elements.
                            using (StreamReader lector = new StreamReader(args[1]))
                                factura = (Factura)new XmlSerializer(typeof(Factura)).Deserialize(lector);
                            string resultado = extension.ReportarVenta(factura, false, parametros, mapeos, conexion);
                            // Prints only when the extension asks for it and gives a value. The
                            // tests show a null result when the server cannot be reached and the
                            // invoice is saved for later.
                            if (extension.ImprimirResultadoEnFactura && resultado != null)
                                Console.WriteLine("En la factura: " + resultado);
                            break;
                        case "cierre":
                            // A cash close carries only its ID, parsed from the second argument.
                            // FormatException is not caught.
                            extension.ReportarCierreCaja(new ArqueoCaja { ID = long.Parse(args[1]) }, parametros, mapeos, conexion);
                            break;
                        case "anulacion":
                            // The series and number come from the arguments. The tax condition is
                            // fixed, the document is never a return, and the cancellation time is
                            // now.
                            string anulacion = extension.ReportarAnulacionFormulario(args[1], long.Parse(args[2]), CondicionIVA.CONSUMIDOR_FINAL, false, DateTime.Now, parametros, mapeos, conexion);
                            Console.WriteLine("Anulación reportada: " + (anulacion ?? "(null)"));
                            break;
                        default:
                            Console.WriteLine("Uso: HostEjemplo.exe venta <factura.xml> | cierre <id> | anulacion <serie> <numero>");
                            // Exit codes are 2 for an unknown command, 0 for success and 1 for a
                            // BusinessException. Any other exception propagates.
                            return 2;
                    }
                }
                return 0;
            }
            catch (BusinessException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return 1;
            }
        }
    }
}
