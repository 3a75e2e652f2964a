using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HostEjemplo;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;
using Npgsql;
using TA_Link;
using TALinkServer;
using Xunit;

namespace TA_Link.Tests
{
    /// <summary>
    /// Calls the extension as the host does, against the real configuration table and the TA-Link
    /// server stand-in on a port of its own. The tests run one after another: the retry folder and
    /// the sequence row are shared.
    /// </summary>
    public class InterfazTALinkTests : IDisposable
    {
        private const int Puerto = 7431;
        private static readonly string Trabajo = Path.Combine(Path.GetTempPath(), "TA_Link.Tests");
        /// <summary>
        /// On Windows the rooted second part makes Path.Combine drop Trabajo, giving
        /// C:\MileLio_Files\TALink_Files. Elsewhere the backslash path is not rooted, so it lands
        /// under Trabajo. The tests expect unsent invoices to appear in this folder.
        /// </summary>
        private static readonly string Pendientes = Path.Combine(Trabajo, @"C:\MileLio_Files", "TALink_Files");
        private readonly string parametros = "RutaConfiguracion=" + Path.Combine(Trabajo, "config.txt");
        private readonly List<IMapeoCodigosSistema> mapeos = new List<IMapeoCodigosSistema> { new MapeoCodigo { CodigoMileLio = "7", CodigoExterno = "30" } };
        /// <summary>
        /// Built per test but not listening until Iniciar. Tests that never start it get a refused
        /// connection, which makes the extension save the invoice.
        /// </summary>
        private readonly ServidorTALink servidor = new ServidorTALink("127.0.0.1", Puerto);
        private readonly NpgsqlConnection conexion = new NpgsqlConnection(Host.CadenaConexion);
        /// <summary>
        /// Field initializers run before the constructor body, so the extension is loaded before
        /// the current directory changes.
        /// </summary>
        private readonly IShopping extension = Host.CargarExtension();

        public InterfazTALinkTests()
        {
            Directory.CreateDirectory(Trabajo);
            // Makes the relative names config.txt, sinempresa.txt and noexiste.txt, used in the
            // theory's parameters, resolve inside Trabajo.
            Directory.SetCurrentDirectory(Trabajo);
            // Removes files left by an earlier test so ArchivosPendientes sees only this test's
            // invoices.
            if (Directory.Exists(Pendientes))
                Directory.Delete(Pendientes, true);
            File.WriteAllText("config.txt", "EMPRESA=E1\nCAJA=2\nDEPOSITO=3\nDIRECCION_IP=127.0.0.1:" + Puerto + "\nRUBRO=R1\n");
            // Lacks EMPRESA and RUBRO. The theory uses it to trigger the missing EMPRESA error.
            File.WriteAllText("sinempresa.txt", "CAJA=2\nDEPOSITO=3\nDIRECCION_IP=127.0.0.1:" + Puerto + "\n");
            conexion.Open();
            // Without the row the sequence starts over, so the first sale stores "1". The
            // cancellation test relies on the row still being absent afterwards.
            using (NpgsqlCommand borrar = new NpgsqlCommand("DELETE FROM configuracion WHERE clave = @clave", conexion))
            {
                borrar.Parameters.AddWithValue("clave", "TALINK_SECUENCIAL");
                borrar.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            servidor.Detener();
            conexion.Dispose();
        }

        private static Factura NuevaFactura(string referencia, params MedioPago[] pagos)
        {
            return new Factura { Referencia = referencia, SerieInterna = "A", NumeroInterno = 15, IDVendedor = 4, TotalFinalIVAIncl = 122, TotalImpuestos = 22, ValorCotizacion = 1, FechaDocumento = new DateTime(2026, 12, 1, 9, 5, 0), MediosPago = pagos.ToList() };
        }

        private static MedioPago Pago(TipoMPago tipo, decimal monto, string tarjeta = null, string moneda = "UYU", decimal cotizacion = 1)
        {
            return new MedioPago { TipoMPago = tipo, Monto = monto, TarjetaCreditoCodigo = tarjeta, MonedaCodigo = moneda, ValorCotizacion = cotizacion };
        }

        private string Vender(Factura factura)
        {
            return extension.ReportarVenta(factura, false, parametros, mapeos, conexion);
        }

        private string Secuencial()
        {
            return ApplicationHelper.GetConfigDB("TALINK_SECUENCIAL", conexion);
        }

        private static string[] ArchivosPendientes()
        {
            // Sorted so the expected arrays compare in order. A missing folder counts as empty.
            return Directory.Exists(Pendientes) ? Directory.GetFiles(Pendientes).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];
        }

        [Fact]
        public void VentaConServidorDevuelveLaIntervencionYUsaUnSecuencial()
        {
            servidor.Iniciar();

            // The result is the server's intervention number padded to six digits. The counter
            // belongs to this test's new server, so it starts at 000001. The separate database
            // sequence is checked after each sale.
            Assert.Equal("000001", Vender(NuevaFactura("A15", Pago(TipoMPago.EFECTIVO, 122))));
            Assert.Equal("1", Secuencial());
            Assert.Equal("000002", Vender(NuevaFactura("A16", Pago(TipoMPago.EFECTIVO, 122))));
            Assert.Equal("2", Secuencial());
            // Invoices the server answered are not kept for retry.
            Assert.Empty(ArchivosPendientes());
        }

