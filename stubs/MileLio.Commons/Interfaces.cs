// Stand-in for the host's shared library (MileLio.Commons): only the interfaces and enums that the
// TA-Link extension and the example host use.
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace MileLio.Commons.Interfaces
{
    public enum TipoMPago
    {
        EFECTIVO,
        TARJETACREDITO,
        CHEQUE
    }

    public enum CondicionIVA
    {
        CONSUMIDOR_FINAL
    }

    public interface IExtension
    {
        string CodeName { get; }
    }

    public interface IShopping
    {
        bool ImprimirResultadoEnFactura { get; }

        string ReportarVenta(IFactura factura, bool isRollbackFactura, string parameters, List<IMapeoCodigosSistema> listaMapeos, DbConnection sqlConnection);

        string ReportarCierreCaja(IArqueoCaja arqueo, string parameters, List<IMapeoCodigosSistema> listaMapeos, DbConnection sqlConnection);

        string ReportarAnulacionFormulario(string serie, long numero, CondicionIVA condIVa, bool esDevolucion, DateTime fechaAnulacion, string parameters, List<IMapeoCodigosSistema> listaMapeos, DbConnection sqlConnection);
    }

    public interface IFactura
    {
        string SerieYNroInterno { get; }
        string Referencia { get; }
        string SerieInterna { get; }
        long NumeroInterno { get; }
        int IDVendedor { get; }
        bool TipoDocumentoEsDevolucion { get; }
        decimal TotalFinalIVAIncl { get; }
        decimal TotalImpuestos { get; }
        decimal ValorCotizacion { get; }
        DateTime FechaDocumento { get; }
        IEnumerable<IFacturaMedioPago> IFacturaMediosPagoSinVales { get; }
    }

    public interface IFacturaMedioPago
    {
        TipoMPago TipoMPago { get; }
        string TarjetaCreditoCodigo { get; }
        int TarjetaCreditoCuotas { get; }
        bool TarjetaCreditoEsDebito { get; }
        string TipoMedioPagoCodigo { get; }
        string MonedaCodigo { get; }
        decimal Monto { get; }
        decimal ValorCotizacion { get; }
    }

    public interface IArqueoCaja
    {
        long ID { get; }
    }

    public interface IMapeoCodigosSistema
    {
        string CodigoMileLio { get; }
        string CodigoExterno { get; }
    }
}
