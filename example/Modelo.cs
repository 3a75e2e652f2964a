// The host's own objects that the extension reads, in their plainest form: an invoice (read from
// XML), its payments, a code mapping and a cash close.
using System;
using System.Collections.Generic;
using MileLio.Commons.Interfaces;

namespace HostEjemplo
{
    public class Factura : IFactura
    {
        /// <summary>
        /// Joins the series and number with a dash, e.g. SerieInterna "A" and NumeroInterno 15 give
        /// "A-15".
        /// </summary>
        public string SerieYNroInterno { get { return SerieInterna + "-" + NumeroInterno; } }
        public string Referencia { get; set; }
        public string SerieInterna { get; set; }
        public long NumeroInterno { get; set; }
        public int IDVendedor { get; set; }
        public bool TipoDocumentoEsDevolucion { get; set; }
        public decimal TotalFinalIVAIncl { get; set; }
        public decimal TotalImpuestos { get; set; }
        public decimal ValorCotizacion { get; set; }
        public DateTime FechaDocumento { get; set; }
        /// <summary>
        /// Kept as a concrete List of MedioPago because XmlSerializer cannot fill a member typed as
        /// an interface. The extension reads it through the explicit implementation below.
        /// </summary>
        public List<MedioPago> MediosPago { get; set; }

        /// <summary>
        /// Hands the extension the whole MediosPago list as it stands, without filtering any
        /// payment.
        /// </summary>
        IEnumerable<IFacturaMedioPago> IFactura.IFacturaMediosPagoSinVales { get { return MediosPago; } }
    }

    public class MedioPago : IFacturaMedioPago
    {
        public TipoMPago TipoMPago { get; set; }
        public string TarjetaCreditoCodigo { get; set; }
        public int TarjetaCreditoCuotas { get; set; }
        public bool TarjetaCreditoEsDebito { get; set; }
        public string TipoMedioPagoCodigo { get; set; }
        public string MonedaCodigo { get; set; }
        public decimal Monto { get; set; }
        /// <summary>
        /// Per-payment exchange rate. The payment-grouping test sets 2 on peso payments and 40 on a
        /// USD one, against an invoice rate of 2.
        /// </summary>
        public decimal ValorCotizacion { get; set; }
    }

    public class MapeoCodigo : IMapeoCodigosSistema
    {
        public string CodigoMileLio { get; set; }
        public string CodigoExterno { get; set; }
    }

    public class ArqueoCaja : IArqueoCaja
    {
        /// <summary>
        /// The only data a cash close carries to the extension.
        /// </summary>
        public long ID { get; set; }
    }
}
