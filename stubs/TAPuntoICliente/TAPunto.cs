// Stand-in for the TA-Link client component (TAPuntoICliente): keeps what it is given and, in
// ProcesarTALink, sends the whole transaction as one line over TCP to the TA-Link server at
// DireccionIP ("address" or "address:port"), then reads its one-line answer. The line is
// "KEY=value" fields joined by '|'; the server stand-in in stubs/TALinkServer answers it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;

namespace TAPuntoICliente
{
    public class TAPunto
    {
        public const int PuertoPorDefecto = 7420;

        public enum COMP_PROCESA { CLIENTE }
        public enum TIPO_IMP_DESTINO { NULO }
        public enum TIPO_IMPRESORA { A3 }
        public enum MODELO_IMPRESORA { FACTURA_REDUCIDA }
        public enum TIPO_MONEDA { PESOS_URUGUAYOS }

        private readonly List<string> campos = new List<string>();
        private TcpClient conexion;

        public bool Componente { get; set; }
        public COMP_PROCESA ComProcesa { get; set; }
        public string Empresa { get; set; }
        public string Caja { get; set; }
        public string Deposito { get; set; }
        public string DireccionIP { get; set; }
        public string NroLocal { get; set; }
        public bool HabConfig { get; set; }
        public bool Imprime { get; set; }
        public TIPO_IMP_DESTINO TipoImpDestino { get; set; }
        public TIPO_IMPRESORA TipoImpresora { get; set; }
        public MODELO_IMPRESORA ModeloImpresora { get; set; }
        public bool ApWEB { get; set; }
        public decimal Monto { get; set; }
        public decimal MontoImp { get; set; }
        public TIPO_MONEDA Moneda { get; set; }
        public DateTime Fecha { get; set; }
        public string Hora { get; set; }
        public string TipoDocumento { get; set; }
        public int Secuencia { get; set; }
        public string UsuarioCI { get; set; }

        public string Intervencion { get; private set; }
        public int TransPunto { get; private set; }
        public string Autorizacion { get; private set; }
        public string Respuesta { get; private set; }
        public bool Aprobado { get; private set; }

        public void RubroMonto(string rubro, decimal monto)
        {
            campos.Add("RUBRO=" + rubro + ";" + monto.ToString(CultureInfo.InvariantCulture));
        }

        public void NroFactura(string serie, string numero)
        {
            campos.Add("FACTURA=" + serie + "-" + numero);
        }

        public void FormaPagoMonto(string formaPago, decimal monto)
        {
            campos.Add("PAGO=" + formaPago + ";" + monto.ToString(CultureInfo.InvariantCulture));
        }

        public bool ProcesarTALink()
        {
            string[] direccion = DireccionIP.Split(':');
            int puerto = direccion.Length > 1 ? int.Parse(direccion[1]) : PuertoPorDefecto;
            campos.AddRange(new[]
            {
                "EMPRESA=" + Empresa, "CAJA=" + Caja, "DEPOSITO=" + Deposito, "NROLOCAL=" + NroLocal,
                "TIPODOC=" + TipoDocumento, "SECUENCIA=" + Secuencia, "USUARIO=" + UsuarioCI, "MONEDA=" + Moneda,
                "FECHA=" + Fecha.ToString("yyyy-MM-dd") + " " + Hora,
                "MONTO=" + Monto.ToString(CultureInfo.InvariantCulture), "MONTOIMP=" + MontoImp.ToString(CultureInfo.InvariantCulture)
            });
            string respuesta;
            try
            {
                conexion = new TcpClient(direccion[0], puerto);
                StreamWriter escritor = new StreamWriter(conexion.GetStream());
                escritor.WriteLine(string.Join("|", campos));
                escritor.Flush();
                respuesta = new StreamReader(conexion.GetStream()).ReadLine();
                if (respuesta == null)
                    throw new IOException("El servidor TA-Link cerró la conexión sin responder.");
            }
            catch (Exception ex)
            {
                Respuesta = ex.Message;
                return false;
            }
            foreach (string campo in respuesta.Split('|'))
            {
                string valor = campo.Substring(campo.IndexOf('=') + 1);
                switch (campo.Substring(0, campo.IndexOf('=')))
                {
                    case "INTERVENCION": Intervencion = valor; break;
                    case "TRANSPUNTO": TransPunto = int.Parse(valor); break;
                    case "AUTORIZACION": Autorizacion = valor; break;
                    case "APROBADO": Aprobado = valor == "1"; break;
                    case "RESPUESTA": Respuesta = valor; break;
                }
            }
            return true;
        }

        public void Liberar()
        {
            if (conexion != null)
                conexion.Close();
            conexion = null;
        }
    }
}
