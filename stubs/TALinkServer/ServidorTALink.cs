// Stand-in for the TA-Link server: answers each one-line transaction of the TAPunto stand-in with
// an Intervencion from its own counter, approving it when the payment lines add up to
// MONTO + MONTOIMP. Started as a console program: TALinkServer.exe [address] [port].
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TAPuntoICliente;

namespace TALinkServer
{
    public class ServidorTALink
    {
        private readonly TcpListener escucha;
        private int contador;

        public ServidorTALink(string direccion, int puerto)
        {
            escucha = new TcpListener(IPAddress.Parse(direccion), puerto);
        }

        public static void Main(string[] args)
        {
            string direccion = args.Length > 0 ? args[0] : "127.0.0.1";
            int puerto = args.Length > 1 ? int.Parse(args[1]) : TAPunto.PuertoPorDefecto;
            new ServidorTALink(direccion, puerto).Iniciar();
            Console.WriteLine("Servidor TA-Link escuchando en {0}:{1}", direccion, puerto);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Iniciar()
        {
            escucha.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        public void Detener()
        {
            escucha.Stop();
        }

        private void Atender()
        {
            while (true)
            {
                TcpClient cliente;
                try
                {
                    cliente = escucha.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // Detener cerró la escucha.
                }
                try
                {
                    string linea = new StreamReader(cliente.GetStream()).ReadLine();
                    Console.WriteLine("Recibido: " + linea);
                    StreamWriter escritor = new StreamWriter(cliente.GetStream());
                    escritor.WriteLine(Responder(linea));
                    escritor.Flush();
                }
                catch (IOException ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                }
                finally
                {
                    cliente.Close();
                }
            }
        }

        private string Responder(string linea)
        {
            var campos = linea.Split('|').Select(c => c.Split(new[] { '=' }, 2)).ToList();
            Func<string, decimal> monto = v => decimal.Parse(v.Substring(v.IndexOf(';') + 1), CultureInfo.InvariantCulture);
            decimal total = monto(campos.First(c => c[0] == "MONTO")[1]) + monto(campos.First(c => c[0] == "MONTOIMP")[1]);
            decimal pagos = campos.Where(c => c[0] == "PAGO").Sum(c => monto(c[1]));
            int numero = Interlocked.Increment(ref contador);
            bool aprobado = pagos == total;
            string respuesta = aprobado ? "Aprobado" : string.Format(CultureInfo.InvariantCulture, "Los pagos ({0}) no suman Monto + MontoImp ({1})", pagos, total);
            return string.Format("INTERVENCION={0:D6}|TRANSPUNTO={0}|AUTORIZACION={1}|APROBADO={2}|RESPUESTA={3}",
                numero, aprobado ? "A" + numero : "", aprobado ? 1 : 0, respuesta);
        }
    }
}