        [Fact]
        public void VentaSinServidorDevuelveNullYGuardaLaFactura()
        {
            // No server is listening, so the sale returns null and the invoice is saved under
            // Factura__ plus its Referencia.
            Assert.Null(Vender(NuevaFactura("A15", Pago(TipoMPago.EFECTIVO, 122))));
            Assert.Equal(new[] { "Factura__A15" }, ArchivosPendientes());
        }

        [Fact]
        public void CierreDeCajaReenviaYBorraLasFacturasGuardadas()
        {
            Vender(NuevaFactura("A15", Pago(TipoMPago.EFECTIVO, 122)));
            Vender(NuevaFactura("A16", Pago(TipoMPago.EFECTIVO, 122)));

            // With the server down, the close still returns an empty string and both saved
            // invoices stay. Once the server runs, the same close resends and deletes them.
            Assert.Equal("", extension.ReportarCierreCaja(new ArqueoCaja { ID = 3 }, parametros, mapeos, conexion));
            Assert.Equal(new[] { "Factura__A15", "Factura__A16" }, ArchivosPendientes());

            servidor.Iniciar();
            Assert.Equal("", extension.ReportarCierreCaja(new ArqueoCaja { ID = 3 }, parametros, mapeos, conexion));
            Assert.Empty(ArchivosPendientes());
        }

        [Fact]
        public void ElHostEncuentraLaExtensionYUnaAnulacionNoReportaNada()
        {
            servidor.Iniciar();

            Assert.IsType<InterfazTALink>(extension);
            Assert.True(extension.ImprimirResultadoEnFactura);
            // A cancellation returns null and leaves the sequence row absent, so it sends nothing
            // that needs a sequence number.
            Assert.Null(extension.ReportarAnulacionFormulario("A", 15, CondicionIVA.CONSUMIDOR_FINAL, false, DateTime.Now, parametros, mapeos, conexion));
            Assert.Null(Secuencial());
        }

        [Fact]
        public void LosPagosSeAgrupanYSeConviertenACodigosYMonedaDeLaFactura()
        {
            // Expects the two peso cash payments to merge into 00:100 and the USD 10 at rate 40 to
            // appear separately as 00:200 against the invoice rate of 2. Card 6 gives 20, 2(D)
            // gives 92, the unmapped 99 gives 90, 7 gives 30 through mapeos, and the cheque gives
            // 17.
            Factura factura = NuevaFactura("D15",
                Pago(TipoMPago.EFECTIVO, 60, cotizacion: 2), Pago(TipoMPago.EFECTIVO, 40, cotizacion: 2),
                Pago(TipoMPago.TARJETACREDITO, 200, "6", cotizacion: 2), Pago(TipoMPago.TARJETACREDITO, 300, "2(D)", cotizacion: 2),
                Pago(TipoMPago.TARJETACREDITO, 50, "99", cotizacion: 2), Pago(TipoMPago.TARJETACREDITO, 70, "7", cotizacion: 2),
                Pago(TipoMPago.CHEQUE, 80, cotizacion: 2), Pago(TipoMPago.EFECTIVO, 10, moneda: "USD", cotizacion: 40));
            // A return, which the saved invoice shows as document type 03.
            factura.TipoDocumentoEsDevolucion = true;
            factura.ValorCotizacion = 2;

            // The server is never started, so the invoice is saved. Reading it back shows exactly
            // what would have been sent.
            Assert.Null(Vender(factura));
            FacturaTALink guardada = new InterfazTALink().DeSerializeObject<FacturaTALink>(Path.Combine(Pendientes, "Factura__D15"));

            Assert.Equal("03", guardada.TipoDocumento);
            Assert.Equal(100m, guardada.MontoSinImpuestos);
            Assert.Equal(22m, guardada.MontoImpuesto);
            Assert.Equal(new[] { "00:100", "20:200", "92:300", "90:50", "30:70", "17:80", "00:200" },
                guardada.Pagos.Select(p => p.FormaPago + ":" + p.Monto.ToString("0.##")));
        }

        [Fact]
        public void DespuesDe999999999ElSecuencialVuelveA1()
        {
            // Seeds the row at the upper end; the next sale must store 1. The 000001 result comes
            // from the server's own counter, not from this row.
            ApplicationHelper.InsertNewConfigDB("TALINK_SECUENCIAL", "999999999", conexion);
            servidor.Iniciar();

            Assert.Equal("000001", Vender(NuevaFactura("A15", Pago(TipoMPago.EFECTIVO, 122))));
            Assert.Equal("1", Secuencial());
        }

        /// <summary>
        /// Each case must fail before anything is saved. The expected messages show RutaConfig and
        /// RutaConfiuracion taken as the path key, while Ruta is rejected.
        /// </summary>
        [Theory]
        [InlineData("", "No se definió el parámetro de configuración.")]
        [InlineData("Ruta=config.txt", "Ocurrió un error al procesar el siguiente parámetro Ruta=config.txt")]
        [InlineData("RutaConfig=noexiste.txt", "No existe el archivo de configuración 'noexiste.txt'.")]
        [InlineData("RutaConfiuracion=sinempresa.txt", "No se configuró el parámetro 'EMPRESA'")]
        public void ParametrosOConfiguracionInvalidosDanUnErrorSinGuardarLaFactura(string parametrosHost, string mensaje)
        {
            // Contains is used because the message may carry more text than the expected fragment.
            BusinessException error = Assert.Throws<BusinessException>(() => extension.ReportarVenta(NuevaFactura("A15", Pago(TipoMPago.EFECTIVO, 122)), false, parametrosHost, mapeos, conexion));

            Assert.Contains(mensaje, error.Message);
            Assert.Empty(ArchivosPendientes());
        }
    }
}
